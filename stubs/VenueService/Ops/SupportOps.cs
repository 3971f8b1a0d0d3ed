// Stand-in for the venue POS service (see Program.cs). Support and upkeep operations.
using System.Globalization;
using JalsaLix.ApiContracts;
using R = VenueService.Rights;

namespace VenueService;

/// <summary>
/// Support and upkeep: terminal licences (this service holds none and refuses every key), device
/// slots, update status (it holds no update package), the SQL runner, the client log, the
/// integrations' tests, and the logs of SnapScan, Uber Eats and other outside payments and
/// orders (empty unless seeded).
/// </summary>
public static class SupportOps
{
    public static void Map(OpRegistry ops)
    {
        ops.Add("GetTerminalLicense", c => Licence(c, c.Body<EntityByIdRequest_Api>().Id), R.Terminals);
        ops.Add("SetTerminalLicense", SetLicence, R.Terminals, R.Write);
        ops.Add("SaveTerminalDevConf", SaveDevConf, R.Terminals, R.Write);
        ops.Add("GetUpdateStatus", UpdateStatus, R.Debug);
        ops.Add("InstallUpdates", InstallUpdates, R.SupportSettings, R.Write);
        ops.Add("GetTillUpdate", c => Reply.Ok(new TillUpdateResponse_Api
        {
            service_version = c.Store.Venue.app_version,
            ready = false,
            reason = "This venue service holds no till package.",
        }));
        ops.Add("GetTillUpdateFile", c => Reply.Refuse(404, $"There is no till package \"{c.Body<TillUpdateFileRequest_Api>().file_name}\" here."));
        ops.Add("RunSql", SqlRunner.Run, R.Debug);
        ops.Add("PostClientLog", ClientLog);
        ops.Add("SendTraceToAzure", SendTrace, R.SupportSettings);
        ops.Add("GetOutPayments", c => Reply.Ok(OutPayments(c, c.Body<OutPaymentListRequest_Api>(), null)), R.Debug);
        ops.Add("GetSnapScanReceived", c => Reply.Ok(OutPayments(c, c.Body<OutPaymentListRequest_Api>(), "SnapScan")), R.Debug);
        ops.Add("GetOutOrder", c => EntityTables.Get<OutOrderDetail_Api>(c, c.Body<EntityByIdRequest_Api>().Id), R.Debug);
        ops.Add("GetOutPayment", c => EntityTables.Get<OutPaymentDetail_Api>(c, c.Body<EntityByIdRequest_Api>().Id), R.Debug);
        ops.Add("RunIntegrationTest", RunIntegrationTest, R.SupportSettings);
        ops.Add("SnapScanAction", SnapScanAction, R.SupportSettings, R.Write);
        ops.Add("GetUberEatsOrders", UberEatsOrders, R.Debug);
        ops.Add("UberEatsSendMenu", c => Reply.Ok(new EntityResult_Api<UberEatsAction_Api>
        {
            Item = new UberEatsAction_Api
            {
                ok = false,
                result_text = SettingsOps.Value(c.Store, "ubereats", "ubereats_enabled") == "1"
                    ? "This venue service has no connection to Uber Eats, so the menu was not sent."
                    : "Uber Eats is switched off in the support settings.",
            },
        }), R.SupportSettings, R.Write);
        ops.Add("GetUberEatsHours", c => Reply.Ok(new EntityResult_Api<UberEatsHours_Api> { Item = Wire.Copy(c.Store.UberEatsHours) }), R.SupportSettings);
        ops.Add("SetUberEatsHours", SetUberEatsHours, R.SupportSettings, R.Write);
    }

    /// <summary>A licence or device call for a terminal the venue does not have.</summary>
    private static Reply NoTerminal<T>() => Reply.Error(new EntityResult_Api<T>(), "There is no such terminal.", 404);

    private static Reply Licence(OpCall call, Guid id)
    {
        if (call.Store.Table<Terminal_Api>().Find(id) is not Terminal_Api t) return NoTerminal<TerminalLicense_Api>();
        return Reply.Ok(new EntityResult_Api<TerminalLicense_Api>
        {
            Item = new TerminalLicense_Api
            {
                terminal_id = t.terminal_id, terminal_nr = t.terminal_nr, has_license = false,
                company_name = call.Store.Venue.company_name, license_valid = false,
                license_status = "No licence set: this venue service holds no licences.",
            },
        });
    }

    /// <summary>Clearing a licence is accepted; any key is refused, since this service can verify none.</summary>
    private static Reply SetLicence(OpCall call)
    {
        var req = call.Body<TerminalLicense_Api>();
        if (call.Store.Table<Terminal_Api>().Find(req.terminal_id) is not Terminal_Api t) return NoTerminal<TerminalLicense_Api>();
        if (!string.IsNullOrWhiteSpace(req.license_base64))
        {
            call.Store.Log(call.Caller, "Licence refused", VenueStore.TerminalTitle(t));
            return Reply.Error(new EntityResult_Api<TerminalLicense_Api>(),
                DeviceLicence_Api.RefusedPrefix + " the key was not accepted: this venue service verifies no licence keys.", 403);
        }
        call.Store.Log(call.Caller, "Licence cleared", VenueStore.TerminalTitle(t));
        return Licence(call, t.terminal_id);
    }

    private static Reply SaveDevConf(OpCall call)
    {
        var req = call.Body<SaveTerminalDevConfRequest_Api>();
        if (call.Store.Table<Terminal_Api>().Find(req.cr_id) is not Terminal_Api t) return NoTerminal<TerminalDevConf_Api>();
        if (string.IsNullOrWhiteSpace(req.slot_key) || req.devconf is null)
            return Reply.Error(new EntityResult_Api<TerminalDevConf_Api>(), "Name the device slot and its settings.");
        var conf = req.devconf;
        if (conf.devconf_id == Guid.Empty) conf.devconf_id = Guid.NewGuid();
        call.Store.DevConfs[(req.cr_id, req.slot_key)] = Wire.Copy(conf);
        call.Store.Log(call.Caller, "Device settings", VenueStore.TerminalTitle(t), req.slot_key);
        return Reply.Ok(new EntityResult_Api<TerminalDevConf_Api> { Item = conf });
    }

    private static List<TerminalUpdateState_Api> UpdateStates(VenueStore store) => store.Table<Terminal_Api>().Of<Terminal_Api>()
        .Where(t => t.terminal_till_paired)
        .Select(t => new TerminalUpdateState_Api
        {
            cr_id = t.terminal_id, state = "no-package", version = t.terminal_appver, pc = t.terminal_hostname,
            text = "This venue service holds no update package.", can_install = false,
            updated_unix = t.terminal_last_login is { } seen ? (long)seen : null,
        }).ToList();

    private static Reply UpdateStatus(OpCall call)
    {
        var store = call.Store;
        return Reply.Ok(new EntityResult_Api<UpdateStatus_Api>
        {
            Item = new UpdateStatus_Api
            {
                enabled = SettingsOps.Value(store, "maintenance", "autoupdate_enabled") == "1",
                checkins_enabled = SettingsOps.Value(store, "maintenance", "desktop_checkins") == "1",
                service_pc = Environment.MachineName,
                service_version = store.Venue.app_version,
                target_version = store.Venue.app_version,
                service = new TerminalUpdateState_Api { state = "up-to-date", version = store.Venue.app_version, pc = Environment.MachineName,
                    text = "No update package is held, so there is nothing to install." },
                terminals = UpdateStates(store),
            },
        });
    }

    private static Reply InstallUpdates(OpCall call)
    {
        var req = call.Body<InstallUpdatesRequest_Api>();
        var terminals = call.Store.Table<Terminal_Api>();
        // No registers named is the whole fleet: every active till PC.
        var lines = (req.cr_ids ?? [.. call.Store.Tills.Select(t => t.terminal_id)]).Select(id => terminals.Find(id) as Terminal_Api is { } t
            ? new InstallUpdateLine_Api { pc = t.terminal_hostname, registers = VenueStore.TerminalTitle(t), cr_ids = [id],
                result = InstallUpdateResults.Unavailable, text = "This venue service holds no update package." }
            : new InstallUpdateLine_Api { cr_ids = [id], result = InstallUpdateResults.Skipped, text = "There is no such terminal." }).ToList();
        return Reply.Ok(new EntityResult_Api<InstallUpdatesResult_Api>
        {
            Item = new InstallUpdatesResult_Api { version = call.Store.Venue.app_version, lines = lines },
        });
    }

    /// <summary>
    /// Packs the trace logs this service holds (the client log lines it was sent) and keeps the
    /// pack in memory in place of the cloud storage; this service is the one machine they come from.
    /// </summary>
    private static Reply SendTrace(OpCall call)
    {
        var req = call.Body<TracePackRequest_Api>();
        var lines = call.Store.ClientLog.Select(l => $"{DateTimeOffset.FromUnixTimeMilliseconds(l.at_unix_ms):u} {l.level} {l.text}").ToList();
        call.Store.TracePacks.Add(new TraceFile_Api
        {
            file_name = $"trace-{DateTime.UtcNow:yyyyMMdd-HHmmss}{(req.all_pos ? "-allpos" : "")}.log",
            content_base64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(string.Join('\n', lines))),
        });
        return Reply.Ok(new EntityResult_Api<TraceSendResult_Api>
        {
            Item = new TraceSendResult_Api { lines = [$"Packed {lines.Count} log lines of this service.", "Logs expected from 1 machine."] },
        });
    }

    private static Reply ClientLog(OpCall call)
    {
        var req = call.Body<ClientLogRequest_Api>();
        var lines = call.Store.ClientLog;
        lines.AddRange(req.lines ?? []);
        if (lines.Count > 5000) lines.RemoveRange(0, lines.Count - 5000);
        return Reply.Ok(new BaseApiResponse($"{req.lines?.Count ?? 0} lines kept.", null));
    }

    /// <summary>
    /// The outside payments log, filtered as the request asks; <paramref name="type"/> keeps one kind.
    /// The log keeps each message whole (OutPaymentDetail_Api); a list row leaves the raw body out.
    /// </summary>
    private static PagedResult_Api<OutPayment_Api> OutPayments(OpCall call, OutPaymentListRequest_Api q, string? type)
    {
        var zone = call.Store.VenueZone();
        bool Within(OutPayment_Api p)
        {
            if (p.out_created is not { } at) return q.FromDate is null && q.ToDate is null;
            var local = TimeZoneInfo.ConvertTime(DateTimeOffset.FromUnixTimeSeconds((long)at), zone).DateTime;
            if (q.FromDate is { } from && local.Date < from.Date) return false;
            if (q.ToDate is { } to && local.Date > to.Date) return false;
            var tod = local.TimeOfDay;
            if (TimeSpan.TryParse(q.FromTime, CultureInfo.InvariantCulture, out var ft) && tod < ft) return false;
            return !TimeSpan.TryParse(q.ToTime, CultureInfo.InvariantCulture, out var tt) || tod <= tt;
        }
        var rows = EntityTables.Rows<OutPaymentDetail_Api>(call, where: p =>
            (type is null || string.Equals(p.out_type_name, type, StringComparison.OrdinalIgnoreCase))
            && (!q.ErrorsOnly || p.out_is_error)
            && (q.FromEodNr is null || p.out_eod_nr >= q.FromEodNr) && (q.ToEodNr is null || p.out_eod_nr <= q.ToEodNr)
            && (q.SearchGuid is null || p.out_id == q.SearchGuid || p.out_receipt_id == q.SearchGuid)
            && Within(p));
        var page = Listing.Page(rows.Select(OutPayment_Api (p) => p), q.SearchText, q.SortBy ?? OutPayment_Api.SortFields.out_created,
            q.SortBy is null || q.SortDesc, q.PageIndex, q.PageSize);
        page.TimeFiltersApplied = true; // Within above applies the time of day
        return page;
    }

    private static Reply SnapScanAction(OpCall call)
    {
        var req = call.Body<SnapScanActionRequest_Api>();
        var ok = (bool done, string text) => Reply.Ok(new EntityResult_Api<SnapScanAction_Api> { Item = new SnapScanAction_Api { ok = done, result_text = text } });
        // The diagnostics page asks SnapScan's own server, which this service has no connection to.
        if (req.action == "get_one" && string.IsNullOrWhiteSpace(req.id)) return ok(false, "Give the SnapScan payment id to fetch.");
        if (req.action is "get_all" or "get_one") return ok(false, "This venue service has no connection to SnapScan, so it can't fetch payments from it.");
        var payment = Guid.TryParse(req.id, out var id) ? call.Store.Table<OutPaymentDetail_Api>().Find(id) as OutPaymentDetail_Api : null;
        if (payment is null) return ok(false, $"There is no SnapScan payment {req.id}.");
        switch (req.action)
        {
            case SnapScanActions.Park:
                payment.out_status_name = SnapScanPosStates.Parked;
                call.Store.Log(call.Caller, "SnapScan park", req.id);
                return ok(true, "The payment is parked.");
            case SnapScanActions.Apply or SnapScanActions.Import:
                return ok(false, "This venue service holds no orders to apply a SnapScan payment to.");
            default:
                return ok(false, $"\"{req.action}\" is not a SnapScan action.");
        }
    }

    /// <summary>The integrations this service has settings for, each with its tests: id and what it checks.</summary>
    private static readonly Dictionary<string, (string Group, string[] Keys)> Integrations = new(StringComparer.OrdinalIgnoreCase)
    {
        ["SnapScan"] = ("snapscan", ["snapscan_merchant_id", "snapscan_api_key"]),
        ["Zapper"] = ("zapper", ["zapper_merchant_id", "zapper_site_id"]),
        ["UberEats"] = ("ubereats", ["ubereats_store_id", "ubereats_client_id"]),
    };

    private static readonly (string Id, string Text)[] IntegrationTests =
    [
        ("settings", "the integration is switched on and its keys are filled in"),
        ("ping", "the integration's server answers"),
    ];

    /// <summary>
    /// One test of an integration, or with neither named the list of tests. The settings test
    /// checks the support settings; the ping test needs the outside server, which this venue
    /// service has no connection to, so it fails with that reason once the settings pass.
    /// </summary>
    private static Reply RunIntegrationTest(OpCall call)
    {
        var req = call.Body<IntegrationTestRequest_Api>();
        IntegrationTest_Api Result(bool ok, string text) => new() { ok = ok, result_text = text };
        if (string.IsNullOrWhiteSpace(req.integration) && string.IsNullOrWhiteSpace(req.test_id))
            return Reply.Ok(new EntityResult_Api<IntegrationTest_Api>
            {
                Item = Result(true, string.Join("\n", Integrations.Keys.SelectMany(i => IntegrationTests.Select(t => $"{i} {t.Id}: {t.Text}")))),
            });
        if (req.integration is null || !Integrations.TryGetValue(req.integration, out var integration))
            return Reply.Error(new EntityResult_Api<IntegrationTest_Api>(), $"This venue service has no {req.integration} integration.", 404);
        var test = req.test_id?.Trim();
        if (!IntegrationTests.Any(t => string.Equals(t.Id, test, StringComparison.OrdinalIgnoreCase)))
            return Reply.Error(new EntityResult_Api<IntegrationTest_Api>(),
                $"{req.integration} has no test \"{test}\": the tests are {string.Join(", ", IntegrationTests.Select(t => t.Id))}.", 404);
        var store = call.Store;
        var group = store.Settings.First(g => g.settings_group == integration.Group);
        string? Problem()
        {
            if (group.master is { } master && SettingsOps.Value(store, group.settings_group, master) != "1")
                return $"{req.integration} is switched off in the support settings.";
            var missing = integration.Keys.Where(k => string.IsNullOrWhiteSpace(SettingsOps.Value(store, group.settings_group, k)))
                .Select(k => group.items.First(s => s.setting_name == k).setting_label).ToList();
            return missing.Count > 0 ? $"Not filled in: {string.Join(", ", missing)}." : null;
        }
        var problem = Problem();
        store.Log(call.Caller, "Integration test", $"{req.integration} {test}", problem ?? "settings pass");
        if (problem is not null) return Reply.Ok(new EntityResult_Api<IntegrationTest_Api> { Item = Result(false, problem) });
        return Reply.Ok(new EntityResult_Api<IntegrationTest_Api>
        {
            Item = string.Equals(test, "settings", StringComparison.OrdinalIgnoreCase)
                ? Result(true, $"{req.integration} is switched on and every key is filled in.")
                : Result(false, $"The settings pass, but this venue service has no connection to {req.integration}'s server, so it could not be reached."),
        });
    }

    private static Reply UberEatsOrders(OpCall call)
    {
        var q = call.Body<UberEatsOrdersRequest_Api>();
        // Dates (default today) and the time-of-day window narrow the list; an Uber id finds its order whatever the dates.
        var from = string.IsNullOrEmpty(q.from_date) ? DateTime.Now.ToString("yyyy-MM-dd") : q.from_date;
        var to = string.IsNullOrEmpty(q.to_date) ? from : q.to_date;
        bool InWindow(string? at) => at is { Length: >= 16 } && string.CompareOrdinal(at[..10], from) >= 0 && string.CompareOrdinal(at[..10], to) <= 0
            && (string.IsNullOrEmpty(q.from_time) || string.CompareOrdinal(at[11..16], q.from_time) >= 0)
            && (string.IsNullOrEmpty(q.to_time) || string.CompareOrdinal(at[11..16], q.to_time) <= 0);
        var rows = EntityTables.Rows<UberEatsOrderRow_Api>(call, where: r =>
            (!q.problems_only || r.is_problem)
            && (string.IsNullOrEmpty(q.order_id) ? InWindow(r.placed_at_text) : r.uber_order_id == q.order_id)
            && (string.IsNullOrEmpty(q.order_number) || r.order_number == q.order_number)).ToList();
        if (q.max_rows > 0) rows = rows.Take(q.max_rows).ToList();
        return Reply.Ok(new UberEatsOrdersResponse_Api
        {
            ubereats_enabled = SettingsOps.Value(call.Store, "ubereats", "ubereats_enabled") == "1",
            store_id = SettingsOps.Value(call.Store, "ubereats", "ubereats_store_id"),
            rows = rows,
            time_eod_filters_applied = !string.IsNullOrEmpty(q.from_time) || !string.IsNullOrEmpty(q.to_time),
            summary = new UberEatsOrdersSummary_Api
            {
                total = rows.Count,
                landed = rows.Count(r => r.order_id != Guid.Empty),
                not_acknowledged = rows.Count(r => !r.acknowledged),
                problems = rows.Count(r => r.is_problem),
            },
        });
    }

    /// <summary>Opening hours per day, each period "HH:mm"–"HH:mm" with its start before its end.</summary>
    private static Reply SetUberEatsHours(OpCall call)
    {
        var hours = call.Body<UberEatsHours_Api>();
        foreach (var day in hours.days ?? [])
            foreach (var p in day.periods ?? [])
                if (!TimeSpan.TryParseExact(p.start_time, @"hh\:mm", CultureInfo.InvariantCulture, out var s)
                    || !TimeSpan.TryParseExact(p.end_time, @"hh\:mm", CultureInfo.InvariantCulture, out var e) || e <= s)
                    return Reply.Error(new EntityResult_Api<UberEatsHours_Api>(), $"{day.day_label ?? day.day_of_week}: {p.start_time}–{p.end_time} is not a period.");
        call.Store.UberEatsHours = Wire.Copy(hours);
        call.Store.Log(call.Caller, "Uber Eats hours");
        return Reply.Ok(new EntityResult_Api<UberEatsHours_Api> { Item = hours });
    }
}
