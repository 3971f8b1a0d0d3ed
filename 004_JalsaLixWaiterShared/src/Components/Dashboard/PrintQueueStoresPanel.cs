/*
 * Shows a dashboard table of print-queue counts for a set of stores and feeds the same counts to
 * the panel's alert rules. The candidate stores are the site store's entries that have a reports
 * base URL; LiveSalesPanel.StoresFor then narrows them using the panel's Config. LoadAsync starts
 * one ReadAsync per store and waits for all of them, so each store ends up as one row that holds
 * either its queue or an error text. The row list is shared state: the render and AlertValues both
 * read it.
 */
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components.Dashboard;

/// <summary>
/// The print queue of each of the panel's stores, picked as <see cref="LiveSalesPanel"/> picks
/// them: one row per store with its slips waiting, failing and given up, and its oldest waiting
/// slip. The store in use is asked through the app's own connection, any other through a POS
/// token the Directory mints for it. The alert rules watch how many stores have failing or
/// given-up slips and the longest wait.
/// </summary>
public class PrintQueueStoresPanel : DashboardPanelBase
{
    [Inject] private JalsaLixApi Api { get; set; } = default!;
    [Inject] private SiteStore Sites { get; set; } = default!;
    [Inject] private DirectorySitesService Directory { get; set; } = default!;
    [Inject] private HttpClient Http { get; set; } = default!;

    /// <summary>One store's answer: its queue, or why there is none.</summary>
    private sealed record StoreRow(Site Site, PrintQueueStatusResponse_Api? Queue, string? Error);

    private List<StoreRow> _rows = [];
    /// <summary>
    /// Created on the first ReadAsync call and then reused for every store and later load. Each
    /// ReadAsync runs synchronously up to its first await, so the first call assigns the field
    /// before the next call starts.
    /// </summary>
    private StoreClients? _clients;

    /// <summary>The stores with a reports endpoint.</summary>
    private List<Site> All => [.. Sites.GetAll().Where(s => !string.IsNullOrWhiteSpace(s.ReportsBaseUrl))];

    /// <summary>
    /// Recomputed on every access, so it always reflects the site store's current contents and the
    /// current Config.
    /// </summary>
    private List<Site> Stores => LiveSalesPanel.StoresFor(Config, All);

    /// <summary>
    /// The picked store ids joined with commas, for example stores 7 and 9 give "7,9". The key
    /// changes whenever the set or the order of picked stores changes.
    /// </summary>
    protected override object ReloadKey => string.Join(",", Stores.Select(s => s.Id));

    protected override IReadOnlyDictionary<string, decimal>? AlertValues
    {
        get
        {
            // Only rows that have a queue count here; OfType drops the nulls left by error rows.
            var queues = _rows.Select(r => r.Queue).OfType<PrintQueueStatusResponse_Api>().ToList();
            // failing and abandoned count stores, not slips: stores with 2, 0 and 5 failing slips
            // give 2. waiting is the largest WaitingMinutes across the stores; DefaultIfEmpty(0)
            // makes it 0 when no store answered, instead of letting Max throw on an empty
            // sequence.
            return new Dictionary<string, decimal>
            {
                ["stores.failing"] = queues.Count(q => q.failing > 0),
                ["stores.abandoned"] = queues.Count(q => q.abandoned > 0),
                ["stores.waiting"] = queues.Select(PrintQueuePanel.WaitingMinutes).DefaultIfEmpty(0).Max(),
            };
        }
    }

    protected override async Task LoadAsync(CancellationToken ct)
    {
        // Task.WhenAll returns results in the order of Stores, not in the order the stores finish,
        // so the table order is stable.
        _rows = [.. await Task.WhenAll(Stores.Select(s => ReadAsync(s, ct)))];
        Ok();
    }

    private async Task<StoreRow> ReadAsync(Site site, CancellationToken ct)
    {
        // Any exception except cancellation becomes this store's error row, carrying the exception
        // message. Cancellation is let through so the whole load stops.
        try
        {
            var api = await (_clients ??= new(Api, Sites, Directory, Http)).ForAsync(site, ct);
            // The store could not be reached (for example, no client could be obtained for it), so
            // the row carries that reason.
            if (api.Error is not null) return new(site, null, api.Error);
            var r = await api.Client!.GetPrintQueueStatusAsync(ct);
            // A store counts as answered only when a response body came back with IsError false.
            // Otherwise the text is built from the body's message, or else the transport error,
            // together with the HTTP status.
            return r.Value is { IsError: false } q ? new(site, q, null) : new(site, null, ApiErrorText.Friendly(r.Value?.Message ?? r.Error, null, r.HttpStatus));
        }
        catch (Exception ex) when (ex is not OperationCanceledException) { return new(site, null, ex.Message); }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // RenderBody goes in as PanelBody's child content; the load state comes from the base
        // class.
        builder.OpenComponent<PanelBody>(0);
        builder.AddComponentParameter(1, "Loaded", Loaded);
        builder.AddComponentParameter(2, "Error", Error);
        builder.AddComponentParameter(3, "Status", Status);
        builder.AddComponentParameter(4, "Fetched", Fetched);
        builder.AddComponentParameter(5, "OnRetry", EventCallback.Factory.Create(this, RetryAsync));
        builder.AddComponentParameter(6, "Noun", "the stores' print queues");
        builder.AddAttribute(7, "ChildContent", (RenderFragment)RenderBody);
        builder.CloseComponent();
    }

    private void RenderBody(RenderTreeBuilder body)
    {
        // With no rows, the message depends on whether any store has a reports endpoint at all or
        // the panel simply has none picked.
        if (_rows.Count == 0)
        {
            body.OpenComponent<MudAlert>(0);
            body.AddComponentParameter(1, "Severity", Severity.Info);
            body.AddComponentParameter(2, "Variant", Variant.Outlined);
            body.AddComponentParameter(3, "Dense", true);
            body.AddAttribute(4, "ChildContent", (RenderFragment)(alert => alert.AddContent(5, All.Count > 0
                ? "Pick a group or some stores in this panel's settings."
                : "No stores with a reports endpoint are available.")));
            body.CloseComponent();
            return;
        }

        body.OpenComponent<MudSimpleTable>(6);
        body.AddComponentParameter(7, "Dense", true);
        body.AddComponentParameter(8, "Elevation", 0);
        body.AddAttribute(9, "ChildContent", (RenderFragment)(table =>
        {
            table.AddMarkupContent(10, "<thead><tr><th>Store</th><th style=\"text-align:right;\">Waiting</th><th style=\"text-align:right;\">Failing</th>"
                + "<th style=\"text-align:right;\">Given up</th><th>Oldest waiting</th></tr></thead>");
            table.OpenElement(11, "tbody");
            foreach (var row in _rows)
            {
                table.OpenElement(12, "tr");
                table.OpenElement(13, "td");
                table.AddContent(14, row.Site.Name);
                table.CloseElement();
                // A store that answered gets three right-aligned counts in N0 format (for example
                // 1,234).
                if (row.Queue is { } q)
                    foreach (var cell in new[] { q.waiting.ToString("N0"), q.failing.ToString("N0"), q.abandoned.ToString("N0") })
                    {
                        table.OpenElement(15, "td");
                        table.AddAttribute(16, "style", "text-align:right;");
                        table.AddContent(17, cell);
                        table.CloseElement();
                    }
                table.OpenElement(18, "td");
                // An error row has no count cells, so its last cell spans four columns (three
                // counts plus the oldest column) and shows the error dimmed.
                if (row.Queue is null)
                {
                    table.AddAttribute(19, "colspan", 4);
                    table.AddAttribute(20, "style", "opacity:0.7; font-size:0.85em;");
                }
                // The oldest waiting time is shown in short time format; an em dash appears when
                // When gives null, or when an error row has no text.
                table.AddContent(21, row.Queue is { } w ? PrintQueuePanel.When(w.oldest_waiting)?.ToString("t") ?? "—" : row.Error ?? "—");
                table.CloseElement();
                table.CloseElement();
            }
            table.CloseElement();
        }));
        body.CloseComponent();
    }
}
