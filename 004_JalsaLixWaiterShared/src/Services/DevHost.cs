using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// The one place "am I the test app" lives. The dev host is staff only: a token is let in there
/// only when it carries the Admin or Moderator role.
/// </summary>
public static class DevHost
{
    public const string RefusedMessage = "This is the JalsaLix test app (staff only). Use waiter.example.";

    /// <summary>True when the app was loaded from the dev host.</summary>
    public static bool IsActive { get; private set; }

    /// <summary>
    /// Call once at start with the address that loaded the app. Every place that needs to know
    /// whether this is the test app asks <see cref="IsActive"/> afterwards.
    /// </summary>
    public static void Init(string baseAddress)
    {
        // Only an absolute address whose host begins with "waiter-dev." counts; a relative or
        // unparsable address leaves the app as not the test app.
        IsActive = Uri.TryCreate(baseAddress, UriKind.Absolute, out var u) && u.Host.StartsWith("waiter-dev.", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The gate for a token: anywhere but the dev host every token passes, on the dev host only a
    /// staff token does.
    /// </summary>
    public static bool AllowsToken(string jwt) => !IsActive || IsStaffToken(jwt);

    /// <summary>Yes when the token names Admin or Moderator, in whichever role claim layout it was shaped by.</summary>
    public static bool IsStaffToken(string jwt)
    {
        // Any malformed token, bad base64 or bad JSON lands in the catch and counts as not staff,
        // so the dev host refuses it.
        try
        {
            // The payload is read without checking the signature, so this only steers what the
            // client shows and lets in, nothing more.
            var seg = (jwt ?? string.Empty).Split('.');
            if (seg.Length < 2) return false;
            var b64 = seg[1].Replace('-', '+').Replace('_', '/');
            // JWT segments drop base64 padding; pad to a multiple of four, e.g. a 22-character
            // segment gets two "=" to reach 24.
            b64 = b64.PadRight(b64.Length + (4 - b64.Length % 4) % 4, '=');
            using var doc = JsonDocument.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(b64)));
            if (doc.RootElement.ValueKind != JsonValueKind.Object) return false;
            foreach (var k in RoleClaims)
                if (doc.RootElement.TryGetProperty(k, out var v))
                {
                    // A role claim may be one string or an array of strings; a single value is
                    // wrapped so both shapes are checked the same way.
                    IEnumerable<string> roles = v.ValueKind != JsonValueKind.Array ? [v.ToString()] : v.EnumerateArray().Select(x => x.ToString());
                    if (roles.Any(r => StaffRoles.Contains(r, StringComparer.OrdinalIgnoreCase))) return true;
                }
            return false;
        }
        catch { return false; }
    }
    /// <summary>
    /// Each of these names is tried in turn, and a staff role under any one of them is enough.
    /// </summary>
    private static readonly string[] RoleClaims = ["role", "roles", "http://schemas.microsoft.com/ws/2008/06/identity/claims/role"];
    private static readonly string[] StaffRoles = ["Admin", "Moderator"];
}
