/*
 * Asks for one line of text on the till keyboard inside a MudBlazor dialog. The text lives in
 * _text: it starts from Current, every keyboard change updates it, and OK or Enter closes the
 * dialog with it through DialogResult.Ok. CANCEL closes through the cascaded dialog instance with
 * no data, so the dialog has to be opened by the dialog service that supplies that instance.
 */
using JalsaLix.Waiter.Shared.Components.Pos.Till;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components.Pos;

/// <summary>
/// One line of free text on the till keyboard (a comment, a tag, a search). Closes with the
/// typed text as a string, which may be empty: the caller decides what blank means. Cancel
/// returns nothing.
/// </summary>
public class PosTagDialog : ComponentBase
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    [Parameter] public string Title { get; set; } = "";
    [Parameter] public string? Label { get; set; }
    [Parameter] public string? Current { get; set; }
    [Parameter] public string? Hint { get; set; }
    /// <summary>
    /// This limit is handed to the keyboard as it stands, with 200 characters as the default.
    /// </summary>
    [Parameter] public int MaxLength { get; set; } = 200;

    private string _text = "";

    /// <summary>
    /// Current is read only once, at start, so a later change to the parameter does not overwrite
    /// what the user has typed.
    /// </summary>
    protected override void OnInitialized() => _text = Current ?? "";

    /// <summary>
    /// The OK button and Enter on the keyboard both close through here. An empty string is returned
    /// as it is, not turned into a cancel.
    /// </summary>
    private void Ok() => MudDialog.Close(DialogResult.Ok(_text));

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "TitleContent", (RenderFragment)(b => b.AddContent(0, Title)));
        builder.AddAttribute(2, "DialogContent", (RenderFragment)(b =>
        {
            if (!string.IsNullOrEmpty(Label))
            {
                b.OpenElement(0, "div");
                b.AddAttribute(1, "class", "tn-label");
                b.AddContent(2, Label);
                b.CloseElement();
            }
            b.OpenComponent<TillKeyboard>(3);
            b.AddComponentParameter(4, "Value", _text);
            // A null value from the keyboard is stored as an empty string, so the result is never
            // null.
            b.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _text = v ?? ""));
            b.AddComponentParameter(6, "MaxLength", MaxLength);
            // The label also serves as the keyboard's placeholder, even when it is already shown
            // above.
            b.AddComponentParameter(7, "Placeholder", Label);
            b.AddComponentParameter(8, "OnEnter", EventCallback.Factory.Create(this, Ok));
            b.CloseComponent();
            if (!string.IsNullOrEmpty(Hint))
            {
                b.OpenElement(9, "div");
                b.AddAttribute(10, "class", "tn-hint");
                b.AddContent(11, Hint);
                b.CloseElement();
            }
        }));
        builder.AddAttribute(3, "DialogActions", (RenderFragment)(b =>
        {
            b.OpenElement(0, "button");
            b.AddAttribute(1, "type", "button");
            b.AddAttribute(2, "class", "tkey tkey--red");
            // Cancel closes with a cancelled result, which carries none of the typed text.
            b.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Cancel()));
            b.AddContent(4, "CANCEL");
            b.CloseElement();

            b.OpenElement(5, "button");
            b.AddAttribute(6, "type", "button");
            b.AddAttribute(7, "class", "tkey tkey--green");
            b.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Ok));
            b.AddContent(9, "OK");
            b.CloseElement();
        }));
        builder.CloseComponent();
    }
}
