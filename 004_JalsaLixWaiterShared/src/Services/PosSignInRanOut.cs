namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// The dead-shift answer, shared by every shell (Blazor and MAUI): a `pos/` screen with no
/// shift behind it has nowhere useful to sit.
/// </summary>
public static class PosSignInRanOut
{
    /// <summary>The sentence — plainer than the API's, which assumes a shell can act on it.</summary>
    public const string Text = "Your sign-in ran out — sign in again.";

    /// <summary>The one default every shell renders alone; actions needing an order keep theirs.</summary>
    public const string Board = "pos/restaurant";

    /// <summary>The one rule: only `pos/`. Station and head are not ours to decide.</summary>
    public static bool Applies(string relativePath) => PathOf(relativePath)
        .StartsWith("pos/", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Where a shell puts itself, or null when the screen may sit: outside `pos/`,
    /// or already on the board.
    /// </summary>
    public static string? LeaveTo(string relativePath)
    {
        // "/pos/orders?id=1#x" becomes "pos/orders", so query, fragment and leading slash never
        // affect the match.
        var path = PathOf(relativePath);
        if (!Applies(path)) return null;
        // Both the board itself and any screen under it may stay. Everything else under pos/
        // leaves to the board.
        if (path.Equals(Board, StringComparison.OrdinalIgnoreCase)
            || path.StartsWith("pos/restaurant/", StringComparison.OrdinalIgnoreCase)) return null;
        return Board;
    }

    /// <summary>
    /// A null path becomes empty, which never applies.
    /// </summary>
    private static string PathOf(string relativePath) =>
        (relativePath ?? "").Split('?', '#')[0].TrimStart('/');
}
