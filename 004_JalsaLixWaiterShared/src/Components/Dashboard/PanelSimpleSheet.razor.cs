// PanelSimpleSheet.razor.cs — editor for the "simple" panel types: Statistics and Reports.
//
// The card title can be edited for every panel type. Saving closes the dialog with
// the edited panel.
//
// ReportButtons panels also get a choice between list and grid display. The bar
// itself is removed with the explicit "Remove from this tab" button.
using JalsaLix.Waiter.Shared.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components.Dashboard;

/// <summary>
/// Shows a MudBlazor dialog that edits a working copy of the passed-in panel, taken once in
/// OnInitialized. The text field and radio group write straight into the fields below through their
/// ValueChanged callbacks, and Save tidies those fields before closing with the copy. The dialog
/// can close three ways: Ok with a DashboardPanel (Save), Ok with the RemoveResult string (remove
/// button), or Cancel. The caller must therefore check the type of the result data.
/// </summary>
public class PanelSimpleSheet : ComponentBase
{
    /// <summary>
    /// Dialog result marker for the "Remove from this tab" button.
    /// </summary>
    public const string RemoveResult = "remove";

    /// <summary>
    /// Cascaded by the dialog service; all three buttons close the dialog through it.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;
    /// <summary>
    /// Only read once, in OnInitialized; every edit goes to _p instead.
    /// </summary>
    [Parameter] public DashboardPanel Panel { get; set; } = default!;

    /// <summary>
    /// Working copy that the bindings and Save mutate. This placeholder instance is replaced in
    /// OnInitialized before the first render.
    /// </summary>
    private DashboardPanel _p = new();
    /// <summary>
    /// Shown as the text field placeholder, so an empty title still shows the name the card would
    /// otherwise carry.
    /// </summary>
    private string _defaultTitle = "";
    private bool _asList;

    protected override void OnInitialized()
    {
        _p = Panel.Clone();
        _defaultTitle = DashboardPanelCard.DefaultTitle(_p.Type);
        // Both null and false map to the grid option.
        _asList = _p.ButtonsAsList.GetValueOrDefault(); // false = Grid, the default
    }

    private void Save()
    {
        // Trims the title, and stores null when it is blank: "  Sales " becomes "Sales", and "   "
        // becomes null.
        _p.Title = string.IsNullOrWhiteSpace(_p.Title) ? null : _p.Title.Trim();
        // Only ReportButtons panels have this value rewritten; other types keep whatever the clone
        // held. It is stored as true or null, never false, so choosing grid clears any earlier
        // true.
        if (_p.Type == DashboardPanelType.ReportButtons)
            _p.ButtonsAsList = _asList ? true : null; // null = Grid, the default
        MudDialog.Close(DialogResult.Ok(_p));
    }

    /// <summary>
    /// The render tree is hand-built. Keep each sequence number fixed to its call site, because the
    /// renderer diffs by sequence number. The skipped numbers are simply unused.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudStack>(2);
            content.AddComponentParameter(3, "Spacing", 3);
            content.AddAttribute(4, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<MudTextField<string>>(5);
                stack.AddComponentParameter(6, "Label", "Name");
                stack.AddComponentParameter(7, "Placeholder", _defaultTitle);
                // Immediate pushes every keystroke into _p.Title, so clicking Save while the field
                // still has focus keeps the latest text.
                stack.AddComponentParameter(8, "Immediate", true);
                stack.AddComponentParameter(9, "Value", _p.Title);
                stack.AddComponentParameter(10, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, (string value) => { _p.Title = value; }));
                stack.CloseComponent();

                // Uses the same condition as Save, so the list/grid choice is only offered where
                // Save will store it.
                if (_p.Type == DashboardPanelType.ReportButtons)
                {
                    stack.OpenElement(11, "div");
                    stack.OpenComponent<MudText>(12);
                    stack.AddComponentParameter(13, "Typo", Typo.caption);
                    stack.AddComponentParameter(14, "Style", "opacity:0.75;");
                    stack.AddAttribute(15, "ChildContent", (RenderFragment)(text => text.AddContent(16, "Look")));
                    stack.CloseComponent();

                    // Bound to _asList; the two radios below carry true for list and false for
                    // grid.
                    stack.OpenComponent<MudRadioGroup<bool>>(18);
                    stack.AddComponentParameter(19, "Value", _asList);
                    stack.AddComponentParameter(20, "ValueChanged",
                        EventCallback.Factory.Create<bool>(this, (bool value) => { _asList = value; }));
                    stack.AddAttribute(21, "ChildContent", (RenderFragment)(group =>
                    {
                        group.OpenComponent<MudRadio<bool>>(22);
                        group.AddComponentParameter(23, "Value", true);
                        group.AddAttribute(24, "ChildContent", (RenderFragment)(radio => radio.AddContent(25, "List — one row per report")));
                        group.CloseComponent();

                        group.OpenComponent<MudRadio<bool>>(27);
                        group.AddComponentParameter(28, "Value", false);
                        group.AddAttribute(29, "ChildContent", (RenderFragment)(radio => radio.AddContent(30, "Grid — buttons side by side")));
                        group.CloseComponent();
                    }));
                    stack.CloseComponent();
                    stack.CloseElement();
                }

                stack.OpenElement(31, "div");
                stack.OpenComponent<MudButton>(32);
                stack.AddComponentParameter(33, "Variant", Variant.Text);
                stack.AddComponentParameter(34, "Color", Color.Error);
                stack.AddComponentParameter(35, "StartIcon", Icons.Material.Filled.Delete);
                // Closes without calling Save, so any title or layout edits are discarded. The
                // result data is the RemoveResult string rather than a panel.
                stack.AddComponentParameter(36, "OnClick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Close(DialogResult.Ok(RemoveResult))));
                stack.AddAttribute(37, "ChildContent", (RenderFragment)(button => button.AddContent(38, "Remove from this tab")));
                stack.CloseComponent();
                stack.CloseElement();
            }));
            content.CloseComponent();
        }));
        builder.AddAttribute(39, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(40);
            actions.AddComponentParameter(41, "OnClick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Cancel()));
            actions.AddAttribute(42, "ChildContent", (RenderFragment)(button => button.AddContent(43, "Cancel")));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(45);
            actions.AddComponentParameter(46, "Color", Color.Primary);
            actions.AddComponentParameter(47, "Variant", Variant.Filled);
            actions.AddComponentParameter(48, "OnClick",
                EventCallback.Factory.Create<MouseEventArgs>(this, Save));
            actions.AddAttribute(49, "ChildContent", (RenderFragment)(button => button.AddContent(50, "Save")));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
