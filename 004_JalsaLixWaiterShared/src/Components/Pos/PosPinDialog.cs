/*
 * Builds the PIN dialog in code rather than markup. The text field writes _pin on every keystroke,
 * so the OK button's disabled state and the Enter key both see the current text. Closing gives the
 * caller one of three results: a trimmed PIN string, a RemoteRequested instance when
 * ShowRemoteOption is on and chosen, or a cancel with no data. The caller tells the first two
 * apart by their type.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components.Pos;

/// <summary>
/// Manager PIN prompt outside the till look. Closes with the typed PIN as a string, or with a
/// <see cref="RemoteRequested"/> when the waiter asks for a manager's approval from afar instead;
/// Cancel returns nothing.
/// </summary>
public class PosPinDialog : ComponentBase
{
    /// <summary>The result that asks for remote approval instead of a PIN (matched by type).</summary>
    public sealed class RemoteRequested;

    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    [Parameter] public string Title { get; set; } = "Manager PIN";
    [Parameter] public string? Message { get; set; }
    [Parameter] public string ConfirmText { get; set; } = "OK";
    [Parameter] public bool ShowRemoteOption { get; set; }

    /// <summary>
    /// Null until the first keystroke; it is never cleared inside the dialog.
    /// </summary>
    private string? _pin;

    /// <summary>
    /// The PIN is sent trimmed, so " 1234 " closes with "1234".
    /// </summary>
    private void Ok()
    {
        // An empty PIN is never sent; the button stays disabled for the same reason.
        if (!string.IsNullOrWhiteSpace(_pin)) MudDialog.Close(DialogResult.Ok(_pin.Trim()));
    }

    private void OnKey(KeyboardEventArgs e)
    {
        // Enter goes through Ok, so a blank PIN never closes the dialog this way either.
        if (e.Key is "Enter" or "NumpadEnter") Ok();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Fully qualified because the name MudDialog here refers to the cascading property.
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "TitleContent", (RenderFragment)(b => b.AddContent(0, Title)));
        builder.AddAttribute(2, "DialogContent", (RenderFragment)(b =>
        {
            if (!string.IsNullOrEmpty(Message))
            {
                b.OpenComponent<MudText>(0);
                b.AddAttribute(1, "Typo", Typo.body2);
                b.AddAttribute(2, "Class", "mb-3");
                b.AddAttribute(3, "ChildContent", (RenderFragment)(t => t.AddContent(0, Message)));
                b.CloseComponent();
            }
            b.OpenComponent<MudTextField<string>>(4);
            b.AddAttribute(5, "Label", "PIN");
            b.AddAttribute(6, "InputType", InputType.Password);
            // Immediate makes ValueChanged fire on each keystroke instead of on blur, which keeps
            // _pin current for the button and the Enter key.
            b.AddAttribute(7, "Immediate", true);
            b.AddAttribute(8, "AutoFocus", true);
            b.AddAttribute(9, "Variant", Variant.Outlined);
            b.AddAttribute(10, "Value", _pin);
            b.AddAttribute(11, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _pin = v));
            b.AddAttribute(12, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKey));
            b.CloseComponent();
            // When this option is off, the only outcomes are a PIN or Cancel.
            if (ShowRemoteOption)
            {
                b.OpenComponent<MudButton>(13);
                b.AddAttribute(14, "Variant", Variant.Text);
                b.AddAttribute(15, "Color", Color.Secondary);
                b.AddAttribute(16, "Class", "mt-3");
                b.AddAttribute(17, "StartIcon", Icons.Material.Filled.PhonelinkRing);
                b.AddAttribute(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this,
                    () => MudDialog.Close(DialogResult.Ok(new RemoteRequested()))));
                b.AddAttribute(19, "ChildContent", (RenderFragment)(t => t.AddContent(0, "Ask a manager remotely")));
                b.CloseComponent();
            }
        }));
        builder.AddAttribute(3, "DialogActions", (RenderFragment)(b =>
        {
            b.OpenComponent<MudButton>(0);
            // Cancel closes with a cancelled result that carries no data.
            b.AddAttribute(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Cancel()));
            b.AddAttribute(2, "ChildContent", (RenderFragment)(t => t.AddContent(0, "Cancel")));
            b.CloseComponent();

            b.OpenComponent<MudButton>(3);
            b.AddAttribute(4, "Variant", Variant.Filled);
            b.AddAttribute(5, "Color", Color.Primary);
            // Re-evaluated on each render, which the per-keystroke updates trigger.
            b.AddAttribute(6, "Disabled", string.IsNullOrWhiteSpace(_pin));
            b.AddAttribute(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Ok));
            b.AddAttribute(8, "ChildContent", (RenderFragment)(t => t.AddContent(0, ConfirmText)));
            b.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
