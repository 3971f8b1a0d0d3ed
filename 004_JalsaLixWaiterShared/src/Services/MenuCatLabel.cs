using JalsaLix.ApiContracts;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// The single chooser for how a tablet tab is titled: the group's own name
/// wins, then the menu's name, then a placeholder.
/// </summary>
public static class MenuCatLabel
{
    public static string For(MenuCategory_Api? c)
    {
        if (c is null) return "(unnamed tab)";
        var group = string.IsNullOrWhiteSpace(c.menucategory_name) ? null : c.menucategory_name.Trim();
        var menu = string.IsNullOrWhiteSpace(c.menucategory_menu_name) ? null : c.menucategory_menu_name.Trim();

        // Trimmed group name wins; the menu name is only used when the group name is blank.
        if (group is null)
            return menu ?? "(unnamed tab)";

        return group;
    }
}
