namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// The address of a venue's POS service, <c>http://&lt;host&gt;:3928/apiv1http</c>, built from a
/// bare host or from whatever a person typed or a pairing link carried.
/// </summary>
public static class TillServiceAddress
{
    /// <summary>The service's default API port; a link or a typed address may leave it out.</summary>
    public const int DefaultPort = 3928;

    private const string ApiPath = "/apiv1http";

    /// <summary>The service address on <paramref name="host"/> (a name or an IP address) at the
    /// default port.</summary>
    public static string For(string host)
    {
        // An IPv6 address needs brackets inside a URL.
        var h = host.Contains(':') && !host.StartsWith('[') ? $"[{host}]" : host;
        return $"http://{h}:{DefaultPort}{ApiPath}";
    }

    /// <summary>
    /// The service address a typed text means, or null when it is blank or no address. A bare host
    /// or "host:port" gets http and, without a port, 3928; the page address
    /// (<c>…/apiv1http/app/</c>) is cut back to the API; a missing API path is added. For example
    /// "192.168.1.20" gives "http://192.168.1.20:3928/apiv1http".
    /// </summary>
    public static string? Normalize(string? text)
    {
        var t = text?.Trim();
        if (string.IsNullOrEmpty(t)) return null;
        var hasScheme = t.Contains("://", StringComparison.Ordinal);
        if (!Uri.TryCreate(hasScheme ? t : "http://" + t, UriKind.Absolute, out var u)
            || (u.Scheme != Uri.UriSchemeHttp && u.Scheme != Uri.UriSchemeHttps)
            || string.IsNullOrEmpty(u.Host))
            return null;

        // Only plain http falls back to the service port; https keeps its own default, since an
        // internet address is served on 443.
        var explicitPort = !u.IsDefaultPort || HasPort(t, hasScheme);
        var portPart = explicitPort ? ":" + u.Port : u.Scheme == Uri.UriSchemeHttp ? ":" + DefaultPort : "";

        var path = u.AbsolutePath.TrimEnd('/');
        var api = path.IndexOf(ApiPath, StringComparison.OrdinalIgnoreCase);
        path = api >= 0 ? path[..(api + ApiPath.Length)] : path + ApiPath;
        return $"{u.Scheme}://{u.Host}{portPart}{path}";
    }

    // "http://host:80" names its port although 80 is http's default.
    private static bool HasPort(string text, bool hasScheme)
    {
        var rest = hasScheme ? text[(text.IndexOf("://", StringComparison.Ordinal) + 3)..] : text;
        var authority = rest.Split('/', '?', '#')[0];
        var close = authority.LastIndexOf(']');
        return authority.IndexOf(':', close + 1) >= 0;
    }
}
