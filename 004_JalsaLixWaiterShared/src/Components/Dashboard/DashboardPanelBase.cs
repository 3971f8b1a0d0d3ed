using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;

namespace JalsaLix.Waiter.Shared.Components.Dashboard;

/// <summary>
/// The load cycle every data panel of the dashboard shares, so a panel only says what it fetches
/// (<see cref="LoadAsync"/>) and how it draws it. The base loads on first show, again on each
/// refresh tick (no more often than <see cref="MinRefresh"/>) and whenever
/// <see cref="ReloadKey"/> changes, and keeps the state <see cref="PanelBody"/> shows: loading,
/// the error with its retry, and when the figures were last fetched.
/// </summary>
public abstract class DashboardPanelBase : ComponentBase, IDisposable
{
    /// <summary>The panel as configured on the tab: its size, rows, chart and alert rules.</summary>
    [Parameter] public DashboardPanel Config { get; set; } = default!;

    /// <summary>Bumped by the dashboard on each auto-refresh; a new value reloads the panel.</summary>
    [Parameter] public int RefreshTick { get; set; }

    [Inject] private DashboardAlertService Alerts { get; set; } = default!;

    /// <summary>True once a load has succeeded; the figures then stay shown across failed refreshes.</summary>
    protected bool Loaded { get; private set; }

    /// <summary>Why the last load failed, or null.</summary>
    protected string? Error { get; private set; }

    /// <summary>The HTTP status of the failed load, when it had one.</summary>
    protected int? Status { get; private set; }

    /// <summary>When the figures shown were fetched (local time), or null before the first success.</summary>
    protected DateTime? Fetched { get; private set; }

    /// <summary>
    /// How many list rows the panel shows: its own row count, else what its size allows. Zero is
    /// the compact view (figures only).
    /// </summary>
    protected int Rows => Math.Max(Config.RowCount ?? Config.Size switch
    {
        PanelSize.Compact => 0,
        PanelSize.Large => 10,
        _ => 5,
    }, 0);

    /// <summary>Whether the panel draws its chart: its own switch, else its size's default.</summary>
    protected bool ChartEnabled => Config.ShowChart ?? PanelMetrics.DefaultChart(Config.Size);

    /// <summary>A value whose change means the panel must fetch again (e.g. how many rows it asks for).</summary>
    protected virtual object ReloadKey => "";

    /// <summary>
    /// The shortest time between two loads made by refresh ticks; data that rarely changes asks
    /// for less. A retry or a changed <see cref="ReloadKey"/> always loads.
    /// </summary>
    protected virtual TimeSpan MinRefresh => TimeSpan.Zero;

    /// <summary>
    /// The panel's measurements its alert rules are checked against (see <see cref="PanelAlertMetrics"/>)
    /// by <see cref="DashboardAlertService"/> after each good load; null when none.
    /// </summary>
    protected virtual IReadOnlyDictionary<string, decimal>? AlertValues => null;

    /// <summary>Fetches the panel's data and calls <see cref="Ok"/> or <see cref="Fail"/>.</summary>
    protected abstract Task LoadAsync(CancellationToken ct);

    private CancellationTokenSource? _cts;
    private bool _started;
    private int _tick;
    private object? _key;
    private DateTime _lastLoad;

    protected override async Task OnParametersSetAsync()
    {
        var key = ReloadKey;
        bool load = !_started
            || !Equals(key, _key)
            || (RefreshTick != _tick && DateTime.UtcNow - _lastLoad >= MinRefresh);
        _started = true;
        _tick = RefreshTick;
        _key = key;
        if (load)
            await RunAsync();
    }

    /// <summary>The retry of the error alert: loads again at once.</summary>
    protected async Task RetryAsync()
    {
        await RunAsync();
        StateHasChanged();
    }

    private async Task RunAsync()
    {
        // A newer load supersedes one still running, so a slow answer never overwrites a fresh one.
        _cts?.Cancel();
        var cts = _cts = new CancellationTokenSource();
        _lastLoad = DateTime.UtcNow;
        try
        {
            await LoadAsync(cts.Token);
            if (Error is null) Alerts.Report(Config, AlertValues);
        }
        catch (OperationCanceledException) when (cts.IsCancellationRequested)
        {
        }
        catch (Exception ex)
        {
            Fail(ex.Message, null);
        }
    }

    /// <summary>
    /// Awaits a call; on success returns its value, otherwise records the failure (including a
    /// refusal the server put in the body) and returns null.
    /// </summary>
    protected async Task<T?> FetchAsync<T>(Task<ApiResult<T>> call) where T : class
    {
        var r = await call;
        if (!r.Success || r.Value is null)
        {
            Fail(r.Error ?? "No data came back.", r.HttpStatus);
            return null;
        }
        if (r.Value is JalsaLix.ApiContracts.BaseApiResponse { IsError: true } refused)
        {
            Fail(refused.Message ?? "The server refused the request.", r.HttpStatus);
            return null;
        }
        return r.Value;
    }

    /// <summary>Reads one data section of a report; false (and the error recorded) when it can't be read.</summary>
    protected bool ReadSection<T>(CustomReportResponse report, string name, out IReadOnlyList<T> rows)
    {
        if (report.TrySection(name, out rows))
            return true;
        Fail($"The {name} part of the report couldn't be read.", null);
        return false;
    }

    /// <summary>The load succeeded: the figures are current.</summary>
    protected void Ok()
    {
        Loaded = true;
        Error = null;
        Status = null;
        Fetched = DateTime.Now;
    }

    /// <summary>The load failed; figures already shown stay, with the error beside them.</summary>
    protected void Fail(string? error, int? status)
    {
        Error = error ?? "Couldn't load.";
        Status = status;
    }

    public void Dispose()
    {
        _cts?.Cancel();
        _cts?.Dispose();
    }
}
