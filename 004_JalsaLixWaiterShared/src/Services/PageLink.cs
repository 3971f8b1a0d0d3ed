namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// The single decision for "show the switch-to-Back-Office link". The gate is
/// the signed-in directory identity on a site-qualified page in a plain
/// browser — not a till, venue door or tablet.
/// </summary>
public static class PageLink
{
    /// <summary>
    /// Pure predicate: a browser that is not a till, venue door or tablet,
    /// with a signed-in directory identity and a valid site id.
    /// </summary>
    public static bool Offered(bool isBrowser, bool till, bool venueDoor, bool tablet, bool directorySignedIn, string? siteId)
        => isBrowser && !till && !venueDoor && !tablet
           && directorySignedIn
           && SignInReturn.IsSiteId(siteId);

    // The back-office link for the site the page encodes.
    public static string For(string baseUri, string relative, string siteId)
        => baseUri.TrimEnd('/') + "/" + SignInReturn.WithSite(relative.TrimStart('/'), siteId);
}
