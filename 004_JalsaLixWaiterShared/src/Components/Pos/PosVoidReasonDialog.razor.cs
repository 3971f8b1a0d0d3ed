/*
 * Shows the company's deletion codes as a grid of coloured tiles and returns the chosen code, plus
 * an optional comment, as the dialog result. The `_selected` field drives a two-step flow. While
 * it is null the grid is shown. Once `Choose` stores a code that takes a comment, a till-keyboard
 * comment step is shown instead. `Confirm` (the DONE button or Enter) closes the dialog with the
 * trimmed comment. BACK resets `_selected` to return to the grid, and `Cancel` closes without a
 * result.
 */
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System.Net.Http.Json;
using JalsaLix.Waiter.Shared.Components.Pos.Till;

namespace JalsaLix.Waiter.Shared.Components.Pos
{
    /// <summary>
    /// Void reason picker: a grid of the company's deletion codes. A code flagged
    /// deletecode_comment shows a comment step (typed with the till keyboard), otherwise the
    /// pick closes the dialog directly.
    /// </summary>
    public class PosVoidReasonDialog : ComponentBase
    {
        /// <summary>
        /// Carried as the dialog's OK data. `Comment` is null for codes without a comment step, and
        /// for blank input.
        /// </summary>
        public sealed record Result(System.Guid CodeId, string? Comment);

        [CascadingParameter] private IMudDialogInstance? MudDialog { get; set; }

        [Parameter] public List<DeleteCode_Api>? Codes { get; set; }

        /// <summary>
        /// Acts as the step switch for rendering: null shows the grid, and non-null shows the
        /// comment step for this code.
        /// </summary>
        private DeleteCode_Api? _selected;
        private string? _comment;

        /// <summary>
        /// A code without the comment flag finishes the dialog in one tap. A flagged code only
        /// stores the selection and waits for DONE or Enter.
        /// </summary>
        private void Choose(DeleteCode_Api c)
        {
            if (c.deletecode_comment)
                _selected = c;                        // comment step
            else
                MudDialog?.Close(DialogResult.Ok(new Result(c.deletecode_id, null)));
        }

        private void Confirm()
        {
            // Keeps `Confirm` from closing the dialog without a code, e.g. if Enter fires after
            // BACK.
            if (_selected is null) return;
            // A comment that is blank or only whitespace becomes null. Otherwise it is trimmed, so
            // "  late  " is returned as "late".
            MudDialog?.Close(DialogResult.Ok(
                new Result(_selected.deletecode_id, string.IsNullOrWhiteSpace(_comment) ? null : _comment.Trim())));
        }

        /// <summary>
        /// Closes the dialog as canceled, so the caller receives no `Result`.
        /// </summary>
        private void Cancel() => MudDialog?.Cancel();

        /// <summary>
        /// Falls back to red whenever `CssColor` returns null for the code's colour.
        /// </summary>
        private static string FamiliarCodeStyle(DeleteCode_Api c) =>
            $"background:{MenuGridShared.CssColor(c.deletecode_backcolor) ?? "#ff0000"};";

        /// <summary>
        /// The sequence numbers are fixed literals so Blazor can match frames between renders. They
        /// must stay unique within each builder and must not be computed.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudBlazor.MudDialog>(0);
            builder.AddAttribute(1, "TitleContent", (RenderFragment)(title => title.AddContent(2, "Void reason")));
            builder.AddAttribute(3, "DialogContent", (RenderFragment)BuildDialogContent);
            builder.AddAttribute(44, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(45);
                actions.AddComponentParameter(46, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                actions.AddAttribute(47, "ChildContent", (RenderFragment)(text => text.AddContent(48, "Cancel")));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildDialogContent(RenderTreeBuilder b)
        {
            // With no codes there is nothing to pick, so only the Cancel action can close the
            // dialog.
            if (Codes is null || Codes.Count == 0)
            {
                b.OpenComponent<MudText>(4);
                b.AddComponentParameter(5, "Typo", Typo.body2);
                b.AddComponentParameter(6, "Style", "opacity:.7;");
                b.AddAttribute(7, "ChildContent", (RenderFragment)(text => text.AddContent(8, "No void reasons are configured.")));
                b.CloseComponent();
                return;
            }

            if (_selected is null)
            {
                b.AddMarkupContent(9, "<div class=\"tvr-label\">Select deletion reason:</div>");
                b.OpenElement(10, "div");
                b.AddAttribute(11, "class", "tvr-grid");
                foreach (var code in Codes)
                {
                    // Each tile's click handler gets its own local copy of the code to call
                    // `Choose` with.
                    var c = code;
                    b.OpenElement(12, "button");
                    b.AddAttribute(13, "type", "button");
                    b.AddAttribute(14, "class", "tkey tvr-tile");
                    b.AddAttribute(15, "style", FamiliarCodeStyle(c));
                    b.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Choose(c)));
                    b.OpenElement(17, "span");
                    b.AddAttribute(18, "class", "tvr-name");
                    b.AddContent(19, c.deletecode_name);
                    b.CloseElement();
                    // Consumed codes get an extra badge. Selection behaves the same either way.
                    if (c.deletecode_consumed)
                        b.AddMarkupContent(20, "<span class=\"tvr-consumed\">CONSUMED</span>");
                    b.CloseElement();
                }
                b.CloseElement();
                return;
            }

            // The comment step, reached only when `_selected` is set by `Choose`.
            b.OpenElement(21, "div");
            b.AddAttribute(22, "class", "tvr-label");
            b.AddContent(23, "Enter COMMENT for Void Reason (");
            b.AddContent(24, _selected.deletecode_name);
            b.AddContent(25, "):");
            b.CloseElement();

            b.OpenComponent<TillKeyboard>(27);
            b.AddComponentParameter(28, "Value", _comment ?? "");
            // Every keyboard edit is stored in `_comment`, which feeds `Value` back on the next
            // render, so the typed text survives re-renders.
            b.AddComponentParameter(29, "ValueChanged", EventCallback.Factory.Create<string>(this, v => { _comment = v; }));
            b.AddComponentParameter(30, "MaxLength", 200);
            // Enter on the keyboard confirms in the same way as DONE.
            b.AddComponentParameter(31, "OnEnter", EventCallback.Factory.Create(this, Confirm));
            b.CloseComponent();

            b.OpenElement(33, "div");
            b.AddAttribute(34, "class", "tvr-actions");
            b.OpenElement(35, "button");
            b.AddAttribute(36, "class", "tkey tkey--red");
            // Only `_selected` is cleared here. `_comment` is kept, so text already typed
            // reappears if another comment code is picked.
            b.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _selected = null; }));
            b.AddContent(38, "BACK");
            b.CloseElement();
            b.OpenElement(40, "button");
            b.AddAttribute(41, "class", "tkey tkey--green tvr-done");
            b.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Confirm));
            b.AddContent(43, "DONE");
            b.CloseElement();
            b.CloseElement();
        }
    }
}
