using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// One tile of a settings hub: the page's name, tag and colour, what it is for (or, for a setting
/// that lives on the POS, where to find it), and whether its integration is switched on.
/// </summary>
public partial class SettingsHubTile : ComponentBase
{
    /// <summary>How the hub draws this entry.</summary>
    [Parameter, EditorRequired] public HubEntry Look { get; set; } = null!;
    /// <summary>The page the tile opens; null for an entry with no page here.</summary>
    [Parameter] public SettingsTile? Tile { get; set; }
    /// <summary>The state of the group's master switch, when the page is a settings group.</summary>
    [Parameter] public SettingsGroupStatus_Api? Status { get; set; }

    private string? Route => Look.Route ?? Tile?.Route;

    /// <summary>
    /// The pill for a group's state: its text and a look ("on", "off" or "warn"). A group with a
    /// master switch is On or Off; one without shows only the keys still empty, which the next save
    /// fills from the defaults. Null when there is nothing to say, or the status is another group's.
    /// </summary>
    public static (string, string)? StatusOf(string group, SettingsGroupStatus_Api? status)
    {
        if (status is null || !string.Equals(status.settings_group, group, StringComparison.OrdinalIgnoreCase)) return null;
        if (status.has_master) return status.enabled ? ("On", "on") : ("Off", "off");
        return status.missing is { Count: > 0 } missing ? ($"{missing.Count} unset", "warn") : null;
    }
}
