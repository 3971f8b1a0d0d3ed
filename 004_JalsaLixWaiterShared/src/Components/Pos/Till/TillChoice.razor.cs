/*
 * Fills a MudDialog with one coloured button per option and a CANCEL action. It gets its dialog
 * instance from the cascading parameter supplied by MudBlazor's dialog service. A tap closes the
 * dialog with DialogResult.Ok holding the option's position in Options, not its label. CANCEL
 * closes with a canceled result. Options.Count above five switches the grid to its two-column
 * class.
 */
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace JalsaLix.Waiter.Shared.Components.Pos.Till;

/// <summary>
/// Matrix chooser: one big button per option, tap one to pick it, or CANCEL.
/// More than five options are laid out in two columns.
/// </summary>
public class TillChoice : ComponentBase
{
    /// <summary>
    /// Color goes straight into an inline background style, and Selected only adds the highlight
    /// class; neither changes what a tap returns.
    /// </summary>
    public record Option(string Label, string Hint, string Color, bool Selected = false);

    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
    [Parameter] public IReadOnlyList<Option> Options { get; set; } = Array.Empty<Option>();
    [Parameter] public string? Message { get; set; }

    /// <summary>
    /// The returned index matches the caller's Options list, so the caller must keep that list in
    /// the same order to map the index back.
    /// </summary>
    private void Choose(int index) => MudDialog.Close(DialogResult.Ok(index));

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddComponentParameter(1, "Class", "till-dlg tch-dlg");
        builder.AddComponentParameter(2, "DialogContent", (RenderFragment)(content =>
        {
            // The message block is rendered only for text that is not blank.
            if (!string.IsNullOrWhiteSpace(Message))
            {
                content.OpenElement(3, "div");
                content.AddAttribute(4, "class", "tch-message");
                content.AddContent(5, Message);
                content.CloseElement();
            }
            content.OpenElement(6, "div");
            // With six options the class is "tch-grid tch-grid--two"; with five or fewer the null
            // adds nothing and only "tch-grid " remains.
            content.AddAttribute(7, "class", "tch-grid " + (Options.Count > 5 ? "tch-grid--two" : null));
            for (int i = 0; i < Options.Count; i++)
            {
                // Copying i gives each click handler its own value; capturing the loop variable
                // directly would make every button report Options.Count.
                int index = i;
                var option = Options[i];
                content.OpenElement(8, "button");
                content.AddAttribute(9, "type", "button");
                content.AddAttribute(10, "class", "tkey tch-option " + (option.Selected ? "tch-option--on" : null));
                content.AddAttribute(11, "style", "background:" + option.Color + ";");
                content.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Choose(index)));
                content.OpenElement(13, "span");
                content.AddAttribute(14, "class", "tch-label");
                content.AddContent(15, option.Label);
                content.CloseElement();
                // The hint span is left out entirely for blank hints.
                if (!string.IsNullOrWhiteSpace(option.Hint))
                {
                    content.OpenElement(16, "span");
                    content.AddAttribute(17, "class", "tch-hint");
                    content.AddContent(18, option.Hint);
                    content.CloseElement();
                }
                content.CloseElement();
            }
            content.CloseElement();
        }));
        builder.AddComponentParameter(19, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenElement(20, "button");
            actions.AddAttribute(21, "type", "button");
            actions.AddAttribute(22, "class", "tkey tkey--red tch-close");
            actions.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Cancel()));
            actions.AddContent(24, "CANCEL");
            actions.CloseElement();
        }));
        builder.CloseComponent();
    }
}
