// Stand-in for the venue POS service (see Program.cs). Sign-ins, tokens and rights of the stand-in.
using JalsaLix.ApiContracts;

namespace VenueService;

public sealed partial class VenueStore
{
    /// <summary>A profile's place in the order of seniority: its display weight, lowest first. No profile ranks last.</summary>
    public int Rank(Guid? profileId) => ProfileOf(profileId)?.secprofile_display_weight ?? int.MaxValue;

    public VenueUser? UserOf(Caller caller) => caller.Kind == CallerKind.Terminal ? null
        : Users.FirstOrDefault(u => u.user_id == caller.UserId && u.is_active);

    /// <summary>
    /// Whether <paramref name="caller"/> has the right <paramref name="key"/>: a terminal on its own
    /// only takes orders; a person has it when the permission names no profile, or one their own
    /// profile is at least as senior as.
    /// </summary>
    public bool Granted(Caller caller, string key)
    {
        if (caller.Kind == CallerKind.Terminal) return Rights.TerminalKeys.Contains(key);
        return UserOf(caller) is { } user && Granted(user, key);
    }

    public bool Granted(VenueUser user, string key)
    {
        var perm = Permissions.FirstOrDefault(p => p.key == key);
        if (perm is null) return false;
        return perm.secprofile_id is null || Rank(user.secprofile_id) <= Rank(perm.secprofile_id);
    }

    /// <summary>The person a PIN belongs to, among active people.</summary>
    public VenueUser? UserByPin(string? pin)
        => string.IsNullOrWhiteSpace(pin) ? null : Users.FirstOrDefault(u => u.is_active && Secrets.SameText(u.pin, pin.Trim()));

    /// <summary>The caller a bearer token stands for; an expired token ends its sign-in and counts as none.</summary>
    public Caller? CallerOf(string? token, out bool expired)
    {
        expired = false;
        if (string.IsNullOrEmpty(token) || !Tokens.TryGetValue(token, out var caller)) return null;
        if (!caller.Expired) return caller;
        expired = true;
        Tokens.Remove(token);
        if (!Tokens.Values.Any(t => t.SessionId == caller.SessionId)) FinishSession(caller.SessionId);
        return null;
    }

    /// <summary>
    /// Starts a sign-in: a new token for <paramref name="minutes"/>, a login session row (the login
    /// history), and the first line of its audit log.
    /// </summary>
    public Caller SignIn(CallerKind kind, Guid userId, string userName, int? userNr, Guid? crId, int minutes,
        HttpContext http, string? appVersion = null, string? screen = null, string? token = null, long? expiresUnix = null)
    {
        var caller = new Caller
        {
            Token = token ?? Secrets.NewToken(), Kind = kind, UserId = userId, UserName = userName, UserNr = userNr,
            SessionId = Guid.NewGuid(), CrId = crId, Screen = screen, ExpiresUnix = expiresUnix ?? Wire.NowUnix + minutes * 60L,
        };
        Tokens[caller.Token] = caller;
        var terminal = crId is { } cr ? Table<Terminal_Api>().Find(cr) as Terminal_Api : null;
        var user = Users.FirstOrDefault(u => u.user_id == userId);
        var now = (ulong)Wire.NowUnix;
        Sessions.Add((new Session_Api
        {
            session_id = caller.SessionId,
            session_user_name = userName,
            session_status = SessionStatusT.Started,
            session_status_name = "Started",
            session_type = SessionTypeT.Login,
            session_type_name = "Login",
            session_created = now,
            session_ping = now,
            session_cash_register_nr = terminal?.terminal_nr,
            session_hostname = terminal?.terminal_hostname,
            session_hostip = http.Connection.RemoteIpAddress?.ToString(),
            session_appver = appVersion,
            session_user_secprofile_name = ProfileOf(user?.secprofile_id)?.secprofile_name,
        }, userId));
        Log(caller, screen is null ? "Sign in" : "Screen entry", kind.ToString(), screen);
        return caller;
    }

    /// <summary>A new token for the same sign-in, good for another <paramref name="minutes"/>.</summary>
    public Caller Renew(Caller caller, int minutes)
    {
        var renewed = new Caller
        {
            Token = Secrets.NewToken(), Kind = caller.Kind, UserId = caller.UserId, UserName = caller.UserName,
            UserNr = caller.UserNr, SessionId = caller.SessionId, CrId = caller.CrId, Screen = caller.Screen,
            ExpiresUnix = Wire.NowUnix + minutes * 60L,
        };
        Tokens[renewed.Token] = renewed;
        var s = Sessions.FirstOrDefault(x => x.Row.session_id == caller.SessionId).Row;
        if (s is not null) s.session_ping = (ulong)Wire.NowUnix;
        Log(caller, "Renew sign-in");
        return renewed;
    }

    /// <summary>Ends every sign-in made by or at terminal <paramref name="crId"/> (it was unpaired).</summary>
    public void SignOutTerminal(Guid crId)
    {
        foreach (var t in Tokens.Values.Where(t => t.CrId == crId || (t.Kind == CallerKind.Terminal && t.UserId == crId)).ToList())
        {
            Tokens.Remove(t.Token);
            FinishSession(t.SessionId);
        }
    }

    private void FinishSession(Guid sessionId)
    {
        var s = Sessions.FirstOrDefault(x => x.Row.session_id == sessionId).Row;
        if (s is null || s.session_finished is not null) return;
        s.session_finished = (ulong)Wire.NowUnix;
        s.session_status = 1;
        s.session_status_name = "Finished";
    }

    /// <summary>
    /// The sign-in answer: the token, who it is, every right as the flag the client reads, and the
    /// venue's clock. A terminal's device licence is always refused (this service holds none), so
    /// the device runs in demo mode.
    /// </summary>
    public LoginResponse_Api LoginAnswer(Caller caller)
    {
        var user = UserOf(caller);
        var terminal = caller.CrId is { } cr ? Table<Terminal_Api>().Find(cr) as Terminal_Api : null;
        var zone = VenueZone();
        var answer = new LoginResponse_Api
        {
            UserId = caller.UserId,
            UserName = caller.UserName,
            UserNr = caller.UserNr,
            Level = user is null ? 0 : Table<SecProfile_Api>().Of<SecProfile_Api>().Count(p => p.secprofile_display_weight > Rank(user.secprofile_id)),
            Token = caller.Token,
            TokenExpiryUnix = caller.ExpiresUnix,
            OperatorLoginMode = Venue.operator_login_mode,
            OperatorIdleLogoutSec = Venue.operator_idle_logout_sec,
            RemoteAuthEnabled = true,
            PosNeedsPairedDevice = true,
            TillSessionId = caller.SessionId,
            VenueTimeZoneId = zone.Id,
            VenueUtcOffsetMin = (int)zone.GetUtcOffset(DateTime.UtcNow).TotalMinutes,
            StartDeskIds = [],
        };
        foreach (var (key, flag) in Rights.LoginFlags)
            typeof(LoginResponse_Api).GetProperty(flag)!.SetValue(answer, Granted(caller, key));
        if (caller.Kind == CallerKind.Terminal && terminal is not null)
        {
            answer.TerminalCrType = terminal.terminal_type;
            answer.LanOnly = terminal.terminal_lan_only_mode is > 0;
            answer.DeviceLicence = RefusedLicence(TerminalTitle(terminal));
            answer.Demo = true;
        }
        return answer;
    }

    public TimeZoneInfo VenueZone()
    {
        try { return TimeZoneInfo.FindSystemTimeZoneById(Venue.time_zone_id); }
        catch (TimeZoneNotFoundException) { return TimeZoneInfo.Utc; }
    }

    /// <summary>The verdict on any device's own licence: this service holds no licences, so it refuses them all.</summary>
    public static DeviceLicence_Api RefusedLicence(string title) => new()
    {
        state = "missing",
        title = title,
        text = DeviceLicence_Api.RefusedPrefix + " this venue service holds no device licences, so " + title + " runs in demo mode.",
        refused = true,
    };

    public static string TerminalTitle(Terminal_Api t) => (t.terminal_type switch
    {
        10 => "KDS #",
        20 => "ODS #",
        30 => "Tablet #",
        _ => "POS #",
    }) + t.terminal_nr;
}
