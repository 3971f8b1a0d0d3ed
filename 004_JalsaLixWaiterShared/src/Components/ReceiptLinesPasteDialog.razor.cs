/*
 * Lets the user insert receipt lines into the current section, taken from a set copied earlier and
 * kept in app storage, or from text typed in or loaded from a file. On start it reads and parses
 * the stored copy and selects it if it parses. Typed or loaded text is parsed again on every
 * change. Paste closes the dialog with the chosen set's lines and insertion index, which OpenAsync
 * hands back to its caller, or null if the user cancels. The remaining helpers build text
 * describing the parsed set, its tax lines and the insertion point.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using MudBlazor;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// Paste receipt lines: the ones copied in this manager, a .json file, or plain text.
/// </summary>
public partial class ReceiptLinesPasteDialog : ComponentBase
{
    [CascadingParameter] IMudDialogInstance? MudDialog { get; set; }
    [Parameter] public string Kind { get; set; } = "";
    [Parameter] public string Section { get; set; } = "";
    [Parameter] public IReadOnlyList<ReceiptLine_Api> CurrentLines { get; set; } = Array.Empty<ReceiptLine_Api>();

    [Parameter] public int DefaultIndex { get; set; }
    [Parameter] public string? CompanyName { get; set; }
    [Parameter] public IReadOnlyList<ReceiptPlaceholder_Api>? Placeholders { get; set; }

    [Inject] ISnackbar Snackbar { get; set; } = default!;
    [Inject] IAppStorage Storage { get; set; } = default!;

    /// <summary>The pasted file is at most a few hundred lines; 256 KB is room to spare.</summary>
    const long MaxBytes = 256 * 1024;

    string _text = "";
    ReceiptLinesTransfer.Parsed? _copied, _typed;
    bool _useCopied;
    int _index;

    ReceiptLinesTransfer.Parsed? Current => _useCopied ? _copied : _typed;
    string SectionWord => Section.ToLowerInvariant();

    protected override void OnInitialized()
    {
        // The index runs from 0 to Count inclusive, where Count means append. For example,
        // DefaultIndex 9 with 4 current lines clamps to 4, the end.
        _index = Math.Clamp(DefaultIndex, 0, CurrentLines.Count);
        var raw = Storage.GetCacheString(ReceiptLinesTransfer.CopiedKey);
        if (!string.IsNullOrWhiteSpace(raw))
        {
            var copied = ReceiptLinesTransfer.Parse(raw);
            // A stored copy that fails to parse is ignored, so the dialog starts on typed text
            // instead.
            if (copied.Ok) _copied = copied;
        }

        _useCopied = _copied is not null;
    }

    public static async Task<PasteResult?> OpenAsync(IDialogService dialogs,
        string kind, string section, IReadOnlyList<ReceiptLine_Api> current, int defaultIndex, string? companyName,
        IReadOnlyList<ReceiptPlaceholder_Api>? placeholders = null)
    {
        var parameters = new DialogParameters<ReceiptLinesPasteDialog>
        {
            { x => x.Kind, kind },
            { x => x.Section, section },
            { x => x.CurrentLines, current },
            { x => x.DefaultIndex, defaultIndex },
            { x => x.CompanyName, companyName },
            { x => x.Placeholders, placeholders },
        };
        var dialog = await dialogs.ShowAsync<ReceiptLinesPasteDialog>("Paste lines", parameters, new DialogOptions
        {
            CloseButton = true, MaxWidth = MaxWidth.Large, FullWidth = true,
        });
        var result = await dialog.Result;
        // A dismissed or cancelled dialog gives null, and so does a result whose data is not a
        // PasteResult.
        return result is null || result.Canceled ? null : result.Data as PasteResult;
    }

    void UseCopied(bool use) => _useCopied = use;

    void TextChanged(string? text)
    {
        _text = text ?? "";
        // Whitespace-only text clears the typed set rather than parsing to a failed result.
        _typed = string.IsNullOrWhiteSpace(_text) ? null : ReceiptLinesTransfer.Parse(_text);
    }

    async Task LoadFileAsync(InputFileChangeEventArgs e)
    {
        var file = e.File;
        if (file is null) return;
        // Oversized files are refused before any reading. The same limit passed to OpenReadStream
        // caps the stream too.
        if (file.Size > MaxBytes)
        {
            Snackbar.Add("That file is too large to be receipt lines.", Severity.Error);
            return;
        }

        try
        {
            using var reader = new StreamReader(file.OpenReadStream(MaxBytes));
            TextChanged(await reader.ReadToEndAsync());
        }
        catch
        {
            // Any read failure leaves the earlier text and parse untouched.
            Snackbar.Add("Couldn't read the file.", Severity.Error);
        }
    }

    void Paste()
    {
        var p = Current;
        // With nothing parsed, or a failed parse, the click does nothing and the dialog stays
        // open.
        if (p is null || !p.Ok) return;
        MudDialog?.Close(DialogResult.Ok(new PasteResult(p.Lines.ToList(), _index)));
    }

    static string Caption(ReceiptLinesTransfer.Parsed p)
    {
        var from = p.From;
        var head = string.Join(" ", new[] { ReceiptLinesTransfer.KindName(from?.Kind), ReceiptLinesTransfer.SectionName(from?.Section) }
            .Where(s => s.Length > 0));
        // Empty parts are dropped. For example, 3 lines from a site with no kind, section or copy
        // note read "3 lines · site".
        return string.Join(" · ", new[] { $"{p.Lines.Count} {(p.Lines.Count == 1 ? "line" : "lines")}", from?.Site, head, from?.Copied }
            .Where(s => !string.IsNullOrWhiteSpace(s)));
    }

    string SourceNote(ReceiptLinesTransfer.Parsed p)
    {
        if (p.PlainText) return " of plain text: each is left-aligned, normal size.";
        var from = p.From;
        if (from is null) return ".";
        var site = string.IsNullOrWhiteSpace(from.Site) ? "" : $" from {from.Site}";
        // The other kind and section are named only when both are given and either differs,
        // ignoring case, from this dialog's own.
        if (!string.IsNullOrEmpty(from.Kind) && !string.IsNullOrEmpty(from.Section)
            && (!from.Kind.Equals(Kind, StringComparison.OrdinalIgnoreCase)
                || !from.Section.Equals(Section, StringComparison.OrdinalIgnoreCase)))
        {
            return $"{site}, copied from the {ReceiptLinesTransfer.KindName(from.Kind)} {SectionWordOf(from.Section)}.";
        }

        return $"{site}.";
    }

    static string SectionWordOf(string? section) => section?.ToLowerInvariant() ?? "";

    IEnumerable<string> TaxWarnings(ReceiptLinesTransfer.Parsed p)
    {
        // True only when the available placeholders include the {VAT} token.
        var vatToken = Placeholders?.Any(t => t?.token == "{VAT}") == true;
        var ownTax = CurrentLines.Any(l => ReceiptLinesTransfer.IsTaxLine(l.line_text));

        // Pasted lines are trimmed and deduplicated, so each distinct tax line gets one warning.
        foreach (var line in p.Lines.Select(l => l.line_text?.Trim() ?? "").Where(ReceiptLinesTransfer.IsTaxLine).Distinct())
        {
            var carriesToken = vatToken && line.Contains("{VAT}", StringComparison.Ordinal);
            // A line using {VAT} prints this site's own value, so it only needs a warning if the
            // section already has its own tax line.
            if (carriesToken && !ownTax) continue;

            var warning = $"These lines carry “{line}”. This {SectionWord} would print it as well as its own.";
            // A VAT line with a typed number gets extra advice to use the token, but only when the
            // token is available.
            if (vatToken && !carriesToken && ReceiptLinesTransfer.IsVatLine(line))
                warning += " A typed VAT number prints on every site it's pasted into: “VAT NO: {VAT}” prints each site's own.";
            yield return warning;
        }
    }

    string Where(int index)
    {
        // Index 0 is the top. Index i up to Count-1 sits after the 1-based line i, which is
        // CurrentLines[i-1]. Index Count is the end.
        if (index < CurrentLines.Count)
            return index > 0 ? $"After line {index}: {Short(CurrentLines[index - 1].line_text)}" : "At the top";
        return CurrentLines.Count == 0 ? "Into the empty " + SectionWord : $"At the end (after line {CurrentLines.Count})";
    }

    static string Short(string? text)
    {
        var t = string.IsNullOrWhiteSpace(text) ? "(blank line)" : text.Trim();
        // Text is cut to 36 characters plus an ellipsis, and blank lines show as a label.
        return t.Length <= 36 ? t : t[..36] + "…";
    }

    /// <summary>
    /// Index is the position in CurrentLines where the lines go, from 0 to Count.
    /// </summary>
    public sealed record PasteResult(List<ReceiptLine_Api> Lines, int Index);
}
