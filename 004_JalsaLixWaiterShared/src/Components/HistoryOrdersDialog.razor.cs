/*
 * Opens a MudBlazor dialog around the history order list, with a Close button. The static Show
 * opens it with a title, Escape-to-close and full-width options. It passes four optional ids, a
 * subtitle and the empty-list text as dialog parameters. Show returns the ShowAsync task as a
 * plain Task, so callers get no dialog reference or result. The render tree forwards the ids and
 * the empty text unchanged to the list.
 */
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>A dialog around <see cref="HistoryOrdersList"/>.</summary>
public class HistoryOrdersDialog : ComponentBase
{
    /// <summary>
    /// Cascaded by the hosting dialog and null-forgiven in the Close button, so the component has
    /// to be opened as a dialog, for example through Show.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance? MudDialog { get; set; }

    /// <summary>
    /// None of these ids is checked here; each one, null or not, goes straight to the list.
    /// </summary>
    [Parameter] public Guid? CashupId { get; set; }
    [Parameter] public Guid? ClockinId { get; set; }
    [Parameter] public Guid? EodId { get; set; }
    [Parameter] public Guid? SessionId { get; set; }
    [Parameter] public string? Subtitle { get; set; }
    /// <summary>
    /// Forwarded to the list as given; this component never reads it itself.
    /// </summary>
    [Parameter] public string? EmptyText { get; set; }

    /// <summary>Opens it. <paramref name="title"/> is the dialog title;
    /// <paramref name="subtitle"/> is shown above the list.</summary>
    public static Task Show(IDialogService dialog, string title,
        string? subtitle = null,
        Guid? cashupId = null, Guid? clockinId = null, Guid? eodId = null, Guid? sessionId = null,
        string? emptyText = null)
        => dialog.ShowAsync<HistoryOrdersDialog>(title,
            new DialogParameters<HistoryOrdersDialog>
            {
                { x => x.CashupId, cashupId }, { x => x.ClockinId, clockinId },
                { x => x.EodId, eodId }, { x => x.SessionId, sessionId },
                { x => x.Subtitle, subtitle }, { x => x.EmptyText, emptyText },
            },
            new DialogOptions { CloseButton = true, CloseOnEscapeKey = true, MaxWidth = MaxWidth.ExtraExtraLarge, FullWidth = true });

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
        {
            // A null, empty or whitespace-only subtitle renders nothing, so no blank line appears
            // above the list.
            if (!string.IsNullOrWhiteSpace(Subtitle))
            {
                content.OpenComponent<MudText>(2);
                content.AddComponentParameter(3, "Typo", Typo.body2);
                content.AddComponentParameter(4, "Class", "mb-2");
                // The reduced opacity sets the subtitle apart from the list below it.
                content.AddComponentParameter(5, "Style", "opacity:.8;");
                content.AddAttribute(6, "ChildContent", (RenderFragment)(text => text.AddContent(7, Subtitle)));
                content.CloseComponent();
            }
            // The list gets all four ids and the empty text on every render, so new parameter
            // values reach it.
            content.OpenComponent<HistoryOrdersList>(8);
            content.AddComponentParameter(9, "CashupId", CashupId);
            content.AddComponentParameter(10, "ClockinId", ClockinId);
            content.AddComponentParameter(11, "EodId", EodId);
            content.AddComponentParameter(12, "SessionId", SessionId);
            content.AddComponentParameter(13, "EmptyText", EmptyText);
            content.CloseComponent();
        }));
        builder.AddAttribute(14, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(15);
            actions.AddComponentParameter(16, "OnClick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog!.Close()));
            actions.AddAttribute(17, "ChildContent", (RenderFragment)(label => label.AddContent(18, "Close")));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
