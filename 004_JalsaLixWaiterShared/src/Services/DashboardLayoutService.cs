using System.Text.Json;
using System.Text.Json.Serialization;
using JalsaLix.Waiter.Shared.Models;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Reads and writes dashboard layouts as JSON: property names as declared and enum values by
/// member name, the form the built-in layouts (<see cref="StandardDashboard"/>,
/// <see cref="ClassicDashboard"/>) are written in.
/// </summary>
public sealed class DashboardLayoutService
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
}
