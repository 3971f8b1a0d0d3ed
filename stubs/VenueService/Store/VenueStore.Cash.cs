// Stand-in for the venue POS service (see Program.cs). Cash drawers, cash-ups, staff cash-ups and their logs.
using JalsaLix.ApiContracts;

namespace VenueService;

/// <summary>
/// One drawer's cash-up: drawer slot A (1) or B (2) of a POS terminal, from the moment it is
/// handed out until it is counted. Slot A is handed to one person; slot B is shared by whoever
/// works at that till. Status 0 open, 10 checked out (waiting to be counted), 255 counted: the
/// codes the clients send and read (cashup_status, expected_status, the history's filter).
/// </summary>
public sealed class DrawerCashup
{
    public const int Open = 0, CheckedOut = 10, Counted = 255;
    public const int SlotA = 1, SlotB = 2;

    public Guid Id { get; set; }
    public int Nr { get; set; }
    public Guid CrId { get; set; }
    public int CrNr { get; set; }
    public int Option { get; set; }
    public int Status { get; set; }
    public int EodNr { get; set; }
    public ulong Created { get; set; }
    public string CreatedBy { get; set; } = "";
    public Guid? UserId { get; set; }
    public string? UserName { get; set; }
    public ulong? CheckedOutMs { get; set; }
    public string? CheckedOutBy { get; set; }
    public ulong? CountedMs { get; set; }
    public string? CountedBy { get; set; }
    public string? Comment { get; set; }
    public Dictionary<Guid, decimal>? Declared { get; set; }
    public bool IsPublic => Option == SlotB;
    public string Letter => Option == SlotA ? "A" : "B";
    public string Label => $"Drawer {Letter} POS #{CrNr}" + (UserName is { } u ? $" ({u})" : IsPublic ? " (shared)" : "");
    public static string StatusName(int s) => s switch { Open => "Open", CheckedOut => "Checked out", Counted => "Counted", _ => s.ToString() };
}

/// <summary>A staff member's own cash (their bag): float handed out, drops taken in, counted at the end.</summary>
public sealed class StaffCashup
{
    public const int Open = 0, Reconciled = 1;

    public Guid Id { get; set; }
    public int Nr { get; set; }
    public int Status { get; set; }
    public Guid UserId { get; set; }
    public string UserName { get; set; } = "";
    public int EodNr { get; set; }
    public ulong Created { get; set; }
    public string OpenedBy { get; set; } = "";
    public decimal? Declared { get; set; }
    public decimal TipsKept { get; set; }
    public string? Comment { get; set; }
    public ulong? ReconciledAt { get; set; }
    public string? ReconciledBy { get; set; }
}

/// <summary>A movement of cash on a drawer or staff cash-up: float, paid in, paid out, drop.</summary>
public sealed class CashLog
{
    // Float, paid in and paid out are the ids the till's reprint filter sends (DrawerPosFunctions.ParseLogType).
    public const int Float = 0, PaidIn = 10, PaidOut = 11, Drop = 3;

    public Guid Id { get; set; }
    public int Nr { get; set; }
    public Guid CashupId { get; set; }
    public int Type { get; set; }
    /// <summary>Signed: what it adds to the cash held (a paid out or a drop is negative).</summary>
    public decimal Amount { get; set; }
    public string? Comment { get; set; }
    public ulong CreatedMs { get; set; }
    public string Employee { get; set; } = "";
    public int EodNr { get; set; }

    public static string TypeName(int t) => t switch { Float => "Float", PaidIn => "Paid in", PaidOut => "Paid out", Drop => "Drop", _ => t.ToString() };
}

/// <summary>The sums of one cash-up: per tender what was taken, and the cash expected in hand.</summary>
public sealed record CashSums(List<(Payment_Api Tender, int Count, decimal Base, decimal Tip, decimal Cashback)> Tenders,
    decimal Float, decimal PaidInOut, decimal Drops, decimal CashExpected, int Orders);

public sealed partial class VenueStore
{
    public List<DrawerCashup> DrawerCashups { get; } = [];
    public List<StaffCashup> StaffCashups { get; } = [];
    public List<CashLog> CashLogs { get; } = [];

    public IEnumerable<Terminal_Api> Tills => Table<Terminal_Api>().Of<Terminal_Api>().Where(t => t.terminal_type == 0 && t.terminal_is_active);

    /// <summary>The till a call acts at: the print area it names, else the terminal it was signed in at.</summary>
    public Terminal_Api? TillOf(Caller caller, Guid? acting = null)
    {
        var id = acting ?? (caller.Kind == CallerKind.Terminal ? caller.UserId : caller.CrId);
        return id is { } g ? Table<Terminal_Api>().Find(g) as Terminal_Api : null;
    }

    public DrawerCashup? OpenDrawer(Guid crId, int option)
        => DrawerCashups.FirstOrDefault(c => c.CrId == crId && c.Option == option && c.Status == DrawerCashup.Open);

    public DrawerCashup? DrawerOf(Guid userId) => DrawerCashups.FirstOrDefault(c => c.UserId == userId && c.Status == DrawerCashup.Open);

    public StaffCashup? OpenStaffCashup(Guid userId)
        => StaffCashups.FirstOrDefault(c => c.UserId == userId && c.Status == StaffCashup.Open);

    public DrawerCashup StartDrawer(Terminal_Api till, int option, VenueUser? holder, string by)
    {
        var eod = CurrentEod;
        var cashup = new DrawerCashup
        {
            Id = Guid.NewGuid(), Nr = DrawerCashups.Select(c => c.Nr).DefaultIfEmpty(0).Max() + 1, CrId = till.terminal_id,
            CrNr = till.terminal_nr, Option = option, EodNr = eod.Nr, Created = Now, CreatedBy = by,
            UserId = holder?.user_id, UserName = holder?.user_name,
        };
        DrawerCashups.Add(cashup);
        return cashup;
    }

    public StaffCashup StartStaffCashup(VenueUser user, string by)
    {
        var cashup = new StaffCashup
        {
            Id = Guid.NewGuid(), Nr = StaffCashups.Select(c => c.Nr).DefaultIfEmpty(0).Max() + 1, UserId = user.user_id,
            UserName = user.user_name, EodNr = CurrentEod.Nr, Created = Now, OpenedBy = by,
        };
        StaffCashups.Add(cashup);
        return cashup;
    }

    public CashLog AddCashLog(Guid cashupId, int type, decimal amount, string? comment, string by)
    {
        var log = new CashLog
        {
            Id = Guid.NewGuid(), Nr = CashLogs.Count(l => l.CashupId == cashupId) + 1, CashupId = cashupId, Type = type,
            Amount = amount, Comment = comment, CreatedMs = NowMs, Employee = by, EodNr = CurrentEod.Nr,
        };
        CashLogs.Add(log);
        return log;
    }

    /// <summary>
    /// Where a payment's money goes: the taker's own drawer, else their open staff cash-up, else
    /// the shared drawer of the till they work at (handed out on first use), else a staff cash-up
    /// opened for them.
    /// </summary>
    public void Book(VenuePayment p, Guid? crId)
    {
        if (DrawerOf(p.UserId) is { } own) { p.CashupId = own.Id; return; }
        if (OpenStaffCashup(p.UserId) is { } bag) { p.UserCashupId = bag.Id; return; }
        if (crId is { } cr && Table<Terminal_Api>().Find(cr) is Terminal_Api { terminal_type: 0 } till)
        {
            p.CashupId = (OpenDrawer(cr, DrawerCashup.SlotB) ?? StartDrawer(till, DrawerCashup.SlotB, null, p.UserName)).Id;
            return;
        }
        var user = Users.FirstOrDefault(u => u.user_id == p.UserId);
        if (user is not null) p.UserCashupId = StartStaffCashup(user, p.UserName).Id;
    }

    public IEnumerable<(VenueOrder Order, VenuePayment Payment)> PaymentsOf(Guid cashupId)
        => Orders.Where(o => o.Status != OrderCodes.Deleted)
            .SelectMany(o => o.LivePayments.Where(p => p.CashupId == cashupId || p.UserCashupId == cashupId).Select(p => (o, p)));

    /// <summary>What one cash-up took per tender and the cash that should be in it.</summary>
    public CashSums SumsOf(Guid cashupId)
    {
        var pays = PaymentsOf(cashupId).ToList();
        var tenders = Table<Payment_Api>().Of<Payment_Api>()
            .Select(t => (Tender: t, Rows: pays.Where(x => x.Payment.PaymentId == t.payment_id).ToList()))
            .Where(x => x.Rows.Count > 0 || x.Tender.payment_type == 0 && x.Tender.payment_is_active)
            .OrderBy(x => x.Tender.payment_display_weight)
            .Select(x => (x.Tender, x.Rows.Count, x.Rows.Sum(r => r.Payment.Base), x.Rows.Sum(r => r.Payment.Tip), x.Rows.Sum(r => r.Payment.Cashback)))
            .ToList();
        var logs = CashLogs.Where(l => l.CashupId == cashupId).ToList();
        var fl = logs.Where(l => l.Type == CashLog.Float).Sum(l => l.Amount);
        var inout = logs.Where(l => l.Type is CashLog.PaidIn or CashLog.PaidOut).Sum(l => l.Amount);
        var drops = logs.Where(l => l.Type == CashLog.Drop).Sum(l => l.Amount);
        var cash = pays.Where(x => x.Payment.IsCash).Sum(x => x.Payment.Base + x.Payment.Tip);
        var cashback = pays.Sum(x => x.Payment.Cashback);
        return new CashSums(tenders, fl, inout, drops, fl + inout + drops + cash - cashback, pays.Select(x => x.Order.Id).Distinct().Count());
    }

    /// <summary>What a tender should show at the count: cash in hand for cash, the takings for the others.</summary>
    public static decimal Expected(CashSums s, Payment_Api tender)
    {
        var row = s.Tenders.FirstOrDefault(t => t.Tender.payment_id == tender.payment_id);
        return tender.payment_type == 0 ? s.CashExpected : row.Base + row.Tip + row.Cashback;
    }
}
