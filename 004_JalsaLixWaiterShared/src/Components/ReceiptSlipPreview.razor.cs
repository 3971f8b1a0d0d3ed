using System.Globalization;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// Renders a receipt section as the 80mm slip it will print.
/// </summary>
/// <remarks>
/// Where the tokens don't come from the POS, {CN} shows the site's name; the printed slip
/// carries the licensed company name instead.
/// </remarks>
public partial class ReceiptSlipPreview : ComponentBase
{
    /// <summary>The placeholders to preview with.</summary>
    [Parameter]
    public IReadOnlyList<ReceiptPlaceholder_Api>? Placeholders { get; set; }

    /// <summary>The site's name, shown in place of {CN}.</summary>
    [Parameter]
    public string? CompanyName { get; set; }

    /// <summary>The page's receipt lines, in print order.</summary>
    [Parameter]
    public IReadOnlyList<ReceiptLine_Api> Lines { get; set; } = Array.Empty<ReceiptLine_Api>();

    /// <summary>Footer puts the items and totals band above its lines; everything else puts the
    /// band below.</summary>
    [Parameter]
    public string Section { get; set; } = "";

    /// <summary>Whether the items and totals band is shown.</summary>
    [Parameter]
    public bool ShowBand { get; set; } = true;

    /// <summary>The line being edited; its printed rows are highlighted.</summary>
    [Parameter]
    public int? HighlightLine { get; set; }

    /// <summary>
    /// Case is ignored, so "Footer" and "FOOTER" also put the band above the lines.
    /// </summary>
    private bool IsFooter => string.Equals(Section, "footer", StringComparison.OrdinalIgnoreCase);

    private List<ReceiptSlipLayout.SlipRow> _rows = new();
    private ReceiptTokens _tokens = ReceiptTokens.For(null, null);

    /// <summary>
    /// Checked on the raw line text, since {CN} matters to the caption even when the tokens don't
    /// come from the POS.
    /// </summary>
    private bool HasCompanyName =>
        Lines.Any(l => l.line_text?.Contains("{CN}") ?? false);

    /// <summary>
    /// Counts only placeholders the current tokens recognise, so it must read _tokens after
    /// OnParametersSet has rebuilt them.
    /// </summary>
    private bool UsesPlaceholders => Lines.Any(l => _tokens.Used(l.line_text).Count > 0);

    protected override void OnParametersSet()
    {
        // Tokens are rebuilt before layout because the rows are laid out with these tokens.
        _tokens = ReceiptTokens.For(Placeholders, CompanyName);
        _rows = ReceiptSlipLayout.Layout(Lines, _tokens);
    }

    /// <summary>
    /// Any value other than 1 or 2 falls back to left alignment.
    /// </summary>
    private static string AlignClass(int align) => align switch
    {
        1 => "a-center",
        2 => "a-right",
        _ => "a-left"
    };

    /// <summary>
    /// Unknown styles add no class and print at normal size.
    /// </summary>
    private static string StyleClass(int style) => style switch
    {
        1 => "s-tall",
        2 => "s-wide",
        3 => "s-big",
        _ => ""
    };

    private static string FormatClass(ReceiptSlipLayout.SlipRow row) => string.Join(' ',
        new[]
        {
            row.Bold ? "f-b" : "",
            row.Italic ? "f-i" : "",
            row.Underline ? "f-u" : ""
        }.Where(c => c.Length > 0));

    /// <summary>
    /// 42 is the slip's character width, so PaperShare 0.5 gives "21ch"; invariant culture keeps
    /// the decimal point a dot in CSS.
    /// </summary>
    private static string QrWidth(ReceiptQr.Code qr) =>
        (qr.PaperShare * ReceiptSlipLayout.PaperColumns).ToString("0.##", CultureInfo.InvariantCulture) + "ch";
}
