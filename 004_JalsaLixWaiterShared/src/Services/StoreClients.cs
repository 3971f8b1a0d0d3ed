using JalsaLix.Waiter.Shared.Models;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// A connection to each of the owner's stores: the store in use through the app's own client,
/// any other through a POS token the Directory mints for it, reused until it runs out.
/// </summary>
public sealed class StoreClients(JalsaLixApi api, SiteStore sites, DirectorySitesService directory, HttpClient http)
{
    private readonly Dictionary<string, (string Token, DateTimeOffset? Expires)> _tokens = [];

    /// <summary>The client for the store, or why there is none.</summary>
    public async Task<(JalsaLixApi? Client, string? Error)> ForAsync(Site site, CancellationToken ct)
    {
        if (site.Id == sites.GetSelectedId()) return (api, null);
        if (!_tokens.TryGetValue(site.Id, out var held) || held.Expires is { } end && end <= DateTimeOffset.UtcNow.AddMinutes(1))
        {
            var t = await directory.GetPosTokenAsync(site.Id, ct);
            if (!t.IsOk) return (null, t.Error);
            _tokens[site.Id] = held = (t.Token!, t.ExpiresUtc);
        }
        var client = new JalsaLixApi(http) { BearerToken = held.Token };
        client.UseBaseUrl(site.ReportsBaseUrl);
        return (client, null);
    }
}
