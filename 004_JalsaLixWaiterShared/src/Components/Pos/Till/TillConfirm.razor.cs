/*
 * Shows a message with up to three answers inside a MudDialog: Yes closes with Ok(true), No with
 * Ok(false), and Cancel closes the dialog as canceled. Callers can tell No from Cancel by the
 * result's Canceled flag. The Yes button always appears. Which other buttons appear, and where,
 * depends only on whether NoText and CancelText are null. After the first render the component
 * moves focus to the Yes button.
 */
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace JalsaLix.Waiter.Shared.Components.Pos.Till;

/// <summary>
/// Yes / (No) / (Cancel) confirmation. Yes returns true, No returns false,
/// Cancel dismisses the dialog with a canceled result.
/// </summary>
public class TillConfirm : ComponentBase
{
    /// <summary>
    /// Filled by the element reference capture when the Yes button renders, so it only points at an
    /// element after rendering, which is why focus happens in OnAfterRenderAsync.
    /// </summary>
    private ElementReference _yes;

    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
    [Parameter] public string Message { get; set; } = "";
    [Parameter] public string YesText { get; set; } = "OK";
    [Parameter] public string? NoText { get; set; }
    [Parameter] public string? CancelText { get; set; }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Only the first render moves focus, so later re-renders never pull focus back to Yes.
        if (!firstRender) return;
        await Task.Delay(100);
        // Any exception from FocusAsync is swallowed, so a failed focus leaves the dialog working
        // without it.
        try { await _yes.FocusAsync(); } catch { }
    }

    private void Yes() => MudDialog.Close(DialogResult.Ok(true));
    private void No() => MudDialog.Close(DialogResult.Ok(false));
    private void Cancel() => MudDialog.Cancel();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddComponentParameter(1, "Class", "till-dlg tc-dlg");
        builder.AddComponentParameter(2, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenElement(3, "div");
            content.AddAttribute(4, "class", "tc-message");
            content.AddContent(5, Message);
            content.CloseElement();
        }));
        builder.AddComponentParameter(6, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenElement(7, "div");
            actions.AddAttribute(8, "class", "tc-actions");

            actions.OpenElement(9, "div");
            actions.AddAttribute(10, "class", "tc-row");
            actions.OpenElement(11, "button");
            actions.AddAttribute(12, "type", "button");
            actions.AddAttribute(13, "class", "tkey tkey--green tc-big");
            actions.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Yes));
            actions.AddElementReferenceCapture(15, reference => _yes = reference);
            actions.AddContent(16, YesText);
            actions.CloseElement();
            // NoText alone adds a big No button; CancelText alone adds a big Cancel button in its
            // place; with both set, No keeps this slot and Cancel moves to the row below.
            if (NoText != null)
            {
                actions.OpenElement(17, "button");
                actions.AddAttribute(18, "type", "button");
                actions.AddAttribute(19, "class", "tkey tkey--red tc-big");
                actions.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, No));
                actions.AddContent(21, NoText);
                actions.CloseElement();
            }
            else if (CancelText != null)
            {
                actions.OpenElement(22, "button");
                actions.AddAttribute(23, "type", "button");
                actions.AddAttribute(24, "class", "tkey tkey--red tc-big");
                actions.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                actions.AddContent(26, CancelText);
                actions.CloseElement();
            }
            actions.CloseElement();

            // Only reached with both texts set; Cancel is then drawn as a smaller button on its
            // own second row, under Yes and No.
            if (NoText != null && CancelText != null)
            {
                actions.OpenElement(27, "div");
                actions.AddAttribute(28, "class", "tc-row");
                actions.OpenElement(29, "button");
                actions.AddAttribute(30, "type", "button");
                actions.AddAttribute(31, "class", "tkey tkey--red tc-small");
                actions.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                actions.AddContent(33, CancelText);
                actions.CloseElement();
                actions.CloseElement();
            }

            actions.CloseElement();
        }));
        builder.CloseComponent();
    }
}
