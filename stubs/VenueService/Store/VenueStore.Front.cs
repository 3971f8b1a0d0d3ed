// Stand-in for the venue POS service (see Program.cs). Printing, kitchen tickets, remote approvals, report jobs and the floor.
using System.Globalization;
using System.Text;
using JalsaLix.ApiContracts;

namespace VenueService;

/// <summary>
/// A print request as the service keeps it. This venue has no printers attached, so every job is
/// "printed" on the screen-preview printer at once (status 2, virtual) and its text is kept for
/// the preview.
/// </summary>
public sealed class PrintJob
{
    public const int Receipt = 1, GuestCheck = 2, Kitchen = 3, Report = 4, Drawer = 5;
    public const int Waiting = 0, Printing = 1, Done = 2, Failed = 3;

    public Guid Id { get; set; }
    public int DocType { get; set; }
    public int Status { get; set; }
    public string Title { get; set; } = "";
    public int Copies { get; set; } = 1;
    public string Text { get; set; } = "";
    public Guid? OrderId { get; set; }
    public string? OrderNumber { get; set; }
    public int OrderNr { get; set; }
    public Guid? OpId { get; set; }
    public Guid? AreaCrId { get; set; }
    public string AreaTitle { get; set; } = "";
    public string? DevGroup { get; set; }
    public ulong Created { get; set; }

    public static string DocTypeName(int t) => t switch
    {
        Receipt => "Receipt", GuestCheck => "Guest check", Kitchen => "Kitchen", Report => "Report", Drawer => "Drawer kick", _ => "Print",
    };

    public static string StatusName(int s) => s switch { Waiting => "Waiting", Printing => "Printing", Done => "Printed", _ => "Failed" };
}

/// <summary>What one send to the kitchen carried, per printer group.</summary>
public sealed class KitchenTicket
{
    public Guid Id { get; set; }
    public int Nr { get; set; }
    public Guid OrderId { get; set; }
    public ulong Sent { get; set; }
    public int? CrNr { get; set; }
    public string? DevGroup { get; set; }
    public string Kind { get; set; } = "new";
    public List<KdsItem_Api> Items { get; set; } = [];
    public string Text { get; set; } = "";
    /// <summary>When a kitchen screen bumped it off its board (at which screen, by whom); null while it shows.</summary>
    public ulong? Bumped { get; set; }
    public int? BumpedCrNr { get; set; }
    public string? BumpedBy { get; set; }
    /// <summary>When it was last brought back onto the board.</summary>
    public ulong? Recalled { get; set; }
    public int? RecalledCrNr { get; set; }
    public string? RecalledBy { get; set; }
}

/// <summary>
/// A request for a manager to approve something from afar. It approves exactly what it was asked
/// for (<see cref="Subject"/>), once.
/// </summary>
public sealed class AuthRequest
{
    public Guid Id { get; set; }
    public int Status { get; set; }
    public string Action { get; set; } = "";
    public string? Detail { get; set; }
    public string Right { get; set; } = "";
    public Guid? RightProfile { get; set; }
    public string Subject { get; set; } = "";
    public Guid RequestedBy { get; set; }
    public string RequestedByName { get; set; } = "";
    public string? Register { get; set; }
    public Guid? OrderId { get; set; }
    public string? OrderCode { get; set; }
    public ulong Created { get; set; }
    public int Seconds { get; set; }
    public string? AnsweredBy { get; set; }
    public ulong? Answered { get; set; }

    public int ExpiresIn => (int)((long)Created + Seconds - Wire.NowUnix);
}

/// <summary>A report made in the background; the answer is kept until it is collected or goes stale.</summary>
public sealed class ReportJob
{
    public string Id { get; set; } = "";
    public Guid SessionId { get; set; }
    public string State { get; set; } = ReportJobStates.Queued;
    public long Submitted { get; set; }
    public long? Started { get; set; }
    public long? Finished { get; set; }
    public object? Result { get; set; }
    public string? Error { get; set; }
    public string Phase { get; set; } = "";
}

/// <summary>A floor's drawn layout.</summary>
public sealed class FloorPlan
{
    public int Width { get; set; } = 1200;
    public int Height { get; set; } = 800;
    public int? BackColor { get; set; }
    public List<FloorElement_Api> Elements { get; set; } = [];
}

public sealed partial class VenueStore
{
    public List<PrintJob> PrintJobs { get; } = [];
    public List<KitchenTicket> KitchenTickets { get; } = [];
    public List<AuthRequest> AuthRequests { get; } = [];
    public Dictionary<string, ReportJob> ReportJobs { get; } = new();
    public Dictionary<Guid, FloorPlan> FloorPlans { get; } = new();
    /// <summary>Merged tables: a table number and the table it was merged into.</summary>
    public Dictionary<int, int> Merges { get; } = new();
    /// <summary>Answers kept by op id, so a resent call repeats its answer and does nothing twice.</summary>
    public Dictionary<Guid, object> Replies { get; } = new();

    /// <summary>How long a remote approval request stays open.</summary>
    public const int AuthRequestSeconds = 120;

    /// <summary>The print area a job goes to: the named one, else the caller's till, else the first till.</summary>
    public Terminal_Api? PrintArea(Caller? caller, Guid? acting)
    {
        var till = caller is null ? null : TillOf(caller, acting);
        if (till?.terminal_print_area_cr_id is { } area && Table<Terminal_Api>().Find(area) is Terminal_Api a) return a;
        return till ?? Tills.OrderBy(t => t.terminal_nr).FirstOrDefault();
    }

    public PrintJob Print(int docType, string title, string text, Caller? caller, Guid? acting, VenueOrder? order = null, Guid? opId = null, string? devGroup = null)
    {
        var area = PrintArea(caller, acting);
        var job = new PrintJob
        {
            // A switched-off area prints nothing: its slip fails.
            Id = Guid.NewGuid(), DocType = docType, Status = area is { terminal_is_active: false } ? PrintJob.Failed : PrintJob.Done, Title = title, Text = text,
            OrderId = order?.Id, OrderNumber = order?.Number, OrderNr = order?.Nr ?? 0, OpId = opId,
            AreaCrId = area?.terminal_id, AreaTitle = area is null ? "Back office" : TerminalTitle(area),
            DevGroup = devGroup, Created = Now,
        };
        PrintJobs.Add(job);
        return job;
    }

    public const string PreviewPrinter = "Screen preview";

    /// <summary>
    /// The required level of a right: how many profiles rank below the one that holds it, the
    /// same count the sign-in gives as Level.
    /// </summary>
    public int LevelOf(Guid? profileId)
    {
        var rank = Rank(profileId);
        return rank == int.MaxValue ? 0 : Table<SecProfile_Api>().Of<SecProfile_Api>().Count(p => p.secprofile_display_weight > rank);
    }

    public AuthRequestDto_Api AuthRow(AuthRequest r)
    {
        var status = r.Status == AuthRequestStatus_Api.Pending && r.ExpiresIn <= 0 ? AuthRequestStatus_Api.Expired : r.Status;
        var age = (int)(Wire.NowUnix - (long)r.Created);
        var answeredAgo = r.Answered is { } a ? (int)(Wire.NowUnix - (long)a) : 0;
        return new AuthRequestDto_Api
        {
            Id = r.Id,
            Status = status,
            StatusText = status switch { AuthRequestStatus_Api.Pending => "Pending", AuthRequestStatus_Api.Approved => "Approved", AuthRequestStatus_Api.Denied => "Rejected", AuthRequestStatus_Api.Cancelled => "Cancelled", AuthRequestStatus_Api.Expired => "Expired", _ => "Used" },
            ActionDescr = r.Action,
            Detail = r.Detail,
            SecProfileName = ProfileOf(r.RightProfile)?.secprofile_name,
            RequiredLevel = LevelOf(r.RightProfile),
            RequestedByName = r.RequestedByName,
            RegisterName = r.Register,
            OrderCode = r.OrderCode,
            OrderId = r.OrderId,
            AgeSec = age,
            ExpiresInSec = r.ExpiresIn,
            AnsweredByName = r.AnsweredBy,
            AnsweredAgoSec = answeredAgo,
            CreatedStr = Ago(age),
            AnsweredStr = r.Answered is null ? null : Ago(answeredAgo),
        };

        static string Ago(int s) => s < 60 ? $"{s}s ago" : s < 3600 ? $"{s / 60}m ago" : $"{s / 3600}h {s % 3600 / 60}m ago";
    }

    /// <summary>The plain-text receipt of an order, as the receipt printer would print it.</summary>
    public string ReceiptText(VenueOrder o, string heading)
    {
        const int width = 40;
        var sb = new StringBuilder();
        string Fill(string? line) => (line ?? "")
            .Replace("<company_name>", SettingsOps.Value(this, "company", "company_name") ?? Venue.company_name)
            .Replace("<company_vat>", SettingsOps.Value(this, "company", "company_vatno"))
            .Replace("<username>", o.UserName);
        void Center(string s) => sb.AppendLine(s.Length >= width ? s : s.PadLeft((width + s.Length) / 2));
        void Row(string left, decimal amount) => sb.AppendLine(Cut(left, width - 12).PadRight(width - 12) + Amount(amount).PadLeft(12));
        foreach (var l in ReceiptLines.FirstOrDefault(g => g.receipt_kind == "record_receipt_output" && g.receipt_section == "header")?.items ?? [])
            if (l.line_visible || !string.IsNullOrEmpty(l.line_text)) Center(Fill(l.line_text));
        sb.AppendLine(new string('=', width));
        Center(heading);
        sb.AppendLine($"Order {o.Number}   {PlaceOf(o)}   Guests {o.Guests}");
        sb.AppendLine($"{Local(o.Finalized ?? o.Created):yyyy-MM-dd HH:mm}   {o.UserName}");
        sb.AppendLine(new string('-', width));
        var t = TotalsOf(o);
        foreach (var l in o.Live.OrderBy(l => l.DisplayWeight))
        {
            var qty = l.IsScale ? l.Measure.ToString("0.###", CultureInfo.InvariantCulture) : l.Qty.ToString(CultureInfo.InvariantCulture);
            Row((l.IsModifier ? "   + " : qty + " x ") + l.Name, Gross(o, l));
            if (LineDiscount(o, l) is not 0 and var d) Row("     " + NameOf(l.DiscountId!.Value), -d);
        }
        sb.AppendLine(new string('-', width));
        if (t.CheckDiscount != 0) Row(NameOf(o.DiscountId!.Value) ?? "Discount", -t.CheckDiscount);
        if (t.Charge != 0) Row("Service charge", t.Charge);
        if (t.Tip != 0) Row(o.GratuityId is { } g ? NameOf(g) ?? "Gratuity" : "Gratuity", t.Tip);
        Row("TOTAL", t.Due);
        Row("  incl. VAT", t.Tax);
        foreach (var p in o.LivePayments)
        {
            Row(p.Name, p.Base);
            if (p.Tip != 0) Row("  tip", p.Tip);
            if (p.Change != 0) Row("  change", p.Change);
        }
        if (t.Rest != 0) Row(t.Rest > 0 ? "Still due" : "Overpaid", t.Rest);
        sb.AppendLine(new string('=', width));
        foreach (var l in ReceiptLines.FirstOrDefault(g => g.receipt_kind == "record_receipt_output" && g.receipt_section == "footer")?.items ?? [])
            Center(Fill(l.line_text));
        return sb.ToString();
    }

    public static string Amount(decimal v) => v.ToString("N2", CultureInfo.InvariantCulture);

    public static string Cut(string s, int max) => s.Length <= max ? s : s[..max];
}
