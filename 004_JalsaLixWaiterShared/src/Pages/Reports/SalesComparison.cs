/*
 * Sales Comparison builds on ReportPage: it chooses which stores the report runs for and gives
 * each store an API client. Each store's result is shown with FullSummaryView. The list of stores
 * that can be asked is recomputed from Sites on every access. The picked ids live in the injected
 * CompareFilters rather than on the page, and the filter select reads and writes them there.
 * ApiForAsync reuses the page's own Api for the selected site; any other store gets a fresh client
 * with a POS token from DirSites.
 */
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Layout;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

/// <summary>
/// Sales Comparison: the Sales Summary of several stores over the same dates, side by side. Each
/// store is asked at its own service; a store other than the selected one is reached with a POS
/// token the Directory gives for it, so one store that can't be reached still lets the others show.
/// </summary>
[Layout(typeof(LoginLayout))]
[Route("/reports/sales-comparison")]
public sealed class SalesComparison : ReportPage
{
    [Inject] private DirectorySitesService DirSites { get; set; } = null!;
    [Inject] private ReportHttpClient ReportHttp { get; set; } = null!;
    [Inject] private CompareFilters Filters { get; set; } = null!;

    protected override string Kind => ReportKinds.SalesComparison;
    protected override string Title => "Sales Comparison";
    protected override string ReportName => "Sales Summary";
    protected override int ReportType => 20;
    /// <summary>
    /// The report counts as ready only once at least one store is picked.
    /// </summary>
    protected override bool Ready => Picked.Count > 0;

    /// <summary>Only a store with a reports address can be asked.</summary>
    private List<Site> Reachable => Sites.GetAll().Where(s => !string.IsNullOrWhiteSpace(s.ReportsBaseUrl)).ToList();

    /// <summary>
    /// On the first read, Filters.Stores is still null, so it is filled with every reachable id and
    /// all stores start picked. After that the user's choice stands. An empty selection is kept as
    /// it is, because ??= only fills a null.
    /// </summary>
    private IReadOnlyCollection<string> Picked => Filters.Stores ??= Reachable.Select(s => s.Id).ToList();

    /// <summary>
    /// The result keeps the Reachable order, not the order of picking. Picked ids that are no
    /// longer reachable are dropped.
    /// </summary>
    protected override IReadOnlyList<Site> Stores => Reachable.Where(s => Picked.Contains(s.Id)).ToList();

    /// <summary>
    /// Returns either a client or an error text, never both.
    /// </summary>
    protected override async Task<(JalsaLixApi? Api, string? Error)> ApiForAsync(Site site)
    {
        if (site.Id == Sites.GetSelectedId()) return (Api, null);
        var token = await DirSites.GetPosTokenAsync(site.Id);
        // A failed token lookup yields its error and no client for that store.
        if (!token.IsOk) return (null, token.Error);
        // Each call builds a new client over ReportHttp, carrying the store's POS token and aimed
        // at that store's reports address.
        var api = new JalsaLixApi(ReportHttp) { BearerToken = token.Token };
        api.UseBaseUrl(site.ReportsBaseUrl);
        return (api, null);
    }

    protected override void RenderFilters(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudSelect<string>>(0);
        builder.AddComponentParameter(1, "MultiSelection", true);
        builder.AddComponentParameter(2, "Label", "Stores");
        builder.AddComponentParameter(3, "Dense", true);
        builder.AddComponentParameter(4, "Margin", Margin.Dense);
        builder.AddComponentParameter(5, "Class", "mb-2");
        // The select shows Picked. Any change replaces Filters.Stores with the whole new
        // collection.
        builder.AddComponentParameter(6, "SelectedValues", Picked);
        builder.AddComponentParameter(7, "SelectedValuesChanged",
            EventCallback.Factory.Create<IReadOnlyCollection<string>>(this, v => Filters.Stores = v));
        // Chips show the store's name. An id with no matching site shows the id itself.
        builder.AddComponentParameter(8, "ToStringFunc", new Func<string?, string?>(id => Sites.GetById(id ?? "")?.Name ?? id));
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(items =>
        {
            foreach (var site in Reachable)
            {
                items.OpenComponent<MudSelectItem<string>>(10);
                // Keying by site id ties each item to its store when the reachable list changes.
                items.SetKey(site.Id);
                items.AddComponentParameter(11, "Value", site.Id);
                items.AddAttribute(12, "ChildContent", (RenderFragment)(text => text.AddContent(13, site.Name)));
                items.CloseComponent();
            }
        }));
        builder.CloseComponent();
        if (Reachable.Count == 0)
        {
            builder.OpenComponent<MudText>(14);
            builder.AddComponentParameter(15, "Typo", Typo.caption);
            builder.AddComponentParameter(16, "Color", Color.Warning);
            builder.AddAttribute(17, "ChildContent", (RenderFragment)(text => text.AddContent(18, "No store has a reports address yet.")));
            builder.CloseComponent();
        }
        // The region gives the base filters their own sequence numbers, so they cannot clash with
        // the numbers used above.
        builder.OpenRegion(19);
        base.RenderFilters(builder);
        builder.CloseRegion();
    }

    protected override void RenderReport(RenderTreeBuilder builder, CustomReportResponse report, string? site)
    {
        builder.OpenComponent<FullSummaryView>(0);
        builder.AddComponentParameter(1, "Report", report);
        builder.AddComponentParameter(2, "Site", site);
        builder.CloseComponent();
    }
}
