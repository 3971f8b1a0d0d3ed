using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using static JalsaLix.ApiContracts.MobileReports;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// The open business day of each store so far, one row per store with a total row under
/// several: sales, and with more room orders, guests and what is still open. The store in use
/// is asked through the app's own connection; any other store through a POS token the
/// Directory mints for it. Each <see cref="RefreshTick"/> asks again.
/// </summary>
public partial class LiveSalesTable : ComponentBase, IDisposable
{
    [Inject] private JalsaLixApi Api { get; set; } = default!;
    [Inject] private SiteStore SiteStore { get; set; } = default!;
    [Inject] private DirectorySitesService Directory { get; set; } = default!;
    [Inject] private HttpClient Http { get; set; } = default!;

    [Parameter, EditorRequired] public IReadOnlyList<Site> Sites { get; set; } = [];
    [Parameter] public int RefreshTick { get; set; }
    /// <summary>How much each row says: Compact the sales only, Large everything.</summary>
    [Parameter] public PanelSize Detail { get; set; } = PanelSize.Normal;

    /// <summary>One store's answer: its open day, or why there is none.</summary>
    private sealed record StoreRow(Site Site, Eods_Api? Eod, string? Error);

    private List<StoreRow> _rows = [];
    private bool _loading;
    private int _loadedTick = -1;
    private string _loadedSites = "";
    private CancellationTokenSource? _cts;
    private StoreClients? _clients;

    private IReadOnlyList<Eods_Api> Open => _rows.Where(r => r.Eod is not null).Select(r => r.Eod!).ToList();

    protected override async Task OnParametersSetAsync()
    {
        var sites = string.Join(",", Sites.Select(s => s.Id));
        if (RefreshTick == _loadedTick && sites == _loadedSites) return;
        _loadedTick = RefreshTick;
        _loadedSites = sites;
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        _cts?.Cancel();
        var cts = _cts = new CancellationTokenSource();
        _loading = _rows.Count == 0;
        var rows = await Task.WhenAll(Sites.Select(s => ReadAsync(s, cts.Token)));
        if (cts.IsCancellationRequested) return;
        _rows = rows.ToList();
        _loading = false;
    }

    private async Task<StoreRow> ReadAsync(Site site, CancellationToken ct)
    {
        try
        {
            var api = await (_clients ??= new(Api, SiteStore, Directory, Http)).ForAsync(site, ct);
            if (api.Error is not null) return new(site, null, api.Error);
            var r = await api.Client!.GetCurrentEodAsync(ct);
            return r.Success ? new(site, r.Value, null) : new(site, null, ApiErrorText.Friendly(r.Error) ?? r.Error);
        }
        catch (OperationCanceledException) { return new(site, null, null); }
        catch (Exception ex) { return new(site, null, ex.Message); }
    }

    public void Dispose() => _cts?.Cancel();
}
