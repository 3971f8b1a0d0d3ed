/*
 * A MudBlazor dialog that lets the user enter or edit a name, starting from the Name parameter,
 * and closes with the trimmed text as its result. The text field writes each keystroke into _name.
 * That field drives both the OK button's disabled state and the Enter-key submit, while Cancel
 * closes the dialog without a value.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components.Dashboard;

public class DashboardNameDialog : ComponentBase
{
    /// <summary>
    /// The dialog host supplies this as a cascading value, and Ok and the Cancel button both call
    /// through it.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;
    [Parameter] public string? Name { get; set; }

    /// <summary>
    /// Working copy of the text, so edits do not write back to the Name parameter.
    /// </summary>
    private string? _name;

    protected override void OnInitialized() => _name = Name;

    private void Ok()
    {
        // Blank or whitespace-only input is ignored, so pressing Enter on an empty field leaves
        // the dialog open; for example, "  Sales " closes the dialog with "Sales".
        if (!string.IsNullOrWhiteSpace(_name))
        {
            MudDialog.Close(DialogResult.Ok(_name!.Trim()));
        }
    }

    private void OnKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Enter") Ok();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudTextField<string>>(2);
            content.AddAttribute(3, "Label", "Name");
            content.AddAttribute(4, "Placeholder", "e.g. Managers");
            content.AddAttribute(5, "MaxLength", 60);
            content.AddAttribute(6, "AutoFocus", true);
            // The field updates _name on each keystroke rather than on blur, so Enter sees the
            // current text and the OK button re-enables without leaving the field.
            content.AddAttribute(7, "Immediate", true);
            content.AddAttribute(8, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
            content.AddAttribute(9, "Value", _name);
            content.AddAttribute(10, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { _name = value; }));
            content.CloseComponent();
        }));
        builder.AddAttribute(11, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(12);
            actions.AddAttribute(13, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { MudDialog.Cancel(); }));
            actions.AddAttribute(14, "ChildContent", (RenderFragment)(child => child.AddContent(15, "Cancel")));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(17);
            actions.AddAttribute(18, "Color", Color.Primary);
            actions.AddAttribute(19, "Variant", Variant.Filled);
            actions.AddAttribute(20, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Ok));
            // This is recomputed from _name on each render, matching the check inside Ok.
            actions.AddAttribute(21, "Disabled", string.IsNullOrWhiteSpace(_name));
            actions.AddAttribute(22, "ChildContent", (RenderFragment)(child => child.AddContent(23, "OK")));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
