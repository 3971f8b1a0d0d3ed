/*
 * Shows a receipt's invoice inside a MudBlazor dialog by asking the API to generate the report and
 * rendering one of three states: a spinner with live job progress, an error alert with retry, or
 * the report output tabs. LoadAsync runs on initialization and again from the retry button. It
 * resets the four state fields, then fills either _report or _error, and clears _loading in its
 * finally block. BuildRenderTree reads those fields on every render, and the Close action
 * dismisses the cascaded dialog instance.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>MudDialog host that generates and shows the invoice for a receipt,
/// identified by ReceiptId or ReceiptNumber.</summary>
public class InvoiceDialog : ComponentBase
{
    [CascadingParameter]
    private IMudDialogInstance MudDialog { get; set; } = default!;
    [Parameter]
    public Guid ReceiptId { get; set; }
    [Parameter]
    public string? ReceiptNumber { get; set; }

    [Inject]
    private JalsaLixApi Api { get; set; } = default!;

    private bool _loading = true;
    private string? _jobStatus;
    private string? _error;
    private CustomReportResponse? _report;

    protected override Task OnInitializedAsync() => LoadAsync();

    private async Task LoadAsync()
    {
        // Clearing every field first means a retry starts from the spinner instead of the previous
        // error. StateHasChanged then renders that reset before the await begins.
        _loading = true; _error = null; _report = null; _jobStatus = null;
        StateHasChanged();
        try
        {
            // Each progress report stores the latest status text and re-renders, so the caption
            // under the spinner tracks the running job.
            var opts = new ReportJobOptions { OnProgress = p => { _jobStatus = p.Text; StateHasChanged(); } };
            var r = await Api.GetInvoiceReportAsync(ReceiptId, ReceiptNumber, opts);
            // A failed result with no error text falls back to a fixed message, so _error is
            // always set on failure and the alert appears.
            if (r.Success && r.Value != null) _report = r.Value;
            else _error = r.Error ?? "Couldn't generate the invoice.";
        }
        catch (Exception ex) { _error = ex.Message; }
        finally { _loading = false; StateHasChanged(); }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        // The states are checked in the order loading, error, report, and the early returns keep
        // only one visible. If none is set, the content stays empty.
        builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
        {
            if (_loading)
            {
                content.OpenElement(2, "div");
                content.AddAttribute(3, "class", "d-flex flex-column align-center pa-6");
                content.OpenComponent<MudProgressCircular>(4);
                content.AddAttribute(5, "Indeterminate", true);
                content.CloseComponent();
                content.OpenComponent<MudText>(7);
                content.AddAttribute(8, "Class", "mt-2");
                content.AddAttribute(9, "ChildContent", (RenderFragment)(text => text.AddContent(10, "Generating the invoice…")));
                content.CloseComponent();
                // The status caption shows only once the first progress update has arrived.
                if (_jobStatus != null)
                {
                    content.OpenComponent<MudText>(11);
                    content.AddAttribute(12, "Typo", Typo.caption);
                    content.AddAttribute(13, "Style", "opacity:0.7;");
                    content.AddAttribute(14, "ChildContent", (RenderFragment)(text => text.AddContent(15, _jobStatus)));
                    content.CloseComponent();
                }
                content.CloseElement();
                return;
            }
            if (_error != null)
            {
                content.OpenComponent<ApiErrorAlert>(16);
                content.AddAttribute(17, "Error", _error);
                // Retry calls LoadAsync on this same component, repeating the whole
                // reset-and-fetch cycle.
                content.AddAttribute(18, "OnRetry", EventCallback.Factory.Create(this, LoadAsync));
                content.AddAttribute(19, "Context", "the invoice");
                content.CloseComponent();
                return;
            }
            if (_report != null)
            {
                content.OpenComponent<ReportOutputTabs>(20);
                content.AddAttribute(21, "ReceiptText", _report.ReceiptOutput);
                content.AddAttribute(22, "Urls", _report.FullOutputUrl);
                content.CloseComponent();
            }
        }));
        builder.AddAttribute(23, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(24);
            // Closes the dialog without passing back any result.
            actions.AddAttribute(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Close()));
            actions.AddAttribute(26, "ChildContent", (RenderFragment)(text => text.AddContent(27, "Close")));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
