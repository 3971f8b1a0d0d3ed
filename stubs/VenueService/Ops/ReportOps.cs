// Stand-in for the venue POS service (see Program.cs). Reports summed from the orders held: custom reports, report jobs, classic summaries.
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using JalsaLix.ApiContracts;
using static JalsaLix.ApiContracts.MobileReports;
using R = VenueService.Rights;

namespace VenueService;

/// <summary>The report request as the client sends it (its Models/CustomReport.cs), read here without that assembly.</summary>
public sealed class ReportRequest
{
    public Guid? ReportId { get; set; }
    public string? ReportName { get; set; }
    public int ReportType { get; set; }
    public List<string>? IncludeSections { get; set; }
    public List<ReportFilter> Filters { get; set; } = [];
    public string? ShownDescription { get; set; }
    public Guid? ActingCrId { get; set; }

    public sealed class ReportFilter
    {
        [JsonPropertyName("type")] public int Type { get; set; }
        public List<FilterValue> FilterValues { get; set; } = [];
    }

    public sealed class FilterValue
    {
        public EodRef? FromEod { get; set; }
        public EodRef? ToEod { get; set; }
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
        public IdRef? Receipt { get; set; }
        public IdRef? User { get; set; }
        public IdRef? Clockin { get; set; }
        public IdRef? Cashup { get; set; }
    }

    public sealed class EodRef
    {
        [JsonPropertyName("id")] public Guid Id { get; set; }
        [JsonPropertyName("nr")] public int Nr { get; set; }
    }

    public sealed class IdRef
    {
        [JsonPropertyName("id")] public Guid Id { get; set; }
    }
}

/// <summary>A made report as the client reads it (CustomReportResponse), or a job ticket when it is made in the background.</summary>
public sealed class ReportAnswer : BaseApiResponse
{
    public string? ReceiptOutput { get; set; }
    public object? FullOutputUrl { get; set; }
    public string? Description { get; set; }
    public List<ReportSection>? DataSections { get; set; }
    public int? GenerateDurationSeconds { get; set; }
    public string? job_id { get; set; }
    public string? state { get; set; }
    public int queue_position { get; set; }
    public string? phase { get; set; }
    public int? percent { get; set; }
    public int? queued_seconds { get; set; }
}

public sealed record ReportSection(string Name, string RawData, string RawDataFormat = "JSON");

/// <summary>
/// Reports are summed from the orders the service holds, never stored figures. A report over an
/// EOD, a date range or a cash-up is made as a report job: the answer is the job's ticket, and
/// GET {base}/report-jobs/{id} answers 409 with its status until it is done, then 200 with the
/// report, 404 once it is gone. An invoice (one receipt) is answered at once.
/// </summary>
public static partial class ReportOps
{
    public const string SalesSummary = "Sales Summary", Attendance = "Employee Attendance", Invoice = "Invoice",
        DeletedItems = "Deleted Items", AuditTrail = "Audit Trail", DailyRange = "Daily Range", ProductMix = "Product Mix",
        GrowthComparison = "Growth Comparison";

    /// <summary>The reports this service makes, by the name they are asked for.</summary>
    public static readonly string[] Names = [SalesSummary, Attendance, Invoice, DeletedItems, AuditTrail, DailyRange, ProductMix, GrowthComparison];

    /// <summary>How long a finished job's report is kept for collection.</summary>
    public const int JobKeepSeconds = 600;

    public static void Map(OpRegistry ops)
    {
        ops.Add("GetCustomReport", c => Submit(c, false), R.Reports);
        ops.Add("PrintReportSlip", c => Submit(c, true), R.Reports);
        ops.Add("GetGroupsSummary", c => Summary(c, Groups), R.Reports);
        ops.Add("GetItemsSummary", c => Summary(c, Items), R.Reports);
        ops.Add("GetOrdersSummary", c => Summary(c, OrdersRows), R.Reports);
        ops.Add("GetUsersSummary", c => Summary(c, UsersRows), R.Reports);
        ops.Add("GetVoidItemsSummary", c => Summary(c, VoidRows), R.Reports);
        ops.Add("GetCashupsSummary", c => Reply.Ok(Page(c.Store.DrawerCashups.Select(x => CashupSummary(c.Store, x)), c.Body<SummaryListRequest_Api>(), Cashups_Api.SortProperties.cashup_nr)), R.Reports);
    }

    // ---------- Scope ----------

    public static List<VenueOrder> OrdersOfEods(VenueStore store, int from, int to)
        => store.Orders.Where(o => o.EodNr >= from && o.EodNr <= to && o.Status is OrderCodes.Pending or OrderCodes.Finished or OrderCodes.Voided).ToList();

    /// <summary>The orders a report covers, its time span and EODs; <see cref="CashupId"/> when it is one cash-up's.</summary>
    private sealed record Scope(List<VenueOrder> Orders, ulong From, ulong To, string Text, List<int> EodNrs, VenueOrder? Receipt, Guid? CashupId = null);

    private static bool Counted(VenueOrder o) => o.Status is OrderCodes.Pending or OrderCodes.Finished or OrderCodes.Voided;

    /// <summary>
    /// The orders, time span and EODs a request's filters name: a receipt, EODs, the
    /// <paramref name="span"/>-th date range (a comparison sends several, in order) or, with none
    /// of these, one cash-up. A cash-up, user or clock-in named beside them narrows the orders.
    /// </summary>
    private static Scope? ScopeOf(VenueStore store, ReportRequest req, out string? error, int span = 0)
    {
        error = null;
        var values = req.Filters.SelectMany(f => f.FilterValues.Select(v => (f.Type, v))).ToList();
        var dates = values.Where(x => x.v.FromDate is not null || x.v.ToDate is not null).Select(x => x.v).ToList();
        var cashupRef = values.Select(x => x.v.Cashup).FirstOrDefault(c => c is not null);
        if (values.FirstOrDefault(x => x.v.Receipt is not null) is { v.Receipt: { } rec })
        {
            if (store.Order(rec.Id) is not { } o) { error = "There is no such receipt."; return null; }
            return new Scope([o], o.Created, o.Finalized ?? VenueStore.Now, $"Order {o.Number}", [o.EodNr], o);
        }
        List<VenueOrder> orders;
        ulong from, to;
        string text;
        if (values.FirstOrDefault(x => x.v.FromEod is not null || x.v.ToEod is not null) is { v: { } e })
        {
            int Nr(ReportRequest.EodRef? r) => r is null ? 0 : store.Eods.FirstOrDefault(x => x.Id == r.Id)?.Nr ?? r.Nr;
            var (a, b) = (Nr(e.FromEod ?? e.ToEod), Nr(e.ToEod ?? e.FromEod));
            if (a > b) (a, b) = (b, a);
            var eods = store.Eods.Where(x => x.Nr >= a && x.Nr <= b).ToList();
            if (eods.Count == 0) { error = $"There is no EOD {a}."; return null; }
            orders = OrdersOfEods(store, a, b);
            (from, to) = (eods.Min(x => x.Started), eods.Max(x => x.Ended ?? VenueStore.Now));
            text = a == b ? $"EOD {a}" : $"EOD {a} - {b}";
        }
        else if (dates.Count > span)
        {
            var d = dates[span];
            var f = d.FromDate ?? d.ToDate!.Value;
            var t = d.ToDate ?? f;
            // Dates alone count whole business days, which start at the venue's day start; a time
            // given to the minute counts to the end of that minute.
            var whole = f.TimeOfDay == TimeSpan.Zero && t.TimeOfDay == TimeSpan.Zero;
            (from, to) = whole ? (store.Unix(f.Date + store.DayStart), store.Unix(t.Date.AddDays(1) + store.DayStart) - 1)
                : (store.Unix(f), store.Unix(t) + (t.Second == 0 ? 59UL : 0));
            orders = store.Orders.Where(o => Counted(o) && (o.Finalized ?? o.Created) >= from && (o.Finalized ?? o.Created) <= to).ToList();
            text = whole ? (f.Date == t.Date ? $"{f:yyyy-MM-dd}" : $"{f:yyyy-MM-dd} - {t:yyyy-MM-dd}") : $"{f:yyyy-MM-dd HH:mm} - {t:yyyy-MM-dd HH:mm}";
        }
        else if (dates.Count > 0) { error = $"The report needs {span + 1} date ranges."; return null; }
        else if (cashupRef is { } cu)
        {
            // A cash-up's sales run from when it was handed out until it was checked out (or now).
            if (store.DrawerCashups.FirstOrDefault(c => c.Id == cu.Id) is { } drawer)
                (from, to, text) = (drawer.Created, drawer.CheckedOutMs is { } ms ? ms / 1000 : VenueStore.Now, $"Cash-up {drawer.Nr}, {drawer.Label}");
            else if (store.StaffCashups.FirstOrDefault(c => c.Id == cu.Id) is { } bag)
                (from, to, text) = (bag.Created, bag.ReconciledAt ?? VenueStore.Now, $"Staff cash-up {bag.Nr} ({bag.UserName})");
            else { error = "There is no such cash-up."; return null; }
            orders = store.PaymentsOf(cu.Id).Select(x => x.Order).Distinct().Where(Counted).ToList();
            var eodNr = store.DrawerCashups.FirstOrDefault(c => c.Id == cu.Id)?.EodNr ?? store.StaffCashups.First(c => c.Id == cu.Id).EodNr;
            return new Scope(orders, from, to, text, [eodNr], null, cu.Id);
        }
        else { error = "Pick an EOD, a date range, a cash-up or a receipt."; return null; }
        if (values.FirstOrDefault(x => x.v.User is not null) is { v.User: { } user }) orders = orders.Where(o => o.UserId == user.Id).ToList();
        if (cashupRef is { } cashup)
            orders = orders.Where(o => o.Payments.Any(p => p.CashupId == cashup.Id || p.UserCashupId == cashup.Id)).ToList();
        if (values.FirstOrDefault(x => x.v.Clockin is not null) is { v.Clockin: { } ci } && store.Clockins.FirstOrDefault(c => c.Id == ci.Id) is { } shift)
            orders = orders.Where(o => o.UserId == shift.UserId && o.Created >= shift.Started && o.Created <= (shift.Ended ?? VenueStore.Now)).ToList();
        return new Scope(orders, from, to, text, orders.Select(o => o.EodNr).Distinct().ToList(), null, cashupRef?.Id);
    }

    // ---------- Submitting and jobs ----------

    private static Reply Submit(OpCall call, bool print)
    {
        var req = call.Body<ReportRequest>();
        var store = call.Store;
        var name = req.ReportName ?? (req.ReportType == 20 ? SalesSummary : null);
        if (req.ReportId is { } rid && name is null)
            name = store.Table<ReportSet_Api>().Of<ReportSet_Api>().SelectMany(s => s.reportset_reports ?? []).FirstOrDefault(r => r.report_id == rid)?.report_name;
        if (name is null || !Names.Contains(name))
            return Reply.Error(new ReportAnswer(), $"This venue service makes the {string.Join(", ", Names)} reports only, not \"{name}\".", 404);
        var caller = call.Caller!;
        if (name == AuditTrail && !store.Granted(caller, R.AuditTrail))
            return Reply.Refuse(403, $"Not allowed: this needs the right \"{store.Permissions.FirstOrDefault(p => p.key == R.AuditTrail)?.label ?? R.AuditTrail}\".");
        if (ScopeOf(store, req, out var error) is not { } scope) return Reply.Error(new ReportAnswer(), error!);
        // A comparison reads its second span beside the first.
        Scope? second = null;
        if (name == GrowthComparison && (second = ScopeOf(store, req, out error, 1)) is null) return Reply.Error(new ReportAnswer(), error!);
        ReportAnswer Make()
        {
            var answer = Build(store, name, req, scope, second);
            if (print)
            {
                var job = store.Print(PrintJob.Report, req.ShownDescription ?? answer.Description ?? name, answer.ReceiptOutput ?? "", caller, req.ActingCrId);
                answer.Message = $"Sent to {job.AreaTitle}.";
            }
            return answer;
        }
        if (scope.Receipt is not null) return Reply.Ok(Make());
        foreach (var stale in store.ReportJobs.Values.Where(j => j.Finished is { } f && Wire.NowUnix - f > JobKeepSeconds).ToList())
            store.ReportJobs.Remove(stale.Id);
        var rj = new ReportJob { Id = Guid.NewGuid().ToString("N"), SessionId = caller.SessionId, Submitted = Wire.NowUnix, Phase = "Summing the orders" };
        store.ReportJobs[rj.Id] = rj;
        // The report is made off the request, under the store's lock like every call.
        _ = Task.Run(() =>
        {
            lock (store.Gate)
            {
                rj.State = ReportJobStates.Running;
                rj.Started = Wire.NowUnix;
                try { rj.Result = Make(); rj.State = ReportJobStates.Done; }
                catch (Exception ex) { rj.Error = ex.Message; rj.State = ReportJobStates.Failed; }
                rj.Finished = Wire.NowUnix;
            }
        });
        return Reply.Ok(new ReportAnswer { job_id = rj.Id, state = rj.State, phase = rj.Phase, queue_position = 0, queued_seconds = 0 });
    }

    /// <summary>GET {base}/report-jobs/{id}: 409 with the status while not done, 200 with the report, 404 when unknown or gone.</summary>
    public static Reply Poll(VenueStore store, Caller? caller, string id)
    {
        if (!store.ReportJobs.TryGetValue(id, out var job) || job.SessionId != caller?.SessionId
            || job.Finished is { } f && Wire.NowUnix - f > JobKeepSeconds)
            return new Reply(ReportJobResultCodes.NotFound, new ReportJobStatus_Api { job_id = id, state = "gone", Message = "There is no such report job.", IsError = true, ErrorCode = 404 });
        if (job.State == ReportJobStates.Done) return Reply.Ok(job.Result);
        var status = new ReportJobStatus_Api
        {
            job_id = job.Id, state = job.State == ReportJobStates.Failed ? "error" : job.State, reason = job.Error, phase = job.Phase,
            queued_seconds = (int)((job.Started ?? Wire.NowUnix) - job.Submitted), elapsed_seconds = (int)(Wire.NowUnix - (job.Started ?? Wire.NowUnix)),
            submitted_unix = job.Submitted, started_unix = job.Started, finished_unix = job.Finished, lane = "reports",
        };
        if (job.State == ReportJobStates.Failed) return new Reply(500, status);
        return new Reply(ReportJobResultCodes.NotReady, status);
    }

    // ---------- Building ----------

    private static ReportAnswer Build(VenueStore store, string name, ReportRequest req, Scope scope, Scope? second)
    {
        var sections = new List<ReportSection>();
        bool Want(string s) => req.IncludeSections is not { Count: > 0 } || req.IncludeSections.Contains(s, StringComparer.OrdinalIgnoreCase);
        void Add(string s, Func<object> rows)
        {
            if (Want(s)) sections.Add(new ReportSection(s, JsonSerializer.Serialize(rows(), Wire.Json)));
        }
        string output;
        switch (name)
        {
            case Invoice:
                var o = scope.Receipt!;
                Add("ItemSums", () => ItemSums(store, [o]));
                output = store.ReceiptText(o, o.Status == OrderCodes.Finished ? "TAX INVOICE" : "GUEST CHECK");
                break;
            case Attendance:
                Add("LogSums", () => LogSums(store, scope.From, scope.To));
                output = AttendanceText(store, scope.From, scope.To, scope.Text);
                break;
            case DeletedItems:
                Add("DeletedItemSums", () => DeletedItemSums(store, scope.Orders));
                output = DeletedItemsText(store, scope.Orders, scope.Text);
                break;
            case AuditTrail:
                Add("AuditSums", () => AuditSums(store, scope.From, scope.To));
                output = AuditTrailText(store, scope.From, scope.To, scope.Text);
                break;
            case DailyRange:
                Add("DailySums", () => DailySums(store, scope.Orders));
                Add("EodSums", () => EodSums(store, scope));
                output = DailyRangeText(store, scope);
                break;
            case ProductMix:
                Add("ProductMixHeader", () => ProductMixHeader(store, scope));
                Add("ProductMixSums", () => ProductMixSums(store, scope.Orders));
                output = ProductMixText(store, scope);
                break;
            case GrowthComparison:
                Add("GrowthHeader", () => GrowthHeader(store, scope, second!));
                Add("GrowthItemSums", () => GrowthItemSums(store, scope, second!));
                output = GrowthText(store, scope, second!);
                break;
            default:
                var sold = scope.Orders.Where(x => x.Status == OrderCodes.Finished).ToList();
                Add("TotalsSums", () => Totals(store, sold));
                Add("PaymentSums", () => PaymentSums(store, sold));
                Add("TaxSums", () => TaxSums(store, sold));
                Add("DepartmentSums", () => SplitSums(store, sold, l => l.DepartmentId, "department_name"));
                Add("GroupSums", () => SplitSums(store, sold, l => l.GroupId, "group_name"));
                Add("PriceLevelSums", () => PriceLevelSums(store, sold));
                Add("HourSums", () => HourSums(store, sold));
                Add("UserSums", () => UserSums(store, sold));
                Add("CustomerSums", () => CustomerSums(store, sold));
                Add("OnAccountSums", () => OnAccountSums(store, sold));
                Add("CashdueSums", () => CashdueSums(store, scope, sold));
                Add("DiscountCheckSums", () => DiscountCheckSums(store, sold));
                Add("DiscountItemSums", () => DiscountItemSums(store, sold));
                Add("RefundSums", () => RefundSums(store, sold));
                Add("PendingSums", () => PendingSums(store, scope.Orders.Where(x => x.IsOpen)));
                Add("VoidSums", () => VoidSums(store, scope.Orders));
                Add("ItemSums", () => ItemSums(store, sold));
                Add("CashupSums", () => CashupSums(store, scope));
                output = SalesSummaryText(store, scope.Orders, scope.Text);
                break;
        }
        return new ReportAnswer
        {
            Description = $"{name} - {(second is null ? scope.Text : $"{second.Text} against {scope.Text}")}", ReceiptOutput = output, DataSections = sections, GenerateDurationSeconds = 0,
        };
    }

    private static string Local(VenueStore store, ulong unix) => store.LocalOffset(unix).ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture);

    private static decimal Div(decimal a, decimal b) => b == 0 ? a : Math.Round(a / b, 2);

    private static object Totals(VenueStore store, List<VenueOrder> sold)
    {
        var t = sold.Select(store.TotalsOf).ToList();
        var refunds = sold.Where(o => o.IsRefund).Select(store.TotalsOf).ToList();
        return new Dictionary<string, object>
        {
            ["RevenuesTotalBrutto"] = t.Sum(x => x.Subtotal), ["RevenuesTotalNetto"] = t.Sum(x => x.Netto), ["RevenuesTotalTaxAmount"] = t.Sum(x => x.Tax),
            ["PurchaseTotalBrutto"] = t.Sum(x => x.Subtotal) - refunds.Sum(x => x.Subtotal), ["RefundTotalBrutto"] = refunds.Sum(x => x.Subtotal),
            ["ReceiptsQtyTotal"] = sold.Count, ["GuestQtyTotal"] = sold.Sum(o => o.Guests),
            ["AutoGratuityTotalBrutto"] = t.Sum(x => x.Charge), ["ManualGratuityTotalBrutto"] = t.Sum(x => x.Tip),
            ["AddlGratuityTotalBrutto"] = t.Sum(x => x.PaymentTips), ["RevenuesTotalRoundBrutto"] = 0m,
            ["ChangeTotal"] = sold.SelectMany(o => o.LivePayments).Sum(p => p.Change), ["CashbackTotal"] = t.Sum(x => x.Cashback),
            ["BalancePaymentTotalBrutto"] = 0m,
        };
    }

    private static object PaymentSums(VenueStore store, List<VenueOrder> sold)
        => sold.SelectMany(o => o.LivePayments).GroupBy(p => p.PaymentId).Select(g => new Dictionary<string, object?>
        {
            ["name"] = g.First().Name, ["amount_brutto"] = g.Sum(p => p.Base), ["base_brutto"] = g.Sum(p => p.Base), ["tip_brutto"] = g.Sum(p => p.Tip),
            ["tipreduct_brutto"] = 0m, ["cashback_brutto"] = g.Sum(p => p.Cashback), ["qty"] = g.Count(),
            ["displayweight"] = (store.Table<Payment_Api>().Find(g.Key) as Payment_Api)?.payment_display_weight ?? 0,
        }).ToList();

    /// <summary>Each live line's revenue after discounts, with its tax, for the split sums.</summary>
    private static IEnumerable<(VenueOrder O, VenueLine L, decimal Net, decimal Gross, decimal Tax)> Sold(VenueStore store, IEnumerable<VenueOrder> orders)
        => orders.SelectMany(o =>
        {
            var t = store.TotalsOf(o);
            return o.Live.Select(l =>
            {
                var net = t.LineNet[l.Id];
                return (o, l, net, VenueStore.Gross(o, l), VenueStore.Money(net - net / (1 + l.TaxRate / 100m)));
            });
        });

    private static object TaxSums(VenueStore store, List<VenueOrder> sold)
        => Sold(store, sold).GroupBy(x => x.L.TaxRate).OrderBy(g => g.Key).Select(g => new Dictionary<string, object?>
        {
            ["rate"] = g.Key / 100m, ["total_brutto"] = g.Sum(x => x.Net), ["total_taxamount"] = g.Sum(x => x.Tax), ["total_netto"] = g.Sum(x => x.Net - x.Tax),
        }).ToList();

    private static object SplitSums(VenueStore store, List<VenueOrder> sold, Func<VenueLine, Guid?> key, string nameField)
        => Sold(store, sold).GroupBy(x => key(x.L)).Select(g =>
        {
            var brutto = g.Sum(x => x.Net);
            return new Dictionary<string, object?>
            {
                [nameField] = g.Key is { } id ? store.NameOf(id) : "(none)", ["total_brutto"] = brutto, ["total_netto"] = brutto - g.Sum(x => x.Tax),
                ["total_taxamount"] = g.Sum(x => x.Tax), ["total_discount_brutto"] = g.Sum(x => x.Gross - x.Net), ["total_nodiscount_brutto"] = g.Sum(x => x.Gross),
                ["total_cost_brutto"] = 0m, ["total_gross_profit_brutto"] = brutto, ["total_gross_profit_rate"] = brutto == 0 ? 0m : 1m,
            };
        }).OrderByDescending(d => (decimal)d["total_brutto"]!).ToList();

    private static object PriceLevelSums(VenueStore store, List<VenueOrder> sold)
        => sold.GroupBy(o => o.PriceLevelId).Select(g =>
        {
            var pl = store.PriceLevel(g.Key);
            var t = g.Select(store.TotalsOf).ToList();
            return new Dictionary<string, object?>
            {
                ["pl_name"] = pl?.pricelevel_name, ["pl_displayweight"] = pl?.pricelevel_display_weight ?? 0, ["total_receipts_count"] = g.Count(),
                ["total_brutto"] = t.Sum(x => x.Subtotal), ["total_taxamount"] = t.Sum(x => x.Tax), ["total_netto"] = t.Sum(x => x.Netto),
            };
        }).ToList();

    /// <summary>Sales per clock hour; hour_seq counts hours from the venue's day start so the day reads in order.</summary>
    private static object HourSums(VenueStore store, List<VenueOrder> sold)
        => sold.GroupBy(o => store.Local(o.Finalized!.Value).Hour).Select(g => new Dictionary<string, object?>
        {
            ["hour"] = g.Key, ["hour_seq"] = (g.Key - store.DayStart.Hours + 24) % 24, ["total_brutto"] = g.Sum(o => store.TotalsOf(o).Subtotal),
            ["total_receipts_count"] = g.Count(), ["total_guests_count"] = g.Sum(o => o.Guests),
        }).OrderBy(d => (int)d["hour_seq"]!).ToList();

    private static object UserSums(VenueStore store, List<VenueOrder> sold)
        => sold.GroupBy(o => o.UserName).Select(g =>
        {
            var t = g.Select(store.TotalsOf).ToList();
            var (brutto, guests, receipts) = (t.Sum(x => x.Subtotal), g.Sum(o => o.Guests), g.Count());
            return new Dictionary<string, object?>
            {
                ["user_name"] = g.Key, ["total_guests_count"] = guests, ["total_receipts_count"] = receipts, ["total_brutto"] = brutto,
                ["total_discount_brutto"] = t.Sum(x => x.Discount), ["total_nodiscount_brutto"] = t.Sum(x => x.Goods), ["total_tip_brutto"] = t.Sum(x => x.Gratuity),
                ["guests_count_divby_receipts_count"] = Div(guests, receipts), ["brutto_divby_receipts_count"] = Div(brutto, receipts),
                ["brutto_divby_guests_count"] = Div(brutto, guests),
            };
        }).ToList();

    private static object CustomerSums(VenueStore store, List<VenueOrder> sold)
        => sold.Where(o => o.CustomerId is not null).GroupBy(o => o.CustomerId).Select(g =>
        {
            var (c, t) = (store.Customer(g.Key), g.Select(store.TotalsOf).ToList());
            return new Dictionary<string, object?>
            {
                ["customer_name"] = c?.customer_name, ["customer_nr"] = c?.customer_nr, ["total_receipts_count"] = g.Count(), ["total_tip_brutto"] = t.Sum(x => x.Gratuity),
                ["total_brutto"] = t.Sum(x => x.Subtotal), ["total_discount_brutto"] = t.Sum(x => x.Discount), ["total_nodiscount_brutto"] = t.Sum(x => x.Goods),
            };
        }).ToList();

    /// <summary>Payments keyed to a customer, per customer: the nearest this stand-in holds to sales put on account.</summary>
    private static object OnAccountSums(VenueStore store, List<VenueOrder> sold)
        => sold.SelectMany(o => o.LivePayments).Where(p => p.CustomerId is not null).GroupBy(p => p.CustomerId).Select(g => new Dictionary<string, object?>
        {
            ["customer_name"] = store.Customer(g.Key)?.customer_name, ["customer_nr"] = store.Customer(g.Key)?.customer_nr, ["total_rp_tip_brutto"] = g.Sum(p => p.Tip),
            ["total_rp_base_brutto"] = g.Sum(p => p.Base), ["total_rp_total_brutto"] = g.Sum(p => p.Total), ["total_rp_balance_payment_brutto"] = 0m,
        }).ToList();

    /// <summary>The cash the drawers should hold, as name and amount: cash taken, cashback paid out and the cash logs of the EODs.</summary>
    private static object CashdueSums(VenueStore store, Scope scope, List<VenueOrder> sold)
    {
        var pays = sold.SelectMany(o => o.LivePayments).ToList();
        return new[] { ("Cash sales", pays.Where(p => p.IsCash).Sum(p => p.Base + p.Tip)), ("Cashback", -pays.Sum(p => p.Cashback)) }
            .Concat(store.CashLogs.Where(l => scope.EodNrs.Contains(l.EodNr)).GroupBy(l => l.Type).Select(g => (CashLog.TypeName(g.Key), g.Sum(l => l.Amount))))
            .Select(r => new Dictionary<string, object?> { ["name"] = r.Item1, ["amount_brutto"] = r.Item2 }).ToList();
    }

    private static int? DiscountWeight(VenueStore store, Guid? id) => id is { } g && store.Table<Discount_Api>().Find(g) is Discount_Api d ? d.discount_display_weight : null;

    private static object DiscountCheckSums(VenueStore store, List<VenueOrder> sold)
        => sold.Select(o => (o, t: store.TotalsOf(o))).Where(x => x.t.CheckDiscount != 0).Select(x => new Dictionary<string, object?>
        {
            ["receipt_id"] = x.o.Id, ["receipt_Number"] = x.o.Number, ["receipt_DiscountId"] = x.o.DiscountId, ["receipt_DiscountName"] = store.NameOf(x.o.DiscountId!.Value),
            ["receipt_DiscountDisplayweight"] = DiscountWeight(store, x.o.DiscountId), ["receipt_discount_brutto"] = x.t.CheckDiscount,
            ["receipt_discount_Info"] = store.NameOf(x.o.DiscountId!.Value), ["receipt_DiscountUserName"] = x.o.DiscountBy, ["receipt_DiscountExeUserName"] = x.o.DiscountMgr,
            ["receipt_discountcomment"] = x.o.DiscountComment, ["receipt_finalized"] = Local(store, x.o.Finalized!.Value), ["receipt_total_brutto"] = x.t.Due,
        }).ToList();

    private static object DiscountItemSums(VenueStore store, List<VenueOrder> sold)
        => sold.SelectMany(o => o.Live.Where(l => store.LineDiscount(o, l) != 0).Select(l => new Dictionary<string, object?>
        {
            ["receipt_id"] = o.Id, ["receipt_Number"] = o.Number, ["ritem_articlename"] = l.Name, ["ritem_DiscountId"] = l.DiscountId,
            ["ritem_DiscountName"] = store.NameOf(l.DiscountId!.Value), ["ritem_DiscountDisplayweight"] = DiscountWeight(store, l.DiscountId),
            ["ritem_discount_brutto"] = store.LineDiscount(o, l), ["ritem_discount_Info"] = store.NameOf(l.DiscountId!.Value), ["ritem_DiscountUserName"] = l.DiscountBy,
            ["ritem_discountcomment"] = l.DiscountComment, ["receipt_finalized"] = Local(store, o.Finalized!.Value),
        })).ToList();

    /// <summary>The lines of the refunds, their amounts negative as the refunds' takings are.</summary>
    private static object RefundSums(VenueStore store, List<VenueOrder> sold)
        => sold.Where(o => o.IsRefund).SelectMany(o => o.Live.Select(l => new Dictionary<string, object?>
        {
            ["ritem_articlename"] = (l.IsModifier ? "+ " : "") + l.Name, ["ritem_total_qty"] = l.Qty, ["ritem_total_brutto"] = store.TotalsOf(o).LineNet[l.Id],
            ["receipt_Number"] = o.Number, ["receipt_UserName"] = o.UserName, ["receipt_finalized"] = Local(store, o.Finalized!.Value),
        })).ToList();

    private static object PendingSums(VenueStore store, IEnumerable<VenueOrder> open)
        => open.Select(o => new Dictionary<string, object?>
        {
            ["receipt_id"] = o.Id, ["receipt_Number"] = o.Number, ["receipt_DeskAndSeatName"] = store.PlaceOf(o), ["receipt_UserName"] = o.UserName,
            ["receipt_StatusDisplay"] = OrderCodes.StatusName(o.Status), ["receipt_total_brutto"] = store.TotalsOf(o).Due, ["receipt_createdLocal"] = Local(store, o.Created),
        }).ToList();

    private static object VoidSums(VenueStore store, IEnumerable<VenueOrder> orders)
        => orders.SelectMany(o => o.Lines.Where(l => l.Voided && !l.IsModifier).Select(l => new Dictionary<string, object?>
        {
            ["ritem_articlename"] = l.Name, ["ritem_total_qty"] = l.Qty, ["ritem_total_brutto"] = VenueStore.Gross(o, l), ["ritem_VoidedUserName"] = l.VoidedBy,
            ["receipt_Number"] = o.Number, ["ritem_voided"] = l.VoidedAt is { } v ? Local(store, v) : null,
            ["ritem_DeleteCodeNameAndComment"] = string.Join(": ", new[] { l.DeleteCodeId is { } d ? store.NameOf(d) : null, l.VoidComment }.Where(s => s is not null).Distinct()),
            ["ritem_articleid"] = l.ArticleId ?? Guid.Empty, ["ritem_VoidedExeUserReportName"] = l.VoidedExeBy,
        })).ToList();

    private static object ItemSums(VenueStore store, IEnumerable<VenueOrder> orders)
        => orders.SelectMany(o =>
        {
            var t = store.TotalsOf(o);
            return o.Live.Select(l => new Dictionary<string, object?>
            {
                ["receipt_finalized"] = o.Finalized is { } f ? Local(store, f) : null, ["receipt_id"] = o.Id, ["receipt_Number"] = o.Number,
                ["receipt_total_netto"] = t.Netto, ["receipt_total_taxamount"] = t.Tax, ["receipt_total_brutto"] = t.Due, ["receipt_total_discount_brutto"] = t.Discount,
                ["ritem_articlename"] = (l.IsModifier ? "+ " : "") + l.Name, ["ritem_total_qty"] = l.Qty, ["ritem_total_brutto"] = t.LineNet[l.Id],
                ["ritem_displayweight"] = l.DisplayWeight,
            });
        }).ToList();

    /// <summary>Per drawer cash-up and tender: the cash-up the report is about, else every one of its EODs.</summary>
    private static object CashupSums(VenueStore store, Scope scope)
        => store.DrawerCashups.Where(c => scope.CashupId is { } only ? c.Id == only : scope.EodNrs.Contains(c.EodNr)).SelectMany(c =>
        {
            var s = store.SumsOf(c.Id);
            return s.Tenders.Select(t =>
            {
                var cash = t.Tender.payment_type == 0;
                var sales = t.Base + t.Tip + t.Cashback + (cash ? s.Float + s.PaidInOut : 0);
                var declared = c.Declared?.GetValueOrDefault(t.Tender.payment_id);
                var diff = (declared ?? 0) - VenueStore.Expected(s, t.Tender);
                return new Dictionary<string, object?>
                {
                    ["cashup_id"] = c.Id, ["cashup_nr"] = c.Nr, ["cashup_DrawerPOSDisplay"] = c.Label, ["cashup_status"] = DrawerCashup.StatusName(c.Status),
                    ["cashup_comment"] = c.Comment, ["payment_name"] = t.Tender.payment_name, ["payment_displayweight"] = t.Tender.payment_display_weight,
                    ["payment_IsDefaultCurrency"] = true, ["payment_IsSystemCash"] = cash, ["payment_base_brutto"] = t.Base, ["payment_base_bp_brutto"] = 0m,
                    ["payment_tip_brutto"] = t.Tip, ["payment_cashback_brutto"] = t.Cashback,
                    ["cash_cashuplogs_float_brutto"] = cash ? s.Float : null, ["cash_cashuplogs_total_paidinsouts_brutto"] = cash ? s.PaidInOut : null,
                    ["sales_total_brutto"] = sales, ["payment_total_currency_brutto"] = sales, ["declared_total_brutto"] = declared,
                    ["DifferenceTotal"] = diff, ["DifferenceTotalWithInfo"] = (diff < 0 ? "(short) " : diff > 0 ? "(over) " : "") + VenueStore.Amount(diff),
                };
            });
        }).ToList();

    /// <summary>Shifts and breaks overlapping the span, cut to it, with worked time net of breaks.</summary>
    private static object LogSums(VenueStore store, ulong from, ulong to)
    {
        var rows = store.Clockins.Where(c => c.Started <= to && (c.Ended ?? VenueStore.Now) >= from).OrderBy(c => c.UserName).ThenBy(c => c.Started).ToList();
        return rows.Select((c, i) =>
        {
            var end = c.Ended ?? VenueStore.Now;
            var total = TimeSpan.FromMinutes((int)((long)(end - c.Started) / 60));
            var breaks = c.Type == VenueClockin.Shift
                ? TimeSpan.FromMinutes(store.Clockins.Where(b => b.UserId == c.UserId && b.Type == VenueClockin.Break && b.Started >= c.Started && b.Started <= end)
                    .Sum(b => (int)((long)((b.Ended ?? VenueStore.Now) - b.Started) / 60)))
                : TimeSpan.Zero;
            var isShift = c.Type == VenueClockin.Shift;
            return new Dictionary<string, object?>
            {
                ["idx"] = i + 1, ["UserId"] = c.UserId, ["UserName"] = c.UserName, ["UserReportName"] = c.UserName, ["UserJobName"] = c.JobName,
                ["TypeDisplay"] = c.TypeName, ["IsClockInOutType"] = isShift, ["startedLocal"] = Local(store, c.Started),
                ["endedLocal"] = c.Ended is { } e ? Local(store, e) : null, ["DurationHmmDisplay"] = $"{(int)total.TotalHours:00}:{total.Minutes:00}",
                ["DurationHmm"] = total, ["DurationHmm_Break"] = isShift ? TimeSpan.Zero : total, ["DurationHmm_ClockInOut"] = isShift ? total : TimeSpan.Zero,
                ["DurationHmm_ClockInOut_NoBreak"] = isShift && total > breaks ? total - breaks : TimeSpan.Zero,
            };
        }).ToList();
    }

    private static string AttendanceText(VenueStore store, ulong from, ulong to, string span)
    {
        var sb = new StringBuilder();
        sb.AppendLine($"EMPLOYEE ATTENDANCE  {span}");
        foreach (var c in store.Clockins.Where(c => c.Type == VenueClockin.Shift && c.Started <= to && (c.Ended ?? VenueStore.Now) >= from).OrderBy(c => c.UserName))
            sb.AppendLine($"{VenueStore.Cut(c.UserName, 16),-16} {store.Local(c.Started):MM-dd HH:mm} - {(c.Ended is { } e ? store.Local(e).ToString("HH:mm") : "on")}");
        return sb.ToString();
    }

    /// <summary>The printed Sales Summary: takings, tenders, tax and open orders of the orders given.</summary>
    public static string SalesSummaryText(VenueStore store, List<VenueOrder> orders, string span)
    {
        var sold = orders.Where(o => o.Status == OrderCodes.Finished).ToList();
        var t = sold.Select(store.TotalsOf).ToList();
        var sb = new StringBuilder();
        void Row(string label, decimal v) => sb.AppendLine($"{VenueStore.Cut(label, 28),-28}{VenueStore.Amount(v),12}");
        sb.AppendLine($"SALES SUMMARY  {span}");
        sb.AppendLine(store.Venue.company_name);
        sb.AppendLine(new string('-', 40));
        Row("Sales (incl. VAT)", t.Sum(x => x.Subtotal));
        Row("VAT", t.Sum(x => x.Tax));
        Row("Sales (excl. VAT)", t.Sum(x => x.Netto));
        Row("Discounts", t.Sum(x => x.Discount));
        Row("Gratuities", t.Sum(x => x.Gratuity));
        sb.AppendLine($"Orders {sold.Count}   Guests {sold.Sum(o => o.Guests)}");
        sb.AppendLine(new string('-', 40));
        foreach (var g in sold.SelectMany(o => o.LivePayments).GroupBy(p => p.Name)) Row($"{g.Key} ({g.Count()})", g.Sum(p => p.Base));
        sb.AppendLine(new string('-', 40));
        foreach (var g in Sold(store, sold).GroupBy(x => x.L.TaxRate)) Row($"VAT {g.Key:0.##}% on {VenueStore.Amount(g.Sum(x => x.Net))}", g.Sum(x => x.Tax));
        var open = orders.Where(o => o.IsOpen).ToList();
        if (open.Count > 0) Row($"Open orders ({open.Count})", open.Sum(o => store.TotalsOf(o).Due));
        var voids = orders.SelectMany(o => o.Lines.Where(l => l.Voided && !l.IsModifier).Select(l => VenueStore.Gross(o, l))).ToList();
        if (voids.Count > 0) Row($"Voids ({voids.Count})", voids.Sum());
        return sb.ToString();
    }

    // ---------- Classic summaries ----------

    /// <summary>Rows sorted by sort_key (a property name, "_DESC" for descending), then offset and fetch.</summary>
    public static List<T> Page<T>(IEnumerable<T> rows, SummaryListRequest_Api q, string defaultSort)
    {
        var key = string.IsNullOrEmpty(q.sort_key) ? defaultSort : q.sort_key;
        var desc = key.EndsWith("_DESC", StringComparison.Ordinal);
        if (desc) key = key[..^5];
        var prop = typeof(T).GetProperty(key) ?? typeof(T).GetProperty(defaultSort)!;
        var list = rows.ToList();
        list.Sort((a, b) => Comparer<object?>.Default.Compare(prop.GetValue(a), prop.GetValue(b)) * (desc ? -1 : 1));
        var page = list.Skip(Math.Max(0, q.offset));
        return (q.fetch > 0 ? page.Take(q.fetch) : page).ToList();
    }

    /// <summary>The orders of one EOD or one cash-up.</summary>
    private static Reply Summary<T>(OpCall call, Func<VenueStore, List<VenueOrder>, SummaryListRequest_Api, (IEnumerable<T> Rows, string Sort)> rows)
    {
        var q = call.Body<SummaryListRequest_Api>();
        var store = call.Store;
        List<VenueOrder> orders;
        if (q.cashup_id is { } c) orders = store.PaymentsOf(c).Select(x => x.Order).Distinct().ToList();
        else if (q.eod_id is { } e && store.Eods.FirstOrDefault(x => x.Id == e) is { } eod) orders = OrdersOfEods(store, eod.Nr, eod.Nr);
        else return Reply.Refuse(400, "Name the EOD or the cash-up.");
        var (list, sort) = rows(store, orders, q);
        return Reply.Ok(Page(list, q, sort));
    }

    private static (IEnumerable<Group_ItemSales_Api>, string) Groups(VenueStore store, List<VenueOrder> orders, SummaryListRequest_Api q)
        => (Sold(store, orders.Where(o => o.Status == OrderCodes.Finished)).GroupBy(x => x.L.GroupId ?? Guid.Empty).Select(g => new Group_ItemSales_Api
        {
            group_id = g.Key, group_name = store.NameOf(g.Key) ?? "(none)", group_total_brutto = g.Sum(x => x.Net), group_total_netto = g.Sum(x => x.Net - x.Tax),
            group_total_taxamount = g.Sum(x => x.Tax), group_total_measure = g.Where(x => !x.L.IsModifier).Sum(x => x.L.Measure),
            group_total_stock = store.Table<Article_Api>().Of<Article_Api>().Where(a => a.article_group_id == g.Key && a.article_is_stock).Sum(a => a.article_stock_qty ?? 0),
        }), Group_ItemSales_Api.SortProperties.group_total_brutto + "_DESC");

    private static (IEnumerable<Article_ItemSales_Api>, string) Items(VenueStore store, List<VenueOrder> orders, SummaryListRequest_Api q)
        => (Sold(store, orders.Where(o => o.Status == OrderCodes.Finished)).Where(x => q.group_id is null || x.L.GroupId == q.group_id)
            .GroupBy(x => x.L.ArticleId ?? Guid.Empty).Select(g => new Article_ItemSales_Api
            {
                item_id = g.Key, item_name = store.Article(g.Key)?.article_name ?? g.First().L.Name, item_total_brutto = g.Sum(x => x.Net),
                item_total_netto = g.Sum(x => x.Net - x.Tax), item_total_taxamount = g.Sum(x => x.Tax), item_total_measure = g.Sum(x => x.L.Measure),
                item_total_stock = store.Article(g.Key) is { article_is_stock: true } a ? a.article_stock_qty ?? 0 : 0,
            }), Article_ItemSales_Api.SortProperties.item_total_brutto + "_DESC");

    private static (IEnumerable<Orders_Api>, string) OrdersRows(VenueStore store, List<VenueOrder> orders, SummaryListRequest_Api q)
        => (orders.Where(o => q.orders_mode != "tables" || o.TableNr is not null).Where(o => q.orders_mode != "tabs" || o.TableNr is null).Select(o => new Orders_Api
        {
            receipt_id = o.Id, receipt_number = o.Number, receipt_type = o.IsRefund ? "Refund" : "Purchase", receipt_status = OrderCodes.StatusName(o.Status),
            receipt_username = o.UserName, receipt_descr = store.PlaceOf(o), receipt_table_nr = o.TableNr, receipt_guest_qty = o.Guests,
            receipt_created = o.Created, receipt_closed = o.Finalized, receipt_duration_sec = (o.Finalized ?? VenueStore.Now) - o.Created,
            receipt_total_brutto = store.TotalsOf(o).Due,
        }), Orders_Api.SortProperties.receipt_created);

    private static (IEnumerable<Users_Api>, string) UsersRows(VenueStore store, List<VenueOrder> orders, SummaryListRequest_Api q)
        => (orders.Where(o => o.Status != OrderCodes.Voided).GroupBy(o => o.UserId).Select(g =>
        {
            var closed = g.Where(o => o.Status == OrderCodes.Finished).ToList();
            var shift = store.OpenShift(g.Key);
            return new Users_Api
            {
                user_id = g.Key, user_name = g.First().UserName, user_isactive = store.Users.Any(u => u.user_id == g.Key && u.is_active),
                user_isclockedin = shift is not null, user_clockedin_userjob_name = shift?.JobName,
                total_brutto = g.Sum(o => store.TotalsOf(o).Subtotal), total_brutto_closed = closed.Sum(o => store.TotalsOf(o).Subtotal),
                total_guest_qty = g.Sum(o => o.Guests), total_guest_qty_closed = closed.Sum(o => o.Guests), total_receipts_qty = closed.Count,
            };
        }), Users_Api.SortProperties.user_name);

    private static (IEnumerable<VoidItems_Api>, string) VoidRows(VenueStore store, List<VenueOrder> orders, SummaryListRequest_Api q)
        => (orders.SelectMany(o => o.Lines.Where(l => l.Voided && !l.IsModifier).Select(l => new VoidItems_Api
        {
            ritem_id = l.Id, ritem_receipt_number = o.Number, ritem_articlename = l.Name, ritem_voided_date = l.VoidedAt ?? 0,
            ritem_deletedcode_name = l.DeleteCodeId is { } d ? store.NameOf(d) : l.VoidComment, ritem_total_qty = l.Qty,
            ritem_total_brutto = VenueStore.Gross(o, l), ritem_voideduser_name = l.VoidedBy, ritem_voidedexeuser_name = l.VoidedExeBy,
        })), VoidItems_Api.SortProperties.ritem_voided_date + "_DESC");

    public static Cashups_Api CashupSummary(VenueStore store, DrawerCashup c)
    {
        var s = store.SumsOf(c.Id);
        var orders = store.PaymentsOf(c.Id).Select(x => x.Order).Distinct().ToList();
        return new Cashups_Api
        {
            cashup_id = c.Id, cashup_nr = c.Nr, cashup_name = c.Label, cashup_status = c.Status == DrawerCashup.Counted ? "C" : "O",
            cashup_comment = c.Comment, cashup_eod_nr = c.EodNr, cashup_checkedout = c.CheckedOutMs / 1000, cashup_counted = c.CountedMs / 1000,
            cashup_created_by = c.CreatedBy, cashup_checkedout_by = c.CheckedOutBy, cashup_counted_by = c.CountedBy,
            total_brutto = orders.Sum(o => store.TotalsOf(o).Subtotal), total_guest_qty = orders.Sum(o => o.Guests), total_receipts_qty = orders.Count,
            cashup_payments = s.Tenders.Select(t => new CashupPayments_Api
            {
                payment_id = t.Tender.payment_id, payment_name = t.Tender.payment_name, payment_displayweight = t.Tender.payment_display_weight,
                payment_IsDefaultCurrency = true, payment_base_brutto = t.Base, payment_tip_brutto = t.Tip, payment_cashback_brutto = t.Cashback,
                payment_total_brutto = t.Base + t.Tip + t.Cashback, payment_total_currency_brutto = t.Base + t.Tip + t.Cashback,
                cash_cashuplogs_float_brutto = t.Tender.payment_type == 0 ? s.Float : null,
                cash_cashuplogs_total_paidinsouts_brutto = t.Tender.payment_type == 0 ? s.PaidInOut : null,
                declared_total_brutto = c.Declared?.GetValueOrDefault(t.Tender.payment_id),
            }).ToList(),
        };
    }
}
