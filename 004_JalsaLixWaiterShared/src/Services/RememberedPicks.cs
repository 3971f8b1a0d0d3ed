using System.Text.Json.Serialization;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// A remembered report filter selection.
///
/// Every picker in the panel is multi-select, so every dimension is a LIST.
/// </summary>
public sealed class RememberedPicks
{
    /// <summary>Record revision — bump when a field's MEANING changes, not when one is merely added.</summary>
    public int V { get; set; } = Version;

    /// <summary>The <see cref="V"/> this build writes.</summary>
    public const int Version = 1;

    /// <summary>Which of the report query fields was filled in.
    /// A string, not the enum, so this model carries no dependency on the API contracts.</summary>
    public string? Mode { get; set; }

    /// <summary>The Aggregate-by report's bucket size.</summary>
    public string? Gran { get; set; }

    /// <summary>
    /// Each list may be null or empty to mean no filter, and duplicates are allowed until
    /// Normalized removes them.
    /// </summary>
    public List<Guid>? Emp { get; set; }
    public List<Guid>? OpenEmp { get; set; }
    public List<Guid>? RingEmp { get; set; }
    public List<Guid>? Dept { get; set; }
    public List<Guid>? Grp { get; set; }
    public List<Guid>? Pl { get; set; }
    public List<Guid>? Reg { get; set; }
    public List<Guid>? Rc { get; set; }
    public List<Guid>? Pay { get; set; }
    public List<int>? Fn { get; set; }
    /// <summary>
    /// Names are kept with the Ids so a restored pick can be shown without looking it up again.
    /// </summary>
    public List<Named>? Items { get; set; }
    public List<Named>? Cust { get; set; }
    public List<Named>? Acct { get; set; }
    public List<Named>? CComp { get; set; }
    public List<Named>? AComp { get; set; }

    /// <summary>The Closed / Pending switches.</summary>
    public bool? Closed { get; set; }
    /// <summary>
    /// Normalized treats Closed alone as the default and drops both switches: Closed=true with
    /// Pending=null gives null/null, while Closed=true with Pending=true is kept as set.
    /// </summary>
    public bool? Pending { get; set; }

    /// <summary>The employee TIME PICKER's switches. When neither is turned off they collapse
    /// to none (= everything).</summary>
    public bool? CtInOut { get; set; }
    /// <summary>
    /// Only an explicit false counts as narrowing; a null or true in either switch collapses both
    /// to null when neither is false.
    /// </summary>
    public bool? CtBreak { get; set; }

    /// <summary>Day-of-week filter: .NET <see cref="DayOfWeek"/> numbers, Sunday = 0.</summary>
    public List<int>? Dow { get; set; }

    /// <summary>Time-of-day window as "HH:mm" strings.
    /// Strings not ints, so this model stays free of the API contracts.</summary>
    public List<string>? Times { get; set; }

    /// <summary>True when nothing meaningful is set.</summary>
    [JsonIgnore]
    public bool IsEmpty =>
        Mode == null && Gran == null &&
        None(Emp) && None(OpenEmp) && None(RingEmp) && None(Dept) && None(Grp) && None(Pl) && None(Reg) && None(Rc) && None(Pay) && None(Fn)
        && None(Items) && None(Cust) && None(Acct) && None(CComp) && None(AComp)
        && Closed == null && Pending == null && CtInOut == null && CtBreak == null && None(Dow) && None(Times);

    /// <summary>True when the filter selections, leaving aside <see cref="Mode"/> and <see cref="Gran"/>,
    /// still narrow anything once <see cref="Normalized"/>.</summary>
    [JsonIgnore]
    public bool NarrowsAnything => !new RememberedPicks
    {
        // Mode and Gran are left out, so a record holding only those reports false here. The lists
        // are shared, not copied, and Normalized builds new lists without changing them.
        Emp = Emp, OpenEmp = OpenEmp, RingEmp = RingEmp, Dept = Dept, Grp = Grp, Pl = Pl, Reg = Reg, Rc = Rc, Pay = Pay, Fn = Fn,
        Items = Items, Cust = Cust, Acct = Acct, CComp = CComp, AComp = AComp,
        Closed = Closed, Pending = Pending, CtInOut = CtInOut, CtBreak = CtBreak, Dow = Dow, Times = Times,
    }.Normalized().IsEmpty;

    /// <summary>
    /// A null list and an empty list both mean no filter on that dimension.
    /// </summary>
    private static bool None<T>(List<T>? l) => l is null || l.Count == 0;

    /// <summary>The record with blank, duplicate and all-inclusive choices collapsed to none.</summary>
    public RememberedPicks Normalized() => new()
    {
        Mode = string.IsNullOrWhiteSpace(Mode) ? null : Mode,
        Gran = Gran is null or "Range" ? null : Gran,
        Emp = DistinctOrNull(Emp),
        OpenEmp = DistinctOrNull(OpenEmp),
        RingEmp = DistinctOrNull(RingEmp),
        Dept = DistinctOrNull(Dept),
        Grp = DistinctOrNull(Grp),
        Pl = DistinctOrNull(Pl),
        Reg = DistinctOrNull(Reg),
        Rc = DistinctOrNull(Rc),
        Pay = DistinctOrNull(Pay),
        Fn = DistinctOrNull(Fn),
        Items = DistinctOrNull(Items),
        Cust = DistinctOrNull(Cust),
        Acct = DistinctOrNull(Acct),
        CComp = DistinctOrNull(CComp),
        AComp = DistinctOrNull(AComp),
        Closed = Closed == true && Pending != true ? null : Closed,
        Pending = Closed == true && Pending != true ? null : Pending,
        CtInOut = CtInOut != false && CtBreak != false ? null : CtInOut,
        CtBreak = CtInOut != false && CtBreak != false ? null : CtBreak,
        Dow = Dow is { Count: > 0 and < 7 } ? Dow.Distinct().OrderBy(d => d).ToList() : null,
        Times = DistinctOrNull(Times),
    };

    /// <summary>
    /// Order of first appearance is kept and an empty list becomes null. For Named entries,
    /// duplicates are judged by record equality, so one Id under two different names stays twice.
    /// </summary>
    internal static List<T>? DistinctOrNull<T>(List<T>? l) =>
        l is null || l.Count <= 0 ? null : l.Distinct().ToList();

    /// <summary>A picked entry remembered with its display name.</summary>
    public sealed record Named(Guid Id, string Name);
}
