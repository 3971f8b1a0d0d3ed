using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// Downloads a report's spreadsheet, built from the tables on the page.
///
/// RENDERED ONLY WHEN THERE IS SOMETHING TO EXPORT: a caller gives it <see cref="Ready"/>, and
/// the buttons show only while that is true and the export service can download.
/// </summary>
public class ExcelReportButton : ComponentBase, IAsyncDisposable
{
    /// <summary>Said when there is nothing exported at all.</summary>
    public const string NothingToExport =
        "There's nothing to export here — open the report's Web tab to export it.";

    public const string ModulePath = "./_content/JalsaLix.Waiter.Shared/reportExport.js";
    // The module that saves the file; `saveBase64` on it is what this component calls.
    public const string DownloadPath = "./_content/JalsaLix.Waiter.Shared/traceDownload.js";

    private ElementReference _el;
    private IJSObjectReference? _module;
    private IJSObjectReference? _download;
    private bool _busy;

    /// <summary>
    /// Whether there is TRADE to report — after which the Excel is offered.
    /// </summary>
    [Parameter] public bool Ready { get; set; }

    /// <summary>
    /// What the page is called: "Net Takings (EOD)". Optional — a page that carries a snapshot
    /// is named from it.
    /// </summary>
    [Parameter] public string? Title { get; set; }

    /// <summary>
    /// A report that carries a snapshot is named and headed from it when <see cref="Title"/> is
    /// not set.
    /// </summary>
    [Parameter] public Func<ReportSnapshot?>? Snapshot { get; set; }

    /// <summary>Disables the buttons.</summary>
    [Parameter] public bool Disabled { get; set; }

    /// <summary>A line under the title naming what this sheet is made of.</summary>
    [Parameter] public string? Note { get; set; }

    /// <summary>
    /// The stores that are in this export on NO tab; the file names them.
    /// </summary>
    [Parameter] public IReadOnlyCollection<string>? Omitted { get; set; }

    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private ReportExport Exports { get; set; } = default!;

    /// <summary>
    /// Names what was left out of the file, with the fix.
    /// </summary>
    public static string OmittedLine(IReadOnlyCollection<string> stores)
        => "Closed, not exported: " + string.Join(", ", stores) + " — open them (Expand all) to include them.";

    /// <summary>
    /// The line that tells the reader a file is a snapshot: when it was made (in venue time)
    /// and which build wrote it.
    /// </summary>
    public static string Stamp() => $"Exported {VenueTime.Now:g} · JalsaLix {AppVersionInfo.Label}";

    /// <summary>
    /// The sheet as a file has it: title, the snapshot's identity lines when the page was handed
    /// one, the operator's note, the stores the page left out, and the stamp.
    /// </summary>
    public static ExportSheet Sheet(string? title, ReportSnapshot? snapshot, string? note,
                                    IReadOnlyCollection<string>? omitted, IReadOnlyList<ExportBlock> blocks)
    {
        var lines = new List<string>();
        // Snapshot identity lines are added only when no title was given; a page with its own
        // title gets no store or period lines even if it has a snapshot.
        if (string.IsNullOrWhiteSpace(title) && snapshot is not null)
        {
            title = snapshot.Title;
            lines.Add(snapshot.StoresText);
            lines.Add(snapshot.Period);
        }
        // A null or blank note is added here and later dropped by the blank-line filter, so the
        // sheet never carries an empty line.
        lines.Add(note!);
        if (omitted is not null && omitted.Count > 0)
        {
            lines.Add(OmittedLine(omitted));
        }
        lines.Add(Stamp());
        return new ExportSheet
        {
            Name = string.IsNullOrWhiteSpace(title) ? "Report" : title!,
            Title = string.IsNullOrWhiteSpace(title) ? "Report" : title!,
            Lines = [.. lines.Where(l => !string.IsNullOrWhiteSpace(l))],
            Blocks = blocks
        };
    }

    /// <summary>
    /// The page's snapshot, taken only when no <see cref="Title"/> is set; a snapshot that
    /// cannot be taken is treated as none.
    /// </summary>
    private ReportSnapshot? TakeSnapshot()
    {
        if (!string.IsNullOrWhiteSpace(Title) || Snapshot is null) return null;
        // Any failure of the caller's snapshot delegate is swallowed and treated as no snapshot,
        // so the export still proceeds with the title alone.
        try
        {
            return Snapshot();
        }
        catch
        {
            return null;
        }
    }

    private async Task ExportAsync()
    {
        // A second click during an export is ignored; the flag also disables both buttons on the
        // next render.
        if (_busy) return;
        _busy = true;
        try
        {
            // Both modules are imported on first use and kept for later exports; they are released
            // in DisposeAsync.
            _module ??= await JS.InvokeAsync<IJSObjectReference>("import", ModulePath);
            // The module returns the on-screen order of the page's tables, read from this
            // component's span, so the blocks come out in the order the reader sees them.
            var order = await _module.InvokeAsync<int[]?>("order", _el);
            var blocks = Exports.Collect(order);

            // An empty collection means the page had no exportable tables; the user is told where
            // to export instead of getting an empty file.
            if (blocks.Count == 0)
            {
                Snackbar.Add(NothingToExport, Severity.Info);
                return;
            }

            // The snapshot is taken once and used for both the sheet heading and the file name, so
            // the two agree.
            var snapshot = TakeSnapshot();
            var sheet = Sheet(Title, snapshot, Note, Omitted, blocks);
            // Without a snapshot the file name comes from the title parameter, which may be null
            // here.
            var name = PrintReportButton.DocumentTitle(snapshot is null ? Title! : PrintReportButton.TitleOf(snapshot)) + ".xlsx";
            var bytes = XlsxWriter.Write(sheet);
            _download ??= await JS.InvokeAsync<IJSObjectReference>("import", DownloadPath);
            await _download.InvokeVoidAsync("saveBase64", name, Convert.ToBase64String(bytes),
                "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
        }
        catch (JSDisconnectedException)
        {
            // Circuit gone — nothing to tell and nobody to tell it to.
        }
        catch (Exception ex)
        {
            PosClientLog.Current?.Error("Excel export", ex);
            Snackbar.Add("The Excel file couldn't be made: " + ex.Message, Severity.Error);
        }
        finally
        {
            // Cleared on every path, including the nothing-to-export return and failures, so the
            // buttons always come back.
            _busy = false;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing renders, not even the span, until there is trade to report and the service can
        // download.
        if (!Ready || !Exports.CanDownload) return;

        const string icon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 2H4c-1.1 0-2 .9-2 2v16c0 1.1.9 2 2 2h16c1.1 0 2-.9 2-2V4c0-1.1-.9-2-2-2zM8 20H4v-4h4v4zm0-6H4v-4h4v4zm0-6H4V4h4v4zm6 12h-4v-4h4v4zm0-6h-4v-4h4v4zm0-6h-4V4h4v4zm6 12h-4v-4h4v4zm0-6h-4v-4h4v4zm0-6h-4V4h4v4z\"/>";

        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "rp-noprint");
        // The captured span is what the order script reads, so both buttons must stay inside it.
        builder.AddElementReferenceCapture(2, value => _el = value);

        builder.OpenComponent<MudButton>(3);
        builder.AddComponentParameter(4, "Size", Size.Small);
        builder.AddComponentParameter(5, "Variant", Variant.Outlined);
        builder.AddComponentParameter(6, "Color", Color.Primary);
        // The text button shows from small screens up and the icon button only below that, so
        // exactly one is visible at a time.
        builder.AddComponentParameter(7, "Class", "excel-report-button d-none d-sm-inline-flex");
        builder.AddComponentParameter(8, "StartIcon", icon);
        builder.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportAsync));
        builder.AddComponentParameter(10, "Disabled", Disabled || _busy);
        builder.AddComponentParameter(11, "ChildContent", (RenderFragment)(content => content.AddContent(12, "Excel")));
        builder.CloseComponent();

        builder.AddMarkupContent(13, " ");

        builder.OpenComponent<MudIconButton>(14);
        builder.AddComponentParameter(15, "Size", Size.Small);
        builder.AddComponentParameter(16, "Variant", Variant.Outlined);
        builder.AddComponentParameter(17, "Color", Color.Primary);
        builder.AddComponentParameter(18, "Class", "excel-report-icon d-sm-none");
        builder.AddComponentParameter(19, "Icon", icon);
        builder.AddComponentParameter(20, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportAsync));
        builder.AddComponentParameter(21, "Disabled", Disabled || _busy);
        builder.AddComponentParameter(22, "title", "Excel");
        builder.AddComponentParameter(23, "aria-label", "Excel");
        builder.CloseComponent();

        builder.CloseElement();
    }

    public async ValueTask DisposeAsync()
    {
        try
        {
            if (_module is not null) await _module.DisposeAsync();
            if (_download is not null) await _download.DisposeAsync();
        }
        catch (JSDisconnectedException) { }
    }
}
