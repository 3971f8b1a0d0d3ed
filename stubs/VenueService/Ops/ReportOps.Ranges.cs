// Stand-in for the venue POS service (see Program.cs). The back-office reports over a span: deleted items, audit trail, daily range, product mix, growth.
using System.Text;
using JalsaLix.ApiContracts;

namespace VenueService;

public static partial class ReportOps
{
    // ---------- Deleted Items ----------

    /// <summary>Every voided item of the orders, with who voided it, who allowed it and why; a whole voided check says so.</summary>
    private static object DeletedItemSums(VenueStore store, List<VenueOrder> orders)
        => orders.SelectMany(o => o.Lines.Where(l => l.Voided && !l.IsModifier).Select(l => new Dictionary<string, object?>
        {
            ["ritem_articlename"] = l.Name, ["ritem_total_qty"] = l.Qty, ["ritem_total_brutto"] = VenueStore.Gross(o, l),
            ["ritem_voided"] = Local(store, l.VoidedAt ?? o.Modified), ["ritem_VoidedUserName"] = l.VoidedBy, ["ritem_VoidedExeUserName"] = l.VoidedExeBy,
            ["ritem_DeleteCodeName"] = l.DeleteCodeId is { } d ? store.NameOf(d) : null,
            ["ritem_DeleteCodeNameAndComment"] = string.Join(": ", new[] { l.DeleteCodeId is { } c ? store.NameOf(c) : null, l.VoidComment }.Where(x => x is not null).Distinct()),
            ["ritem_TypeDisplay"] = o.Status == OrderCodes.Voided ? "Check void" : "Item void",
            ["receipt_Number"] = o.Number, ["receipt_id"] = o.Id,
        })).ToList();

    private static string DeletedItemsText(VenueStore store, List<VenueOrder> orders, string span)
    {
        var sb = new StringBuilder();
        sb.AppendLine($"DELETED ITEMS  {span}");
        var voids = orders.SelectMany(o => o.Lines.Where(l => l.Voided && !l.IsModifier).Select(l => (o, l))).OrderBy(x => x.l.VoidedAt).ToList();
        foreach (var (o, l) in voids)
        {
            sb.AppendLine($"{store.Local(l.VoidedAt ?? o.Modified):MM-dd HH:mm} {o.Number} {l.VoidedBy}{(l.VoidedExeBy is { } m ? " / " + m : "")}");
            sb.AppendLine($"  {l.Qty} x {VenueStore.Cut(l.Name, 24),-24}{VenueStore.Amount(VenueStore.Gross(o, l)),10}");
        }
        sb.AppendLine(new string('-', 40));
        sb.AppendLine($"{"Deleted " + voids.Count,-28}{VenueStore.Amount(voids.Sum(x => VenueStore.Gross(x.o, x.l))),12}");
        return sb.ToString();
    }

    // ---------- Audit Trail ----------

    /// <summary>What was done at the tills in the span, from every sign-in's log, oldest first.</summary>
    private static List<(SessionAuditLog_Api Row, Guid? UserId)> AuditRows(VenueStore store, ulong from, ulong to)
        => store.SessionLogs.SelectMany(s => s.Value.Select(r => (r, store.Sessions.FirstOrDefault(x => x.Row.session_id == s.Key) is { Row: not null } x ? x.UserId : (Guid?)null)))
            .Where(x => x.r.created / 1000 >= from && x.r.created / 1000 <= to)
            .OrderBy(x => x.r.created).ThenBy(x => x.r.idx)
            .Select(x => (x.r, x.Item2 ?? store.Users.FirstOrDefault(u => u.user_name == x.r.employee)?.user_id)).ToList();

    private static object AuditSums(VenueStore store, ulong from, ulong to)
        => AuditRows(store, from, to).Select(x =>
        {
            var r = x.Row;
            // An order op's info is the order's number, which has its own column.
            var info = r.info_a == r.order_number ? null : r.info_a;
            return new Dictionary<string, object?>
            {
                ["seclog_created"] = Local(store, r.created / 1000), ["seclog_FunctionName"] = r.function, ["seclog_TypeDisplay"] = r.type,
                ["seclog_UserName"] = r.employee, ["seclog_UserId"] = x.UserId, ["seclog_ExeUserName"] = r.manager,
                ["seclog_ExeUserId"] = r.manager is { } m ? store.Users.FirstOrDefault(u => u.user_name == m)?.user_id : null,
                ["seclog_ReceiptNumber"] = r.order_number, ["seclog_ReceiptId"] = r.receipt_id, ["seclog_DeskName"] = r.table,
                ["seclog_RItemArticleName"] = r.item, ["seclog_FunctionInfoA"] = info, ["seclog_FunctionInfoB"] = r.info_b, ["seclog_FunctionInfoT"] = r.info_t,
                ["seclog_FunctionInfoABT"] = string.Join(" · ", new[] { info, r.info_b, r.info_t, r.payment }.Where(s => !string.IsNullOrEmpty(s))),
                ["seclog_comment"] = r.comment, ["seclog_CrNr"] = r.pos,
                // The line's id, made from its number: GetSecLogChildren is asked by it.
                ["seclog_Id"] = new Guid((int)r.idx, 0, 0, new byte[8]),
            };
        }).ToList();

    private static string AuditTrailText(VenueStore store, ulong from, ulong to, string span)
    {
        var sb = new StringBuilder();
        sb.AppendLine($"AUDIT TRAIL  {span}");
        foreach (var (r, _) in AuditRows(store, from, to))
            sb.AppendLine($"{store.Local(r.created / 1000):MM-dd HH:mm} {VenueStore.Cut(r.employee ?? "", 12),-12} {r.function}{(r.order_number is { } n ? " " + n : "")}{(r.manager is { } m ? " (" + m + ")" : "")}");
        return sb.ToString();
    }

    // ---------- Daily Range ----------

    /// <summary>The takings of closed orders: count, discounts, gratuity, net, VAT and total (after discounts, with VAT).</summary>
    private static Dictionary<string, object?> Takings(VenueStore store, IEnumerable<VenueOrder> orders)
    {
        var t = orders.Where(o => o.Status == OrderCodes.Finished).Select(store.TotalsOf).ToList();
        return new Dictionary<string, object?>
        {
            ["total_receipts_count"] = t.Count, ["total_discount_brutto"] = t.Sum(x => x.Discount), ["total_gratuity_brutto"] = t.Sum(x => x.Gratuity),
            ["total_netto"] = t.Sum(x => x.Netto), ["total_taxamount"] = t.Sum(x => x.Tax), ["total_brutto"] = t.Sum(x => x.Subtotal),
        };
    }

    /// <summary>The business day an order closed on: its day starts at the venue's day start.</summary>
    private static DateTime BusinessDay(VenueStore store, VenueOrder o) => (store.Local(o.Finalized ?? o.Created) - store.DayStart).Date;

    private static object DailySums(VenueStore store, List<VenueOrder> orders)
        => orders.Where(o => o.Status == OrderCodes.Finished).GroupBy(o => BusinessDay(store, o)).OrderBy(g => g.Key).Select(g =>
        {
            var row = Takings(store, g);
            var start = store.Unix(g.Key + store.DayStart);
            row["day"] = Local(store, store.Unix(g.Key));
            row["day_start"] = Local(store, start);
            row["day_end"] = Local(store, store.Unix(g.Key.AddDays(1) + store.DayStart) - 1);
            return row;
        }).ToList();

    /// <summary>The EODs the span touches, each with the takings of its orders within the report.</summary>
    private static List<VenueEod> EodsOf(VenueStore store, Scope scope)
        => store.Eods.Where(e => scope.EodNrs.Contains(e.Nr) || e.Started <= scope.To && (e.Ended ?? VenueStore.Now) >= scope.From)
            .OrderBy(e => e.Nr).ToList();

    private static object EodSums(VenueStore store, Scope scope)
        => EodsOf(store, scope).Select(e =>
        {
            var row = Takings(store, scope.Orders.Where(o => o.EodNr == e.Nr));
            row["eod_id"] = e.Id;
            row["eod_nr"] = e.Nr;
            row["eod_started"] = Local(store, e.Started);
            row["eod_ended"] = e.Ended is { } end ? Local(store, end) : null;
            row["eod_DurationHmm"] = TimeSpan.FromMinutes((long)((e.Ended ?? VenueStore.Now) - e.Started) / 60);
            return row;
        }).ToList();

    private static string DailyRangeText(VenueStore store, Scope scope)
    {
        var sb = new StringBuilder();
        void Row(string label, Dictionary<string, object?> t) =>
            sb.AppendLine($"{label,-14}{t["total_receipts_count"],5}{VenueStore.Amount((decimal)t["total_brutto"]!),21}");
        sb.AppendLine($"DAILY RANGE  {scope.Text}");
        sb.AppendLine($"{"Day",-14}{"Orders",5}{"Total",21}");
        foreach (var g in scope.Orders.Where(o => o.Status == OrderCodes.Finished).GroupBy(o => BusinessDay(store, o)).OrderBy(g => g.Key))
            Row($"{g.Key:ddd yyyy-MM-dd}", Takings(store, g));
        sb.AppendLine(new string('-', 40));
        foreach (var e in EodsOf(store, scope)) Row($"EOD {e.Nr}", Takings(store, scope.Orders.Where(o => o.EodNr == e.Nr)));
        sb.AppendLine(new string('-', 40));
        Row("Total", Takings(store, scope.Orders));
        return sb.ToString();
    }

    // ---------- Product Mix ----------

    /// <summary>What sold, article by article: the quantity (weight for scale items) and the revenue after discounts.</summary>
    private static List<(string? Group, int? Plu, string Item, decimal Qty, decimal Amount)> Mix(VenueStore store, List<VenueOrder> orders)
        => Sold(store, orders.Where(o => o.Status == OrderCodes.Finished)).GroupBy(x => (x.L.ArticleId, x.L.GroupId)).Select(g =>
        {
            var a = store.Article(g.Key.ArticleId);
            return (g.Key.GroupId is { } gid ? store.NameOf(gid) : null, a?.article_plu, a?.article_name ?? g.First().L.Name,
                g.Sum(x => (x.O.IsRefund ? -1 : 1) * (x.L.IsScale ? x.L.Measure : x.L.Qty)), g.Sum(x => x.Net));
        }).OrderBy(x => x.Item1).ThenByDescending(x => x.Item5).ToList();

    private static object ProductMixHeader(VenueStore store, Scope scope)
    {
        var open = scope.Orders.Count(o => o.IsOpen);
        return new Dictionary<string, object?>
        {
            ["sites_text"] = SettingsOps.Value(store, "company", "company_name") ?? store.Venue.company_name, ["range_text"] = scope.Text, ["stores_count"] = 1,
            ["skipped_text"] = open > 0 ? $"{open} open order{(open == 1 ? " is" : "s are")} not counted until closed." : null,
        };
    }

    private static object ProductMixSums(VenueStore store, List<VenueOrder> orders)
        => Mix(store, orders).Select(x => new Dictionary<string, object?>
        {
            ["group_name"] = x.Group, ["article_plu"] = x.Plu, ["article_name"] = x.Item, ["qty"] = x.Qty, ["amount"] = x.Amount,
        }).ToList();

    private static string ProductMixText(VenueStore store, Scope scope)
    {
        var sb = new StringBuilder();
        sb.AppendLine($"PRODUCT MIX  {scope.Text}");
        foreach (var g in Mix(store, scope.Orders).GroupBy(x => x.Group))
        {
            sb.AppendLine(g.Key ?? "(no group)");
            foreach (var x in g) sb.AppendLine($"  {x.Qty,6:0.###} {VenueStore.Cut(x.Item, 21),-21}{VenueStore.Amount(x.Amount),11}");
        }
        return sb.ToString();
    }

    // ---------- Growth Comparison ----------

    /// <summary>The figure compared (sales after discounts, with VAT), the two spans and the store.</summary>
    private static object GrowthHeader(VenueStore store, Scope before, Scope now) => new Dictionary<string, object?>
    {
        ["figure_name"] = "Sales", ["figure_descr"] = "Sales after discounts, including VAT, of closed orders",
        ["range_1_text"] = before.Text, ["range_2_text"] = now.Text,
        ["sites_text"] = SettingsOps.Value(store, "company", "company_name") ?? store.Venue.company_name, ["stores_count"] = 1,
    };

    /// <summary>This store's sales, checks and guests in each span; the averages and growth are worked out by the reader.</summary>
    private static object GrowthItemSums(VenueStore store, Scope before, Scope now)
    {
        var (a, b) = (before.Orders.Where(o => o.Status == OrderCodes.Finished).ToList(), now.Orders.Where(o => o.Status == OrderCodes.Finished).ToList());
        if (a.Count + b.Count == 0) return new List<object>();
        return new List<object>
        {
            new Dictionary<string, object?>
            {
                ["site_name"] = SettingsOps.Value(store, "company", "company_name") ?? store.Venue.company_name,
                ["figure_1"] = a.Sum(o => store.TotalsOf(o).Subtotal), ["figure_2"] = b.Sum(o => store.TotalsOf(o).Subtotal),
                ["checks_1"] = a.Count, ["checks_2"] = b.Count, ["heads_1"] = a.Sum(o => o.Guests), ["heads_2"] = b.Sum(o => o.Guests),
            },
        };
    }

    private static string GrowthText(VenueStore store, Scope before, Scope now)
    {
        var (a, b) = (before.Orders.Where(o => o.Status == OrderCodes.Finished).ToList(), now.Orders.Where(o => o.Status == OrderCodes.Finished).ToList());
        var (s1, s2) = (a.Sum(o => store.TotalsOf(o).Subtotal), b.Sum(o => store.TotalsOf(o).Subtotal));
        var sb = new StringBuilder();
        sb.AppendLine("GROWTH COMPARISON");
        sb.AppendLine($"Before: {before.Text}");
        sb.AppendLine($"Now:    {now.Text}");
        sb.AppendLine(new string('-', 40));
        sb.AppendLine($"{"Sales",-16}{VenueStore.Amount(s1),12}{VenueStore.Amount(s2),12}");
        sb.AppendLine($"{"Checks",-16}{a.Count,12}{b.Count,12}");
        sb.AppendLine($"{"Guests",-16}{a.Sum(o => o.Guests),12}{b.Sum(o => o.Guests),12}");
        sb.AppendLine($"Growth: {(s1 == 0 ? "-" : $"{(s2 - s1) / s1 * 100:0.0}%")}");
        return sb.ToString();
    }
}
