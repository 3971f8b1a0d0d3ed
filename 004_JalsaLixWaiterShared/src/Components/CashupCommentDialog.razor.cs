/*
 * Shows a MudBlazor dialog, built by hand in the render tree, that asks for a comment after
 * declared amounts fail to match. The typed text is kept in _text. Skip cancels the dialog, and
 * Save comment closes it with an Ok result carrying the comment.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

public class CashupCommentDialog : ComponentBase
{
    /// <summary>
    /// Supplied as a cascading value by the dialog host; both buttons end the dialog through it.
    /// </summary>
    [CascadingParameter] IMudDialogInstance MudDialog { get; set; } = null!;

    /// <summary>
    /// Stays null until the user types; Save turns null into an empty string.
    /// </summary>
    private string? _text;

    /// <summary>
    /// Each sequence number is a fixed literal per call site, which Blazor's diffing needs to match
    /// elements between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)RenderContent);
        builder.AddAttribute(2, "DialogActions", (RenderFragment)RenderActions);
        builder.CloseComponent();
    }

    private void RenderContent(RenderTreeBuilder content)
    {
        content.OpenComponent<MudText>(0);
        content.AddComponentParameter(1, "Typo", Typo.body2);
        content.AddComponentParameter(2, "Class", "mb-2");
        content.AddAttribute(3, "ChildContent", (RenderFragment)(text =>
            text.AddContent(0, "Declared amounts do not match! Please write a comment")));
        content.CloseComponent();

        content.OpenComponent<MudTextField<string>>(4);
        content.AddComponentParameter(5, "Lines", 3);
        content.AddComponentParameter(6, "Variant", Variant.Outlined);
        content.AddComponentParameter(7, "MaxLength", 250);
        content.AddComponentParameter(8, "AutoFocus", true);
        content.AddComponentParameter(9, "Label", "Comment");
        // Raises ValueChanged on every keystroke rather than on blur, so _text is current even if
        // Save is clicked while the field still has focus.
        content.AddComponentParameter(10, "Immediate", true);
        content.AddComponentParameter(11, "Value", _text);
        // Together with Value above, forms a two-way binding that keeps _text in sync.
        content.AddComponentParameter(12, "ValueChanged",
            EventCallback.Factory.Create<string>(this, value => _text = value));
        content.CloseComponent();
    }

    private void RenderActions(RenderTreeBuilder actions)
    {
        actions.OpenComponent<MudButton>(0);
        actions.AddComponentParameter(1, "OnClick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Cancel()));
        actions.AddAttribute(2, "ChildContent", (RenderFragment)(text =>
            text.AddContent(0, "Skip")));
        actions.CloseComponent();

        actions.OpenComponent<MudButton>(3);
        actions.AddComponentParameter(4, "Color", Color.Primary);
        actions.AddComponentParameter(5, "Variant", Variant.Filled);
        actions.AddComponentParameter(6, "OnClick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Close(DialogResult.Ok(_text ?? ""))));
        actions.AddAttribute(7, "ChildContent", (RenderFragment)(text =>
            text.AddContent(0, "Save comment")));
        actions.CloseComponent();
    }
}
