using System;
using System.Linq;
using System.Threading.Tasks;
using JalsaLix.ApiContracts;
using static JalsaLix.ApiContracts.MobileReports;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// What a kind of screen may pair as, on a Hello the app already has, and what happens to the
/// answer once a code is spent.
/// </summary>
public static class DevicePairing
{
    public const string KindAny = "any";
    public const string PlatformAndroid = "android", PlatformIos = "ios", PlatformWindows = "windows";
    public const string OldServiceTillCodeRefusal = "This is a till's pairing code";

    /// <summary>
    /// The kind a screen of <paramref name="platform"/> pairs as, and the <see cref="TillPairRequest_Api.platform"/> to
    /// carry (kind == null means no). Windows pairs as Any only once the site says so
    /// (<see cref="MobileReports.Hello_Api.can_pair_any_windows"/>); iOS and Android pair as Any when
    /// the site allows it for them, otherwise as a tablet. No Hello means no answer for those two.
    /// </summary>
    public static (string? kind, string? platform)? KindFor(Hello_Api? hello, string platform = PlatformAndroid)
    {
        // Windows is checked first and yields (null, null) rather than null even with no Hello, so
        // a Windows screen always gets an answer, at worst "no kind".
        if (string.Equals(platform, PlatformWindows, StringComparison.OrdinalIgnoreCase))
            return hello?.can_pair_any_windows == true ? (KindAny, PlatformWindows) : (null, null);
        if (string.Equals(platform, PlatformIos, StringComparison.OrdinalIgnoreCase))
            return hello is null ? null : (hello.can_pair_any_ios ? (KindAny, PlatformIos) : ("tablet", (string?)null));
        // Any platform that is not Windows or iOS, including an unknown one, is handled as
        // Android.
        return hello is null ? null : (hello.can_pair_any ? (KindAny, PlatformAndroid) : ("tablet", (string?)null));
    }

    /// <summary>
    /// What spending does with an answer (pure, so a test can own it): Keep the register, become a
    /// Tablet (type 30), or Release a code spent where it does not belong.
    /// </summary>
    public enum Route { Keep, Tablet, Release }
    public static Route RouteOf(string? kind, int? crType, string platform = PlatformAndroid)
    {
        // No kind was sent, so whatever the service answered is kept as it is.
        if (string.IsNullOrEmpty(kind)) return Route.Keep;

        // a Windows Any code: a Tablet answer becomes a Tablet, everything else is kept.
        if (string.Equals(kind, KindAny, StringComparison.OrdinalIgnoreCase)
            && string.Equals(platform, PlatformWindows, StringComparison.OrdinalIgnoreCase))
            return crType == TabletHost.TabletCrType ? Route.Tablet : Route.Keep;

        // An Any code elsewhere: types 10 and 0 are kept, 30 becomes a Tablet, the rest is released.
        if (string.Equals(kind, KindAny, StringComparison.OrdinalIgnoreCase))
            return crType switch { 10 or 0 => Route.Keep, TabletHost.TabletCrType => Route.Tablet, _ => Route.Release };

        // Any other kind only accepts a Tablet answer.
        return crType == TabletHost.TabletCrType ? Route.Tablet : Route.Release;
    }

    /// <summary>The words for a code spent on the wrong screen. <paramref name="released"/> is whether
    /// nothing was kept; otherwise the user is told to unpair the terminal in Back Office.</summary>
    public static string ReleasedText(string? kind, TillPairResponse_Api answer, bool released) =>
        $"This code is not for this device ({answer.cr_title}). "
        + (released ? "Nothing was kept." : $"Unpair {answer.cr_title} in Back Office > POS Terminals.") + " "
        + (string.Equals(kind, KindAny, StringComparison.OrdinalIgnoreCase)
            ? "Make a code on a POS number (Pair a till), a KDS number (Pair a kitchen screen) or a Tablet terminal (Pair a tablet)."
            : "Make a code on a Tablet terminal (a site service of this version or newer).");

    /// <summary>What an iOS device is told when a tablet pairing is refused by an older site service
    /// with its till code refusal: the service has to be updated. Any other error passes through.</summary>
    public static string OldServiceTextForIos(string? kind, string error) =>
        string.Equals(kind, "tablet", StringComparison.OrdinalIgnoreCase) && error.StartsWith(OldServiceTillCodeRefusal, StringComparison.Ordinal)
            ? "This venue's JalsaLix needs an update before an iPhone or iPad can be a POS or kitchen screen. A Tablet code works now."
            : error;

    /// <summary>
    /// Generate a secret, send the code with it, and return the answer with that secret. A failed
    /// call returns the error instead, saying whether the answer may have been lost.
    /// </summary>
    public static async Task<Spent> SpendAsync(JalsaLixApi api, string serviceBase, string code, string hostName, string appVersion, string? kind, string platform)
    {
        var at = serviceBase.TrimEnd('/');
        // 32 random bytes give a 64-character hex secret, made fresh for every attempt and handed
        // back with the answer so the caller can keep it.
        var secret = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(32));
        // The code is trimmed so stray spaces pasted with it do not make the service reject it.
        var r = await api.PairTillAtAsync(at, new TillPairRequest_Api { code = code.Trim(), secret = secret, host_name = hostName, app_version = appVersion,
            device_kind = kind, platform = platform });
        if (!r.Success || r.Value is null)
        {
            // A 404 from a service that still answers Hello: the site's service is too old to pair.
            if (r.HttpStatus == 404 && await api.GetHelloAtAsync(at) is { } hello)
                return new Spent { Error = FoundService.TooOldToPairText(FoundService.From(at, hello).Version) };
            // AnswerLost passes on NoAnswer, so the caller can tell a plain refusal from a call
            // whose code may have been spent without a reply.
            return new Spent { Error = r.Error ?? "Pairing failed.", AnswerLost = r.NoAnswer };
        }
        return new Spent { Answer = r.Value, Secret = secret };
    }

    public sealed class Spent
    {
        public TillPairResponse_Api? Answer { get; init; }
        public string? Error { get; init; }
        /// <summary>The call got no answer, so the code may have been spent anyway.</summary>
        public bool AnswerLost { get; init; }
        /// <summary>
        /// An error wins over an answer when both are set.
        /// </summary>
        public override string ToString() => Error ?? $"{Answer?.cr_title} (type {Answer?.cr_type})";
        /// <summary>
        /// Empty, never null, when spending failed.
        /// </summary>
        public string Secret { get; init; } = "";
    }
}
