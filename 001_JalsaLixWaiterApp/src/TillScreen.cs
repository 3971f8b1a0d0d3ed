using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using JalsaLix.Waiter.Shared.Services;

namespace JalsaLix.Waiter.App;

/// <summary>
/// Which screen of the till this copy shows, and the names that follow from it:
/// its mutex and events, its window title, its folder and the arguments its
/// shutdown pipe carries. One executable serves every screen; a copy is told which
/// by <c>--screen</c>, e.g. <c>pos</c>, <c>kds2</c> or <c>backoffice</c>.
/// </summary>
public static class TillScreen
{
    public const string Arg = "--screen";

    /// <summary>The name of the mutex a copy with no <c>--screen</c> takes.</summary>
    public const string PlainMutexName = "Local\\JalsaLix.Till";
    public const string PlainRunValueName = "JalsaLix Till";

    const uint MB_ICONERROR = 0x10;

    [DllImport("user32.dll", EntryPoint = "MessageBoxW", CharSet = CharSet.Unicode)]
    static extern int MessageBoxW(nint hWnd, string text, string caption, uint type);

    /// <summary>The screen name exactly as the arguments wrote it, lower-cased and
    /// validated, and <c>null</c> for a copy that did not say one.</summary>
    public static string Name { get; private set; }

    /// <summary>Which kind of screen, or null for a copy started without one.</summary>
    public static TillRole? Role { get; private set; }

    /// <summary>The role word from the name, e.g. "pos" from "pos2".</summary>
    public static string Kind { get; private set; }

    /// <summary>Whether this copy was started with a screen name.</summary>
    public static bool IsRole => Name != null;

    /// <summary>Whether this copy is a back office.</summary>
    public static bool IsBackOffice => Role == TillRole.BackOffice;

    /// <summary>Reads <c>--screen name</c> or <c>--screen=name</c> off the command
    /// line. A name that is not a screen of this PC is shown to whoever started the
    /// copy, and the copy exits.</summary>
    public static void Init() => Init(Environment.GetCommandLineArgs());

    /// <summary><see cref="Init()"/> for a given command line.</summary>
    internal static void Init(string[] args)
    {
        string value = null;
        bool given = false;
        for (int i = 1; i < args.Length; i++)
        {
            string a = args[i];
            if (string.Equals(a, Arg, StringComparison.OrdinalIgnoreCase))
            {
                given = true;
                // Only the first --screen counts; a later one is ignored.
                value = i + 1 < args.Length ? args[i + 1] : null;
                break;
            }
            if (a.StartsWith(Arg + "=", StringComparison.OrdinalIgnoreCase))
            {
                given = true;
                value = a.Substring(Arg.Length + 1);
                break;
            }
        }
        if (!given) return;

        // Blank or missing values become "" and fail the pattern below, so "--screen" with nothing
        // after it shows the error too.
        string name = (value ?? "").Trim().ToLowerInvariant();
        Match m = NamePattern.Match(name);
        if (!m.Success)
        {
            MessageBoxW(IntPtr.Zero,
                "\"" + value + "\" is not a screen of this PC.\n\nUse --screen pos, kds, ods or backoffice, with a number 2 to 9 for a second one of a kind (kds2).",
                PlainRunValueName, MB_ICONERROR);
            // Exits before any name is set, so nothing further runs under an invalid screen.
            Environment.Exit(3);
        }

        Name = name;
        Kind = m.Groups[1].Value;
        Role = m.Groups[1].Value switch
        {
            "pos" => TillRole.Pos,
            "kds" => TillRole.Kds,
            "ods" => TillRole.Ods,
            _ => TillRole.BackOffice,
        };
        // An un-numbered name counts as number 1; numbers run 2 to 9 because the pattern allows no
        // other digit.
        Number = m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 1;
    }

    public static string MutexName => MutexNameOf(Name);

    public static string MutexNameOf(string name) =>
        name != null ? "Local\\JalsaLix.Till." + name : PlainMutexName;

    /// <summary>
    /// No fallback for a null name, so it is only used for copies with a screen name; StartBusyLoop
    /// checks that first.
    /// </summary>
    public static string BusyEventNameOf(string name) => "Local\\JalsaLix.Till." + name + ".Busy";

    public static string WatchdogMutexName =>
        Name != null ? "Local\\JalsaLix.Till." + Name + ".Watchdog" : "Local\\JalsaLix.Till.Watchdog";

    public static string AliveEventName =>
        Name != null ? "Local\\JalsaLix.Till." + Name + ".Alive" : "Local\\JalsaLix.Till.Alive";

    public static string WatchdogPidEventName(int pid) => $"Local\\JalsaLix.Till.Watchdog.Pid.{pid}";

    public static string WindowTitle => Name != null ? TitleOf(Name) : null;

    public static string TitleOf(string name) => "JalsaLix Till " + LabelOf(name);

    /// <summary>A screen name as a person reads it, e.g. "KDS 2" for "kds2".</summary>
    public static string LabelOf(string name)
    {
        Match m = NamePattern.Match(name);
        string label = m.Groups[1].Value switch
        {
            "pos" => "POS",
            "kds" => "KDS",
            "ods" => "ODS",
            _ => "Back Office",
        };
        // "kds2" gives "KDS 2"; a name outside the pattern gives "Back Office".
        return m.Groups[2].Success ? label + " " + m.Groups[2].Value : label;
    }

    public static string Aumid => "JalsaLix.Till." + Name;

    /// <summary>Where a copy of this name keeps its data.</summary>
    public static string FolderOf(string name) =>
        name != null ? Path.Combine(TillHost.Home, name) : TillHost.Home;

    /// <summary>The CrType a screen of the till pairs as, read off its name; null
    /// for a back office or a copy without a screen name.</summary>
    public static int? ExpectedCrType => Role switch
    {
        TillRole.Pos => (int)ClientRoleType.Pos,
        TillRole.Kds => (int)ClientRoleType.Kds,
        TillRole.Ods => (int)ClientRoleType.Ods,
        _ => null,             // a back office, or a copy not given a --screen
    };

    /// <summary>The group a screen of the till sits in; null for a back office or a
    /// copy without a screen name.</summary>
    public static string CopyRole => Role switch
    {
        TillRole.Pos => "POS",
        TillRole.Kds => "KDS",
        TillRole.Ods => "ODS",
        _ => null,
    };

    /// <summary>The role a CrType pairs as, as the pair prompt would name it.</summary>
    public static string KindOf(int crType) => crType switch
    {
        (int)ClientRoleType.Kds => "KDS",
        (int)ClientRoleType.Ods => "ODS",
        _ => "POS",
    };

    /// <summary>A screen title for each CrType, for a copy request to name the copies.</summary>
    public static string CopyFor(int crType) => TitleOf(crType switch
    {
        (int)ClientRoleType.Kds => "kds",
        (int)ClientRoleType.Ods => "ods",
        _ => "pos",
    });

    /// <summary>What this copy's shutdown pipe carries as the arguments to restart
    /// it with: "-" for a copy without a screen name.</summary>
    public static string PipeArgs => Name != null ? Arg + " " + Name : "-";

    /// <summary>The screen names a copy may be started with: a role, or the back
    /// office, with an optional number 2 to 9.</summary>
    static readonly Regex NamePattern = new(@"^(pos|kds|ods|backoffice)([2-9])?$", RegexOptions.CultureInvariant);

    public static int Number { get; private set; } = 1;

    static readonly string[] TillRoleNames = { "pos", "kds", "ods" };

    /// <summary>Every copy that may land on a till by pairing or transfer: a role
    /// name, and the same name with 2-9 appended.</summary>
    public static IEnumerable<string> TillRoleCopyNames()
    {
        foreach (string role in TillRoleNames) yield return role;
        for (int n = 2; n <= 9; n++)
            foreach (string role in TillRoleNames) yield return role + n;
    }

    /// <summary>Every name TillRoleCopyNames names, plus the back office's own.</summary>
    public static IEnumerable<string> AllRoleCopyNames()
    {
        foreach (string name in TillRoleCopyNames()) yield return name;
        yield return "backoffice";
        for (int n = 2; n <= 9; n++) yield return "backoffice" + n;
    }

    /// <summary>Whether another copy of this PC holds a pairing.</summary>
    public static bool AnyRolePaired()
    {
        foreach (string name in TillRoleCopyNames())
            if (name != Name && TillHost.PairingIn(FolderOf(name)) != null) return true;
        return false;
    }

    /// <summary>The other copy of this PC that holds this credential, as its folder
    /// and its title.</summary>
    public static (string Folder, string Title)? PairedElsewhere(Guid crId)
    {
        // Prepending null checks the copy without a screen name, whose folder is Home itself,
        // before any role folder.
        foreach (string name in TillRoleCopyNames().Prepend(null))      // the un-numbered one first
        {
            if (name == Name) continue;
            string folder = FolderOf(name);
            // The first item returned is the folder.
            if (TillHost.PairingIn(folder) is (var id, _, _) && id == crId) return (folder, TitleOrPlain(name));
        }
        return null;
    }

    public static bool AnyRolePairedOnPc() => TillRoleCopyNames().Any(n => TillHost.PairingIn(FolderOf(n)) is not null);

    /// <summary>The title of an earlier copy of this same PC that holds the same
    /// registration, if any.</summary>
    public static string CopiedEarlier(Guid crId, string secretProtected)
    {
        var earlier = new List<(string Name, (Guid Id, string Secret) Identity)>();
        // The copy without a screen name first, then the role names in order; only
        // copies before this one count.
        foreach (string name in TillRoleCopyNames().Prepend(null))
        {
            // Stops at this copy's own place in the order, so a copy is only ever compared with
            // those before it; the plain copy has none before it.
            if (name == Name) break;                                   // only earlier copies count
            if (TillHost.IdentityIn(FolderOf(name)) is { } idn) earlier.Add((name, idn));
        }
        foreach (var (name, identity) in earlier)
            if (TillCopiesPolicy.IsCopyOfEarlier(crId, secretProtected, new[] { identity }))
                return TitleOrPlain(name);
        return null;
    }

    /// <summary>Whether a copy of this name is running, by its mutex name.</summary>
    public static bool IsRunning(string name)
    {
        try
        {
            // Exists only while that copy holds its mutex; any failure to open counts as not
            // running.
            if (!Mutex.TryOpenExisting(MutexNameOf(name), out var m)) return false;
            m.Dispose();
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// The copy that applies updates on this PC, if any: the first paired copy whose
    /// pairing matches its kind. None when the copy without a screen name is paired
    /// and does not start in web mode.
    /// </summary>
    public static string Updater()
    {
        try
        {
            var copies = new HashSet<Guid>();
            if (TillHost.PairingIn(TillHost.Home) is (var plainId, _, _))
            {
                // A paired plain copy outside web mode means no copy here applies updates.
                if (AppStartMode.PcModeIn(TillHost.Home) != StartMode.Web) return null;
                copies.Add(plainId);
            }
            foreach (string name in TillRoleCopyNames())
                if (TillHost.PairingIn(FolderOf(name)) is (var id, _, var k))
                    if (copies.Add(id) && k.GetValueOrDefault() == CrTypeOfKind(name)) return name;
        }
        catch { }
        return null;
    }

    /// <summary>
    /// Both null when no updater exists and this copy has no screen name, so the plain copy then
    /// counts as updater.
    /// </summary>
    public static bool IsUpdater => Updater() == Name;

    /// <summary>The window title of the copy that applies updates.</summary>
    public static string UpdaterTitle => TitleOrPlain(Updater());

    /// <summary>A screen name's window title, plain for a copy without a name.</summary>
    public static string TitleOrPlain(string name) => name != null ? TitleOf(name) : PlainRunValueName;

    /// <summary>The CrType a screen name pairs as, read off its kind.</summary>
    static int CrTypeOfKind(string name) => NamePattern.Match(name).Groups[1].Value switch
    {
        "kds" => (int)ClientRoleType.Kds,
        "ods" => (int)ClientRoleType.Ods,
        _ => (int)ClientRoleType.Pos,
    };

    /// <summary>The string the Run key holds for this copy.</summary>
    public static string RunValueName => Name != null ? TitleOrPlain(Name) : PlainRunValueName;

    /// <summary>Every string a till copy may put on the Run key: the title of every
    /// screen name, and the plain one for a copy without a name.</summary>
    public static IEnumerable<string> AllRunValueNames() =>
        AllRoleCopyNames().Select(TitleOf).Prepend(PlainRunValueName);

    /// <summary>
    /// The next free numbered copy of this one's own kind: neither paired nor
    /// running. Null where this copy's kind has no numbered copies, or all are taken.
    /// </summary>
    public static string NextFreeNumbered()
    {
        // Only POS and KDS screens get numbered siblings; ODS and back office return null.
        if (Role is not (TillRole.Pos or TillRole.Kds) || Kind is null) return null;
        for (int n = 2; n <= 9; n++)
        {
            string name = Kind + n;
            // A number is free only when its folder holds no pairing and no copy of that name
            // holds its mutex.
            if (TillHost.PairingIn(FolderOf(name)) is null && !IsRunning(name)) return name;
        }
        return null;                                        // all numbers taken
    }
}
