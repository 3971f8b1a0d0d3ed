namespace JalsaLix.Waiter.Shared.Pages;

/// <summary>
/// Remote Authorization (<c>/authorize</c>). This part holds what other screens show the same
/// way as the page does.
/// </summary>
public partial class Authorize
{
    /// <summary>
    /// How long a request has waited, short enough for a list line: "45 s", "12 min", "3 h 5 min".
    /// A negative age, from clocks that disagree, counts as none.
    /// </summary>
    public static string FormatAge(int seconds)
    {
        var s = Math.Max(seconds, 0);
        if (s < 60) return $"{s} s";
        if (s < 3600) return $"{s / 60} min";
        return s % 3600 / 60 == 0 ? $"{s / 3600} h" : $"{s / 3600} h {s % 3600 / 60} min";
    }
}
