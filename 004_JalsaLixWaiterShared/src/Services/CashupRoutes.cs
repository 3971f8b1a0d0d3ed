using static JalsaLix.ApiContracts.MobileReports;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// The route into the cashup drill-down, already scoped to one cashup.
/// </summary>
public static class CashupRoutes
{
    /// <summary>
    /// Both the id and the number go into the link as they are, without URL encoding.
    /// </summary>
    public static string Href(Cashups_Api c) => $"reports/cashups/{c.cashup_id}?nr={c.cashup_nr}";
}
