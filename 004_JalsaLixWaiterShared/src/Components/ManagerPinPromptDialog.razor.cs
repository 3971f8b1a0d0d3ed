/*
 * Shows a manager PIN prompt as a MudBlazor dialog whose content is built in code by
 * BuildRenderTree rather than in markup. AskAsync opens the dialog with a title and message,
 * awaits its Result, and returns the PIN or null. Each keystroke stores the typed value in _pin
 * through ValueChanged. Pressing Enter or the confirm button closes the dialog with that string.
 * The optional remote button closes it with a RemoteRequested object instead.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using JalsaLix.Waiter.Shared.Components.Pos;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// Re-entry prompt for a manager PIN.
/// </summary>
public class ManagerPinPromptDialog : ComponentBase
{
    /// <summary>
    /// Cascaded by the MudBlazor dialog host; calling Close or Cancel on it completes the Result
    /// that AskAsync awaits.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    [Parameter] public string Message { get; set; } = "";

    /// <summary>The confirm key's wording.</summary>
    [Parameter] public string ConfirmText { get; set; } = "Continue";

    /// <summary>Offers asking a manager remotely, which closes with a <see cref="PosPinDialog.RemoteRequested"/>.</summary>
    [Parameter] public bool ShowRemoteOption { get; set; }

    /// <summary>
    /// Null until the first keystroke. Because the field is Immediate, it updates on every key, so
    /// the confirm button's Disabled state follows the typing.
    /// </summary>
    private string? _pin;

    private void OnKey(KeyboardEventArgs e)
    {
        // Enter with an empty PIN does nothing, matching the disabled confirm button.
        if (e.Key == "Enter" && !string.IsNullOrEmpty(_pin))
        {
            MudDialog.Close(DialogResult.Ok(_pin));
        }
    }

    /// <summary>
    /// Sets only Message, so ConfirmText keeps "Continue" and the remote button stays hidden.
    /// </summary>
    public static async Task<string?> AskAsync(IDialogService dialogs, string title, string message)
    {
        var parameters = new DialogParameters<ManagerPinPromptDialog>
        {
            { x => x.Message, message },
        };
        var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.ExtraSmall, FullWidth = true };
        var dialog = await dialogs.ShowAsync<ManagerPinPromptDialog>(title, parameters, options);
        var result = await dialog.Result;
        // Covers the Cancel button and the header close button, which both end the dialog as
        // cancelled.
        if (result is null || result.Canceled)
        {
            return null;
        }
        // Only a non-empty string is returned: "1234" gives "1234", while "" or a RemoteRequested
        // object gives null.
        return result.Data as string is { Length: > 0 } pin ? pin : null;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals per call site so the renderer can match frames
        // between renders. They need not be contiguous, and the remote button uses 32–39.
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudText>(2);
            content.AddAttribute(3, "Typo", Typo.body2);
            content.AddAttribute(4, "Class", "mb-3");
            content.AddAttribute(5, "ChildContent", (RenderFragment)(text => text.AddContent(6, Message)));
            content.CloseComponent();

            content.OpenComponent<MudTextField<string>>(8);
            content.AddAttribute(9, "Label", "Manager PIN");
            content.AddAttribute(10, "InputType", InputType.Password);
            content.AddAttribute(11, "Immediate", true);
            content.AddAttribute(12, "AutoFocus", true);
            content.AddAttribute(13, "Variant", Variant.Outlined);
            content.AddAttribute(14, "Margin", Margin.Dense);
            content.AddAttribute(15, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKey));
            content.AddAttribute(16, "Style", "max-width:240px;");
            content.AddAttribute(17, "Value", _pin);
            content.AddAttribute(18, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => _pin = value));
            content.CloseComponent();

            // Rendered only when the caller sets ShowRemoteOption.
            if (ShowRemoteOption)
            {
                content.OpenComponent<MudButton>(32);
                content.AddAttribute(33, "Variant", Variant.Text);
                content.AddAttribute(34, "Color", Color.Secondary);
                content.AddAttribute(35, "Class", "mt-3");
                content.AddAttribute(36, "StartIcon", Icons.Material.Filled.PhonelinkRing);
                content.AddAttribute(37, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this,
                    () => MudDialog.Close(DialogResult.Ok(new PosPinDialog.RemoteRequested()))));
                content.AddAttribute(38, "ChildContent", (RenderFragment)(text => text.AddContent(39, "Ask a manager remotely")));
                content.CloseComponent();
            }
        }));
        builder.AddAttribute(19, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(20);
            actions.AddAttribute(21, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Cancel()));
            actions.AddAttribute(22, "ChildContent", (RenderFragment)(text => text.AddContent(23, "Cancel")));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(25);
            actions.AddAttribute(26, "Color", Color.Primary);
            actions.AddAttribute(27, "Variant", Variant.Filled);
            // Re-evaluated on each render from _pin, so null and "" both disable confirming.
            actions.AddAttribute(28, "Disabled", string.IsNullOrEmpty(_pin));
            // Closes with whatever _pin holds at click time, the same result the Enter key
            // produces.
            actions.AddAttribute(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Close(DialogResult.Ok(_pin))));
            actions.AddAttribute(30, "ChildContent", (RenderFragment)(text => text.AddContent(31, ConfirmText)));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
