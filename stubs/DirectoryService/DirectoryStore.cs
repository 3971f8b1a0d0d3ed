// Stand-in for the cloud sign-in Directory (see Program.cs). Its in-memory state: the seed, accounts and their sign-ins.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace DirectoryService;

/// <summary>
/// Everything the stand-in knows, in memory: the sites and accounts of the seed file, the
/// sign-ins made since it started, report shares and support tickets. Every call runs under
/// <see cref="Gate"/>.
/// </summary>
public sealed class DirectoryStore
{
    /// <summary>How long a directory token, a kept session and a two-factor step last.</summary>
    public static readonly TimeSpan TokenLife = TimeSpan.FromMinutes(60);
    public static readonly TimeSpan KeptLife = TimeSpan.FromDays(30);
    public static readonly TimeSpan PendingLife = TimeSpan.FromMinutes(10);
    public const int CodeTries = 5;

    public object Gate { get; } = new();
    public List<SeedSite> Sites { get; private set; } = [];
    public List<SeedUser> Users { get; private set; } = [];
    public ShareSettings ShareSettings { get; private set; } = new();
    public SupportSettings SupportSettings { get; private set; } = new();

    /// <summary>Directory token → account id and end.</summary>
    public Dictionary<string, (string UserId, DateTimeOffset Until)> Tokens { get; } = new(StringComparer.Ordinal);
    /// <summary>Kept session (Keep this device) → account id and end.</summary>
    public Dictionary<string, (string UserId, DateTimeOffset Until)> Kept { get; } = new(StringComparer.Ordinal);
    /// <summary>A sign-in waiting for its two-factor code.</summary>
    public Dictionary<string, Pending> Pendings { get; } = new(StringComparer.Ordinal);
    /// <summary>When each site last answered its Hello.</summary>
    public Dictionary<string, DateTimeOffset> SeenUtc { get; } = new(StringComparer.Ordinal);

    public List<Share> Shares { get; } = [];
    /// <summary>A password link's pass → the share it reads and until when.</summary>
    public Dictionary<string, (string ShareId, DateTimeOffset Until)> Passes { get; } = new(StringComparer.Ordinal);
    public List<Ticket> Tickets { get; } = [];
    public MediaStore Media { get; } = new();

    public static DirectoryStore Load(string path)
    {
        var seed = JsonSerializer.Deserialize<SeedFile>(File.ReadAllText(path), Json.Options)
                   ?? throw new InvalidOperationException($"The seed file {path} is empty.");
        return new DirectoryStore
        {
            Sites = seed.Sites ?? [],
            Users = seed.Users ?? [],
            ShareSettings = seed.ReportShares ?? new(),
            SupportSettings = seed.Support ?? new(),
        };
    }

    public SeedUser? UserById(string id) => Users.FirstOrDefault(u => u.Id == id);

    public SeedUser? UserByName(string? name)
        => Users.FirstOrDefault(u => string.Equals(u.UserName, name?.Trim(), StringComparison.OrdinalIgnoreCase));

    public SeedSite? Site(string? id) => Sites.FirstOrDefault(s => string.Equals(s.Id, id, StringComparison.OrdinalIgnoreCase));

    /// <summary>The sites <paramref name="user"/> belongs to, as the seed lists them.</summary>
    public List<SeedSite> SitesOf(SeedUser user)
        => user.Sites.Select(m => Site(m.SiteId)).OfType<SeedSite>().ToList();

    public bool HasSite(SeedUser user, string siteId)
        => user.Sites.Any(m => string.Equals(m.SiteId, siteId, StringComparison.OrdinalIgnoreCase));

    /// <summary>The account a bearer token stands for; an expired token is dropped and counts as none.</summary>
    public SeedUser? CallerOf(string? token)
    {
        if (string.IsNullOrEmpty(token) || !Tokens.TryGetValue(token, out var t)) return null;
        if (t.Until > DateTimeOffset.UtcNow) return UserById(t.UserId);
        Tokens.Remove(token);
        return null;
    }

    /// <summary>A new directory token for <paramref name="user"/>, and a kept session when asked.</summary>
    public (string Token, DateTimeOffset Until, string? SessionId) Issue(SeedUser user, bool keep)
    {
        var now = DateTimeOffset.UtcNow;
        var token = Secrets.NewKey();
        Tokens[token] = (user.Id, now + TokenLife);
        string? session = null;
        if (keep)
        {
            session = Secrets.NewKey();
            Kept[session] = (user.Id, now + KeptLife);
        }
        return (token, now + TokenLife, session);
    }

    /// <summary>The account a kept session belongs to, or null when it is unknown or over.</summary>
    public SeedUser? KeptUser(string? sessionId)
    {
        if (string.IsNullOrEmpty(sessionId) || !Kept.TryGetValue(sessionId, out var k)) return null;
        if (k.Until > DateTimeOffset.UtcNow) return UserById(k.UserId);
        Kept.Remove(sessionId);
        return null;
    }
}

/// <summary>A sign-in whose password was right, waiting for the code the account was sent.</summary>
public sealed class Pending
{
    public required string UserId { get; init; }
    public required string Code { get; init; }
    public required DateTimeOffset Until { get; init; }
    public int Tries { get; set; }
}

public sealed class SeedFile
{
    public List<SeedSite>? Sites { get; set; }
    public List<SeedUser>? Users { get; set; }
    public ShareSettings? ReportShares { get; set; }
    public SupportSettings? Support { get; set; }
}

/// <summary>A venue, as the client's Site reads it.</summary>
public sealed class SeedSite
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public List<SeedGroup> Groups { get; set; } = [];
    public string? ReportsBaseUrl { get; set; }
}

public sealed class SeedGroup
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
}

/// <summary>A directory account. <see cref="Role"/> Admin or Moderator may list the accounts.</summary>
public sealed class SeedUser
{
    public string Id { get; set; } = "";
    public string UserName { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public string? Email { get; set; }
    public string Password { get; set; } = "";
    public string Role { get; set; } = "User";
    /// <summary>A sign-in also asks for a code (written to the stand-in's log, in place of an e-mail).</summary>
    public bool TwoFactor { get; set; }
    public bool SupportStaff { get; set; }
    public List<SiteMember> Sites { get; set; } = [];
}

/// <summary>An account's place at a site: the venue user its POS tokens sign in as.</summary>
public sealed class SiteMember
{
    public string SiteId { get; set; } = "";
    public string? PosUser { get; set; }
}

public sealed class ShareSettings
{
    public bool Enabled { get; set; } = true;
    public long MaxBytes { get; set; } = 10 << 20;
    public List<int> ExpiryDays { get; set; } = [1, 7, 30];
    public int DefaultDays { get; set; } = 7;
    public bool ExternalEnabled { get; set; }
}

public sealed class SupportSettings
{
    public bool VenueFiling { get; set; } = true;
    public int TicketsPerDay { get; set; } = 3;
    public int MaxPhotos { get; set; } = 6;
    public long MaxPhotoBytes { get; set; } = 4 << 20;
    public int MaxPhotoPx { get; set; } = 2576;
    public int TextMax { get; set; } = 4000;
    public int ReplyMax { get; set; } = 8000;
    public int MaxVoiceNotes { get; set; }
    public int MaxVoiceSeconds { get; set; } = 180;
    public long MaxVoiceBytes { get; set; } = 6L << 20;
    public int MaxVideos { get; set; }
    public int MaxVideoSeconds { get; set; } = 120;
    public long MaxVideoBytes { get; set; } = 100L << 20;
    public int MaxVideoFrames { get; set; } = 8;
}

public static class Secrets
{
    /// <summary>43 URL-safe characters: 32 random bytes.</summary>
    public static string NewKey() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(32))
        .TrimEnd('=').Replace('+', '-').Replace('/', '_');

    /// <summary>A row id: 32 lower-case hex digits.</summary>
    public static string NewId() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();

    public static string Hash(string text) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text)));

    public static bool SameText(string? a, string? b)
        => a is not null && b is not null
           && CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(a), Encoding.UTF8.GetBytes(b));
}
