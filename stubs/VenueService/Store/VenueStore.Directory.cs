// Stand-in for the venue POS service (see Program.cs). Sign-in with a POS token the Directory minted.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace VenueService;

public sealed partial class VenueStore
{
    /// <summary>The key shared with the Directory stand-in (its PosTokenKey).</summary>
    public string? DirectoryKey { get; set; }

    /// <summary>This venue's site id at the Directory; a token for another site is refused.</summary>
    public string? DirectorySiteId { get; set; }

    /// <summary>
    /// A token <c>jdt1.&lt;payload&gt;.&lt;mac&gt;</c> whose HMAC, expiry and site check out signs in as the
    /// active venue user of the same user name; anything else is no caller (401).
    /// </summary>
    public Caller? DirectoryCaller(string? token, HttpContext http)
    {
        if (string.IsNullOrEmpty(DirectoryKey) || token is null || !token.StartsWith("jdt1.", StringComparison.Ordinal)) return null;
        var dot = token.LastIndexOf('.');
        try
        {
            var mac = HMACSHA256.HashData(Encoding.UTF8.GetBytes(DirectoryKey), Encoding.UTF8.GetBytes(token[..dot]));
            if (!CryptographicOperations.FixedTimeEquals(mac, FromBase64Url(token[(dot + 1)..]))) return null;
            var claim = JsonSerializer.Deserialize<DirectoryClaim>(FromBase64Url(token[5..dot]));
            if (claim is null || claim.exp <= Wire.NowUnix) return null;
            if (!string.IsNullOrEmpty(DirectorySiteId) && !string.Equals(claim.site, DirectorySiteId, StringComparison.OrdinalIgnoreCase)) return null;
            var user = Users.FirstOrDefault(u => u.is_active && string.Equals(u.username, claim.user, StringComparison.OrdinalIgnoreCase));
            return user is null ? null
                : SignIn(CallerKind.Operator, user.user_id, user.user_name, user.user_nr, null, 0, http, token: token, expiresUnix: claim.exp);
        }
        catch (Exception e) when (e is FormatException or JsonException or ArgumentException) { return null; }
    }

    private static byte[] FromBase64Url(string s)
    {
        s = s.Replace('-', '+').Replace('_', '/');
        return Convert.FromBase64String(s.PadRight(s.Length + (4 - s.Length % 4) % 4, '='));
    }

    private sealed record DirectoryClaim(string? site, string? user, string? name, long exp);
}
