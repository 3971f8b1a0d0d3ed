using Microsoft.AspNetCore.Components;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Detects the appliance origin: when the page is served from an appliance's
/// embedded host (<c>http://&lt;appliance&gt;/apiv1http/app</c>), reports the
/// API base on that same host.
/// </summary>
public class LocalHostMode
{
    private const string AppSegment = "/apiv1http/app";

    /// <summary>The site id used on the appliance's own host.</summary>
    public const string SiteId = "local";

    /// <summary>True on the appliance's own embedded host.</summary>
    public bool IsActive { get; }

    public string ApiBase { get; }

    public LocalHostMode(NavigationManager nav)
    {
        var baseUri = nav.BaseUri;
        // The first match wins, compared case-insensitively.
        var i = baseUri.IndexOf(AppSegment, StringComparison.OrdinalIgnoreCase);
        // Off the appliance path both properties keep their defaults: IsActive false and ApiBase
        // null.
        if (i < 0) return;

        IsActive = true;
        ApiBase = baseUri[..i] + "/apiv1http";
    }
}
