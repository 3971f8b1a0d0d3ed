/*
 * Builds a MudBlazor dialog by hand in BuildRenderTree, choosing a full keyboard when Kind is
 * exactly "text" and a display plus numeric pad otherwise. Both keyboards write back into the
 * private _text buffer through ValueChanged callbacks. Their Enter key and the OK button both
 * close the dialog with that buffer, while Cancel closes it without a value. _text is seeded from
 * Current once, at initialization.
 */
using JalsaLix.Waiter.Shared.Components.Pos.Till;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>On-screen keyboard dialog for Back Office inputs. Reuses the Till POS familiar
/// keyboards (TillKeyboard for free text, TillNumPad for numeric / decimal entry) inside a
/// Mud dialog with familiar-light scope. Returns the typed value on OK; null on cancel.</summary>
public class BackOfficeKeyboardDialog : ComponentBase
{
    /// <summary>
    /// Ok and Cancel call through this cascaded instance, so the component expects to be opened as
    /// dialog content.
    /// </summary>
    [CascadingParameter] IMudDialogInstance MudDialog { get; set; } = default!;

    /// <summary>
    /// Also passed as the placeholder of the text keyboard.
    /// </summary>
    [Parameter] public string Title { get; set; } = "Keyboard";

    /// <summary>"text" → full alphanumeric TillKeyboard. "decimal" / "number" → numeric TillNumPad.</summary>
    [Parameter] public string Kind { get; set; } = "text";

    /// <summary>
    /// Only the text keyboard receives this; the numeric pad gets a fixed 16.
    /// </summary>
    [Parameter] public int MaxLength { get; set; } = 500;

    [Parameter] public string? Current { get; set; }

    private string _text = "";

    protected override void OnInitialized()
    {
        // Runs once, so a later parameter update from the parent does not overwrite what the user
        // has typed.
        _text = Current ?? "";
    }

    private void Ok() => MudDialog.Close(DialogResult.Ok(_text));
    private void Cancel() => MudDialog.Cancel();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "TitleContent", (RenderFragment)(title => title.AddContent(2, Title)));
        builder.AddAttribute(3, "DialogContent", (RenderFragment)RenderContent);
        builder.AddAttribute(25, "DialogActions", (RenderFragment)RenderActions);
        builder.CloseComponent();
    }

    private void RenderContent(RenderTreeBuilder content)
    {
        content.OpenElement(4, "div");
        content.AddAttribute(5, "class", "till-familiar till-pos till-light bo-kb");
        // Ordinal, case-sensitive match: "number", "decimal", "Text" or any other value all take
        // the numeric branch.
        if (Kind == "text")
        {
            content.OpenComponent<TillKeyboard>(6);
            content.AddComponentParameter(7, "Value", _text);
            // A callback bound to this component re-renders it after each change, keeping Value
            // and the display in step with _text.
            content.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, (string v) => _text = v));
            content.AddComponentParameter(9, "Placeholder", Title);
            content.AddComponentParameter(10, "MaxLength", MaxLength);
            content.AddComponentParameter(11, "OnEnter", EventCallback.Factory.Create(this, Ok));
            content.CloseComponent();
        }
        else
        {
            // This display echoes _text above the pad and refreshes on each ValueChanged
            // re-render.
            content.OpenElement(12, "div");
            content.AddAttribute(13, "class", "tn-entry");
            content.OpenElement(14, "div");
            content.AddAttribute(15, "class", "till-display tn-display");
            content.AddContent(16, _text);
            content.CloseElement();
            content.CloseElement();
            content.AddMarkupContent(17, "\r\n                ");
            content.OpenComponent<TillNumPad>(18);
            content.AddComponentParameter(19, "Value", _text);
            content.AddComponentParameter(20, "ValueChanged", EventCallback.Factory.Create<string>(this, (string v) => _text = v));
            // True only for exactly "decimal"; "number" and any other non-text kind pass false.
            content.AddComponentParameter(21, "AllowDecimal", Kind == "decimal");
            // Fixed limits, unaffected by the MaxLength parameter.
            content.AddComponentParameter(22, "MaxDecimals", 4);
            content.AddComponentParameter(23, "MaxLength", 16);
            content.AddComponentParameter(24, "OnEnter", EventCallback.Factory.Create(this, Ok));
            content.CloseComponent();
        }
        content.CloseElement();
    }

    private void RenderActions(RenderTreeBuilder actions)
    {
        actions.OpenComponent<MudButton>(26);
        actions.AddComponentParameter(27, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        actions.AddAttribute(28, "ChildContent", (RenderFragment)(label => label.AddContent(29, "Cancel")));
        actions.CloseComponent();
        actions.AddMarkupContent(30, "\r\n        ");
        actions.OpenComponent<MudButton>(31);
        actions.AddComponentParameter(32, "Variant", Variant.Filled);
        actions.AddComponentParameter(33, "Color", Color.Primary);
        // Shares Ok with both keyboards' Enter, so the result is the current _text, an empty
        // string rather than null if nothing was typed.
        actions.AddComponentParameter(34, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Ok));
        actions.AddAttribute(35, "ChildContent", (RenderFragment)(label => label.AddContent(36, "OK")));
        actions.CloseComponent();
    }
}
