/*
 * Shows a modal numeric keypad whose text starts from Initial, is edited through a TillNumPad and
 * is returned as a Result pairing the ending key with the trimmed text. The render tree is built
 * by hand: a display, the num pad bound two-way to _text, orange ×, + and − keys, a green ENTER
 * key, and CANCEL and DONE actions. Every key that ends the dialog with a result goes through
 * Close. CANCEL cancels the dialog instead and returns no Result.
 */
using JalsaLix.Waiter.Shared.Components.Pos.Till;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components.Pos;

/// <summary>
/// Numeric keypad popup built on the till's <see cref="TillNumPad"/>. It closes
/// with the typed text and the key that ended it: Enter, Done, ×, + or −.
/// </summary>
public class PosKeypadDialog : ComponentBase
{
    /// <summary>
    /// Cascaded by the enclosing MudBlazor dialog; Close and the CANCEL button both act on this
    /// instance.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    [Parameter] public string? Initial { get; set; }

    private string _text = "";

    public enum KeypadKey
    {
        Enter,
        Done,
        Multiply,
        Plus,
        Minus
    }

    public sealed record Result(KeypadKey Key, string Text);

    protected override void OnInitialized()
    {
        // A null Initial starts the dialog empty; " 12 " starts it as "12".
        _text = Initial?.Trim() ?? "";
    }

    /// <summary>
    /// Trims again so edits with stray spaces still return clean text; e.g. "5 " closes as "5".
    /// </summary>
    private void Close(KeypadKey key) => MudDialog.Close(DialogResult.Ok(new Result(key, _text.Trim())));

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddComponentParameter(1, "Class", "tkp-dlg");
        builder.AddAttribute(2, "TitleContent", (RenderFragment)(b => b.AddContent(0, "KEYPAD")));
        builder.AddAttribute(3, "DialogContent", (RenderFragment)(b =>
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "tkp");

            b.OpenElement(2, "div");
            b.AddAttribute(3, "class", "till-display tkp-display");
            b.AddContent(4, _text);
            b.CloseElement();

            b.OpenElement(5, "div");
            b.AddAttribute(6, "class", "tkp-body");

            b.OpenComponent<TillNumPad>(7);
            b.AddComponentParameter(8, "AllowDecimal", true);
            b.AddComponentParameter(9, "MaxDecimals", 3);
            b.AddComponentParameter(10, "MaxLength", 32);
            b.AddComponentParameter(11, "KeepLeadingZero", true);
            // Enter pressed on the num pad closes with the same key as the green ENTER button.
            b.AddComponentParameter(12, "OnEnter", EventCallback.Factory.Create(this, () => Close(KeypadKey.Enter)));
            b.AddComponentParameter(13, "Value", _text);
            // Writes each edit back to _text so the display and Close see it; the next render
            // passes it back in as Value.
            b.AddComponentParameter(14, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _text = v));
            b.CloseComponent();

            b.OpenElement(15, "div");
            b.AddAttribute(16, "class", "tkp-side");
            AddSideKey(b, 17, "X", KeypadKey.Multiply);
            AddSideKey(b, 18, "+", KeypadKey.Plus);
            AddSideKey(b, 19, "−", KeypadKey.Minus);

            b.OpenElement(20, "button");
            b.AddAttribute(21, "type", "button");
            b.AddAttribute(22, "class", "tkey tkey--green tkp-enter");
            b.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Close(KeypadKey.Enter)));
            // Preventing the mousedown default stops the click from moving focus onto the button.
            b.AddEventPreventDefaultAttribute(24, "onmousedown", true);
            b.AddMarkupContent(25, "<span>ENTER</span><span class=\"tkp-enter-hint\">PLU, Barcode, Customer No.</span>");
            b.CloseElement();

            b.CloseElement();
            b.CloseElement();
            b.CloseElement();
        }));
        builder.AddAttribute(4, "DialogActions", (RenderFragment)(b =>
        {
            b.OpenElement(0, "button");
            b.AddAttribute(1, "type", "button");
            b.AddAttribute(2, "class", "tkey tkey--red tkp-act");
            // Cancels the dialog with no Result, so no KeypadKey reaches the caller.
            b.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Cancel()));
            b.AddContent(4, "CANCEL");
            b.CloseElement();

            b.OpenElement(5, "button");
            b.AddAttribute(6, "type", "button");
            b.AddAttribute(7, "class", "tkey tkey--blue tkp-act");
            b.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Close(KeypadKey.Done)));
            b.AddContent(9, "DONE");
            b.CloseElement();
        }));
        builder.CloseComponent();
    }

    private void AddSideKey(RenderTreeBuilder b, int sequence, string label, KeypadKey key)
    {
        // The region gives each side key its own sequence scope, so all three calls can reuse
        // numbers 0 to 5 without clashing when the tree is diffed.
        b.OpenRegion(sequence);
        b.OpenElement(0, "button");
        b.AddAttribute(1, "type", "button");
        b.AddAttribute(2, "class", "tkey tkey--orange");
        // The lambda captures this call's key, so each button closes with its own KeypadKey.
        b.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Close(key)));
        b.AddEventPreventDefaultAttribute(4, "onmousedown", true);
        b.AddContent(5, label);
        b.CloseElement();
        b.CloseRegion();
    }
}
