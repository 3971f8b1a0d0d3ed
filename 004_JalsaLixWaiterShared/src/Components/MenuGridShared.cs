namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// Colour rules shared by the till's grids (menu buttons, floor tiles, pick lists): the POS
/// stores colours as ARGB integers, the page wants CSS.
/// </summary>
public static class MenuGridShared
{
    /// <summary>
    /// The colour as #RRGGBB, or null for no colour: null, or a fully transparent value (the
    /// POS's "empty" colour is 0), so callers fall back to their own default.
    /// </summary>
    public static string? CssColor(int? argb)
        => argb is { } v && (v >> 24 & 0xFF) != 0 ? $"#{v & 0xFF_FFFF:X6}" : null;

    /// <summary>
    /// Black or white text, whichever reads better on the colour; "inherit" for a transparent
    /// colour, which draws nothing to contrast with.
    /// </summary>
    public static string ContrastText(int argb)
    {
        if ((argb >> 24 & 0xFF) == 0) return "inherit";
        var r = (argb >> 16) & 0xFF;
        var g = (argb >> 8) & 0xFF;
        var b = argb & 0xFF;
        // Weighted brightness 0-255, as BackOfficeNav.ForeHex weighs it: yellow reads black, red
        // white.
        return 0.299 * r + 0.587 * g + 0.114 * b > 150 ? "#000" : "#fff";
    }
}
