// Stand-in for the venue POS service (see Program.cs). Rights, callers and secrets of the stand-in.
using System.Security.Cryptography;
using System.Text;
using JalsaLix.ApiContracts;

namespace VenueService;

/// <summary>
/// The permission keys the stand-in checks. Each is a row of the Permissions page: the security
/// profile it names is the least senior one that has the right (none named: every signed-in
/// person). The second column is the sign-in flag the client reads for it.
/// </summary>
public static class Rights
{
    /// <summary>Needs no sign-in at all.</summary>
    public const string Open = "open";

    public const string BackOffice = "backoffice.enter";
    public const string Pos = "pos.enter";
    public const string Kds = "kds.enter";
    public const string Write = "data.write";
    public const string Pii = "pii.read";
    public const string Debug = "debug.read";
    public const string StoreSettings = "settings.store";
    public const string SupportSettings = "settings.support";
    public const string Customers = "customers.manage";
    public const string AuditTrail = "audit.view";
    public const string Reports = "reports.view";
    public const string ReportsEdit = "reports.edit";
    public const string Items = "items.manage";
    public const string FloorDesigner = "floor.design";
    public const string Payments = "payments.manage";
    public const string Gratuity = "gratuity.manage";
    public const string Taxes = "taxes.manage";
    public const string Users = "users.manage";
    public const string Terminals = "terminals.manage";
    public const string MenuExpert = "menu.expert";
    public const string Authorize = "orders.authorize";
    public const string AnyDesk = "desks.any";
    public const string Cash = "cash.manage";
    public const string Eod = "eod.close";
    public const string Stock = "stock.manage";

    /// <summary>Which LoginResponse_Api flag each key fills.</summary>
    public static readonly IReadOnlyDictionary<string, string> LoginFlags = new Dictionary<string, string>
    {
        [BackOffice] = nameof(LoginResponse_Api.CanEnterBackOffice),
        [Pos] = nameof(LoginResponse_Api.CanEnterPos),
        [Kds] = nameof(LoginResponse_Api.CanEnterKds),
        [Write] = nameof(LoginResponse_Api.CanWrite),
        [Pii] = nameof(LoginResponse_Api.CanReadPii),
        [Debug] = nameof(LoginResponse_Api.CanReadDebug),
        [StoreSettings] = nameof(LoginResponse_Api.CanAccessStoreSettings),
        [SupportSettings] = nameof(LoginResponse_Api.CanAccessSupportSettings),
        [Customers] = nameof(LoginResponse_Api.CanAccessCustomers),
        [AuditTrail] = nameof(LoginResponse_Api.CanAccessAuditTrail),
        [Reports] = nameof(LoginResponse_Api.CanViewReports),
        [ReportsEdit] = nameof(LoginResponse_Api.CanEditReports),
        [Items] = nameof(LoginResponse_Api.CanAccessItems),
        [FloorDesigner] = nameof(LoginResponse_Api.CanAccessFloorDesigner),
        [Payments] = nameof(LoginResponse_Api.CanAccessPayments),
        [Gratuity] = nameof(LoginResponse_Api.CanAccessGratuity),
        [Taxes] = nameof(LoginResponse_Api.CanAccessTaxes),
        [Users] = nameof(LoginResponse_Api.CanAccessUsers),
        [Terminals] = nameof(LoginResponse_Api.CanAccessPosTerminals),
        [MenuExpert] = nameof(LoginResponse_Api.CanAccessMenuExpert),
        [Authorize] = nameof(LoginResponse_Api.CanAuthorize),
        [AnyDesk] = nameof(LoginResponse_Api.CanStartAnyDesk),
    };

    /// <summary>What a terminal signed in on its own may do: take orders (its kind of screen) and read.</summary>
    public static readonly IReadOnlySet<string> TerminalKeys = new HashSet<string> { Pos, Kds };
}

public enum CallerKind
{
    /// <summary>A paired till, tablet or screen signed in with its secret.</summary>
    Terminal,
    /// <summary>A person signed in with a PIN or a user name and password.</summary>
    Operator,
    /// <summary>A person let into one screen (back office, kitchen) by a PIN at a terminal.</summary>
    Pass,
}

/// <summary>Who a bearer token stands for, until when.</summary>
public sealed class Caller
{
    public required string Token { get; init; }
    public required CallerKind Kind { get; init; }
    /// <summary>The person's user id, or for a terminal its cr id.</summary>
    public required Guid UserId { get; init; }
    public required string UserName { get; init; }
    public int? UserNr { get; init; }
    public required Guid SessionId { get; init; }
    /// <summary>The terminal the sign-in happened at, when there is one.</summary>
    public Guid? CrId { get; init; }
    /// <summary>For a pass: the screen it opens (ScreenEntryScreens.PassOf).</summary>
    public string? Screen { get; init; }
    public required long ExpiresUnix { get; init; }

    public bool Expired => Wire.NowUnix >= ExpiresUnix;
}

/// <summary>A person who can sign in (seeded; the client has no user editor).</summary>
public sealed class VenueUser
{
    public Guid user_id { get; set; }
    public string user_name { get; set; } = "";
    public int? user_nr { get; set; }
    public string? pin { get; set; }
    public string? username { get; set; }
    public string? password { get; set; }
    public Guid? secprofile_id { get; set; }
    /// <summary>The job a clock-in starts with when none is picked.</summary>
    public Guid? userjob_id { get; set; }
    public bool is_active { get; set; } = true;
}

public static class Secrets
{
    public static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();

    /// <summary>A terminal's secret is kept only as its hash.</summary>
    public static string Hash(string secret) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(secret)));

    public static bool SameText(string? a, string? b)
        => a is not null && b is not null
           && CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(a), Encoding.UTF8.GetBytes(b));
}
