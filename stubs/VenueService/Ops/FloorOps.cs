// Stand-in for the venue POS service (see Program.cs). Floor layouts, their XML export and import, and merged tables.
using System.Globalization;
using System.Xml.Linq;
using JalsaLix.ApiContracts;
using R = VenueService.Rights;

namespace VenueService;

/// <summary>
/// The floor plans the designer draws and the POS shows, kept per floor. A floor never drawn
/// shows its tables (desks whose location is the floor's name) in a grid. Merged tables stand
/// for the table they were merged into until they are unmerged.
/// </summary>
public static class FloorOps
{
    /// <summary>Element type of a table on a layout.</summary>
    public const int TableElement = 1;

    /// <summary>FloorLayoutResult_Api carries no fields of its own: the layout goes in these, as FloorLayout_Api names them.</summary>
    public sealed class LayoutReply : FloorLayoutResult_Api
    {
        public Guid floor_id { get; set; }
        public string? floor_name { get; set; }
        public int floor_width { get; set; }
        public int floor_height { get; set; }
        public int? floor_backcolor { get; set; }
        public bool floor_has_layout { get; set; }
        public string? floor_parse_note { get; set; }
        public List<FloorElement_Api> floor_elements { get; set; } = [];
        /// <summary>Each merged table with the table it now belongs to.</summary>
        public List<TableMerge> floor_merges { get; set; } = [];
    }

    public sealed record TableMerge(int table_nr, int master_table_nr);

    public sealed class XmlReply : FloorXmlResult_Api
    {
        public string? floor_name { get; set; }
        public string? floor_xml { get; set; }
    }

    public static void Map(OpRegistry ops)
    {
        ops.Add("GetFloorLayout", GetLayout);
        ops.Add("SaveFloorLayout", SaveLayout, R.FloorDesigner, R.Write);
        ops.Add("ExportFloorLayout", Export, R.FloorDesigner);
        ops.Add("ImportFloorLayout", Import, R.FloorDesigner, R.Write);
        ops.Add("MergeTable", Merge);
        ops.Add("UnmergeTable", Unmerge);
    }

    private static Floor_Api? FloorOf(VenueStore store, Guid? id, bool includeInactive)
        => id is { } g ? store.Table<Floor_Api>().Find(g) as Floor_Api
            : store.Table<Floor_Api>().Of<Floor_Api>().Where(f => includeInactive || f.floor_is_active).MinBy(f => f.floor_display_weight);

    private static FloorPlan PlanOf(VenueStore store, Floor_Api floor)
    {
        if (store.FloorPlans.TryGetValue(floor.floor_id, out var plan)) return plan;
        var only = store.Table<Floor_Api>().Count == 1;
        var desks = store.Table<Desk_Api>().Of<Desk_Api>()
            .Where(d => d.desk_is_active && (only || string.Equals(d.desk_location, floor.floor_name, StringComparison.OrdinalIgnoreCase)))
            .OrderBy(d => d.desk_nr).ToList();
        return new FloorPlan
        {
            Elements = desks.Select((d, i) => new FloorElement_Api
            {
                el_id = d.desk_id, el_type = TableElement, table_nr = d.desk_nr, el_text = d.desk_descr,
                el_x = 40 + i % 6 * 180, el_y = 40 + i / 6 * 160, el_w = 120, el_h = 100,
            }).ToList(),
        };
    }

    private static Reply GetLayout(OpCall call)
    {
        var req = call.Body<FloorLayoutRequest_Api>();
        var store = call.Store;
        if (FloorOf(store, req.floor_id, req.include_inactive) is not { } floor) return Reply.Error(new LayoutReply(), "There is no such floor.", 404);
        var drawn = store.FloorPlans.ContainsKey(floor.floor_id);
        var plan = PlanOf(store, floor);
        return Reply.Ok(new LayoutReply
        {
            floor_id = floor.floor_id, floor_name = floor.floor_name, floor_width = plan.Width, floor_height = plan.Height,
            floor_backcolor = plan.BackColor, floor_has_layout = drawn,
            floor_parse_note = drawn ? null : "Not drawn yet: the floor's tables are shown in a grid.",
            floor_elements = plan.Elements.Select(Wire.Copy).ToList(),
            floor_merges = store.Merges.Select(m => new TableMerge(m.Key, m.Value)).ToList(),
        });
    }

    /// <summary>Replaces a floor's drawing; every table on it must be a table that exists, once.</summary>
    private static Reply SaveLayout(OpCall call)
    {
        var req = call.Body<FloorLayoutSaveRequest_Api>();
        var store = call.Store;
        if (store.Table<Floor_Api>().Find(req.floor_id) is not Floor_Api floor) return Reply.Error(new LayoutReply(), "There is no such floor.", 404);
        var elements = req.floor_elements ?? [];
        var tables = elements.Where(e => e.table_nr is not null).Select(e => e.table_nr!.Value).ToList();
        if (tables.FirstOrDefault(t => store.Desk(t) is null) is var missing && missing != 0)
            return Reply.Error(new LayoutReply(), $"There is no table {missing}: add it under Tables first.");
        if (tables.GroupBy(t => t).FirstOrDefault(g => g.Count() > 1) is { } twice)
            return Reply.Error(new LayoutReply(), $"Table {twice.Key} is on the floor twice.");
        if (elements.Any(e => e.el_w <= 0 || e.el_h <= 0)) return Reply.Error(new LayoutReply(), "Every element needs a width and a height.");
        var old = store.FloorPlans.GetValueOrDefault(floor.floor_id);
        foreach (var e in elements.Where(e => e.el_id == Guid.Empty)) e.el_id = Guid.NewGuid();
        store.FloorPlans[floor.floor_id] = new FloorPlan
        {
            Width = req.canvas_width ?? old?.Width ?? 1200, Height = req.canvas_height ?? old?.Height ?? 800,
            BackColor = req.canvas_backcolor ?? old?.BackColor, Elements = elements.Select(Wire.Copy).ToList(),
        };
        floor.floor_has_layout = true;
        store.Log(call.Caller, "Save floor layout", floor.floor_name, $"{elements.Count} elements");
        return GetLayoutOf(call, floor.floor_id);
    }

    private static Reply GetLayoutOf(OpCall call, Guid floorId)
    {
        var floor = (Floor_Api)call.Store.Table<Floor_Api>().Find(floorId)!;
        var plan = PlanOf(call.Store, floor);
        return Reply.Ok(new LayoutReply
        {
            floor_id = floor.floor_id, floor_name = floor.floor_name, floor_width = plan.Width, floor_height = plan.Height,
            floor_backcolor = plan.BackColor, floor_has_layout = true, floor_elements = plan.Elements.Select(Wire.Copy).ToList(),
            floor_merges = call.Store.Merges.Select(m => new TableMerge(m.Key, m.Value)).ToList(),
        });
    }

    private static Reply Export(OpCall call)
    {
        var store = call.Store;
        if (store.Table<Floor_Api>().Find(call.Body<EntityByIdRequest_Api>().Id) is not Floor_Api floor)
            return Reply.Error(new XmlReply(), "There is no such floor.", 404);
        var plan = PlanOf(store, floor);
        string I(int v) => v.ToString(CultureInfo.InvariantCulture);
        var xml = new XElement("floor",
            new XAttribute("name", floor.floor_name ?? ""), new XAttribute("width", I(plan.Width)), new XAttribute("height", I(plan.Height)),
            plan.BackColor is { } b ? new XAttribute("backcolor", I(b)) : null,
            plan.Elements.Select(e => new XElement("element",
                new XAttribute("type", I(e.el_type)), e.table_nr is { } t ? new XAttribute("table", I(t)) : null,
                new XAttribute("x", I(e.el_x)), new XAttribute("y", I(e.el_y)), new XAttribute("w", I(e.el_w)), new XAttribute("h", I(e.el_h)),
                e.el_backcolor is { } c ? new XAttribute("backcolor", I(c)) : null, e.el_text)));
        return Reply.Ok(new XmlReply { floor_name = floor.floor_name, floor_xml = xml.ToString() });
    }

    /// <summary>A new floor from exported XML; tables that do not exist here are left off, and said so.</summary>
    private static Reply Import(OpCall call)
    {
        var req = call.Body<FloorXmlImportRequest_Api>();
        var store = call.Store;
        if (string.IsNullOrWhiteSpace(req.floor_name)) return Reply.Error(new EntityResult_Api<Floor_Api>(), "The floor needs a name.");
        XElement root;
        try { root = XElement.Parse(req.floor_xml ?? ""); }
        catch (System.Xml.XmlException ex) { return Reply.Error(new EntityResult_Api<Floor_Api>(), "The layout could not be read: " + ex.Message); }
        int Int(XElement e, string name, int fallback) => int.TryParse((string?)e.Attribute(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : fallback;
        int? Opt(XElement e, string name) => int.TryParse((string?)e.Attribute(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : null;
        var elements = root.Elements("element").Select(e => new FloorElement_Api
        {
            el_id = Guid.NewGuid(), el_type = Int(e, "type", 0), table_nr = Opt(e, "table"), el_text = string.IsNullOrEmpty(e.Value) ? null : e.Value,
            el_x = Int(e, "x", 0), el_y = Int(e, "y", 0), el_w = Int(e, "w", 100), el_h = Int(e, "h", 100), el_backcolor = Opt(e, "backcolor"),
        }).ToList();
        var dropped = elements.Where(e => e.table_nr is { } t && store.Desk(t) is null).ToList();
        elements.RemoveAll(dropped.Contains);
        var floors = store.Table<Floor_Api>();
        var floor = new Floor_Api
        {
            floor_id = Guid.NewGuid(), floor_name = req.floor_name.Trim(), floor_is_active = true, floor_has_layout = true,
            floor_display_weight = floors.Of<Floor_Api>().Select(f => f.floor_display_weight).DefaultIfEmpty(-1).Max() + 1,
        };
        floors.Put(floor);
        store.FloorPlans[floor.floor_id] = new FloorPlan { Width = Int(root, "width", 1200), Height = Int(root, "height", 800), BackColor = Opt(root, "backcolor"), Elements = elements };
        store.Log(call.Caller, "Import floor layout", floor.floor_name, $"{elements.Count} elements");
        return Reply.Ok(new EntityResult_Api<Floor_Api>
        {
            Item = Wire.Copy(floor),
            Message = dropped.Count == 0 ? null : $"Left off tables that do not exist here: {string.Join(", ", dropped.Select(d => d.table_nr))}.",
        });
    }

    /// <summary>
    /// Joins table_nr to master_table_nr: its open orders move to the master table and come back
    /// when it is unmerged. Moving another waiter's orders needs the authorise right (or a PIN).
    /// </summary>
    private static Reply Merge(OpCall call)
    {
        var req = call.Body<MergeTableRequest_Api>();
        var store = call.Store;
        var (table, master) = (store.Desk(req.table_nr), store.Desk(req.master_table_nr));
        if (table is null || master is null) return Reply.Error(new MergeTableResult_Api(), "Both tables must exist.", 404);
        if (req.table_nr == req.master_table_nr) return Reply.Error(new MergeTableResult_Api(), "A table cannot be merged into itself.");
        if (store.Merges.ContainsKey(req.table_nr)) return Reply.Error(new MergeTableResult_Api(), $"{table.desk_descr} is already merged.");
        if (store.Merges.ContainsKey(req.master_table_nr)) return Reply.Error(new MergeTableResult_Api(), $"{master.desk_descr} is itself merged into another table.");
        var moving = store.Orders.Where(o => o.IsOpen && o.TableNr == req.table_nr).ToList();
        if (moving.Any(o => o.UserId != call.Caller!.UserId) && Refused(call, req.override_pin) is { } refusal) return refusal;
        if (moving.FirstOrDefault(o => store.ClaimedByOther(o, call.Caller) is not null) is { } busy)
            return Reply.Error(new MergeTableResult_Api(), $"Order {busy.Number} is open on another till.", 409);
        store.Merges[req.table_nr] = req.master_table_nr;
        foreach (var o in moving)
        {
            o.MergedFromTable = req.table_nr;
            o.TableNr = req.master_table_nr;
            o.Touch(content: false);
        }
        store.Log(call.Caller, "Merge table", $"{table.desk_descr} into {master.desk_descr}", $"{moving.Count} orders");
        return Reply.Ok(new MergeTableResult_Api { Message = $"{table.desk_descr} is merged into {master.desk_descr}." });
    }

    private static Reply Unmerge(OpCall call)
    {
        var req = call.Body<MergeTableRequest_Api>();
        var store = call.Store;
        if (!store.Merges.TryGetValue(req.table_nr, out var master)) return Reply.Error(new MergeTableResult_Api(), $"Table {req.table_nr} is not merged.");
        var back = store.Orders.Where(o => o.IsOpen && o.MergedFromTable == req.table_nr && o.TableNr == master).ToList();
        if (back.Any(o => o.UserId != call.Caller!.UserId) && Refused(call, req.override_pin) is { } refusal) return refusal;
        store.Merges.Remove(req.table_nr);
        foreach (var o in back)
        {
            o.TableNr = req.table_nr;
            o.MergedFromTable = null;
            o.Touch(content: false);
        }
        store.Log(call.Caller, "Unmerge table", $"Table {req.table_nr}", $"{back.Count} orders back");
        return Reply.Ok(new MergeTableResult_Api { Message = $"Table {req.table_nr} stands on its own again." });
    }

    private static Reply? Refused(OpCall call, string? pin)
        => ApprovalOps.CheckPin(call, new Need(R.Authorize, "move another waiter's orders"), pin, out _) is { } r
            ? Reply.Error(new MergeTableResult_Api(), r.Message, r.Code == CashupCodes.Forbidden ? 403 : 401)
            : null;
}
