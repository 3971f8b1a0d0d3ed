using System.Globalization;
using JalsaLix.Waiter.Shared.Components.Pos.Till;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components.Pos;

/// <summary>
/// Till-style keypad dialog for entering a single number (e.g. cash-float count, petty-cash amount).
/// <c>DialogResult.Data</c> is the entered decimal on OK and <c>null</c> on cancel.
/// </summary>
public class PosNumberDialog : ComponentBase
{
    /// <summary>Shared conventional value for “clear” on numeric fields (null alone means the clear button is hidden).</summary>
    public static readonly object EmptyValue = new();

    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    [Parameter] public string Title { get; set; } = "Enter value";
    [Parameter] public string Label { get; set; } = "Value";
    [Parameter] public decimal Initial { get; set; }
    [Parameter] public decimal Min { get; set; }
    /// <summary>
    /// Values typed above this are lowered to it on OK rather than refused, so the keypad never
    /// blocks over-long entries.
    /// </summary>
    [Parameter] public decimal Max { get; set; } = 1_000_000m;
    [Parameter] public string? Suffix { get; set; }
    [Parameter] public string? Hint { get; set; }

    /// <summary>true → integer entry only (till cash count, picking numbers); false → decimals allowed up to <see cref="MaxDecimals"/> (money, amounts, weights).</summary>
    [Parameter] public bool WholeNumber { get; set; }

    /// <summary>For non-whole-number entry only: max decimal places accepted. Default 2 (cash/money). Set 3 for weights/scales where cents are insufficient; irrelevant when <see cref="WholeNumber"/> is true.</summary>
    [Parameter] public int MaxDecimals { get; set; } = 2;

    /// <summary>Null → no clear button. Else label of a button that closes the dialog with OK and <see cref="EmptyValue"/> (e.g. "Clear amount").</summary>
    [Parameter] public string? EmptyText { get; set; }

    private decimal _value;
    private string _text = "";

    /// <summary>
    /// Parameters are read once here; a parent changing Initial after the dialog opens does not
    /// reset the text being typed.
    /// </summary>
    protected override void OnInitialized()
    {
        _value = Initial;
        // A zero Initial leaves the display empty, so OK stays disabled until a digit is pressed
        // and zero is never confirmed by accident.
        if (Initial != 0)
            _text = Initial.ToString(Initial % 1 == 0 ? "0" : (MaxDecimals > 2 ? "0.00#" : "0.00"), CultureInfo.CurrentCulture);
    }

    private void Ok()
    {
        // Text that does not parse in the current culture leaves the dialog open with no message.
        if (!decimal.TryParse(_text, NumberStyles.Number, CultureInfo.CurrentCulture, out var v)) return;
        _value = v;
        // Min is applied before Max, so if Min is above Max the result is Max.
        if (_value < Min) _value = Min;
        if (_value > Max) _value = Max;
        // The result is a boxed decimal, whereas Empty returns the EmptyValue object; callers must
        // tell these apart by reference, not by value.
        MudDialog.Close(DialogResult.Ok(_value));
    }

    private void Cancel() => MudDialog.Cancel();

    /// <summary>Closes OK with <see cref="EmptyValue"/> for conventional “clear / empty” (e.g. amount overrides).</summary>
    private void Empty() => MudDialog.Close(DialogResult.Ok<object?>(EmptyValue));

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "TitleContent", (RenderFragment)(title => title.AddContent(2, Title)));
        builder.AddAttribute(3, "DialogContent", (RenderFragment)RenderEntry);
        builder.AddAttribute(4, "DialogActions", (RenderFragment)RenderActions);
        builder.CloseComponent();
    }

    private void RenderEntry(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tn-entry");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tn-label");
        builder.AddContent(4, Label);
        builder.CloseElement();
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "till-display tn-display");
        builder.AddContent(7, _text);
        // The suffix follows the typed text in the same display, with a space, only when one is
        // given.
        builder.AddContent(8, string.IsNullOrEmpty(Suffix) ? null : " " + Suffix);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<TillNumPad>(9);
        builder.AddComponentParameter(10, "AllowDecimal", !WholeNumber);
        builder.AddComponentParameter(11, "MaxDecimals", MaxDecimals);
        builder.AddComponentParameter(12, "OnEnter", EventCallback.Factory.Create(this, Ok));
        builder.AddComponentParameter(13, "Value", _text);
        // The keypad owns editing; this only keeps the text shown and parsed in step with it.
        builder.AddComponentParameter(14, "ValueChanged", EventCallback.Factory.Create<string>(this, text => _text = text));
        builder.CloseComponent();

        if (!string.IsNullOrEmpty(Hint))
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "tn-hint");
            builder.AddContent(17, Hint);
            builder.CloseElement();
        }
    }

    private void RenderActions(RenderTreeBuilder builder)
    {
        // Clear comes first so Cancel and OK stay in the same place whether or not it is shown.
        if (!string.IsNullOrEmpty(EmptyText))
        {
            builder.OpenComponent<MudButton>(0);
            builder.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Empty));
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content => content.AddContent(3, EmptyText)));
            builder.CloseComponent();
        }

        builder.OpenComponent<MudButton>(4);
        builder.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(content => content.AddContent(7, "Cancel")));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(8);
        builder.AddComponentParameter(9, "Variant", Variant.Filled);
        builder.AddComponentParameter(10, "Color", Color.Primary);
        builder.AddComponentParameter(11, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Ok));
        // Disabled only for empty text, so OK can still be pressed with unparseable text and do
        // nothing.
        builder.AddComponentParameter(12, "Disabled", _text.Length == 0);
        builder.AddAttribute(13, "ChildContent", (RenderFragment)(content => content.AddContent(14, "OK")));
        builder.CloseComponent();
    }
}
