using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Pages.Reports;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// The names and screen of a new menu. It saves nothing: it closes with the new
/// <see cref="Menu_Api"/> as its data, and the menu list creates it and opens the editor.
/// </summary>
public partial class MenuCreateDialog : ComponentBase
{
    /// <summary>The Order and Online screens: all a user outside expert mode works with.</summary>
    private static readonly int[] BasicScreens = { 1, 50 };

    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    /// <summary>Offers only the POS and Online screens and the default type, as the list shows outside expert mode.</summary>
    [Parameter] public bool BasicOnly { get; set; }

    private string? _name;
    private string? _descr;
    private int _ctrlMode = 1;
    private int _type;

    private IEnumerable<Menus.Opt> Screens => BasicOnly ? Menus.CtrlModes.Where(o => BasicScreens.Contains(o.Value)) : Menus.CtrlModes;

    private void Create() => MudDialog.Close(DialogResult.Ok(new Menu_Api
    {
        menu_name = _name!.Trim(),
        menu_descr = _descr?.Trim() ?? "",
        menu_ctrlmode = _ctrlMode,
        menu_type = _type,
        menu_is_active = true,
        menu_categories = new(),
    }));
}
