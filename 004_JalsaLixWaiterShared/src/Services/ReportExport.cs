using JalsaLix.ApiContracts;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>One spreadsheet cell: its value, the way to show it, and whether the text is
/// allowed to wrap.</summary>
public sealed record ExportCell(object? Value, string? Format = null, bool Wrap = false)
{
    /// <summary>An empty cell, so no report writes <c>new ExportCell(null)</c> to say it.</summary>
    public static readonly ExportCell Blank = new((object?)null);
}

/// <summary>
/// Keeps the reports that are on screen, so one download can write all of them.
/// </summary>
/// <remarks>
/// Each report registers itself while it is shown and gets back an id; the download
/// collects the ids it is asked for and exports each report at that moment.
/// </remarks>
public sealed class ReportExport
{
    /// <summary>Whether a download can be saved here: in the browser or on Windows.</summary>
    public bool CanDownload { get; init; } = OperatingSystem.IsBrowser() || OperatingSystem.IsWindows();

    /// <summary>
    /// Keyed by id rather than by report, so the same report registered twice holds two ids and
    /// each must be unregistered.
    /// </summary>
    readonly Dictionary<int, IExportable> _blocks = [];
    /// <summary>
    /// Ids only grow and are never reused, so an old id held after Unregister finds nothing instead
    /// of a later report.
    /// </summary>
    int _next;

    /// <summary>Registers a report for export and returns the id to collect or
    /// unregister it by.</summary>
    public int Register(IExportable block)
    {
        // The first id handed out is 1.
        var id = ++_next;
        _blocks[id] = block;
        return id;
    }

    /// <summary>Removes a registered report.</summary>
    public void Unregister(int id) => _blocks.Remove(id);

    /// <summary>The export of each registered report among the ids, once each. An id that
    /// is not registered, or a report with nothing to export, contributes nothing.</summary>
    public List<ExportBlock> Collect(IEnumerable<int> ids) =>
        ids.Distinct().Select(id => _blocks.GetValueOrDefault(id))
            .Select(b => b?.Export()).Where(b => b is not null).Select(b => b!).ToList();

    /// <summary>A report that can hand over its table when the download asks.</summary>
    public interface IExportable
    {
        /// <summary>
        /// Called at download time, so the table reflects what the report shows then; null means it
        /// has nothing to export.
        /// </summary>
        ExportBlock? Export();
    }
}
