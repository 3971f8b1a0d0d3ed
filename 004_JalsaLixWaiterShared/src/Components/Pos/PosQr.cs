using System;
using System.Text.RegularExpressions;

namespace JalsaLix.Waiter.Shared.Components.Pos;

public static partial class PosQr
{
    /// <summary>QR SVGs with bare `width="..." height="..."` and no viewBox don't stretch with their box and clip
    /// the module grid. Add the viewBox so it stretches into whatever box it's given.</summary>
    public static string Scalable(string svg) =>
        !string.IsNullOrEmpty(svg) && !svg.Contains("viewBox", StringComparison.Ordinal)
            ? SvgSize().Replace(svg, m => $"<svg {m.Groups[1].Value}width=\"{m.Groups[2].Value}\" height=\"{m.Groups[3].Value}\" viewBox=\"0 0 {m.Groups[2].Value} {m.Groups[3].Value}\"", 1)
            : svg;

    /// <summary>
    /// Anchored at the start and only the first match is replaced, so inner elements with width and
    /// height attributes stay untouched; attributes must appear in width-then-height order.
    /// </summary>
    [GeneratedRegex(@"^<svg ([^>]*?)width=""(\d+)"" height=""(\d+)""")]
    private static partial Regex SvgSize();
}
