using System.Text.Json;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// The printing area (a POS register that prints) this device chose per site: what its orders
/// print at when it is not a till of its own. Kept in the app's storage per site.
/// </summary>
public sealed class PrintAreaService
{
    private const string KeyPrefix = "waiter.printarea.";
    private readonly IAppStorage _storage;
    private readonly SiteStore _sites;

    public PrintAreaService(IAppStorage storage, SiteStore sites)
    {
        _storage = storage;
        _sites = sites;
    }

    /// <summary>The chosen area changed.</summary>
    public event Action? Changed;

    /// <summary>The name of the area chosen for the selected site, or null when none is.</summary>
    public string? CurrentAreaName => Chosen()?.Name;

    /// <summary>
    /// The area writes are stamped with: the chosen one, but only while this device is on the
    /// venue's network (<paramref name="local"/>); away from it nothing should print at the venue.
    /// </summary>
    public Guid? EffectiveAreaId(bool local) => local ? Chosen()?.Id : null;

    /// <summary>Chooses the area for the selected site; null clears the choice.</summary>
    public void Choose(Guid? areaId, string? name)
    {
        if (_sites.GetSelectedId() is not { } site) return;
        _storage.SetString(KeyPrefix + site, areaId is { } id ? JsonSerializer.Serialize(new Area(id, name ?? "")) : "");
        Changed?.Invoke();
    }

    private Area? Chosen()
    {
        if (_sites.GetSelectedId() is not { } site) return null;
        var json = _storage.GetString(KeyPrefix + site);
        if (string.IsNullOrEmpty(json)) return null;
        try { return JsonSerializer.Deserialize<Area>(json); }
        catch (JsonException) { return null; }
    }

    private sealed record Area(Guid Id, string Name);
}
