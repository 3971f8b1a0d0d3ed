using System;
using System.Linq;
using System.Threading.Tasks;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components
{
    /// <summary>
    /// Prints a report as it appears on screen. The button hands the report's own element to the
    /// print module (`reportPrint.js`), which composes it with the print sheet and lets the browser
    /// put it on paper or save it as a PDF. The button is hidden until the caller has a report ready
    /// and printing is available.
    /// </summary>
    public class PrintReportButton : ComponentBase, IAsyncDisposable
    {
        // Module + asset paths of the print module and its sheet.
        public const string ModulePath = "./_content/JalsaLix.Waiter.Shared/reportPrint.js";
        public const string SheetPath = "./_content/JalsaLix.Waiter.Shared/reportPrint.css";

        [Inject] private ISnackbar Snackbar { get; set; } = default!;
        [Inject] private IJSRuntime JS { get; set; } = default!;
        [Inject] private ReportPrint Print { get; set; } = default!;

        /// <summary>True once the caller actually has a RETURNED report rendered — nothing to print before that.</summary>
        [Parameter] public bool Ready { get; set; }

        /// <summary>Document title. Falls back to the snapshot's own print title when omitted.</summary>
        [Parameter] public string? Title { get; set; }

        /// <summary>The caller's captured view of the report, used for the fallback title. Optional.</summary>
        [Parameter] public Func<ReportSnapshot>? Snapshot { get; set; }

        [Parameter] public bool Disabled { get; set; }

        /// <summary>A file-safe document title (printed as the tab / saved PDF name).</summary>
        public static string DocumentTitle(string? title)
        {
            // Blank or whitespace-only input yields "Report". Otherwise each reserved character
            // becomes '-', e.g. " Sales: 1/2 " gives "Sales- 1-2".
            string r = string.IsNullOrWhiteSpace(title) ? "Report" : title.Trim();
            const string bad = "/\\:*?\"<>|";
            for (int i = 0; i < bad.Length; i++) r = r.Replace(bad[i], '-');
            return r;
        }

        /// <summary>The snapshot's heading: its title, stores and period, skipping the empty ones.</summary>
        public static string TitleOf(ReportSnapshot s) =>
            string.Join(" – ", new[] { s.Title, s.StoresText, s.Period }.Where(x => !string.IsNullOrWhiteSpace(x)));

        private string PrintTitle()
        {
            // An explicit Title wins; a snapshot's heading is the fallback, then the generic one.
            if (string.IsNullOrWhiteSpace(Title) && Snapshot != null)
            {
                // A throwing Snapshot delegate falls back to the generic title instead of failing
                // the print. An all-empty heading also ends as "Report", via DocumentTitle.
                try { return DocumentTitle(TitleOf(Snapshot())); }
                catch { return DocumentTitle(null); }
            }
            return DocumentTitle(Title);
        }

        private bool _busy;

        private async Task PrintAsync()
        {
            // A click arriving while a print is still in progress is dropped; the flag is also fed
            // to Disabled so the button greys out after the next render.
            if (_busy) return;
            _busy = true;
            try
            {
                // The module is imported on the first click and reused after that; DisposeAsync
                // releases it.
                if (_module == null) _module = await JS.InvokeAsync<IJSObjectReference>("import", ModulePath);
                // The module is told to prepare before BeginAsync, and restore runs in a finally,
                // so the page is put back even when composing throws or BeginAsync declines.
                await _module.InvokeVoidAsync("prepare", _el, Preparing);

                // Null means BeginAsync declined and nothing was composed, so no message is shown;
                // false means the module found nothing to hand over.
                bool? composed = null;
                try
                {
                    if (await Print.BeginAsync())
                    {
                        try
                        {
                            // The title and stamp are computed only after BeginAsync succeeds, so
                            // a declined print never calls the Snapshot delegate.
                            composed = await _module.InvokeAsync<bool>("compose", _el, new { title = PrintTitle(), stamp = Stamp(), css = SheetPath });
                        }
                        finally { await Print.EndAsync(); }
                    }
                }
                finally { await _module.InvokeVoidAsync("restore"); }

                if (composed == true)
                {
                    // Printing opens only after restore has run, so the dialog sees the composed
                    // print frame, not the prepared page.
                    await _module.InvokeVoidAsync("print");
                    return;
                }
                if (composed == false) Snackbar.Add(NothingToPrint, Severity.Info);
            }
            catch (JSDisconnectedException) { /* page went away */ }
            finally { _busy = false; }
        }

        public static string Stamp() => $"Printed {VenueTime.Now:g} · JalsaLix {AppVersionInfo.Label}";

        // Shown when the module finds nothing printable to hand over.
        public const string NothingToPrint = "There's nothing to print here — open the report's Web tab to print it.";
        public const string Preparing = "Preparing the print…";

        // The report element handed to the print module, and the module itself once loaded.
        private ElementReference _el;
        private IJSObjectReference? _module;

        public async ValueTask DisposeAsync()
        {
            // The disconnect is swallowed because the JS side is already gone when the circuit
            // drops.
            try { if (_module != null) await _module.DisposeAsync(); } catch (JSDisconnectedException) { }
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Nothing is rendered, not even the wrapper, until both conditions hold.
            if (Ready && Print.CanPrint)
            {
                __builder.OpenElement(0, "span");
                // The wrapper carries rp-noprint so the button itself stays off the printed page.
                __builder.AddAttribute(1, "class", "rp-noprint");
                __builder.AddElementReferenceCapture(2, (__value) => { _el = __value; });
                __builder.OpenComponent<MudButton>(3);
                __builder.AddComponentParameter(4, "Size", Size.Small);
                __builder.AddComponentParameter(5, "Variant", Variant.Outlined);
                __builder.AddComponentParameter(6, "Color", Color.Primary);
                __builder.AddComponentParameter(7, "Class", "print-report-button");
                __builder.AddComponentParameter(8, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 8H5c-1.66 0-3 1.34-3 3v6h4v4h12v-4h4v-6c0-1.66-1.34-3-3-3zm-3 11H8v-5h8v5zm3-7c-.55 0-1-.45-1-1s.45-1 1-1 1 .45 1 1-.45 1-1 1zm-1-9H6v4h12V3z\"/>");
                __builder.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, PrintAsync));
                __builder.AddComponentParameter(10, "Disabled", Disabled || _busy);
                __builder.AddAttribute(11, "ChildContent", (RenderFragment)((__builder2) => {
                    __builder2.AddMarkupContent(12, "\r\n            Print / PDF\r\n        ");
                }
                ));
                __builder.CloseComponent();
                __builder.CloseElement();
            }
        }
    }
}
