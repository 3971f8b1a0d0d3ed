using System.Text.Json;
using System.Text.Json.Serialization;
using JalsaLix.Waiter.Shared.Models;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Reads and writes dashboard layouts as JSON: property names as declared and enum values by
/// member name, the form the built-in layouts (<see cref="StandardDashboard"/>,
/// <see cref="ClassicDashboard"/>) are written in. The tabs a user makes are kept in the app's
/// storage per site and user: the order of their ids under one key, each tab under its own.
/// </summary>
public sealed class DashboardLayoutService(IAppStorage storage)
{
    private static readonly JsonSerializerOptions Compact = Options(false);
    private static readonly JsonSerializerOptions Indented = Options(true);

    private static JsonSerializerOptions Options(bool indented) => new()
    {
        WriteIndented = indented,
        // Unset options stay out, so a saved layout only carries what was chosen.
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Converters = { new JsonStringEnumConverter() },
    };

    /// <summary>The layout as JSON; the same layout always gives the same text, so two texts can be
    /// compared to see whether anything changed.</summary>
    public static string Serialize(DashboardLayout layout, bool indented)
        => JsonSerializer.Serialize(layout, indented ? Indented : Compact);

    /// <summary>The layout in <paramref name="json"/>, or null when it is blank or not a layout.</summary>
    public static DashboardLayout? TryParse(string? json)
    {
        if (string.IsNullOrWhiteSpace(json)) return null;
        try { return JsonSerializer.Deserialize<DashboardLayout>(json, Compact); }
        catch (JsonException) { return null; }
    }

    /// <summary>The user's own tabs at the site, in their order; empty when none was saved.</summary>
    public List<DashboardLayout> Load(string site, string user)
    {
        var ids = storage.GetString(Key("tabs", site, user));
        if (string.IsNullOrEmpty(ids)) return [];
        // A tab whose text is gone or unreadable is left out rather than failing the others.
        return [.. ids.Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Select(id => TryParse(storage.GetString(Key("tab", site, user) + "." + id)))
            .OfType<DashboardLayout>()];
    }

    /// <summary>Keeps <paramref name="tabs"/> as the user's tabs at the site; a tab no longer among them is dropped.</summary>
    public void Save(string site, string user, IReadOnlyList<DashboardLayout> tabs)
    {
        foreach (var gone in Load(site, user).Where(old => tabs.All(t => t.Id != old.Id)))
            storage.SetString(Key("tab", site, user) + "." + gone.Id, null!);
        foreach (var tab in tabs)
            storage.SetString(Key("tab", site, user) + "." + tab.Id, Serialize(tab, false));
        storage.SetString(Key("tabs", site, user), string.Join(' ', tabs.Select(t => t.Id)));
    }

    /// <summary>The id of the tab the dashboard opens on, or null for the built-in one.</summary>
    public string? First(string site, string user) => storage.GetString(Key("first", site, user)) is { Length: > 0 } id ? id : null;

    public void SetFirst(string site, string user, string? id) => storage.SetString(Key("first", site, user), id!);

    private static string Key(string what, string site, string user) => $"waiter.dashboard.{what}.{site}.{user}";
}
