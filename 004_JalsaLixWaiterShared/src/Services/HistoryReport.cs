namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Opens a report on one end-of-day picked from the EOD history, already scoped to it, by the
/// same routes as the EOD drill-down (<see cref="EodRoutes"/>).
/// </summary>
public static class HistoryReport
{
    /// <summary>
    /// <paramref name="report"/> "detail" is the EOD's own page; any other name ("summary") is
    /// the page of that name under it.
    /// </summary>
    public static string Href(string report, Guid eodId, int eodNr)
        => $"reports/eods/{eodId}{(report == "detail" ? "" : "/" + report)}?nr={eodNr}";
}
