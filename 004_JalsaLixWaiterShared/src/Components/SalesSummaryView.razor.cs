using JalsaLix.Waiter.Shared.Models;
using Microsoft.AspNetCore.Components;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// The Waiter-side presentation of a <see cref="CustomReportResponse"/>.
/// Rebuilds its sections whenever a new report instance is supplied.
/// </summary>
public partial class SalesSummaryWebView : ComponentBase
{
    /// <summary>
    /// Holds the last report instance passed to Build, compared by reference rather than by
    /// contents.
    /// </summary>
    private CustomReportResponse? _built;
    private ReportTotalsDto? _totals;
    private BarData? _payChart, _hourChart, _deptChart, _groupChart, _priceLevelChart, _customerChart, _labelChart, _userChart;
    private const string NotRecorded = "(not recorded)";

    [Parameter][EditorRequired] public CustomReportResponse Report { get; set; } = default!;

    /// <summary>Branch/company line shown with the report. Optional.</summary>
    [Parameter] public string? Site { get; set; }

    /// <summary>Extra content rendered with the report header. Optional.</summary>
    [Parameter] public RenderFragment? Lead { get; set; }

    /// <summary>
    /// True when at least one section collection has entries, so the view can tell an empty report
    /// from one with data; every section list must be counted here or a report holding only that
    /// section reads as empty.
    /// </summary>
    private bool HasAnySection => _pending.Count + _payments.Count + _cashDue.Count + _depts.Count + _groups.Count
        + _priceLevels.Count + _taxes.Count + _hours.Count + _customers.Count + _labels.Count + _onAcct.Count
        + _onAcctPay.Count + _balancePay.Count + _cashPay.Count + _cardPay.Count + _zapperPay.Count + _roomPay.Count
        + _users.Count + _clockins.Count + _itemDiscounts.Count + _checkDiscounts.Count + _voids.Count + _refunds.Count
        + _transfers.Count + _splits.Count + _cashupLogs.Count + _cashups.Count + _staffBags.Count > 0;

    protected override void OnParametersSet()
    {
        if (ReferenceEquals(Report, _built)) return; // rebuild only when the report instance actually changes
        _built = Report;
        // A null Report is remembered as built but skips Build, so the previous sections stay as
        // they were until a non-null report arrives.
        if (Report is not null) Build(Report);
    }
}
