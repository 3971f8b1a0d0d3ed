using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

public partial class UberEatsOrders
{
    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] private AppCrumbs Crumbs { get; set; } = null!;
    [Inject] private JalsaLixApi Api { get; set; } = null!;

    private DateTime? _from = VenueTime.Today.AddDays(-2);   // local calendar dates
    private DateTime? _to = VenueTime.Today;
    private string _orderId = "";     // optional: finds one order whatever the dates are
    private string _orderNumber = "";

    // Optional wall-clock times that narrow the calendar dates,
    // in local time at the venue.
    private TimeSpan? _fromTime = null;
    private TimeSpan? _toTime = null;

    // The picked times are quietly ignored by a POS build that predates them, so
    // until the endpoint answers there is no way to know whether they bit. This flag
    // answers afterwards - and it matters, because the screen otherwise looks exactly
    // like a filter that worked.
    private bool _timesIgnored = false;
    private bool _problemsOnly = false;
    private const int MaxRows = 500;

    private List<UberEatsOrderRow_Api> _rows = new();
    private UberEatsOrdersSummary_Api? _summary;
    /// <summary>
    /// Also left at its last value when a load fails, so an error never adds the "not enabled"
    /// banner on top.
    /// </summary>
    private bool _enabled = true;   // stays true while loading so the "off" banner does not flash
    private bool _loading;
    private bool _loaded;
    private string? _error;

    /// <summary>
    /// Valid when either end is open; only compares the calendar dates, so a "To time" earlier than
    /// the "From time" on the same day still passes.
    /// </summary>
    private bool RangeValid =>
        !(_from.HasValue && _to.HasValue) || _from.Value <= _to.Value;

    protected override async Task OnInitializedAsync()
    {
        // Opens on the current end-of-day window, date and time together, when one is known;
        // otherwise the default two-day range from midnight stays.
        if (await EodWindowDefaults.CurrentEodStartAsync(Api) is var eod && eod.HasValue)
        {
            _from = eod.Value.Item1;
            _fromTime = eod.Value.Item2;
        }
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        // Guards the Retry path too, which is not disabled by RangeValid the way the Show button
        // is.
        if (!RangeValid) return;
        _loading = true;
        _error = null;
        StateHasChanged();
        try
        {
            var r = await Api.GetUberEatsOrdersAsync(_from, _to, _problemsOnly,
                string.IsNullOrWhiteSpace(_orderId) ? null : _orderId.Trim(),
                string.IsNullOrWhiteSpace(_orderNumber) ? null : _orderNumber.Trim(),
                MaxRows,
                _fromTime, _toTime);
            // A failed call clears rows and summary but leaves _loaded and the previous
            // _timesIgnored and _enabled as they were, so the banners reflect the last successful
            // load.
            if (r.Success && r.Value != null)
            {
                _rows = r.Value.rows ?? new();
                _summary = r.Value.summary;
                _enabled = r.Value.ubereats_enabled;
                // Only a warning when a time was actually picked: if neither time is set, a server
                // that skips the time filter has ignored nothing, so the banner must stay hidden.
                _timesIgnored = !r.Value.time_eod_filters_applied && (_fromTime.HasValue || _toTime.HasValue);
                _loaded = true;
            }
            else
            {
                // Clearing the rows here keeps stale results from sitting under the error alert as
                // if they were current.
                _rows = new(); _summary = null; _error = r.Error ?? "Unknown error.";
            }
        }
        catch (Exception ex) { _rows = new(); _summary = null; _error = ex.Message; }
        finally { _loading = false; }
    }

    /// <summary>
    /// Unknown status codes fall back to the number itself, e.g. 7 shows as "7", rather than a
    /// blank cell.
    /// </summary>
    private static string StatusLabel(int status) =>
        PosEnumLabels.ReceiptStatus.FirstOrDefault(x => x.Item2 == status).Item1 ?? status.ToString();

    private static string StateLabel(string? state) => state switch
    {
        "landed" => "Landed",
        "not_acknowledged" => "Not acknowledged",
        "refused" => "Refused",
        "skipped" => "Skipped",
        "unreadable" => "Unreadable",
        "voided" => "Voided",
        "overdue" => "Overdue",
        _ => state ?? "-",
    };

    private static Color StateColor(string? state) => state switch
    {
        "landed" => Color.Success,
        "refused" or "unreadable" => Color.Error,
        "not_acknowledged" or "skipped" or "overdue" => Color.Warning,
        _ => Color.Default,
    };

    // What each state actually means, in terms a manager can act on. The wording is
    // exact rather than euphemistic: a refused order is a customer who got nothing and
    // was told the store was closed, so that does need to be said plainly.
    private static string StateHint(string? state) => state switch
    {
        "landed" => "Became a POS order and Uber Eats was told",
        "not_acknowledged" => "The POS built the order but Uber Eats was never told it was accepted",
        "refused" => "The POS could not build this order, so it was denied on Uber Eats — the customer got nothing",
        "skipped" => "Ignored because this order state is switched off in the Uber Eats settings",
        "unreadable" => "Uber Eats would not return the order's details",
        "voided" => "Became a POS order, which was then voided or deleted",
        "overdue" => "Still not finished, past its promised ready time",
        _ => "",
    };

    /// <summary>
    /// Keeps the first eight characters, so "abcdef1234" shows as "abcdef12…"; the full id stays in
    /// the cell's tooltip.
    /// </summary>
    private static string ShortId(string? id) =>
        string.IsNullOrWhiteSpace(id) ? "-" : id.Length > 8 ? id[..8] + "…" : id;

    // order number, with the numeric order number alongside when it is set
    private static string OrderLabel(UberEatsOrderRow_Api row)
    {
        if (string.IsNullOrWhiteSpace(row.order_number))
            return row.order_nr > 0 ? "#" + row.order_nr : "-";
        // E.g. "UE-42 (#17)"; with no text number it shows "#17", and with neither, "-".
        return row.order_nr > 0 ? $"{row.order_number} (#{row.order_nr})" : row.order_number;
    }

    // open the receipt itself in a dialog
    private async Task OpenReceiptAsync(UberEatsOrderRow_Api row)
    {
        var parameters = new DialogParameters<ReceiptDialog>
        {
            { x => x.ReceiptId, row.order_id },
            { x => x.ReceiptNumber, row.order_number ?? (row.order_nr > 0 ? row.order_nr.ToString() : null) }
        };
        var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Medium, FullWidth = true };
        await DialogService.ShowAsync<ReceiptDialog>(
            "Receipt #" + (row.order_number ?? row.order_nr.ToString()), parameters, options);
    }

    // the raw payload Uber Eats sent - the first thing support will ask for
    // when an order did not land, so there has to be a way to actually see it
    private Task OpenRawAsync(UberEatsOrderRow_Api row)
    {
        // The payload is HTML-encoded before it goes into markup, so its contents display as text
        // instead of being rendered.
        var body = new MarkupString(
            "<b>What Uber Eats sent</b>" +
            "<pre style=\"white-space:pre-wrap; word-break:break-all; font-size:12px; margin:0;\">" +
            System.Net.WebUtility.HtmlEncode(row.raw_json ?? "") + "</pre>");
        return DialogService.ShowMessageBoxAsync(
            "Uber Eats order " + ShortId(row.uber_order_id), body, yesText: "Close");
    }
}
