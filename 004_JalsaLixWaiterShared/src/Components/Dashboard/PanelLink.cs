using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using static JalsaLix.ApiContracts.MobileReports;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;

namespace JalsaLix.Waiter.Shared.Components.Dashboard;

public sealed record PanelLink(
    string                 Label,
    string                 Caption,
    string                 Href,
    PanelLinkKind          Kind,
    bool                   NeedsSalesSummaryReport = false);

public static class PanelLinks
{
    public const int LastEodsCount = 7;

    private const string SummaryRange = "reports/sales-summary-range";
    private const string DeletedItems = "reports/deleted-items";
    private const string Attendance   = "reports/attendance";
    private const string AuditTrail   = "reports/audit-trail";
    private const string DailyRange   = "reports/eod-range";

    public static bool HasMenu(DashboardPanelType t)
        => DashboardPanelCard.IsCurrentEodReport(t)
        || t is DashboardPanelType.AuditTrail or DashboardPanelType.DeletedToday or DashboardPanelType.OnShift or DashboardPanelType.LabourToday or DashboardPanelType.SalesTrend;

    /// <summary>
    /// Every panel that has a menu needs the EOD data to build it.
    /// </summary>
    public static bool NeedsEod(DashboardPanelType t) => HasMenu(t);
    private static readonly string[] Windows = ["last 7 days", "last week", "this month", "last month"];

    // The panel's own links, in terms of the live data. Trading windows not calendar dates: the outlet's close skews a day's start and end.
    public static IReadOnlyList<PanelLink> For(
        DashboardPanel    cfg,
        Eods_Api? current,
        Eods_Api? previous,
        DateTime          today,
        TimeSpan?         dayStart = null,
        IReadOnlyList<Eods_Api>? recent = null)
    {
        // before anyone first opens EOD the "current" card falls through from the last closed one - one row, labelled once.
        if (previous != null && current != null && previous.eod_id == current.eod_id)
            previous = null;

        var links = new List<PanelLink>();
        var type  = cfg.Type;
        // This is null when there is no live EOD, so the "Choose" link then opens the bare route.
        var q     = current is null ? null : EodWindow(current, today, dayStart);

        if (DashboardPanelCard.IsCurrentEodReport(type))
        {
            AddEod(links, "This EOD",    current,  EodRoutes.SummaryHref);
            AddEod(links, "Previous EOD", previous, EodRoutes.SummaryHref);
            AddLastEods(links, SummaryRange, recent);
            AddWindows(links, SummaryRange, today, dayStart, Windows);
            links.Add(new("Choose filters…", "EOD, dates, staff, departments… then Generate", Fill(SummaryRange, q), PanelLinkKind.Choose, NeedsSalesSummaryReport: true));
            return links;
        }

        if (type == DashboardPanelType.DeletedToday)
        {
            AddEod(links, "This EOD",     current,  EodRoutes.DeletedItemsHref);
            AddEod(links, "Previous EOD", previous, EodRoutes.DeletedItemsHref);
            AddLastEods(links, DeletedItems, recent);
            AddWindows(links, DeletedItems, today, dayStart, Windows);
            links.Add(Choose("Choose dates…", DeletedItems, q));
            return links;
        }

        if (type is DashboardPanelType.OnShift or DashboardPanelType.LabourToday)
        {
            AddEod(links, "This EOD", current,
                e => Run(Attendance, EodWindow(e, today, dayStart)));
            AddLastEods(links, Attendance, recent);
            AddWindows(links, Attendance, today, dayStart, Windows);
            links.Add(Choose("Choose filters…", Attendance, q));
            return links;
        }

        if (type == DashboardPanelType.AuditTrail)
        {
            // A negative days-back is treated as zero, which offers "today".
            var n = Math.Max(cfg.AuditDaysBack, 0);
            AddWindows(links, AuditTrail, today, dayStart, n == 0 ? "today" : $"last {n + 1} days");
            AddLastEods(links, AuditTrail, recent);
            AddWindows(links, AuditTrail, today, dayStart, "yesterday", "last 7 days");
            links.Add(Choose("Choose dates…", AuditTrail, TradingDays(AuditTrail, (today.AddDays(-n), today), dayStart)));
            return links;
        }

        if (type == DashboardPanelType.SalesTrend)
        {
            var days = SalesTrendPanel.DaysOf(cfg);
            AddWindows(links, DailyRange, today, dayStart, $"last {days} days");
            AddLastEods(links, DailyRange, recent);
            AddWindows(links, DailyRange, today, dayStart, Windows);
            // Subtracting days-1 keeps today inside the window: 7 days covers today-6 through
            // today.
            links.Add(Choose("Choose filters…", DailyRange, TradingDays(DailyRange, (today.AddDays(-(days-1)), today), dayStart)));
            return links;
        }

        return links;
    }

    // A venue's clock: what's "now" there rolls at the close, not at midnight. The card jumps to the new day at closing time.
    public static DateTime BusinessDay(DateTime now, TimeSpan? dayStart)
        => (now - (dayStart ?? TimeSpan.Zero)).Date;

    // The tabbed page, and the selection behind it — one document's members laid out: the Sales Summary's sets, each with the lines that made it.
    public static string SalesSummarySetsHref(Guid reportId, Eods_Api? current)
        => $"backoffice/sets?r={reportId}"
           + (current is null ? "" : BackOfficeSearchService.PeriodSuffix(new PeriodPhrase(default, default, "", "", new EodSpan(1, current.eod_nr))))
           + "&lock=report";

    // An EOD row says what it is and when it ran.
    private static void AddEod(List<PanelLink> links, string what, Eods_Api? e, Func<Eods_Api, string> href)
    {
        if (e is null) return;
        var end = e.eod_ended is { } s ? FormatUnix(s) : "now";
        // An open EOD's caption ends in "now".
        links.Add(new($"{what} #{e.eod_nr}", $"{FormatUnix(e.eod_started)} – {end}", href(e), PanelLinkKind.Eod));
    }

    // Trading windows for the reports that name their own (the People ones): "last week", "this month".
    private static void AddWindows(List<PanelLink> links, string route, DateTime today, TimeSpan? dayStart, params string[] phrases)
    {
        foreach (var phrase in phrases)
        {
            var p = PeriodPhrase.Parse(phrase, today);
            // Phrases that fail to parse are skipped, as are EOD-based phrases, which belong to
            // the EOD rows.
            if (p is null || p.IsEod) continue;
            var href = Run(route, TradingDays(route, (p.From, p.To), dayStart));
            // Phrases that resolve to the same link are listed once. For example, "last 7 days" is
            // dropped when the audit panel already offers it with six days back.
            if (links.Exists(l => l.Href == href)) continue;
            links.Add(new(Capitalise(p.Label), Span(p.From, p.To, dayStart), href, PanelLinkKind.Period));
        }
    }

    private static void AddLastEods(List<PanelLink> links, string route, IReadOnlyList<Eods_Api>? recent)
    {
        var run = EodRun.From(recent);
        // Fewer than three recent EODs give no run link.
        if (run is null || run.Count < 3) return;

        var suffix = BackOfficeSearchService.PeriodSuffix(new PeriodPhrase(default, default, "", "", new EodSpan(run.Count, null)));
        links.Add(new(run.Label, run.Caption, Run(route, suffix), PanelLinkKind.Eod));
    }

    // Nothing yet to show; the filters are there to be set.
    private static PanelLink Choose(string label, string route, string? query)
        => new(label, "Set them, then press Generate", Fill(route, query), PanelLinkKind.Choose);

    /// <summary>
    /// The query is appended as-is, so it must start with "&amp;" or be null.
    /// </summary>
    private static string Run(string route, string? query) => route + "?run=1" + query;
    /// <summary>
    /// The query's first character, the "&amp;" that the suffix starts with, is swapped for "?". A
    /// null query yields the bare route.
    /// </summary>
    private static string Fill(string route, string? query) => query is null ? route : route + "?" + query[1..];

    private static string Dates((DateTime From, DateTime To) d)
    => BackOfficeSearchService.PeriodSuffix(new PeriodPhrase(d.From, d.To, "", "", null));

// A window between two wall-clock times, inclusive of the last minute.
private static string Window(DateTime from, DateTime to, TimeSpan fromTime, TimeSpan toTime)
    => $"{Dates((from.Date, to.Date))}&fromtime={LinkDates.FormatTime(fromTime)}&totime={LinkDates.FormatTime(toTime)}";

// Whole days of work, from the outlet's close to its last moment.
private static string TradingDays(string route, (DateTime From, DateTime To) d, TimeSpan? dayStart)
{
    // With no known close, the window is plain calendar dates.
    if (dayStart is not { } close) return Dates(d);
    // A midnight close still needs an explicit 00:00–23:59 window for the daily-range and
    // attendance reports; the other reports take plain dates.
    if (close == TimeSpan.Zero) return route is DailyRange or Attendance ? Window(d.From, d.To, TimeSpan.Zero, LastMinute) : Dates(d);

    var start = close;
    // Window from the close on the first day to one minute before the close the day after the
    // last. With a 04:00 close, days 3 to 5 run from the 3rd at 04:00 to the 6th at 03:59.
    return Window(d.From, d.To.AddDays(1), start, start - TimeSpan.FromMinutes(1));
}

// An EOD's own span of trading, from the venue's clock. A live EOD runs to the close today.
private static string EodWindow(Eods_Api e, DateTime today, TimeSpan? dayStart)
{
    var from = LocalMinute(e.eod_started) ?? today;
    // A missing end, or one before the start, means the EOD is still open. It then runs to the end
    // of today's trading.
    var to   = LocalMinute(e.eod_ended) is { } ended && ended >= from ? ended : EndOfTrading(today, dayStart);
    return Window(from, to, from.TimeOfDay, to.TimeOfDay);
}

// The close at which a trading day ends — under a shift-rolling close, the next morning, not midnight.
private static DateTime EndOfTrading(DateTime day, TimeSpan? dayStart)
    => dayStart is { } close && close > TimeSpan.Zero
        ? day.Date.AddDays(1) + close - TimeSpan.FromMinutes(1)
        : day.Date + LastMinute;

// Venue clock, to the minute — a report reads in minutes, not seconds: a day ends at 23:59 and the filter accepts it.
private static DateTime? LocalMinute(ulong? unixSeconds)
    => LocalTime(unixSeconds) is { } t
        ? t.Date.AddMinutes(Math.Floor(t.TimeOfDay.TotalMinutes))
        : null;

private static DateTime? LocalTime(ulong? unixSeconds)
    => VenueTime.FromUnix(unixSeconds);

private static string Span(DateTime from, DateTime to, TimeSpan? dayStart)
    => dayStart is not { } close || close <= TimeSpan.Zero
        ? from == to ? $"{from:d}" : $"{from:d} – {to:d}"
        : $"{from.Date + close:g} – {to.Date.AddDays(1) + close:g}";

    private static readonly TimeSpan LastMinute = new(23, 59, 0);

    private static string FormatUnix(ulong s) => VenueTime.Fmt(s, "g", "—");
    private static string Capitalise(string s) => s.Length == 0 ? s : char.ToUpper(s[0], CultureInfo.CurrentCulture) + s[1..];
}
