using System.Text.RegularExpressions;

namespace JalsaLix.Waiter.Shared.Services
{
    /// <summary>
    /// A pairing link: https://pair.jalsalix.app/pair#c=NNNNNN&amp;x=&lt;unix&gt;&amp;m=&lt;machine&gt;&amp;i=&lt;https base&gt;&amp;l=&lt;ip[:port],…&gt;
    ///
    /// The link tells the device where to reach the till: the venue's LAN entries first, the
    /// venue's internet base URL as the secondary route, and which machine must answer.
    ///
    /// EVERYTHING in the link is a suggestion, never a grant: every endpoint it points at must
    /// answer hello as the named machine before it is used.
    /// </summary>
    public sealed class PairingLink
    {
        /// <summary>The host a newly built link carries.</summary>
        public const string Host = "pair.jalsalix.app";

        /// <summary>An older host the parser still accepts.</summary>
        public const string LegacyHost = "download.meldatro.co.za";

        /// <summary>The only path a link travels; anything else is not a link.</summary>
        public const string Path = "/pair";

        /// <summary>A link carries at most this many venue-LAN endpoints.</summary>
        public const int MaxLan = 4;

        /// <summary>Expiry values beyond 2100-01-01 are clock nonsense, not a real expiry.</summary>
        public const long MaxExpiresUnix = 4_102_444_800L;

        /// <summary>The <c>&amp;w=</c> value for the development web build.</summary>
        public const string WebDev = "dev";

        /// <summary>The <c>&amp;w=</c> value for the live web build.</summary>
        public const string WebLive = "live";

        private PairingLink(string code, long expiresUnix, string? machine, string? internetBase, IReadOnlyList<string> lan)
        {
            Code = code;
            ExpiresUnix = expiresUnix;
            Machine = machine;
            InternetBase = internetBase;
            Lan = lan;
        }

        /// <summary>The till's redeem code: exactly six digits.</summary>
        public string Code { get; }
        /// <summary>
        /// Unix-seconds expiry; 0 means the link carries none, in which case no local refusal is possible.
        /// </summary>
        public long ExpiresUnix { get; }
        /// <summary>Preferred machine name (no space), or null.</summary>
        public string? Machine { get; }
        /// <summary>The validated internet base URL, or null.</summary>
        public string? InternetBase { get; }
        /// <summary>Venue-LAN Back Office endpoints ("ip" or "ip:port"), already validated.</summary>
        public IReadOnlyList<string> Lan { get; }

        /// <summary>Lan entries normalised to base URLs - the primary first.</summary>
        public IReadOnlyList<string> LanBases
            => [.. Lan.Select(l => Services.TillServiceAddress.Normalize(l))];

        /// <summary>
        /// The host the internet route will connect to, or null when the link carries no internet entry.
        /// </summary>
        public string? InternetHost => InternetBase is not { } b ? null : new Uri(b).Host;

        /// <summary>
        /// True only when this device's clock resolves the link as EXPIRED: past
        /// <c>x</c> plus <see cref="ExpiryGrace"/>. <c>x:0</c> means &quot;no expiry&quot;
        /// and never expires locally.
        /// </summary>
        public bool ExpiredLocally(DateTimeOffset now)
            => ExpiresUnix > 0 && now.ToUnixTimeSeconds() > ExpiresUnix + (long)ExpiryGrace.TotalSeconds;

        /// <summary>
        /// Diagnostic form for logs: the parsed entries only, never the raw URL.
        /// </summary>
        public override string ToString()
        {
            var internet = InternetHost;
            return $"pairing link (venue network {string.Join(", ", Lan)}" + (internet is not null ? $", internet {internet}" : "") + ")";
        }

        /// <summary>
        /// Build the link URL. <paramref name="lanIps"/> are venue-preferred first; at most
        /// <see cref="MaxLan"/> distinct, well-formed entries are kept. Invalid internet
        /// base URLs are omitted rather than emitted broken.
        /// </summary>
        /// <param name="expiresUnix">The link's expiry, unix seconds; 0 = no expiry (omits <c>x</c>).</param>
        /// <param name="apiPort">
        /// The API port appended to every LAN entry. Pass 0 (or 3928) to leave entries bare.
        /// </param>
        /// <param name="tablet">True for a fixed tablet: the link carries <c>&amp;k=tablet</c>.</param>
        /// <param name="web"><see cref="WebDev"/> or <see cref="WebLive"/>; emitted only for a tablet link
        /// that carries an internet base. Any other value is dropped.</param>
        public static string? Build(
            string? code, long expiresUnix, string? machine, string? internetBase, IEnumerable<string> lanIps,
            int apiPort, bool tablet = false, string? web = null)
        {
            code = code?.Trim();
            if (!IsCode(code)) return null;

            // 0 = the link carries no expiry.
            if (expiresUnix < 0 || expiresUnix > MaxExpiresUnix) expiresUnix = 0;

            var port = apiPort > 0 && apiPort != TillServiceAddress.DefaultPort && apiPort <= 65535 ? $":{apiPort}" : null;
            var lans = (lanIps ?? Array.Empty<string>())
                .Select(ip => ip?.Trim() + port)
                .Where(IsLanEntry)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Take(MaxLan)
                .ToList();
            if (lans.Count == 0) return null;

            var m = machine?.Trim();
            m = m is not null && MachineRule.IsMatch(m) ? m : null;

            // The internet base is emitted only alongside a valid machine, because the parser
            // rejects a link whose internet base names no machine.
            var i = m is not null ? InternetBaseOrNull(internetBase) : null;

            var sb = new System.Text.StringBuilder($"https://{Host}{Path}#c={code}");
            if (expiresUnix > 0) sb.Append("&x=").Append(expiresUnix);
            if (m is not null) sb.Append("&m=").Append(Uri.EscapeDataString(m));
            if (i is not null) sb.Append("&i=").Append(Uri.EscapeDataString(i));
            sb.Append("&l=").Append(string.Join(",", lans));
            if (tablet) sb.Append("&k=tablet");
            // The web build choice only applies to a tablet on the internet route.
            if (tablet && i is not null)
            {
                // An unrecognised value is dropped rather than emitted.
                if (web == WebDev || web == WebLive) sb.Append("&w=").Append(web);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Parse a pairing-link URI into a fully validated <see cref="PairingLink"/>, or
        /// <c>null</c> when it is not one. Accepts the fragment carrier and the legacy
        /// query carrier.
        /// </summary>
        public static PairingLink? TryParse(string? uri)
        {
            if (string.IsNullOrWhiteSpace(uri) || !Uri.TryCreate(uri.Trim(), UriKind.Absolute, out var u)) return null;
            if (u.Scheme != Uri.UriSchemeHttps || !Hosts.Contains(u.Host, StringComparer.OrdinalIgnoreCase)) return null;
            if (u.AbsolutePath.TrimEnd('/') != Path) return null;

            // fragment = current; query = legacy carrier
            var raw = u.Fragment.Length > 1 ? u.Fragment[1..] : u.Query.Length > 1 ? u.Query[1..] : "";

            return TryParseFragment(raw);
        }

        /// <summary>
        /// Parse just the <c>c=…&amp;m=…&amp;i=…&amp;l=…</c> part of a link - no
        /// URL wrapper. The same parser serves the whole-link route.
        /// </summary>
        public static PairingLink? TryParseFragment(string? raw)
        {
            if (string.IsNullOrEmpty(raw)) return null;
            if (raw[0] == '#') raw = raw[1..];

            // Strict k=v split: a pair with no '=' is skipped, and a DUPLICATE key
            // means the whole link is rejected outright.
            var pairs = new Dictionary<string, string>(StringComparer.Ordinal);
            // Empty pairs from "&&" or a trailing '&' are dropped by the split before any key is
            // read.
            foreach (var pair in raw.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var eq = pair.IndexOf('=');
                // eq <= 0 also skips a pair that starts with '=', so an empty key never reaches
                // the dictionary.
                if (eq <= 0) continue;
                string value;
                // A malformed percent escape makes the whole link invalid instead of leaving a
                // half-decoded value.
                try { value = Uri.UnescapeDataString(pair[(eq + 1)..]); }
                catch { return null; }
                // Keys are matched ordinally, so "C" and "c" are different keys and only lowercase
                // "c" supplies the code.
                if (!pairs.TryAdd(pair[..eq], value)) return null;
            }

            if (!pairs.TryGetValue("c", out var code) || !IsCode(code)) return null;

            // 0 = the link carries no expiry.
            var expiresUnix = 0L;
            if (pairs.TryGetValue("x", out var xs))
            {
                // At most ten digits keeps long.Parse from overflowing; an empty x is rejected
                // rather than read as "no expiry", while an explicit x=0 parses and still means
                // none.
                if (xs.Length == 0 || xs.Length > 10 || !xs.All(char.IsAsciiDigit)) return null;
                expiresUnix = long.Parse(xs);
                if (expiresUnix > MaxExpiresUnix) return null;
            }

            string? machine = null;
            if (pairs.TryGetValue("m", out var ms))
            {
                if (!MachineRule.IsMatch(ms)) return null;
                machine = ms;
            }

            string? internetBase = null;
            if (pairs.TryGetValue("i", out var isv))
            {
                // A present but invalid i rejects the link outright instead of silently dropping
                // the internet route.
                if ((internetBase = InternetBaseOrNull(isv)) is null) return null;
            }

            if (!pairs.TryGetValue("l", out var ls)) return null;
            var lan = ls.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(e => e.Trim()).ToList();
            if (lan.Count == 0 || lan.Count > MaxLan || !lan.All(IsLanEntry)) return null;

            // An internet base without the machine it must answer as is rejected.
            if (internetBase is not null && machine is null) return null;

            return new PairingLink(code, expiresUnix, machine, internetBase, lan);
        }

        private static bool IsCode(string? code) => code is { Length: 6 } c && c.All(char.IsAsciiDigit);

        /// <summary>
        /// The trimmed https origin when it names a bare DNS host on one of
        /// <see cref="InternetDomains"/> with no userinfo, query or fragment; otherwise null.
        /// </summary>
        public static string? InternetBaseOrNull(string? url)
        {
            if (string.IsNullOrWhiteSpace(url)) return null;
            var t = url.Trim();
            if (!t.StartsWith("https://", StringComparison.OrdinalIgnoreCase)) return null;

            // The AUTHORITY must be a bare hostname: no userinfo, no port, no IPv6
            // bracket, no backslash.
            var hostEnd = t.IndexOf('/', 8);
            // The authority is read from the raw text before Uri parsing, so the characters Uri
            // would reinterpret (userinfo '@', a port ':', an IPv6 '[' or a backslash) are refused
            // as written.
            var authority = hostEnd < 0 ? t[8..] : t[8..hostEnd];
            if (authority.Length == 0 || authority.IndexOfAny([':', '@', '[', '\\']) >= 0) return null;

            if (!Uri.TryCreate(t, UriKind.Absolute, out var u)) return null;
            if (u.Scheme != Uri.UriSchemeHttps || u.UserInfo.Length > 0 || u.Query.Length > 0 || u.Fragment.Length > 0) return null;
            if (u.HostNameType != UriHostNameType.Dns) return null;
            // The length check stops the bare suffix itself, such as "inside-pos.app" without a
            // subdomain, from counting as a host; the leading dot stops "evilinside-pos.app" from
            // matching.
            if (!InternetDomains.Any(d => u.Host.EndsWith(d, StringComparison.OrdinalIgnoreCase) && u.Host.Length > d.Length)) return null;

            return t.TrimEnd('/');
        }

        /// <summary>
        /// True only for a venue-reachable address - private IPv4 (10/8, 172.16/12,
        /// 192.168/16) or link-local 169.254/16 - with an optional port (1..65535).
        /// </summary>
        public static bool IsLanEntry(string? entry)
        {
            if (string.IsNullOrWhiteSpace(entry)) return false;
            var e = entry.Trim();
            var host = e;
            // The first ':' splits off the port, so a second colon lands in the port text and
            // fails the digit check.
            var colon = e.IndexOf(':');
            if (colon >= 0)
            {
                host = e[..colon];
                var p = e[(colon + 1)..];
                if (p.Length is 0 or > 5 || !p.All(char.IsAsciiDigit) || !int.TryParse(p, out var port) || port is < 1 or > 65535) return false;
            }

            // STRICT dotted quad: exactly four 0-255 octets, NO leading zeros, so
            // "0177.0.0.1" is rejected rather than read as another address.
            var octets = host.Split('.');
            if (octets.Length != 4
                || !octets.All(p => p.Length is >= 1 and <= 3 && p.All(char.IsAsciiDigit) && (p.Length == 1 || p[0] != '0')))
                return false;

            // Every octet is at most three ASCII digits at this point, so int.Parse cannot throw;
            // values such as 256 are caught just below.
            var o = octets.Select(int.Parse).ToArray();
            if (o.Any(n => n > 255)) return false;

            return o[0] == 10
                || (o[0] == 172 && o[1] is >= 16 and <= 31)
                || (o[0] == 192 && o[1] == 168)
                || (o[0] == 169 && o[1] == 254);
        }

        /// <summary>
        /// Choose between the venue's LAN and its internet address by ASKING each
        /// service who it is. A candidate must answer hello as the named machine
        /// (any machine when the link names none) to be chosen.
        /// </summary>
        /// <remarks>
        /// The LAN entries are probed in parallel (Task.WhenAll); the first one in link
        /// order that answers as the named machine wins. Only then is the internet base tried.
        /// </remarks>
        public static async Task<(PairingRoute? Route, string? Detail)> ChooseRouteAsync(
            JalsaLixApi api, PairingLink link, CancellationToken ct = default)
        {
            var lan = link.LanBases;
            // All LAN probes run together, so the wait is set by the slowest probe, not their sum,
            // while the results keep link order for the pick below.
            var probes = await Task.WhenAll(lan.Select(async at => (at, await api.GetHelloAtAsync(at, ct))));

            // A cancelled wait returns no route and no detail, so the caller shows no error text.
            if (ct.IsCancellationRequested) return (null, null);

            ApiContracts.MobileReports.Hello_Api? other = null;

            foreach (var (at, h) in probes)
            {
                if (h is null) continue;
                // With no machine in the link, the first LAN service that answers is accepted and
                // its own reported name is recorded.
                if (link.Machine is null || SameMachine(h, link.Machine))
                    return (new PairingRoute(at, false, h,
                        new PairingRoutes(at, link.InternetBase, link.Machine ?? Trimmed(h.os_machinename), LanConfirmed: true)), null);
                // The first answer from a different machine is kept to explain the failure if no
                // route matches.
                other ??= h;
            }

            // LAN disagreed or is quiet - try the link's internet base.
            if (link.InternetBase is { } net)
            {
                // Bounded, so a hanging internet route counts as a miss.
                var h = await api.GetHelloAtAsync(net, ct, InternetHelloTimeout);
                if (ct.IsCancellationRequested) return (null, null);

                if (h is not null && SameMachine(h, link.Machine))
                    return (new PairingRoute(net, true, h,
                        new PairingRoutes(link.LanBases[0], net, link.Machine, LanConfirmed: false)), null);
                other ??= h;
            }

            if (other is not null)
                return (null, $"Another JalsaLix service answers ({Trimmed(other.os_machinename) ?? "unnamed"}), not the one this link is for ({link.Machine}). Ask for a new link.");

            return (null, link.InternetBase is null
                ? "This link pairs on the venue's Wi-Fi only, and the venue network does not answer here. Join the venue's Wi-Fi, then tap Try again."
                : "Neither the venue network nor the venue's internet address answers. Check this device's Wi-Fi or mobile data, then tap Try again.");
        }

        /// <summary>
        /// Try to reach the link's internet address only. A route found here is
        /// recorded with LanConfirmed:false.
        /// </summary>
        public static async Task<(PairingRoute? Route, string? Detail)> InternetRouteAsync(
            JalsaLixApi api, PairingLink link, CancellationToken ct = default)
        {
            if (link.InternetBase is not { } net || link.Machine is null)
                return (null, InternetLanOnlyText);

            // Bounded for the same reason as ChooseRouteAsync.
            var h = await api.GetHelloAtAsync(net, ct, InternetHelloTimeout);
            if (ct.IsCancellationRequested) return (null, null);
            if (h is not null && SameMachine(h, link.Machine))
                return (new PairingRoute(net, true, h,
                    new PairingRoutes(net, net, link.Machine, LanConfirmed: false)), null);

            return (null, h is null
                ? $"The venue's internet address ({link.InternetHost}) does not answer. Check this device's internet connection, then tap Try again."
                : $"Another JalsaLix service answers ({Trimmed(h.os_machinename) ?? "unnamed"}), not the one this link is for ({link.Machine}). Ask for a new link.");
        }

        /// <summary>
        /// Names are compared case-insensitively after trimming; a blank reported name never equals
        /// a machine name.
        /// </summary>
        private static bool SameMachine(ApiContracts.MobileReports.Hello_Api hello, string machine)
            => string.Equals(Trimmed(hello.os_machinename), machine, StringComparison.OrdinalIgnoreCase);

        private static string? Trimmed(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();

        /// <summary>
        /// \z rather than $ so a trailing newline cannot slip past the length and character checks.
        /// </summary>
        static readonly Regex MachineRule = new(@"^[A-Za-z0-9._-]{1,63}\z", RegexOptions.CultureInvariant);

        /// <summary>
        /// The hosts the parser accepts: the current one and the legacy one.
        /// </summary>
        public static readonly string[] Hosts = [Host, LegacyHost];

        /// <summary>
        /// The internet route may only name services on these internet domains.
        /// </summary>
        public static readonly string[] InternetDomains = [".inside-pos.app", ".servicebus.windows.net"];

        /// <summary>Allowance for device clock skew before a link is treated as expired locally.</summary>
        public static readonly TimeSpan ExpiryGrace = TimeSpan.FromMinutes(2);

        /// <summary>Bound for the internet route's hello.</summary>
        public static readonly TimeSpan InternetHelloTimeout = TimeSpan.FromSeconds(6);

        public const string InternetLanOnlyText = "This link pairs on the venue Wi-Fi only: the tablet works on the venue network only. Open the link on the venue's Wi-Fi and choose Open in this browser, or ask a manager to set the tablet's Web access to Also over the internet (Back Office > POS Terminals > the tablet) and make a new link.";
    }
}
