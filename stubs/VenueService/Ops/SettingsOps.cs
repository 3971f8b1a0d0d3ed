// Stand-in for the venue POS service (see Program.cs). Settings, permissions and back-office navigation operations.
using System.Globalization;
using JalsaLix.ApiContracts;
using R = VenueService.Rights;

namespace VenueService;

/// <summary>
/// Store and support settings (groups of typed values with defaults), the day start, the audit
/// trail switches, receipt header and footer lines, the permission table, the back-office menu
/// and the back-office search.
/// </summary>
public static class SettingsOps
{
    public static void Map(OpRegistry ops)
    {
        ops.Add("GetSettings", GetSettings);
        ops.Add("UpdateSettings", UpdateSettings, R.Write);
        ops.Add("GetSettingsIndex", SettingsIndex);
        ops.Add("GetSettingsStatus", SettingsStatus);
        ops.Add("GetDayStart", c => Reply.Ok(new WebSetting_Api { setting_name = "eod_daystart", setting_value = Value(c.Store, "eod", "eod_daystart") }));
        ops.Add("GetRestaurantDefaults", c => Reply.Ok(new EntityResult_Api<RestaurantDefaults_Api>
        {
            Item = new RestaurantDefaults_Api
            {
                guestqty_max = int.TryParse(Value(c.Store, "restaurant", "guestqty_max"), out var max) ? max : 0,
                label_plu_incremental = Value(c.Store, "restaurant", "label_plu_incremental") == "1",
                next_label_plu = c.Store.Table<Label_Api>().Of<Label_Api>().Select(l => l.label_plu ?? 0).DefaultIfEmpty(0).Max() + 1,
            },
        }));
        ops.Add("GetAuditTrail", c => Reply.Ok(new EntityResult_Api<AuditTrailGroup_Api> { Item = new AuditTrailGroup_Api { items = c.Store.AuditTrail.Select(Wire.Copy).ToList() } }), R.StoreSettings);
        ops.Add("UpdateAuditTrail", UpdateAuditTrail, R.StoreSettings, R.Write);
        ops.Add("GetReceiptLines", c =>
        {
            var req = c.Body<ReceiptLinesRequest_Api>();
            return ReceiptGroup(c.Store, req.receipt_kind, req.receipt_section) is { } g
                ? Reply.Ok(new EntityResult_Api<ReceiptLinesGroup_Api> { Item = Wire.Copy(g) })
                : Reply.Error(new EntityResult_Api<ReceiptLinesGroup_Api>(), $"There are no {req.receipt_section} lines for {req.receipt_kind}.", 404);
        }, R.StoreSettings);
        ops.Add("UpdateReceiptLines", UpdateReceiptLines, R.StoreSettings, R.Write);
        ops.Add("GetPermissions", GetPermissions, R.StoreSettings);
        ops.Add("UpdatePermissions", UpdatePermissions, R.StoreSettings, R.Write);
        ops.Add("GetAdminNavigation", c => Reply.Ok(new AdminNav_Api { Categories = c.Store.Navigation.Select(Wire.Copy).ToList() }), R.BackOffice);
        ops.Add("SearchBackOfficeEntities", Search, R.BackOffice);
    }

    /// <summary>The current value of one setting; null when the group or setting does not exist.</summary>
    public static string? Value(VenueStore store, string group, string name)
        => store.Settings.FirstOrDefault(g => g.settings_group == group)?.items.FirstOrDefault(s => s.setting_name == name)?.setting_value;

    /// <summary>The group, when the caller has the right its kind needs (store or support settings).</summary>
    private static (SettingsGroupDef? Group, Reply? Refusal) Open(OpCall call, string? name)
    {
        var group = call.Store.Settings.FirstOrDefault(g => string.Equals(g.settings_group, name, StringComparison.OrdinalIgnoreCase));
        if (group is null) return (null, Reply.Error(new EntityResult_Api<SettingsGroup_Api>(), $"There is no settings group \"{name}\".", 404));
        var right = group.kind == "support" ? R.SupportSettings : R.StoreSettings;
        return call.Store.Granted(call.Caller!, right) ? (group, null)
            : (null, Reply.Refuse(403, $"Not allowed: the {(group.kind == "support" ? "support" : "store")} settings right is needed."));
    }

    private static SettingsGroup_Api Shape(SettingsGroupDef g) => new()
    {
        settings_group = g.settings_group,
        settings_group_title = g.settings_group_title,
        items = g.items.Select(s =>
        {
            var copy = Wire.Copy(s);
            copy.setting_is_set = g.Defaults.TryGetValue(s.setting_name, out var d) && d != s.setting_value;
            return copy;
        }).ToList(),
    };

    private static Reply GetSettings(OpCall call)
    {
        var (group, refusal) = Open(call, call.Body<SettingsRequest_Api>().settings_group);
        return refusal ?? Reply.Ok(new EntityResult_Api<SettingsGroup_Api> { Item = Shape(group!) });
    }

    /// <summary>Writes the values after checking every one against its type; nothing is written when one is wrong.</summary>
    private static Reply UpdateSettings(OpCall call)
    {
        var req = call.Body<SettingsUpdateRequest_Api>();
        var (group, refusal) = Open(call, req.settings_group);
        if (refusal is not null) return refusal;
        var fail = (string m) => Reply.Error(new EntityResult_Api<SettingsGroup_Api>(), m);
        foreach (var a in req.items ?? [])
        {
            var s = group!.items.FirstOrDefault(x => x.setting_name == a.setting_name);
            if (s is null) return fail($"There is no setting \"{a.setting_name}\" in {group.settings_group_title}.");
            if (s.setting_readonly) return fail($"{s.setting_label} cannot be changed.");
            var v = a.setting_value ?? "";
            var bad = s.setting_type switch
            {
                "number" => v.Length > 0 && !decimal.TryParse(v, NumberStyles.Number, CultureInfo.InvariantCulture, out _),
                "boolean" => v is not ("0" or "1"),
                "select" => !(s.setting_options ?? []).Any(o => o.value == v) && !(v == "" && s.setting_blank_label is not null),
                _ => false,
            };
            if (bad) return fail($"\"{v}\" is not a value {s.setting_label} can take.");
        }
        foreach (var a in req.items ?? [])
            group!.items.First(x => x.setting_name == a.setting_name).setting_value = a.setting_value ?? "";
        call.Store.Log(call.Caller, "Update settings", group!.settings_group_title, string.Join(", ", (req.items ?? []).Select(i => i.setting_name)));
        return Reply.Ok(new EntityResult_Api<SettingsGroup_Api> { Item = Shape(group) });
    }

    private static Reply SettingsIndex(OpCall call)
    {
        var term = call.Body<SettingsIndexRequest_Api>().search_term?.Trim();
        var store = call.Store;
        var support = store.Granted(call.Caller!, R.SupportSettings);
        var items = store.Settings
            .Where(g => store.Granted(call.Caller!, g.kind == "support" ? R.SupportSettings : R.StoreSettings))
            .SelectMany(g => g.items.Select(s => new SettingsIndexItem_Api
            {
                settings_group = g.settings_group, settings_group_title = g.settings_group_title,
                setting_name = s.setting_name, setting_label = s.setting_label, setting_descr = s.setting_descr,
                setting_type = s.setting_type, setting_support = g.kind == "support", setting_readonly = s.setting_readonly,
            }))
            .Where(i => string.IsNullOrEmpty(term) || new[] { i.setting_name, i.setting_label, i.setting_descr }
                .Any(x => x?.Contains(term, StringComparison.OrdinalIgnoreCase) == true))
            .ToList();
        // Searching the in-memory tables is always possible here, so every entity gate is open.
        return Reply.Ok(new SettingsIndexResult_Api
        {
            items = items, is_support = support, entity_search_enabled = true,
            entity_search_articles = true, entity_search_groups = true, entity_search_pricelevels = true,
            entity_search_payments = true, entity_search_users = true, entity_search_customers = true,
        });
    }

    private static Reply SettingsStatus(OpCall call)
    {
        var wanted = call.Body<SettingsStatusRequest_Api>().settings_group;
        var items = call.Store.Settings
            .Where(g => string.IsNullOrEmpty(wanted) || string.Equals(g.settings_group, wanted, StringComparison.OrdinalIgnoreCase))
            .Select(g => new SettingsGroupStatus_Api
            {
                settings_group = g.settings_group,
                has_master = g.master is not null,
                enabled = g.master is { } m && g.items.FirstOrDefault(s => s.setting_name == m)?.setting_value == "1",
                missing = g.items.Where(s => string.IsNullOrEmpty(s.setting_value) && !string.IsNullOrEmpty(g.Defaults.GetValueOrDefault(s.setting_name)))
                    .Select(s => s.setting_name).ToList(),
            }).ToList();
        return Reply.Ok(new SettingsStatusResult_Api { Items = items });
    }

    private static Reply UpdateAuditTrail(OpCall call)
    {
        var items = call.Body<AuditTrailUpdateRequest_Api>().items ?? [];
        if (items.FirstOrDefault(i => call.Store.AuditTrail.All(a => a.audit_fnnr != i.audit_fnnr)) is { } unknown)
            return Reply.Error(new EntityResult_Api<AuditTrailGroup_Api>(), $"There is no audit trail function {unknown.audit_fnnr}.", 404);
        foreach (var i in items) call.Store.AuditTrail.First(a => a.audit_fnnr == i.audit_fnnr).audit_enabled = i.audit_enabled;
        call.Store.Log(call.Caller, "Update audit trail", $"{items.Count} functions");
        return Reply.Ok(new EntityResult_Api<AuditTrailGroup_Api> { Item = new AuditTrailGroup_Api { items = call.Store.AuditTrail.Select(Wire.Copy).ToList() } });
    }

    /// <summary>
    /// The back office names a slip by its page (salesreceipt, guestcheck, kitchen); the service
    /// keeps it under its own kind. A header or footer never written yet starts empty.
    /// </summary>
    private static ReceiptLinesGroup_Api? ReceiptGroup(VenueStore store, string? kind, string? section)
    {
        kind = kind switch { "salesreceipt" => "record_receipt_output", "guestcheck" => "ppsreport_receipt_output", _ => kind };
        if (store.ReceiptLines.FirstOrDefault(g => g.receipt_kind == kind && g.receipt_section == section) is { } found) return found;
        if (kind is not ("record_receipt_output" or "ppsreport_receipt_output" or "kitchen") || section is not ("header" or "footer")) return null;
        var added = new ReceiptLinesGroup_Api { receipt_kind = kind, receipt_section = section, receipt_title = (kind == "kitchen" ? "Kitchen slip " : kind == "ppsreport_receipt_output" ? "Guest check " : "Sales receipt ") + section };
        store.ReceiptLines.Add(added);
        return added;
    }

    /// <summary>Replaces a header or footer; a fixed group keeps its number of lines and its locked columns.</summary>
    private static Reply UpdateReceiptLines(OpCall call)
    {
        var req = call.Body<ReceiptLinesUpdateRequest_Api>();
        var fail = (string m, int code) => Reply.Error(new EntityResult_Api<ReceiptLinesGroup_Api>(), m, code);
        if (ReceiptGroup(call.Store, req.receipt_kind, req.receipt_section) is not { } g)
            return fail($"There are no {req.receipt_section} lines for {req.receipt_kind}.", 404);
        var lines = req.items ?? [];
        if (g.is_fixed && lines.Count != g.items.Count) return fail($"{g.receipt_title} has exactly {g.items.Count} lines.", 400);
        for (var i = 0; i < lines.Count && i < g.items.Count; i++)
        {
            if (g.items[i].line_align_locked) lines[i].line_align = g.items[i].line_align;
            if (g.items[i].line_style_locked) lines[i].line_style = g.items[i].line_style;
            lines[i].line_align_locked = g.items[i].line_align_locked;
            lines[i].line_style_locked = g.items[i].line_style_locked;
            lines[i].line_label ??= g.items[i].line_label;
        }
        if (!g.has_red_column) lines.ForEach(l => l.line_red = false);
        g.items = lines;
        call.Store.Log(call.Caller, "Update receipt lines", g.receipt_title);
        return Reply.Ok(new EntityResult_Api<ReceiptLinesGroup_Api> { Item = Wire.Copy(g) });
    }

    /// <summary>The caller's own rank; a terminal has none.</summary>
    private static int CallerRank(OpCall call) => call.Store.UserOf(call.Caller!) is { } u ? call.Store.Rank(u.secprofile_id) : int.MaxValue;

    private static Reply GetPermissions(OpCall call)
    {
        var rank = CallerRank(call);
        var rows = call.Store.Permissions.Select(p => new Permission_Api
        {
            permission_key = p.key, permission_label = p.label, permission_section = p.section,
            secprofile_id = p.secprofile_id, secprofile_name = call.Store.ProfileOf(p.secprofile_id)?.secprofile_name,
            above_caller = p.secprofile_id is not null && call.Store.Rank(p.secprofile_id) <= rank,
        });
        return Reply.Ok(Listing.Page(rows, call.Body<EntityListRequest_Api>()));
    }

    /// <summary>
    /// Sets which profile each right needs. Nobody may change a right held at or above their own
    /// profile, nor hand one to a profile at or above it, so no one can lock out those above them.
    /// </summary>
    private static Reply UpdatePermissions(OpCall call)
    {
        var items = call.Body<PermissionsUpdateRequest_Api>().items ?? [];
        var store = call.Store;
        var rank = CallerRank(call);
        foreach (var i in items)
        {
            var p = store.Permissions.FirstOrDefault(x => x.key == i.permission_key);
            if (p is null) return Reply.Error(new BaseApiResponse(), $"There is no permission \"{i.permission_key}\".", 404);
            if (i.secprofile_id is { } to && store.ProfileOf(to) is null) return Reply.Error(new BaseApiResponse(), "That security profile does not exist.", 404);
            if (p.secprofile_id is not null && store.Rank(p.secprofile_id) <= rank)
                return Reply.Error(new BaseApiResponse(), $"\"{p.label}\" is held at or above your own profile: ask someone more senior.", 403);
            if (i.secprofile_id is not null && store.Rank(i.secprofile_id) <= rank)
                return Reply.Error(new BaseApiResponse(), "You can only give a right to a profile below your own.", 403);
        }
        foreach (var i in items)
        {
            var p = store.Permissions.First(x => x.key == i.permission_key);
            p.secprofile_id = i.secprofile_id;
            store.Log(call.Caller, "Update permission", p.label, store.ProfileOf(i.secprofile_id)?.secprofile_name ?? "everyone");
        }
        return Reply.Ok(new BaseApiResponse($"{items.Count} permission(s) saved.", null));
    }

    /// <summary>Finds people, customers, articles, article groups, tables, price levels and payments by name or number.</summary>
    private static Reply Search(OpCall call)
    {
        var req = call.Body<BoEntitySearchRequest_Api>();
        var term = req.search_term?.Trim() ?? "";
        var max = req.max_per_type is >= 1 and <= 50 ? req.max_per_type : 10;
        var store = call.Store;
        IEnumerable<BoEntityHit_Api> Hits(string type) => type switch
        {
            "user" => store.Users.Where(u => u.is_active).Select(u => Hit(type, u.user_name, u.user_nr, u.user_id)),
            "customer" => store.Table<Customer_Api>().Of<Customer_Api>().Select(c => Hit(type, c.customer_name, c.customer_nr, c.customer_id)),
            "article" => store.Table<Article_Api>().Of<Article_Api>().Select(a => Hit(type, a.article_name, a.article_plu, a.article_id)),
            "articlegroup" => store.Table<Group_Api>().Of<Group_Api>().Select(g => Hit(type, g.group_name, null, g.group_id)),
            "terminaldesk" => store.Table<Desk_Api>().Of<Desk_Api>().Select(d => Hit(type, d.desk_descr, d.desk_nr, d.desk_id)),
            "pricelevel" => store.Table<PriceLevel_Api>().Of<PriceLevel_Api>().Select(p => Hit(type, p.pricelevel_name, null, p.pricelevel_id)),
            "payment" => store.Table<Payment_Api>().Of<Payment_Api>().Select(p => Hit(type, p.payment_name, null, p.payment_id)),
            _ => [],
        };
        string[] all = ["user", "customer", "article", "articlegroup", "terminaldesk", "pricelevel", "payment"];
        var groups = (req.include_types is { Count: > 0 } t ? all.Where(t.Contains) : all).Select(type =>
        {
            var found = term.Length == 0 ? [] : Hits(type).Where(h => h.entity_name?.Contains(term, StringComparison.OrdinalIgnoreCase) == true
                                                                       || h.entity_nr?.ToString(CultureInfo.InvariantCulture) == term).ToList();
            return new BoEntityGroup_Api { entity_type = type, items = found.Take(max).ToList(), has_more = found.Count > max };
        }).ToList();
        return Reply.Ok(new BoEntitySearchResult_Api { groups = groups, enabled = true });

        static BoEntityHit_Api Hit(string type, string? name, int? nr, Guid id) => new() { entity_type = type, entity_name = name, entity_nr = nr, entity_id = id };
    }
}
