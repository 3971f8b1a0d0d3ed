using static JalsaLix.ApiContracts.MobileReports;

namespace JalsaLix.Waiter.Shared.Services;

// Builds relative report-detail urls from an EOD summary row.
public static class EodRoutes
{
    static string Query(Eods_Api e) =>
        $"?nr={e.eod_nr}&started={e.eod_started}" +
        (e.eod_ended is { } ended ? $"&ended={ended}" : "");

    public static string DetailHref(Eods_Api e) => $"reports/eods/{e.eod_id}{Query(e)}";
    public static string SummaryHref(Eods_Api e) => $"reports/eods/{e.eod_id}/summary{Query(e)}";
    public static string DeletedItemsHref(Eods_Api e) => $"reports/deleted-items{Query(e)}&eodId={e.eod_id}";
}
