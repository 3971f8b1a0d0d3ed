// Stand-in for the venue POS service (see Program.cs). Sign-in, pairing and session operations.
using System.Globalization;
using System.Runtime.InteropServices;
using JalsaLix.ApiContracts;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using static JalsaLix.ApiContracts.MobileReports;

namespace VenueService;

/// <summary>
/// Who may call: Hello, people signing in (PIN or user name and password), terminals signing in
/// with the secret they got when paired, token renewal, screen passes, pairing and unpairing, and
/// the login history with what each sign-in did.
/// </summary>
public static class AuthOps
{
    public static void Map(OpRegistry ops)
    {
        ops.AddOpen("Login", Login);
        ops.AddOpen("PinLogin", PinLogin);
        ops.AddOpen("TerminalLogin", TerminalLogin);
        ops.AddOpen("PairTill", PairTill);
        ops.Add("RenewOperatorToken", Renew);
        ops.Add("AuthorizeScreenEntry", ScreenEntry);
        ops.Add("CreateTillPairingCode", CreatePairingCode, Rights.StoreSettings);
        ops.Add("UnpairTill", UnpairTill);
        ops.Add("UnpairTabletSelf", UnpairTabletSelf);
        ops.Add("GetLanInfo", LanInfo);
        ops.Add("GetLoginHistory", LoginHistory, Rights.AuditTrail);
        ops.Add("GetSessionAuditLogs", SessionAuditLogs, Rights.AuditTrail);
        ops.Add("GetSecLogChildren", SecLogChildren, Rights.AuditTrail);
    }

    public static Hello_Api Hello(VenueStore store)
    {
        lock (store.Gate)
        {
            var now = TimeZoneInfo.ConvertTime(DateTimeOffset.UtcNow, store.VenueZone());
            return new Hello_Api
            {
                app_name = store.Venue.app_name,
                app_version = store.Venue.app_version,
                app_current_date_string = now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                app_current_date = (ulong)now.ToUnixTimeSeconds(),
                company_name = store.Venue.company_name,
                autoupdate_enabled = SettingsOps.Value(store, "maintenance", "autoupdate_enabled") == "1",
                autoupdate_groupname = SettingsOps.Value(store, "maintenance", "autoupdate_groupname"),
                db_isconnected = true,
                db_connection_status = "in memory",
                locale_symbol = store.Venue.locale_symbol,
                os_machinename = Environment.MachineName,
                os_version = RuntimeInformation.OSDescription,
                can_pair_tablet = true,
                can_pair_any = true,
                can_pair_any_windows = true,
                can_pair_any_ios = true,
            };
        }
    }

    private static Reply Login(OpCall call)
    {
        var req = call.Body<LoginRequest_Api>();
        if (!string.IsNullOrEmpty(req.DirectoryToken))
            return call.Store.DirectoryCaller(req.DirectoryToken, call.Http) is { } directory
                ? Reply.Ok(call.Store.LoginAnswer(directory))
                : Reply.Refuse(401, "The Directory's sign-in for this site was not accepted: sign in with a user name and password or a PIN.");
        var user = call.Store.Users.FirstOrDefault(u => u.is_active && u.username is not null
            && string.Equals(u.username, req.Username?.Trim(), StringComparison.OrdinalIgnoreCase)
            && Secrets.SameText(u.password, req.Password));
        return user is null ? Reply.Refuse(401, "Wrong user name or password.") : SignInPerson(call, user);
    }

    private static Reply PinLogin(OpCall call)
    {
        var user = call.Store.UserByPin(call.Body<PinLoginRequest_Api>().Pin);
        return user is null ? Reply.Refuse(401, "Wrong PIN.") : SignInPerson(call, user);
    }

    /// <summary>A person's sign-in; at a terminal (its token presented) the session is that terminal's.</summary>
    private static Reply SignInPerson(OpCall call, VenueUser user)
    {
        var at = call.Caller?.Kind == CallerKind.Terminal ? call.Caller.UserId : call.Caller?.CrId;
        var caller = call.Store.SignIn(CallerKind.Operator, user.user_id, user.user_name, user.user_nr, at,
            call.Store.Venue.operator_token_minutes, call.Http);
        return Reply.Ok(call.Store.LoginAnswer(caller));
    }

    private static Reply TerminalLogin(OpCall call)
    {
        var req = call.Body<TerminalLoginRequest_Api>();
        var store = call.Store;
        if (store.Table<Terminal_Api>().Find(req.CrId) is not Terminal_Api t
            || !store.TerminalSecrets.TryGetValue(req.CrId, out var hash)
            || string.IsNullOrEmpty(req.Secret) || !Secrets.SameText(hash, Secrets.Hash(req.Secret)))
            return Reply.Refuse(401, "Invalid terminal id or secret.");
        if (!t.terminal_is_active) return Reply.Refuse(403, $"{VenueStore.TerminalTitle(t)} is switched off in the back office.");
        t.terminal_last_login = (ulong)Wire.NowUnix;
        if (!string.IsNullOrEmpty(req.app_version)) t.terminal_appver = req.app_version;
        var caller = store.SignIn(CallerKind.Terminal, t.terminal_id, VenueStore.TerminalTitle(t), t.terminal_nr, t.terminal_id,
            store.Venue.terminal_token_minutes, call.Http, req.app_version);
        return Reply.Ok(store.LoginAnswer(caller));
    }

    private static Reply Renew(OpCall call)
    {
        var minutes = call.Caller!.Kind == CallerKind.Terminal ? call.Store.Venue.terminal_token_minutes : call.Store.Venue.operator_token_minutes;
        var renewed = call.Store.Renew(call.Caller, minutes);
        return Reply.Ok(new OperatorTokenRenew_Api { token = renewed.Token, token_expiry_unix = renewed.ExpiresUnix });
    }

    /// <summary>
    /// A pass into the back office or the kitchen screens. A person already signed in with the
    /// right walks in; otherwise a PIN of someone with the right lets them in, or a manager
    /// approves a remote request (AUTH_PENDING until answered, then the request id is sent back).
    /// </summary>
    private static Reply ScreenEntry(OpCall call)
    {
        var req = call.Body<ScreenEntryRequest_Api>();
        var store = call.Store;
        var answer = new ScreenEntryResponse_Api();
        if (!ScreenEntryScreens.IsKnown(req.screen))
        {
            answer.code = ScreenEntryResponse_Api.Forbidden;
            return Reply.Error(answer, $"There is no screen \"{req.screen}\".");
        }
        var pass = ScreenEntryScreens.PassOf(req.screen);
        var right = pass == ScreenEntryScreens.BackOffice ? Rights.BackOffice : Rights.Kds;
        VenueUser? by;
        if (string.IsNullOrWhiteSpace(req.override_pin))
        {
            if (req.request_remote_auth || req.auth_request_id is not null)
            {
                // A manager approves from afar: the pass then belongs to them, as a PIN's would.
                var need = new Need(right, pass == ScreenEntryScreens.BackOffice ? "open the back office" : "open the kitchen screens");
                var a = ApprovalOps.Check(call, need, null, req.request_remote_auth, req.auth_request_id, $"screen:{pass}:{call.Caller!.SessionId}");
                if (a.Verdict == Verdict.Pending)
                {
                    answer.code = ScreenEntryResponse_Api.AuthPending;
                    answer.auth_request_id = a.Request!.Id;
                    answer.auth_expires_in_sec = a.Request.ExpiresIn;
                    return Reply.Error(answer, a.Message, 401);
                }
                if (!a.Ok)
                {
                    answer.code = ScreenEntryResponse_Api.Forbidden;
                    return Reply.Error(answer, a.Message, 403);
                }
                return Pass(call, req, answer, a.By ?? store.UserOf(call.Caller)!, pass, a.By?.user_name);
            }
            by = store.UserOf(call.Caller!);
            if (by is null || !store.Granted(by, right))
            {
                answer.code = ScreenEntryResponse_Api.PinRequired;
                return Reply.Error(answer, "Enter the PIN of someone who may open this screen.", 401);
            }
        }
        else
        {
            by = store.UserByPin(req.override_pin);
            if (by is null)
            {
                answer.code = ScreenEntryResponse_Api.PinWrong;
                return Reply.Error(answer, "Wrong PIN.", 401);
            }
            if (!store.Granted(by, right))
            {
                answer.code = ScreenEntryResponse_Api.Forbidden;
                return Reply.Error(answer, $"{by.user_name} may not open this screen.", 403);
            }
        }
        return Pass(call, req, answer, by, pass, string.IsNullOrWhiteSpace(req.override_pin) ? null : by.user_name);
    }

    private static Reply Pass(OpCall call, ScreenEntryRequest_Api req, ScreenEntryResponse_Api answer, VenueUser by, string pass, string? approvedBy)
    {
        var crId = call.Caller!.Kind == CallerKind.Terminal ? call.Caller.UserId : call.Caller.CrId;
        var granted = call.Store.SignIn(CallerKind.Pass, by.user_id, by.user_name, by.user_nr, crId,
            call.Store.Venue.operator_token_minutes, call.Http, screen: pass);
        answer.token = granted.Token;
        answer.token_expiry_unix = granted.ExpiresUnix;
        answer.approved_by = approvedBy;
        return Reply.Ok(answer);
    }

    /// <summary>
    /// A six-digit code a device can spend once to become terminal cr_id. The licence that comes
    /// with it is refused, as every device licence is here; that does not stop the pairing.
    /// </summary>
    private static Reply CreatePairingCode(OpCall call)
    {
        var req = call.Body<TillPairingCodeRequest_Api>();
        var store = call.Store;
        if (store.Table<Terminal_Api>().Find(req.cr_id) is not Terminal_Api t)
            return Reply.Error(new TillPairingCodeResponse_Api(), "There is no such terminal.", 404);
        if (!t.terminal_is_active)
            return Reply.Error(new TillPairingCodeResponse_Api(), $"{VenueStore.TerminalTitle(t)} is switched off: switch it on first.");
        store.PairingCodes.RemoveAll(c => c.CrId == t.terminal_id || c.ExpiresUnix <= Wire.NowUnix);
        string code;
        do code = Random.Shared.Next(0, 1_000_000).ToString("D6", CultureInfo.InvariantCulture);
        while (store.PairingCodes.Any(c => c.Code == code));
        var expires = Wire.NowUnix + store.Venue.pairing_code_minutes * 60L;
        store.PairingCodes.Add(new PairingCode(code, t.terminal_id, expires));
        store.Log(call.Caller, "Pairing code", VenueStore.TerminalTitle(t));
        return Reply.Ok(new TillPairingCodeResponse_Api
        {
            code = code,
            expires_unix = expires,
            cr_nr = t.terminal_nr,
            cr_title = VenueStore.TerminalTitle(t),
            service_machine = Environment.MachineName,
            licence = VenueStore.RefusedLicence(VenueStore.TerminalTitle(t)),
        });
    }

    /// <summary>Spends a pairing code: the device's secret becomes the terminal's, and any earlier device of it is signed out.</summary>
    private static Reply PairTill(OpCall call)
    {
        var req = call.Body<TillPairRequest_Api>();
        var store = call.Store;
        var code = req.code?.Trim();
        var found = store.PairingCodes.FirstOrDefault(c => c.Code == code && c.ExpiresUnix > Wire.NowUnix);
        if (found is null) return Reply.Refuse(400, "This pairing code is unknown or has expired: make a new one in the back office.");
        if (string.IsNullOrWhiteSpace(req.secret) || req.secret.Length < 32)
            return Reply.Refuse(400, "The device sent no usable secret.");
        if (store.Table<Terminal_Api>().Find(found.CrId) is not Terminal_Api t)
            return Reply.Refuse(400, "The terminal this code was made for has been deleted.");
        store.PairingCodes.Remove(found);
        store.SignOutTerminal(t.terminal_id);
        store.TerminalSecrets[t.terminal_id] = Secrets.Hash(req.secret);
        t.terminal_till_paired = true;
        t.terminal_hostname = req.host_name;
        t.terminal_hostip = call.Http.Connection.RemoteIpAddress?.ToString();
        t.terminal_appver = req.app_version;
        t.terminal_till_platform = req.platform;
        return Reply.Ok(new TillPairResponse_Api
        {
            cr_id = t.terminal_id,
            cr_nr = t.terminal_nr,
            cr_title = VenueStore.TerminalTitle(t),
            company_name = store.Venue.company_name,
            cr_type = t.terminal_type,
        });
    }

    /// <summary>Releases a terminal's device: the terminal itself, or someone with the terminals right.</summary>
    private static Reply UnpairTill(OpCall call)
    {
        var req = call.Body<TillUnpairRequest_Api>();
        var self = call.Caller!.Kind == CallerKind.Terminal && call.Caller.UserId == req.cr_id;
        if (!self && !call.Store.Granted(call.Caller, Rights.Terminals))
            return Reply.Refuse(403, "Only the terminal itself or someone with the POS Terminals right may unpair it.");
        return Unpair(call, req.cr_id);
    }

    /// <summary>A tablet releases itself, with a manager's PIN.</summary>
    private static Reply UnpairTabletSelf(OpCall call)
    {
        var req = call.Body<TillUnpairRequest_Api>();
        if (call.Caller!.Kind != CallerKind.Terminal || call.Caller.UserId != req.cr_id)
            return Reply.Refuse(403, "Only the tablet itself can release itself this way.");
        var manager = call.Store.UserByPin(req.override_pin);
        if (manager is null || !call.Store.Granted(manager, Rights.Terminals))
            return Reply.Error(new BaseApiResponse(), manager is null ? "Wrong PIN." : $"{manager.user_name} may not unpair terminals.", 403);
        return Unpair(call, req.cr_id);
    }

    private static Reply Unpair(OpCall call, Guid crId)
    {
        if (call.Store.Table<Terminal_Api>().Find(crId) is not Terminal_Api t)
            return Reply.Error(new BaseApiResponse(), "There is no such terminal.", 404);
        call.Store.Log(call.Caller, "Unpair", VenueStore.TerminalTitle(t));
        call.Store.TerminalSecrets.Remove(crId);
        t.terminal_till_paired = false;
        call.Store.SignOutTerminal(crId);
        return Reply.Ok(new BaseApiResponse($"{VenueStore.TerminalTitle(t)} is unpaired.", null));
    }

    /// <summary>Where this service listens, for pairing links.</summary>
    private static Reply LanInfo(OpCall call)
    {
        var uris = call.Http.RequestServices.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()?.Addresses
            .Select(a => Uri.TryCreate(a.Replace("*", "0.0.0.0").Replace("+", "0.0.0.0"), UriKind.Absolute, out var u) ? u : null)
            .OfType<Uri>().ToList() ?? [];
        return Reply.Ok(new LanInfoResponse_Api
        {
            host_name = Environment.MachineName,
            host_ips = uris.Select(u => u.Host).Distinct().ToList(),
            api_port = uris.FirstOrDefault()?.Port ?? call.Http.Connection.LocalPort,
            api_path = call.Http.Request.PathBase.HasValue ? call.Http.Request.PathBase.Value
                : "/" + call.Http.Request.Path.Value!.Trim('/').Split('/')[0],
        });
    }

    private static Reply LoginHistory(OpCall call)
    {
        var req = call.Body<SessionListRequest_Api>();
        // Venue dates as the receipts and clock-ins read them: a "to" at midnight counts its whole day.
        var (from, to) = OrderListOps.Range(call.Store, req.FromDate, req.ToDate);
        var rows = call.Store.Sessions
            .Where(s => req.UserId is null || s.UserId == req.UserId)
            .Select(s => s.Row)
            .Where(s => (from is null || s.session_created >= from) && (to is null || s.session_created <= to)
                        && (req.Status is null || s.session_status == req.Status)
                        && (req.CashRegisterNr is null || s.session_cash_register_nr == req.CashRegisterNr))
            .Select(Wire.Copy);
        var sortBy = string.IsNullOrEmpty(req.SortBy) ? Session_Api.SortFields.session_created : req.SortBy;
        var sortDesc = string.IsNullOrEmpty(req.SortBy) || req.SortDesc;
        return Reply.Ok(Listing.Page(rows, null, sortBy, sortDesc, req.PageIndex, req.PageSize));
    }

    private static Reply SessionAuditLogs(OpCall call)
    {
        var req = call.Body<SessionAuditLogsRequest_Api>();
        var log = call.Store.SessionLogs.TryGetValue(req.session_id, out var l) ? l : [];
        return Reply.Ok(Listing.Page(log.Select(Wire.Copy), null, nameof(SessionAuditLog_Api.idx), false, req.PageIndex, req.PageSize));
    }

    /// <summary>A log line's own sub-lines: this service writes none, so the list is empty.</summary>
    private static Reply SecLogChildren(OpCall call) => Reply.Ok(new SecLogChildrenResponse_Api());
}
