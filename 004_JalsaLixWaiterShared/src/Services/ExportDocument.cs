namespace JalsaLix.Waiter.Shared.Services;

/// <summary>One row of an export block: its kind plus one typed cell per column.</summary>
public sealed record ExportRow(ExportRowKind Kind, IReadOnlyList<ExportCell> Cells);

/// <summary>One tabular block of a report, mapped onto a spreadsheet table or a document data table.
/// Cells carry their own typed value (<see cref="ExportCell"/>), so no renderer parses
/// strings back into values.</summary>
public sealed class ExportBlock
{
    /// <summary>Optional title above the table.</summary>
    public string? Title { get; init; }

    /// <summary>Optional caption for the table.</summary>
    public string? Caption { get; init; }

    /// <summary>Column headers, left→right; empty = no header row.</summary>
    public IReadOnlyList<string> Headers { get; init; } = Array.Empty<string>();

    /// <summary>Per column: true = right-aligned.</summary>
    public IReadOnlyList<bool> RightAlign { get; init; } = Array.Empty<bool>();

    /// <summary>
    /// Rows in display order. Data and total rows hold one cell per column; note and group rows
    /// built by SectionExport.Build hold a single cell.
    /// </summary>
    public IReadOnlyList<ExportRow> Rows { get; init; } = Array.Empty<ExportRow>();
}

/// <summary>A whole report export: one or more blocks plus an optional title and free-text
/// header lines.</summary>
public sealed class ExportSheet
{
    /// <summary>Optional title of the export.</summary>
    public string? Title { get; init; }

    /// <summary>Worksheet / section name. Defaults to "Report".</summary>
    public string Name { get; init; } = "Report";

    /// <summary>Free-text lines above the first block (title · filter scope · note), no styling.</summary>
    public IReadOnlyList<string> Lines { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Blocks are emitted in list order, after the free-text Lines.
    /// </summary>
    public IReadOnlyList<ExportBlock> Blocks { get; init; } = Array.Empty<ExportBlock>();
}
