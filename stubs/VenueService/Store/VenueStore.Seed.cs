// Stand-in for the venue POS service (see Program.cs). The seeded trading days: EODs, shifts, drawers and orders.
using System.Text.Json;
using JalsaLix.ApiContracts;

namespace VenueService;

/// <summary>
/// The "day" part of the seed file: times are hours before the service starts, so the floor and
/// today's figures look current. Orders are built line by line with the same pricing, totals and
/// cash booking as the order ops.
/// </summary>
public sealed class DaySeed
{
    public List<EodSeed> eods { get; set; } = [];
    public List<ClockinSeed> clockins { get; set; } = [];
    public List<DrawerSeed> drawers { get; set; } = [];
    public List<OrderSeed> orders { get; set; } = [];
    public List<OutPaymentSeed> out_payments { get; set; } = [];

    public sealed class EodSeed
    {
        public int nr { get; set; }
        public double started_hours_ago { get; set; }
        public double? ended_hours_ago { get; set; }
        public int? closed_by_nr { get; set; }
    }

    public sealed class ClockinSeed
    {
        public int user_nr { get; set; }
        public double started_hours_ago { get; set; }
        public double? ended_hours_ago { get; set; }
    }

    public sealed class DrawerSeed
    {
        public int eod_nr { get; set; }
        public int terminal_nr { get; set; }
        public int option { get; set; }
        /// <summary>The holder of slot A; slot B is shared and has none.</summary>
        public int? user_nr { get; set; }
        public double hours_ago { get; set; }
        public decimal @float { get; set; }
        /// <summary>When set, the drawer was checked out then and counted as it should be.</summary>
        public double? counted_hours_ago { get; set; }
    }

    public sealed class OrderSeed
    {
        public int eod_nr { get; set; }
        public int? table_nr { get; set; }
        public string? tab { get; set; }
        public int guests { get; set; } = 1;
        public int user_nr { get; set; }
        public int terminal_nr { get; set; } = 1;
        public string? price_level { get; set; }
        public double created_hours_ago { get; set; }
        /// <summary>Closed (paid in full) at this time; open when null.</summary>
        public double? closed_hours_ago { get; set; }
        public bool sent { get; set; }
        public string? discount { get; set; }
        public List<LineSeed> lines { get; set; } = [];
        public List<PaymentSeed> payments { get; set; } = [];
    }

    public sealed class LineSeed
    {
        public int plu { get; set; }
        public int qty { get; set; } = 1;
        /// <summary>The line was voided after it was sent, for this reason (a deletion code's name).</summary>
        public string? @void { get; set; }
    }

    /// <summary>A message the service exchanged with an outside payment provider for a seeded order's payment.</summary>
    public sealed class OutPaymentSeed
    {
        /// <summary>The seeded order (its place in the orders list) and the tender it paid with.</summary>
        public int order { get; set; }
        public string payment { get; set; } = "";
        public string type { get; set; } = "";
        public string msgname { get; set; } = "";
        public string status { get; set; } = "";
    }

    public sealed class PaymentSeed
    {
        public string payment { get; set; } = "";
        /// <summary>The base amount; null pays what is still due.</summary>
        public decimal? amount { get; set; }
        public decimal tip { get; set; }
    }
}

public sealed partial class VenueStore
{
    /// <summary>What the order ops would have logged for a seeded order, under the seeded history.</summary>
    private void SeedLog(VenueOrder o, int crNr)
    {
        void Log(ulong at, string function, string? manager = null, string? info = null, string? comment = null, string? item = null, string? payment = null)
        {
            var row = AddLog(SeededHistory, "operator", function, at * 1000, o.UserName, crNr, o, manager, info, comment);
            (row.item, row.payment) = (item, payment);
        }
        Log(o.Created, OrderOpNames.OpenOrder);
        Log(o.Created, OrderOpNames.AddItems, info: $"{o.Lines.Count} items");
        if (o.KitchenSent is { } sent) Log(sent, OrderOpNames.SendToKitchen);
        foreach (var l in o.Lines.Where(l => l.Voided))
            Log(l.VoidedAt!.Value, OrderOpNames.VoidItems, l.VoidedExeBy, $"{l.Qty} x {Amount(Gross(o, l))}", l.VoidComment, l.Name);
        if (o.DiscountId is { } d) Log(o.Created + 600, OrderOpNames.SetCheckDiscount, o.DiscountMgr, NameOf(d));
        foreach (var p in o.Payments) Log(p.Created, OrderOpNames.AddPayment, info: Amount(p.Total), payment: p.Name);
        if (o.Finalized is { } closed) Log(closed, OrderOpNames.FinalizeOrder, info: Amount(TotalsOf(o).Due));
    }

    private void SeedDay(DaySeed day)
    {
        var now = Now;
        ulong Ago(double hours) => now - (ulong)(hours * 3600);
        VenueUser User(int nr) => Users.First(u => u.user_nr == nr);
        Terminal_Api Till(int nr) => Tills.First(t => t.terminal_nr == nr);
        foreach (var e in day.eods)
            Eods.Add(new VenueEod
            {
                Id = Guid.NewGuid(), Nr = e.nr, Started = Ago(e.started_hours_ago), Ended = e.ended_hours_ago is { } h ? Ago(h) : null,
                CreatedBy = "System", ClosedBy = e.closed_by_nr is { } c ? User(c).user_name : null,
            });
        foreach (var c in day.clockins)
        {
            var shift = ClockIn(User(c.user_nr), at: Ago(c.started_hours_ago));
            if (c.ended_hours_ago is { } h) shift.Ended = Ago(h);
        }
        foreach (var d in day.drawers)
        {
            var till = Till(d.terminal_nr);
            var holder = d.user_nr is { } u ? User(u) : null;
            var cashup = StartDrawer(till, d.option, holder, "Mia Manager");
            (cashup.EodNr, cashup.Created) = (d.eod_nr, Ago(d.hours_ago));
            if (d.@float == 0) continue;
            var log = AddCashLog(cashup.Id, CashLog.Float, d.@float, "Opening float", cashup.CreatedBy);
            (log.CreatedMs, log.EodNr) = (cashup.Created * 1000, d.eod_nr);
        }
        foreach (var s in day.orders)
        {
            var user = User(s.user_nr);
            var eod = Eods.First(e => e.Nr == s.eod_nr);
            var pl = Table<PriceLevel_Api>().Of<PriceLevel_Api>().FirstOrDefault(p => p.pricelevel_name == s.price_level)
                     ?? Table<PriceLevel_Api>().Of<PriceLevel_Api>().MinBy(p => p.pricelevel_display_weight)!;
            var o = new VenueOrder
            {
                Id = Guid.NewGuid(), EodNr = eod.Nr, EodId = eod.Id, Nr = NextOrderNr(eod.Nr), TableNr = s.table_nr, Tag = s.tab, Guests = s.guests,
                UserId = user.user_id, UserName = user.user_name, PriceLevelId = pl.pricelevel_id, Created = Ago(s.created_hours_ago),
                CreatedCrNr = s.terminal_nr, ClockinId = Clockins.FirstOrDefault(c => c.UserId == user.user_id && c.Started <= Ago(s.created_hours_ago)
                                                                                      && (c.Ended ?? now) >= Ago(s.created_hours_ago))?.Id,
            };
            (o.Modified, o.Number) = (o.Created, $"{o.EodNr}:{o.Nr:0000}");
            foreach (var l in s.lines)
            {
                var article = Table<Article_Api>().Of<Article_Api>().First(a => a.article_plu == l.plu);
                var line = NewLine(o, article, l.qty, null, null, null, user.user_id, user.user_name);
                line.Created = o.Created;
                if (s.sent || l.@void is not null) (line.Sent, line.SentUnix) = (true, o.Created + 120);
                if (l.@void is { } reason)
                {
                    var code = Table<DeleteCode_Api>().Of<DeleteCode_Api>().First(c => c.deletecode_name == reason);
                    (line.Voided, line.VoidedAt, line.VoidedBy, line.VoidedExeBy, line.DeleteCodeId, line.VoidComment) =
                        (true, o.Created + 600, user.user_name, "Sam Supervisor", code.deletecode_id, code.deletecode_name);
                }
                o.Lines.Add(line);
            }
            if (s.sent) o.KitchenSent = o.Created + 120;
            if (s.discount is { } dn)
            {
                o.DiscountId = Table<Discount_Api>().Of<Discount_Api>().First(d => d.discount_name == dn).discount_id;
                (o.DiscountBy, o.DiscountMgr) = (user.user_name, "Sam Supervisor");
            }
            var paidAt = s.closed_hours_ago is { } ch ? Ago(ch) : o.Created + 900;
            foreach (var p in s.payments)
            {
                var tender = Table<Payment_Api>().Of<Payment_Api>().First(t => t.payment_name == p.payment);
                var pay = new VenuePayment
                {
                    Id = Guid.NewGuid(), PaymentId = tender.payment_id, Name = tender.payment_name, IsCash = tender.payment_type == 0,
                    Base = p.amount ?? TotalsOf(o).Rest, Tip = p.tip, Created = paidAt, UserId = user.user_id, UserName = user.user_name,
                };
                // Money goes to the taker's drawer of that day, else the shared drawer of the till, as at the till.
                var drawer = DrawerCashups.FirstOrDefault(c => c.EodNr == o.EodNr && c.UserId == user.user_id)
                             ?? DrawerCashups.FirstOrDefault(c => c.EodNr == o.EodNr && c.IsPublic && c.CrNr == s.terminal_nr);
                if (drawer is not null) pay.CashupId = drawer.Id;
                else Book(pay, Till(s.terminal_nr).terminal_id);
                o.Payments.Add(pay);
            }
            if (s.closed_hours_ago is not null)
            {
                if (TotalsOf(o).Rest != 0) throw new InvalidOperationException($"Seeded order {o.Number} is closed but not paid in full.");
                (o.Status, o.Finalized, o.ClosedCrNr, o.Printed, o.PrintQty) = (OrderCodes.Finished, paidAt, s.terminal_nr, paidAt, 1);
            }
            Orders.Add(o);
            SeedLog(o, s.terminal_nr);
        }
        var seeded = Orders.ToList();
        foreach (var m in day.out_payments)
        {
            var o = seeded[m.order];
            var p = o.Payments.First(x => x.Name == m.payment);
            var raw = JsonSerializer.Serialize(new { reference = o.Number, amount = p.Base, tip = p.Tip, currency = "ZAR", result = m.status }, Wire.Json);
            Table<OutPaymentDetail_Api>().Put(new OutPaymentDetail_Api
            {
                out_id = Guid.NewGuid(), out_created = p.Created, out_type_name = m.type, out_status_name = m.status, out_msgtype_name = "Payment",
                out_msgname = m.msgname, out_msgdate = p.Created, out_raw_id = $"{o.Number}/{p.Id:N}", out_eod_nr = o.EodNr,
                out_receipt_number = o.Number, out_receipt_id = o.Id, out_rawdataformat = "JSON", out_total = p.Total, out_tip = p.Tip,
                out_descr = $"{m.msgname} {Amount(p.Total)} for order {o.Number}", out_rpayment_id = p.Id, out_rpayment_name = p.Name,
                out_raw = raw, out_raw_pretty = JsonSerializer.Serialize(JsonSerializer.Deserialize<JsonElement>(raw), new JsonSerializerOptions(Wire.Json) { WriteIndented = true }),
                out_rplinked = p.Created,
            });
        }
        foreach (var c in DrawerCashups)
            foreach (var l in CashLogs.Where(l => l.CashupId == c.Id))
                AddLog(SeededHistory, "operator", CashLog.TypeName(l.Type), l.CreatedMs, l.Employee, c.CrNr, info: Amount(l.Amount), comment: c.Label);
        foreach (var e in Eods.Where(e => e.Ended is not null && e.ClosedBy is not null))
            AddLog(SeededHistory, "operator", "CloseEod", e.Ended!.Value * 1000, e.ClosedBy!, null, info: $"EOD {e.Nr}");
        if (SessionLogs.TryGetValue(SeededHistory, out var history)) history.Sort((a, b) => a.created.CompareTo(b.created));
        // Drawers counted in the seed were counted right: what they held is what they should hold.
        foreach (var (d, c) in day.drawers.Zip(DrawerCashups.ToList()))
        {
            if (d.counted_hours_ago is not { } h) continue;
            var sums = SumsOf(c.Id);
            (c.Status, c.CheckedOutMs, c.CheckedOutBy, c.CountedMs, c.CountedBy) = (DrawerCashup.Counted, Ago(h) * 1000, c.UserName ?? "Mia Manager", Ago(h) * 1000, "Mia Manager");
            c.Declared = sums.Tenders.ToDictionary(t => t.Tender.payment_id, t => Expected(sums, t.Tender));
        }
    }
}
