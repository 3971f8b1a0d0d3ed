// Stand-in for the venue POS service (see Program.cs). The one handler for every back-office table.
using System.Text.Json;
using JalsaLix.ApiContracts;

namespace VenueService;

/// <summary>What a table may add to the generic handling of its rows.</summary>
public sealed class EntityHooks<T> where T : class
{
    /// <summary>Fills read-only figures of a row about to be sent (counts, states).</summary>
    public Action<OpCall, T>? Fill { get; init; }
    /// <summary>A business rule a row to be written breaks, as (status, message); null when none.</summary>
    public Func<OpCall, T, (int Status, string Message)?>? Check { get; init; }
    /// <summary>Sets what the service derives on a write (type names, stamps); gets the old row on update.</summary>
    public Action<OpCall, T, T?>? Prepare { get; init; }
    /// <summary>Runs after a row was deleted.</summary>
    public Action<OpCall, T>? Deleted { get; init; }
}

/// <summary>
/// One handler for every back-office table: list (search, sort, paging, inactive rows), read one,
/// create, update, delete and reorder, over the in-memory table of <typeparamref name="T"/>.
/// </summary>
public static class EntityTables
{
    /// <param name="flags">Which operations exist: L list (Get{plural}), G read one (Get{singular}),
    /// C create, U update, D delete, R reorder (Reorder{plural}).</param>
    public static void Register<T>(OpRegistry ops, string plural, string singular, string flags, string right,
        EntityHooks<T>? hooks = null) where T : class, new()
    {
        hooks ??= new EntityHooks<T>();
        if (flags.Contains('L')) ops.Add("Get" + plural, c => Reply.Ok(List(c, c.Body<EntityListRequest_Api>(), hooks)));
        if (flags.Contains('G')) ops.Add("Get" + singular, c => Get(c, c.Body<EntityDeleteRequest_Api>().Id, hooks));
        if (flags.Contains('C')) ops.Add("Create" + singular, c => Write(c, c.Body<T>(), true, hooks), right, Rights.Write);
        if (flags.Contains('U')) ops.Add("Update" + singular, c => Write(c, c.Body<T>(), false, hooks), right, Rights.Write);
        if (flags.Contains('D')) ops.Add("Delete" + singular, c => Delete(c, c.Body<EntityDeleteRequest_Api>(), hooks), right, Rights.Write);
        if (flags.Contains('R')) ops.Add("Reorder" + plural, c => Reorder<T>(c, c.Body<EntityReorderRequest_Api>()), right, Rights.Write);
    }

    /// <summary>Copies of the rows, filled, through the list request.</summary>
    public static PagedResult_Api<T> List<T>(OpCall call, EntityListRequest_Api req, EntityHooks<T>? hooks = null,
        Func<T, bool>? where = null) where T : class
        => Listing.Page(Rows(call, hooks, where), req);

    public static IEnumerable<T> Rows<T>(OpCall call, EntityHooks<T>? hooks = null, Func<T, bool>? where = null) where T : class
        => call.Store.Table<T>().Of<T>().Where(r => where?.Invoke(r) ?? true).Select(r => Out(call, r, hooks)).ToList();

    public static Reply Get<T>(OpCall call, Guid id, EntityHooks<T>? hooks = null) where T : class
        => call.Store.Table<T>().Find(id) is T row
            ? Reply.Ok(new EntityResult_Api<T> { Item = Out(call, row, hooks) })
            : NotFound<T>();

    public static Reply NotFound<T>() => Reply.Error(new EntityResult_Api<T>(), $"There is no such {Label<T>()}.", 404);

    private static T Out<T>(OpCall call, T row, EntityHooks<T>? hooks) where T : class
    {
        var copy = Wire.Copy(row);
        hooks?.Fill?.Invoke(call, copy);
        return copy;
    }

    private static Reply Write<T>(OpCall call, T row, bool create, EntityHooks<T> hooks) where T : class, new()
    {
        var table = call.Store.Table<T>();
        var meta = table.Meta;
        var id = meta.IdOf(row);
        var old = id == Guid.Empty ? null : table.Find(id) as T;
        if (create)
        {
            if (old is not null) return Reply.Refuse(409, $"A {Label<T>()} with this id already exists.");
            if (id == Guid.Empty) meta.Id.SetValue(row, Guid.NewGuid());
            if (meta.Weight is { } w && (int)w.GetValue(row)! == 0)
                w.SetValue(row, table.Rows.Select(r => (int)w.GetValue(r)!).DefaultIfEmpty(-1).Max() + 1);
        }
        else if (old is null) return NotFound<T>();
        if (meta.Name is { } n && string.IsNullOrWhiteSpace(n.GetValue(row) as string))
            return Reply.Error(new EntityResult_Api<T>(), $"The {Label<T>()} needs a name.");
        if (meta.Name is { } trim) trim.SetValue(row, ((string)trim.GetValue(row)!).Trim());
        if (hooks.Check?.Invoke(call, row) is { } broken)
            return broken.Status == 200 ? Reply.Error(new EntityResult_Api<T>(), broken.Message) : Reply.Refuse(broken.Status, broken.Message);
        hooks.Prepare?.Invoke(call, row, old);
        meta.FillReferenceNames(row, call.Store.NameOf);
        table.Put(Wire.Copy(row));
        call.Store.Log(call.Caller, (create ? "Create " : "Update ") + Label<T>(), meta.NameOf(row));
        return Reply.Ok(new EntityResult_Api<T> { Item = Out(call, row, hooks) });
    }

    private static Reply Delete<T>(OpCall call, EntityDeleteRequest_Api req, EntityHooks<T> hooks) where T : class
    {
        var table = call.Store.Table<T>();
        if (table.Find(req.Id) is not T row) return NotFound<T>();
        var uses = call.Store.Uses(req.Id);
        if (uses.Count > 0 && !req.Force)
            return Reply.Refuse(409, $"{table.Meta.NameOf(row) ?? "This " + Label<T>()} is still used by {string.Join(", ", uses)}.");
        if (uses.Count > 0) call.Store.Unlink(req.Id);
        table.Remove(req.Id);
        hooks.Deleted?.Invoke(call, row);
        call.Store.Log(call.Caller, "Delete " + Label<T>(), table.Meta.NameOf(row));
        return Reply.Ok(new EntityResult_Api<T> { Item = row });
    }

    /// <summary>Each listed id's display weight becomes its position; rows not listed follow in their old order.</summary>
    private static Reply Reorder<T>(OpCall call, EntityReorderRequest_Api req) where T : class
    {
        var table = call.Store.Table<T>();
        if (table.Meta.Weight is not { } w) return Reply.Error(new EntityResult_Api<T>(), $"{Label<T>()} rows have no order.");
        var ids = req.ids ?? [];
        if (ids.FirstOrDefault(id => table.Find(id) is null) is var unknown && unknown != Guid.Empty)
            return Reply.Error(new EntityResult_Api<T>(), $"There is no {Label<T>()} {unknown}.", 404);
        if (ids.Distinct().Count() != ids.Count) return Reply.Error(new EntityResult_Api<T>(), "An id is listed twice.");
        var rest = table.Rows.Where(r => !ids.Contains(table.Meta.IdOf(r))).OrderBy(r => (int)w.GetValue(r)!).ToList();
        var pos = 0;
        foreach (var row in ids.Select(id => table.Find(id)!).Concat(rest)) w.SetValue(row, pos++);
        call.Store.Log(call.Caller, "Reorder " + Label<T>(), $"{ids.Count} rows");
        return Reply.Ok(new EntityResult_Api<T> { Message = "The new order is saved." });
    }

    /// <summary>"discount" for Discount_Api, "revenue center" for RevenueCenter_Api.</summary>
    public static string Label<T>()
    {
        var name = typeof(T).Name.Replace("_Api", "");
        return string.Concat(name.Select((ch, i) => i > 0 && char.IsUpper(ch) ? " " + char.ToLowerInvariant(ch) : char.ToLowerInvariant(ch).ToString()));
    }
}

public sealed partial class VenueStore
{
    /// <summary>
    /// What still names <paramref name="id"/>, anywhere in a row (an article's price names its tax,
    /// a menu button its article): "3 article", "1 user" and so on.
    /// </summary>
    public List<string> Uses(Guid id)
    {
        var text = id.ToString();
        var uses = Tables.Select(t => (t, n: t.Rows.Count(r => t.Meta.IdOf(r) != id
                                                              && JsonSerializer.Serialize(r, t.Meta.Type, Wire.Json).Contains(text, StringComparison.OrdinalIgnoreCase))))
            .Where(x => x.n > 0)
            .Select(x => $"{x.n} {x.t.Meta.Type.Name.Replace("_Api", "").ToLowerInvariant()}{(x.n == 1 ? "" : "s")}")
            .ToList();
        if (Users.Count(u => u.secprofile_id == id) is > 0 and var users) uses.Add($"{users} user{(users == 1 ? "" : "s")}");
        if (Permissions.Count(p => p.secprofile_id == id) is > 0 and var perms) uses.Add($"{perms} permission{(perms == 1 ? "" : "s")}");
        return uses;
    }

    /// <summary>Clears every optional reference to <paramref name="id"/> and drops it from id lists (a forced delete).</summary>
    public void Unlink(Guid id)
    {
        foreach (var t in Tables)
            foreach (var row in t.Rows)
                foreach (var p in t.Meta.References)
                {
                    if (p.PropertyType == typeof(Guid?) && (Guid?)p.GetValue(row) == id) p.SetValue(row, null);
                    else if (p.GetValue(row) is List<Guid> list) list.RemoveAll(g => g == id);
                }
        foreach (var u in Users.Where(u => u.secprofile_id == id)) u.secprofile_id = null;
        foreach (var p in Permissions.Where(p => p.secprofile_id == id)) p.secprofile_id = null;
    }

    /// <summary>Moves every reference to <paramref name="from"/> made through <paramref name="property"/> to <paramref name="to"/>.</summary>
    public int Move<T>(string property, Guid from, Guid to)
    {
        var p = typeof(T).GetProperty(property)!;
        var moved = 0;
        foreach (var row in Table<T>().Rows.Where(r => Equals(p.GetValue(r), from) || Equals(p.GetValue(r), (Guid?)from)))
        {
            p.SetValue(row, p.PropertyType == typeof(Guid?) ? (Guid?)to : to);
            Table<T>().Meta.FillReferenceNames(row, NameOf);
            moved++;
        }
        return moved;
    }
}
