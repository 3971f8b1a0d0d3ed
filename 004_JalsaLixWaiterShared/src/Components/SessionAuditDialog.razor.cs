/*
 * A MudBlazor dialog that fetches one page of a session's audit log entries through the API and
 * shows them as a table, built in hand-written render tree code instead of Razor markup.
 * OnInitializedAsync loads page 0. LoadAsync sets the loading, not-supported, error and result
 * fields. RenderContent then reads those fields to draw one of five states: a spinner, an info
 * alert, an error alert, an empty message or the table. A pager calls LoadAsync with a new index,
 * and an order link in a row opens a receipt dialog stacked above this one.
 */
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

public class SessionAuditDialog : ComponentBase
{
    /// <summary>
    /// Starts true so that the first render, which happens before the initial load finishes, shows
    /// the spinner instead of the empty message.
    /// </summary>
    private bool _loading = true;

    /// <summary>
    /// The number of entries requested per page; it is also given to the pager and compared with
    /// TotalCount to decide whether paging is shown.
    /// </summary>
    private const int PageSize = 100;

    [CascadingParameter]
    private IMudDialogInstance MudDialog { get; set; } = default!;

    [Inject]
    private IDialogService DialogService { get; set; } = default!;

    [Inject]
    private JalsaLixApi Api { get; set; } = default!;

    [Parameter]
    public Guid SessionId { get; set; }

    [Parameter]
    public string? Subtitle { get; set; }

    private PagedResult_Api<SessionAuditLog_Api>? _result;
    /// <summary>
    /// Set when the API answers 404; LoadAsync does not reset it.
    /// </summary>
    private bool _notSupported;
    /// <summary>
    /// Holds the message for a failed load and is cleared at the start of each LoadAsync.
    /// </summary>
    private string? _error;

    protected override Task OnInitializedAsync() => LoadAsync(0);

    /// <summary>
    /// On success the new page replaces _result; on failure _result keeps the previous page, but
    /// rendering checks _error first, so the old rows stay hidden.
    /// </summary>
    private async Task LoadAsync(int page)
    {
        _loading = true;
        _error = null;
        var r = await Api.GetSessionAuditLogsAsync(new SessionAuditLogsRequest_Api
        {
            session_id = SessionId,
            PageIndex = page,
            PageSize = PageSize,
        });
        // Loading is cleared before the response is inspected, so every outcome below leaves the
        // spinner state.
        _loading = false;

        // A 404 is treated as the endpoint being unavailable at this site, not as an error, and
        // the method returns before _result or _error are touched.
        if (r.HttpStatus == 404) { _notSupported = true; return; }
        // A success with a null Value falls into the error branch; a 403 gets a fixed permission
        // message, and any other failure uses the API's error text or a generic fallback.
        if (r.Success && r.Value != null) _result = r.Value;
        else _error = r.HttpStatus == 403 ? "You do not have permission to view this."
            : r.Error ?? "Couldn't read the audit trail.";
    }

    /// <summary>Opens a receipt row's order in its own dialog, above this one.</summary>
    private Task OpenOrderAsync(Guid rid, string number)
    {
        // The receipt id identifies the receipt for ReceiptDialog, while the order number is used
        // both in the title and as a display parameter.
        return DialogService.ShowAsync<ReceiptDialog>("Receipt #" + number, new DialogParameters<ReceiptDialog>
            {
                { x => x.ReceiptId, rid },
                { x => x.ReceiptNumber, number },
            },
            new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.ExtraLarge, FullWidth = true });
    }

    /// <summary>
    /// Sequence numbers are fixed literals kept distinct across the content (2–95) and actions
    /// (96–100) fragments, so Blazor's diff can match frames between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)RenderContent);
        builder.AddAttribute(96, "DialogActions", (RenderFragment)RenderActions);
        builder.CloseComponent();
    }

    private void RenderContent(RenderTreeBuilder builder)
    {
        // The subtitle is drawn above every state, including the spinner and the alerts.
        if (!string.IsNullOrWhiteSpace(Subtitle))
        {
            builder.OpenComponent<MudText>(2);
            builder.AddComponentParameter(3, "Typo", Typo.body2);
            builder.AddComponentParameter(4, "Class", "mb-2");
            builder.AddComponentParameter(5, "Style", "opacity:.8;");
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(b => b.AddContent(7, Subtitle)));
            builder.CloseComponent();
        }

        // The checks run in order (loading, not supported, error, empty, table), and each branch
        // returns early, so only the first matching state is drawn.
        if (_loading)
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "d-flex justify-center pa-4");
            builder.OpenComponent<MudProgressCircular>(10);
            builder.AddComponentParameter(11, "Indeterminate", true);
            builder.AddComponentParameter(12, "Size", Size.Small);
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }

        if (_notSupported)
        {
            builder.OpenComponent<MudAlert>(13);
            builder.AddComponentParameter(14, "Severity", Severity.Info);
            builder.AddComponentParameter(15, "Variant", Variant.Outlined);
            builder.AddComponentParameter(16, "Dense", true);
            builder.AddAttribute(17, "ChildContent", (RenderFragment)(b => b.AddContent(18, "This needs a POS update at this site.")));
            builder.CloseComponent();
            return;
        }

        if (_error != null)
        {
            builder.OpenComponent<ApiErrorAlert>(19);
            builder.AddComponentParameter(20, "Error", _error);
            builder.AddComponentParameter(21, "Dense", true);
            builder.CloseComponent();
            return;
        }

        var items = _result?.Items;
        if (items == null || items.Count <= 0)
        {
            builder.OpenComponent<MudText>(22);
            builder.AddComponentParameter(23, "Typo", Typo.body2);
            builder.AddComponentParameter(24, "Style", "opacity:.75;");
            builder.AddAttribute(25, "ChildContent", (RenderFragment)(b => b.AddContent(26, "Nothing was recorded on this login.")));
            builder.CloseComponent();
            return;
        }

        // The result is non-null here because items came from it; capturing it in a local lets the
        // lambdas below use this render's page.
        var result = _result!;

        builder.OpenComponent<MudText>(27);
        builder.AddComponentParameter(28, "Typo", Typo.button);
        builder.AddComponentParameter(29, "Class", "mb-1 d-block");
        builder.AddAttribute(30, "ChildContent", (RenderFragment)(b =>
        {
            // The count text is built from pieces: a TotalCount of 1 gives "1 entry", and 250
            // gives "250 entries".
            b.AddContent(31, result.TotalCount);
            b.AddContent(32, " entr");
            b.AddContent(33, result.TotalCount == 1 ? "y" : "ies");
        }));
        builder.CloseComponent();

        // The wrapper scrolls sideways because the table has thirteen columns.
        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "style", "overflow-x:auto;");
        builder.OpenComponent<MudSimpleTable>(37);
        builder.AddComponentParameter(38, "Dense", true);
        builder.AddComponentParameter(39, "Hover", true);
        builder.AddComponentParameter(40, "Striped", true);
        builder.AddAttribute(41, "ChildContent", (RenderFragment)(b => RenderRows(b, items)));
        builder.CloseComponent();
        builder.CloseElement();

        // The pager appears only when there is more than one page: with PageSize 100, a TotalCount
        // of 100 shows none and 101 shows it.
        if (result.TotalCount > PageSize)
        {
            builder.OpenComponent<EntityPager>(90);
            builder.AddComponentParameter(91, "PageIndex", result.PageIndex);
            builder.AddComponentParameter(92, "PageSize", PageSize);
            builder.AddComponentParameter(93, "TotalCount", result.TotalCount);
            builder.AddComponentParameter(94, "Disabled", _loading);
            // The new page index goes straight to LoadAsync; because the callback targets this
            // component, Blazor re-renders it after the load task completes.
            builder.AddComponentParameter(95, "PageChanged", EventCallback.Factory.Create<int>(this, LoadAsync));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// The header is static markup. Each row reuses the same sequence numbers and carries no key,
    /// so Blazor matches rows by position when a new page replaces the items.
    /// </summary>
    private void RenderRows(RenderTreeBuilder builder, List<SessionAuditLog_Api> items)
    {
        builder.AddMarkupContent(42, "<thead><tr><th>Created</th><th>Type</th><th>Function</th><th>POS</th><th>Employee</th><th>Manager</th>"
            + "<th>EOD</th><th>Order</th><th>Table</th><th>Item</th><th>Payment</th><th>Info</th><th>Comment</th></tr></thead>");
        builder.OpenElement(43, "tbody");
        foreach (var row in items)
        {
            builder.OpenElement(44, "tr");

            builder.OpenElement(45, "td");
            builder.AddAttribute(46, "style", "white-space:nowrap;");
            // created is divided by 1000 before VenueTime.Fmt formats it as day, month and time to
            // the second.
            builder.AddContent(47, VenueTime.Fmt(row.created / 1000, "dd MMM HH:mm:ss", ""));
            builder.CloseElement();

            builder.OpenElement(49, "td");
            builder.AddContent(50, row.type);
            builder.CloseElement();

            builder.OpenElement(52, "td");
            builder.AddAttribute(53, "style", "white-space:nowrap;");
            builder.AddContent(54, row.function);
            builder.CloseElement();

            builder.OpenElement(56, "td");
            builder.AddContent(57, row.pos);
            builder.CloseElement();

            builder.OpenElement(59, "td");
            builder.AddContent(60, row.employee);
            builder.CloseElement();

            builder.OpenElement(62, "td");
            builder.AddContent(63, row.manager);
            builder.CloseElement();

            builder.OpenElement(65, "td");
            builder.AddContent(66, row.eod_nr);
            builder.CloseElement();

            builder.OpenElement(68, "td");
            builder.AddAttribute(69, "style", "white-space:nowrap;");
            // Only rows with a receipt id get a link; other rows leave the Order cell empty. The
            // pattern variable rid is scoped to this iteration, so each click handler opens its
            // own row's receipt.
            if (row.receipt_id is Guid rid)
            {
                builder.OpenComponent<MudLink>(70);
                builder.AddComponentParameter(71, "Typo", Typo.body2);
                builder.AddComponentParameter(72, "OnClick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenOrderAsync(rid, row.order_number)));
                builder.AddAttribute(73, "ChildContent", (RenderFragment)(b => b.AddContent(74, row.order_number)));
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.OpenElement(76, "td");
            builder.AddContent(77, row.table);
            builder.CloseElement();

            builder.OpenElement(79, "td");
            builder.AddContent(80, row.item);
            builder.CloseElement();

            builder.OpenElement(82, "td");
            builder.AddContent(83, row.payment);
            builder.CloseElement();

            builder.OpenElement(85, "td");
            // Only the info fields that are not blank are joined with " ; ". For example, "A",
            // null and "T" give "A ; T", and three blanks give an empty cell.
            builder.AddContent(86, string.Join(" ; ",
                new[] { row.info_a, row.info_b, row.info_t }.Where(s => !string.IsNullOrWhiteSpace(s))));
            builder.CloseElement();

            builder.OpenElement(88, "td");
            builder.AddContent(89, row.comment);
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();
    }

    private void RenderActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(97);
        // Closes this dialog through the cascaded dialog instance, without passing back a result.
        builder.AddComponentParameter(98, "OnClick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Close()));
        builder.AddAttribute(99, "ChildContent", (RenderFragment)(b => b.AddContent(100, "Close")));
        builder.CloseComponent();
    }
}
