// Stand-in for the venue POS service (see Program.cs). The generic in-memory tables of the stand-in.
using System.Globalization;
using System.Reflection;
using JalsaLix.ApiContracts;

namespace VenueService;

/// <summary>
/// What the generic handlers need to know of a DTO, read from its property names: the
/// <c>{x}_id</c> key, and where present <c>{x}_name</c>, <c>{x}_is_active</c>,
/// <c>{x}_display_weight</c> and the nested <c>SortFields</c> names.
/// </summary>
public sealed class EntityMeta
{
    private static readonly Dictionary<Type, EntityMeta> Known = new();

    public Type Type { get; }
    public PropertyInfo Id { get; }
    public PropertyInfo? Name { get; }
    public PropertyInfo? Active { get; }
    public PropertyInfo? Weight { get; }
    /// <summary>The names SortBy may take; empty when the type declares none (then any property).</summary>
    public HashSet<string> SortFields { get; }
    /// <summary>Properties naming other rows by id (Guid, Guid? or a list of Guid).</summary>
    public PropertyInfo[] References { get; }

    private EntityMeta(Type type)
    {
        Type = type;
        var props = type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite).ToArray();
        Id = props.FirstOrDefault(p => p.PropertyType == typeof(Guid) && p.Name.EndsWith("_id", StringComparison.Ordinal))
             ?? throw new InvalidOperationException($"{type.Name} has no *_id Guid key.");
        var prefix = Id.Name[..^3];
        PropertyInfo? Named(string name, Type t) => props.FirstOrDefault(p => p.Name == name && p.PropertyType == t);
        Name = Named(prefix + "_name", typeof(string));
        Active = Named(prefix + "_is_active", typeof(bool));
        Weight = Named(prefix + "_display_weight", typeof(int));
        SortFields = type.GetNestedType("SortFields")?.GetFields(BindingFlags.Public | BindingFlags.Static)
            .Where(f => f.IsLiteral).Select(f => (string)f.GetRawConstantValue()!).ToHashSet() ?? [];
        References = props.Where(p => p != Id && p.Name.EndsWith("_id", StringComparison.Ordinal)
                                      && (p.PropertyType == typeof(Guid) || p.PropertyType == typeof(Guid?)))
            .Concat(props.Where(p => p.PropertyType == typeof(List<Guid>))).ToArray();
    }

    public static EntityMeta Of(Type type)
    {
        lock (Known)
        {
            if (!Known.TryGetValue(type, out var meta)) Known[type] = meta = new EntityMeta(type);
            return meta;
        }
    }

    public Guid IdOf(object row) => (Guid)Id.GetValue(row)!;
    public string? NameOf(object row) => Name?.GetValue(row) as string;
    public bool IsActive(object row) => Active is null || (bool)Active.GetValue(row)!;

    /// <summary>
    /// Fills each <c>{ref}_name</c> next to a <c>{ref}_id</c> from the row the id names, so a
    /// written row reads like a listed one (e.g. article_group_id → article_group_name).
    /// </summary>
    public void FillReferenceNames(object row, Func<Guid, string?> nameOf)
    {
        foreach (var p in References)
        {
            if (p.PropertyType == typeof(List<Guid>)) continue;
            var nameProp = Type.GetProperty(p.Name[..^3] + "_name");
            if (nameProp is null || nameProp.PropertyType != typeof(string) || !nameProp.CanWrite) continue;
            nameProp.SetValue(row, p.GetValue(row) is Guid g && g != Guid.Empty ? nameOf(g) : null);
        }
    }

    /// <summary>True when any text or whole-number property contains <paramref name="term"/> (case ignored).</summary>
    public bool Matches(object row, string term)
    {
        foreach (var p in Type.GetProperties())
        {
            var v = p.GetValue(row);
            var text = v switch
            {
                string s => s,
                int or long or uint or ulong => Convert.ToString(v, CultureInfo.InvariantCulture),
                _ => null,
            };
            if (text is not null && text.Contains(term, StringComparison.OrdinalIgnoreCase)) return true;
        }
        return false;
    }

    /// <summary>The sort key for SortBy: one of the type's SortFields (or, with none declared, any property).</summary>
    public PropertyInfo? SortProperty(string? sortBy)
    {
        if (string.IsNullOrWhiteSpace(sortBy)) return null;
        if (SortFields.Count > 0 && !SortFields.Contains(sortBy)) return null;
        return Type.GetProperty(sortBy);
    }
}

/// <summary>
/// One in-memory table of DTO rows keyed by their <c>*_id</c>, kept in insertion order. Rows
/// go in and come out as copies; the caller holds <see cref="VenueStore.Gate"/>.
/// </summary>
public sealed class EntityTable(Type type)
{
    private readonly OrderedDictionary<Guid, object> _rows = new();

    public EntityMeta Meta { get; } = EntityMeta.Of(type);
    public int Count => _rows.Count;
    public IEnumerable<object> Rows => _rows.Values;

    public object? Find(Guid id) => _rows.TryGetValue(id, out var row) ? row : null;

    public void Put(object row) => _rows[Meta.IdOf(row)] = row;

    public bool Remove(Guid id) => _rows.Remove(id);

    public IEnumerable<T> Of<T>() => _rows.Values.Cast<T>();
}

/// <summary>Search, inactive filter, sort and paging of EntityListRequest_Api over any rows.</summary>
public static class Listing
{
    public static PagedResult_Api<T> Page<T>(IEnumerable<T> rows, EntityListRequest_Api req)
        => Page(rows, req.Search, req.SortBy, req.SortDesc, req.PageIndex, req.PageSize, req.IncludeInactive);

    public static PagedResult_Api<T> Page<T>(IEnumerable<T> rows, string? search, string? sortBy, bool sortDesc,
        int pageIndex, int pageSize, bool includeInactive = true)
    {
        var meta = typeof(T).GetProperties().Any(p => p.PropertyType == typeof(Guid) && p.Name.EndsWith("_id"))
            ? EntityMeta.Of(typeof(T)) : null;
        var q = rows;
        if (meta is not null && !includeInactive) q = q.Where(r => meta.IsActive(r!));
        if (!string.IsNullOrWhiteSpace(search))
        {
            var term = search.Trim();
            q = q.Where(r => meta?.Matches(r!, term) ?? Matches(r!, term));
        }
        var sort = meta?.SortProperty(sortBy) ?? (string.IsNullOrWhiteSpace(sortBy) ? null : typeof(T).GetProperty(sortBy));
        var list = q.ToList();
        if (sort is not null) list = Sorted(list, sort, sortDesc);
        else if (meta?.Weight is { } w) list = Sorted(list, w, sortDesc);
        var total = list.Count;
        var items = pageSize > 0 ? list.Skip(Math.Max(0, pageIndex) * pageSize).Take(pageSize).ToList() : list;
        return new PagedResult_Api<T> { Items = items, TotalCount = total, PageIndex = pageIndex, PageSize = pageSize };
    }

    private static bool Matches(object row, string term)
        => row.GetType().GetProperties().Any(p => p.GetValue(row) is string s && s.Contains(term, StringComparison.OrdinalIgnoreCase));

    private static List<T> Sorted<T>(List<T> rows, PropertyInfo by, bool desc)
    {
        // A stable sort: equal keys keep the table's order.
        var keyed = rows.Select((r, i) => (r, i, k: by.GetValue(r))).ToList();
        keyed.Sort((a, b) =>
        {
            var c = Compare(a.k, b.k);
            return c != 0 ? (desc ? -c : c) : a.i.CompareTo(b.i);
        });
        return keyed.Select(x => x.r).ToList();
    }

    private static int Compare(object? a, object? b) => (a, b) switch
    {
        (null, null) => 0,
        (null, _) => -1,
        (_, null) => 1,
        (string x, string y) => string.Compare(x, y, StringComparison.OrdinalIgnoreCase),
        (IComparable x, _) => x.CompareTo(b),
        _ => 0,
    };
}
