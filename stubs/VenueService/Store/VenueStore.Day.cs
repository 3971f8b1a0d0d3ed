// Stand-in for the venue POS service (see Program.cs). Trading days (EODs), clock-ins and pricing.
using JalsaLix.ApiContracts;

namespace VenueService;

/// <summary>One trading day: open until it is closed, when the next one starts.</summary>
public sealed class VenueEod
{
    public Guid Id { get; set; }
    public int Nr { get; set; }
    public ulong Started { get; set; }
    public ulong? Ended { get; set; }
    public string CreatedBy { get; set; } = "";
    public string? ClosedBy { get; set; }
}

/// <summary>A shift (type 0) or a break inside one (type 1).</summary>
public sealed class VenueClockin
{
    public const int Shift = 0, Break = 1;

    public Guid Id { get; set; }
    public Guid UserId { get; set; }
    public string UserName { get; set; } = "";
    public Guid? JobId { get; set; }
    public string? JobName { get; set; }
    public int Type { get; set; }
    public ulong Started { get; set; }
    public ulong? Ended { get; set; }
    public string TypeName => Type == Break ? "Break" : "Clock in/out";
}

public sealed partial class VenueStore
{
    public List<VenueEod> Eods { get; } = [];
    public List<VenueClockin> Clockins { get; } = [];

    public static ulong Now => (ulong)Wire.NowUnix;
    public static ulong NowMs => (ulong)DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    /// <summary>The open trading day; one is started when there is none.</summary>
    public VenueEod CurrentEod
    {
        get
        {
            if (Eods.FirstOrDefault(e => e.Ended is null) is { } open) return open;
            var eod = new VenueEod { Id = Guid.NewGuid(), Nr = Eods.Select(e => e.Nr).DefaultIfEmpty(0).Max() + 1, Started = Now, CreatedBy = "System" };
            Eods.Add(eod);
            return eod;
        }
    }

    public VenueEod? Eod(int nr) => Eods.FirstOrDefault(e => e.Nr == nr);

    public VenueClockin? OpenShift(Guid userId) => Clockins.FirstOrDefault(c => c.UserId == userId && c.Type == VenueClockin.Shift && c.Ended is null);

    public bool OnBreak(Guid userId) => Clockins.Any(c => c.UserId == userId && c.Type == VenueClockin.Break && c.Ended is null);

    /// <summary>"in", "break" or "out", as the clock dialogs compare it.</summary>
    public string ClockState(Guid userId) => OpenShift(userId) is null ? "out" : OnBreak(userId) ? "break" : "in";

    public bool ClockinRequired => SettingsOps.Value(this, "restaurant", "clockin_required") == "1";

    public VenueClockin ClockIn(VenueUser user, Guid? jobId = null, ulong? at = null)
    {
        var job = (jobId ?? user.userjob_id) is { } j ? Table<UserJob_Api>().Find(j) as UserJob_Api : null;
        var shift = new VenueClockin
        {
            Id = Guid.NewGuid(), UserId = user.user_id, UserName = user.user_name, JobId = job?.userjob_id,
            JobName = job?.userjob_name, Type = VenueClockin.Shift, Started = at ?? Now,
        };
        Clockins.Add(shift);
        return shift;
    }

    /// <summary>Ends the shift and any break in it.</summary>
    public VenueClockin? ClockOut(Guid userId)
    {
        foreach (var c in Clockins.Where(c => c.UserId == userId && c.Ended is null)) c.Ended = Now;
        return Clockins.Where(c => c.UserId == userId && c.Type == VenueClockin.Shift).MaxBy(c => c.Started);
    }

    /// <summary>
    /// The gross price of an article at a price level (the level's own price, else the first
    /// price it has), its tax rate, and whether the price is entered at the till.
    /// </summary>
    public (decimal? Brutto, decimal TaxRate, bool Open) PriceOf(Article_Api a, Guid? priceLevelId)
    {
        var price = a.article_prices?.FirstOrDefault(p => p.pricelevel_id == priceLevelId)
                    ?? a.article_prices?.OrderBy(p => p.pricelevel_display_weight).FirstOrDefault();
        var rate = price?.tax_rate ?? (price?.tax_id is { } t ? (Table<Tax_Api>().Find(t) as Tax_Api)?.tax_rate : null)
                   ?? Table<Tax_Api>().Of<Tax_Api>().FirstOrDefault(x => x.tax_is_default)?.tax_rate ?? 0;
        return (price?.brutto, rate, price?.is_open_price == true);
    }

    /// <summary>A new line of <paramref name="a"/>, priced at the order's price level.</summary>
    public VenueLine NewLine(VenueOrder o, Article_Api a, int qty, decimal? price, string? name, decimal? weight, Guid userId, string userName)
    {
        var (brutto, rate, _) = PriceOf(a, o.PriceLevelId);
        return new VenueLine
        {
            Id = Guid.NewGuid(), ArticleId = a.article_id, Name = string.IsNullOrWhiteSpace(name) ? a.article_receipt_name ?? a.article_name : name.Trim(),
            Qty = qty, Measure = weight ?? qty, IsScale = a.article_is_scale, UnitBrutto = price ?? brutto ?? 0, TaxRate = rate,
            GroupId = a.article_group_id, DepartmentId = a.article_department_id, PriceLevelId = o.PriceLevelId,
            DisplayWeight = o.Lines.Select(l => l.DisplayWeight).DefaultIfEmpty(-1).Max() + 1,
            Created = Now, RingUpUserId = userId, RingUpUserName = userName,
        };
    }

    /// <summary>The venue-local wall clock of a unix time.</summary>
    public DateTime Local(ulong unix) => TimeZoneInfo.ConvertTime(DateTimeOffset.FromUnixTimeSeconds((long)unix), VenueZone()).DateTime;

    public DateTimeOffset LocalOffset(ulong unix) => TimeZoneInfo.ConvertTime(DateTimeOffset.FromUnixTimeSeconds((long)unix), VenueZone());

    /// <summary>The unix time of a venue-local wall clock.</summary>
    public ulong Unix(DateTime local)
    {
        var wall = DateTime.SpecifyKind(local, DateTimeKind.Unspecified);
        return (ulong)new DateTimeOffset(wall, VenueZone().GetUtcOffset(wall)).ToUnixTimeSeconds();
    }

    /// <summary>The start of the venue's business day (eod_daystart, "06:00").</summary>
    public TimeSpan DayStart => TimeSpan.TryParse(SettingsOps.Value(this, "eod", "eod_daystart"), out var t) ? t : TimeSpan.Zero;
}
