// Stand-in for the venue POS service (see Program.cs). The stand-in's in-memory state and its seed.
using System.Text.Json;
using JalsaLix.ApiContracts;

namespace VenueService;

/// <summary>
/// Everything the stand-in knows, in memory: the venue, its people, their sign-ins, and one table
/// per DTO type for the back office (rows keyed by their <c>*_id</c>). It starts from the seed file
/// and changes only through the service's own calls. Every call runs under <see cref="Gate"/>.
/// Orders, trading days, cash-ups, print jobs and approvals are kept in the other parts of this class.
/// </summary>
public sealed partial class VenueStore
{
    public object Gate { get; } = new();
    public VenueInfo Venue { get; private set; } = new();
    public List<VenueUser> Users { get; } = [];
    public Dictionary<string, Caller> Tokens { get; } = new(StringComparer.Ordinal);
    /// <summary>Every sign-in, with the person it belongs to.</summary>
    public List<(Session_Api Row, Guid UserId)> Sessions { get; } = [];
    /// <summary>What each sign-in did, newest last.</summary>
    public Dictionary<Guid, List<SessionAuditLog_Api>> SessionLogs { get; } = new();
    public List<PermissionDef> Permissions { get; private set; } = [];
    public List<Function_Api> Functions { get; private set; } = [];
    public List<AdminNavCategory_Api> Navigation { get; private set; } = [];
    public List<SettingsGroupDef> Settings { get; private set; } = [];
    public List<AuditTrailItem_Api> AuditTrail { get; private set; } = [];
    public List<ReceiptLinesGroup_Api> ReceiptLines { get; private set; } = [];
    public List<ReportTypeDef_Api> ReportTypes { get; private set; } = [];
    public List<ReportFilterTypeDef_Api> ReportFilterTypes { get; private set; } = [];
    public List<ClientLogLine_Api> ClientLog { get; } = [];
    /// <summary>The trace packs sent for support, kept here in place of the cloud storage.</summary>
    public List<TraceFile_Api> TracePacks { get; } = [];
    /// <summary>Per terminal: the hash of the secret its paired device holds.</summary>
    public Dictionary<Guid, string> TerminalSecrets { get; } = new();
    public List<PairingCode> PairingCodes { get; } = [];
    /// <summary>Device settings per terminal and slot.</summary>
    public Dictionary<(Guid CrId, string Slot), TerminalDevConf_Api> DevConfs { get; } = new();
    public UberEatsHours_Api UberEatsHours { get; set; } = new() { days = [] };
    private readonly Dictionary<Type, EntityTable> _tables = new();
    private long _logIdx;

    public EntityTable Table(Type type)
    {
        if (!_tables.TryGetValue(type, out var table)) _tables[type] = table = new EntityTable(type);
        return table;
    }

    public EntityTable Table<T>() => Table(typeof(T));

    public IEnumerable<EntityTable> Tables => _tables.Values;

    /// <summary>The display name of whatever row carries <paramref name="id"/>, in any table or among the people.</summary>
    public string? NameOf(Guid id)
    {
        foreach (var t in _tables.Values)
            if (t.Find(id) is { } row) return t.Meta.NameOf(row);
        return Users.FirstOrDefault(u => u.user_id == id)?.user_name;
    }

    public SecProfile_Api? ProfileOf(Guid? id) => id is { } g ? Table<SecProfile_Api>().Find(g) as SecProfile_Api : null;

    /// <summary>
    /// Adds a line to what <paramref name="caller"/>'s sign-in did, at the till it signed in at,
    /// with the order it was about and the manager who approved it, when there are.
    /// </summary>
    public void Log(Caller? caller, string function, string? info = null, string? comment = null, VenueOrder? order = null, string? manager = null)
    {
        if (caller is null) return;
        AddLog(caller.SessionId, caller.Kind.ToString().ToLowerInvariant(), function, NowMs, caller.UserName,
            TillOf(caller)?.terminal_nr, order, manager, info, comment);
    }

    /// <summary>The key of the seeded days' log: what was done before this service started, under no sign-in of its own.</summary>
    public static readonly Guid SeededHistory = Guid.Empty;

    public SessionAuditLog_Api AddLog(Guid sessionId, string type, string function, ulong createdMs, string employee, int? pos,
        VenueOrder? order = null, string? manager = null, string? info = null, string? comment = null)
    {
        if (!SessionLogs.TryGetValue(sessionId, out var log)) SessionLogs[sessionId] = log = [];
        var row = new SessionAuditLog_Api
        {
            idx = ++_logIdx,
            type = type,
            function = function,
            created = createdMs,
            pos = pos,
            employee = employee,
            manager = manager,
            eod_nr = order?.EodNr ?? Eods.FirstOrDefault(e => e.Ended is null)?.Nr,
            receipt_id = order?.Id,
            order_number = order?.Number,
            table = order is null ? null : PlaceOf(order),
            info_a = info,
            comment = comment,
        };
        log.Add(row);
        return row;
    }

    /// <summary>Reads the seed file: the venue, people, permissions, settings and the first rows of the tables.</summary>
    public static VenueStore Load(string path)
    {
        var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(path), Wire.Json)
                   ?? throw new InvalidOperationException($"The seed file {path} is empty.");
        var store = new VenueStore
        {
            Venue = seed.venue ?? new VenueInfo(),
            Permissions = seed.permissions ?? [],
            Functions = seed.functions ?? [],
            Navigation = seed.navigation ?? [],
            Settings = seed.settings ?? [],
            AuditTrail = seed.audit_trail ?? [],
            ReceiptLines = seed.receipt_lines ?? [],
            ReportTypes = seed.report_types ?? [],
            ReportFilterTypes = seed.report_filter_types ?? [],
            UberEatsHours = seed.ubereats_hours ?? new UberEatsHours_Api { days = [] },
        };
        store.Users.AddRange(seed.users ?? []);
        foreach (var g in store.Settings)
            foreach (var s in g.items)
                g.Defaults[s.setting_name] = s.setting_value;
        var contracts = typeof(BaseApiResponse).Assembly;
        foreach (var (typeName, rows) in seed.tables ?? [])
        {
            var type = contracts.GetType("JalsaLix.ApiContracts." + typeName)
                       ?? throw new InvalidOperationException($"The seed names an unknown contract type {typeName}.");
            var table = store.Table(type);
            foreach (var row in rows.EnumerateArray())
            {
                var item = row.Deserialize(type, Wire.Json)!;
                if (table.Meta.IdOf(item) == Guid.Empty) table.Meta.Id.SetValue(item, Guid.NewGuid());
                table.Put(item);
            }
        }
        // Names next to ids are filled once every table is in.
        foreach (var t in store.Tables)
            foreach (var row in t.Rows)
                t.Meta.FillReferenceNames(row, store.NameOf);
        if (seed.day is { } day) store.SeedDay(day);
        _ = store.CurrentEod;
        return store;
    }

    private sealed class Seed
    {
        public VenueInfo? venue { get; set; }
        public List<VenueUser>? users { get; set; }
        public List<PermissionDef>? permissions { get; set; }
        public List<Function_Api>? functions { get; set; }
        public List<AdminNavCategory_Api>? navigation { get; set; }
        public List<SettingsGroupDef>? settings { get; set; }
        public List<AuditTrailItem_Api>? audit_trail { get; set; }
        public List<ReceiptLinesGroup_Api>? receipt_lines { get; set; }
        public List<ReportTypeDef_Api>? report_types { get; set; }
        public List<ReportFilterTypeDef_Api>? report_filter_types { get; set; }
        public UberEatsHours_Api? ubereats_hours { get; set; }
        public Dictionary<string, JsonElement>? tables { get; set; }
        public DaySeed? day { get; set; }
    }
}

/// <summary>The venue itself, as Hello and the sign-in tell it.</summary>
public sealed class VenueInfo
{
    public string company_name { get; set; } = "Venue";
    public string app_name { get; set; } = "JalsaLix venue service (stand-in)";
    public string app_version { get; set; } = "0.0.0";
    public string time_zone_id { get; set; } = "UTC";
    public string? locale_symbol { get; set; }
    /// <summary>How long a person's sign-in lasts before it must be renewed.</summary>
    public int operator_token_minutes { get; set; } = 60;
    /// <summary>How long a terminal's sign-in lasts; the client signs in again after a 401.</summary>
    public int terminal_token_minutes { get; set; } = 720;
    public int pairing_code_minutes { get; set; } = 10;
    /// <summary>0 open board, 1 PIN, 2 user name and password (LoginResponse_Api.OperatorLoginMode).</summary>
    public int operator_login_mode { get; set; } = 1;
    public int operator_idle_logout_sec { get; set; } = 120;
}

/// <summary>One row of the Permissions page: the least senior profile that has the right (null: everyone).</summary>
public sealed class PermissionDef
{
    public string key { get; set; } = "";
    public string label { get; set; } = "";
    public string section { get; set; } = "";
    public Guid? secprofile_id { get; set; }
}

/// <summary>A settings group: its title, whether it is a store or a support group, its master switch and its rows.</summary>
public sealed class SettingsGroupDef
{
    public string settings_group { get; set; } = "";
    public string settings_group_title { get; set; } = "";
    /// <summary>"store" or "support": which settings right opens it.</summary>
    public string kind { get; set; } = "store";
    /// <summary>The boolean setting that switches the whole group on, when it has one.</summary>
    public string? master { get; set; }
    public List<Setting_Api> items { get; set; } = [];
    /// <summary>The seed's values, which count as the defaults (Setting_Api.setting_is_set).</summary>
    public Dictionary<string, string?> Defaults { get; } = new();
}

/// <summary>A code made for one terminal that a device may spend once, before it expires.</summary>
public sealed record PairingCode(string Code, Guid CrId, long ExpiresUnix);
