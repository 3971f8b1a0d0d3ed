/*
 * Shows one print job's server-rendered slip text, fetched by JobId, in a read-only dialog with a
 * caption built from the printer name and the creation time. Callers use CanOpen to decide whether
 * to offer the preview and OpenAsync to show it. On initialization LoadAsync calls the API and
 * fills the loading, notice, error and slip fields. BuildRenderTree renders the first of those
 * states that is set, in that order. The error alert's retry runs LoadAsync again.
 */
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components
{
    /// <summary>
    /// Print Log -> the raw slip document, read-only: a monospace pre holding the
    /// server-rendered slip text. The text carries the customer's details, so reading it
    /// needs the personal-data permission.
    /// </summary>
    public class PrintJobPreviewDialog : ComponentBase
    {
        /// <summary>
        /// CanOpen refuses jobs whose doctype equals this value.
        /// </summary>
        private const int SlipLabelDoctype = 12;

        /// <summary>
        /// Cascaded by the hosting MudDialog; the Close button uses it to cancel the dialog.
        /// </summary>
        [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

        [Parameter] public Guid JobId { get; set; }

        [Inject] private JalsaLixApi Api { get; set; } = null!;

        /// <summary>
        /// Starts true so the first render, before OnInitializedAsync finishes, already shows the
        /// spinner.
        /// </summary>
        private bool _loading = true;
        private string? _notice;
        private string? _error;
        private PrintJobTextResponse_Api? _slip;

        protected override Task OnInitializedAsync() => LoadAsync();

        private async Task LoadAsync()
        {
            _loading = true;
            _notice = null;
            _error = null;
            // During a retry this redraws the spinner and clears the old notice or error before
            // the await.
            StateHasChanged();

            var r = await Api.GetPrintJobTextAsync(JobId);
            _loading = false;
            if (!r.Success)
            {
                // Only 403 and 404 get fixed notices; any other status keeps _notice null, since
                // it was cleared above. For example, a 500 leaves _notice null and falls through
                // to a friendly error.
                _notice = r.HttpStatus switch
                {
                    403 => "You need the 'Web App: personal data' permission to read slips - they carry the customer's details.",
                    404 => "This site's POS needs an update before slips can be previewed here.",
                    _ => _notice,
                };
                // A notice and an error are never both set here: a notice suppresses the error
                // text.
                _error = _notice is null ? ApiErrorText.Friendly(r.Error) : null;
                StateHasChanged();
                return;
            }
            // The call succeeded but the body is missing or flagged as an error. A server message
            // becomes an info notice; without one, a generic error is shown with a retry.
            if (r.Value is null || r.Value.IsError)
            {
                var msg = r.Value?.Message;
                if (!string.IsNullOrEmpty(msg)) _notice = msg;
                else _error = "Couldn't load the slip.";
                StateHasChanged();
                return;
            }
            // _slip is set only on a full success and never cleared, so a later failed retry still
            // leaves the last good slip behind the notice or error.
            _slip = r.Value;
            StateHasChanged();
        }

        /// <summary>Label-only jobs and jobs known to carry no text can't be previewed;
        /// the text also needs personal-data read access.</summary>
        public static bool CanOpen(PrintJob_Api job, WaiterSession session)
            => job.has_text != false && job.doctype != SlipLabelDoctype
                && session.CanReadPii;

        public static Task OpenAsync(IDialogService dialogs, PrintJob_Api job)
        {
            // Falls back to doctype_name when the job title is null or blank.
            var title = string.IsNullOrWhiteSpace(job.title) ? job.doctype_name : job.title;
            var parameters = new DialogParameters<PrintJobPreviewDialog>
            {
                { x => x.JobId, job.job_id },
            };
            var options = new DialogOptions
            {
                CloseButton = true,
                MaxWidth = MaxWidth.Large,
                FullWidth = true,
            };
            // Only the job id is passed, so the dialog loads its own text and always reflects the
            // server's current copy.
            return dialogs.ShowAsync<PrintJobPreviewDialog>(title, parameters, options);
        }

        /// <summary>
        /// Skips blank parts. A printer name "Kitchen" with a blank created value gives just
        /// "Kitchen"; if both are blank the caption is an empty string.
        /// </summary>
        private string Caption() => string.Join(" · ",
            new[] { _slip?.printer_name, _slip?.created }
                .Where(s => !string.IsNullOrWhiteSpace(s)));

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed per source position for render-tree diffing. Keep them
            // unique and unchanged when editing branches.
            builder.OpenComponent<MudBlazor.MudDialog>(0);
            builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
            {
                if (_loading)
                {
                    content.OpenElement(2, "div");
                    content.AddAttribute(3, "class", "slip-center");
                    content.OpenComponent<MudProgressCircular>(4);
                    content.AddComponentParameter(5, "Indeterminate", true);
                    content.CloseComponent();
                    content.OpenComponent<MudText>(6);
                    content.AddComponentParameter(7, "Class", "mt-2");
                    content.AddAttribute(8, "ChildContent", (RenderFragment)(text => text.AddContent(9, "Loading slip…")));
                    content.CloseComponent();
                    content.CloseElement();
                    // Each branch returns early, so at most one state renders.
                    return;
                }
                // Notice and error are checked before the slip, so a slip kept from an earlier
                // load stays hidden while either is showing.
                if (_notice != null)
                {
                    content.OpenComponent<MudAlert>(10);
                    content.AddComponentParameter(11, "Severity", Severity.Info);
                    content.AddComponentParameter(12, "Variant", Variant.Outlined);
                    content.AddAttribute(13, "ChildContent", (RenderFragment)(text => text.AddContent(14, _notice)));
                    content.CloseComponent();
                    return;
                }
                if (_error != null)
                {
                    content.OpenComponent<ApiErrorAlert>(15);
                    content.AddComponentParameter(16, "Error", _error);
                    // Retry reruns LoadAsync, which resets the state and shows the spinner again.
                    content.AddComponentParameter(17, "OnRetry", EventCallback.Factory.Create(this, LoadAsync));
                    content.AddComponentParameter(18, "Context", "the slip");
                    content.CloseComponent();
                    return;
                }
                if (_slip != null)
                {
                    content.OpenComponent<MudText>(19);
                    content.AddComponentParameter(20, "Typo", Typo.caption);
                    content.AddComponentParameter(21, "Class", "d-block mb-2");
                    content.AddComponentParameter(22, "Style", "color:var(--mud-palette-text-secondary);");
                    content.AddAttribute(23, "ChildContent", (RenderFragment)(text => text.AddContent(24, Caption())));
                    content.CloseComponent();
                    content.OpenElement(25, "pre");
                    content.AddAttribute(26, "class", "slip-text");
                    // The slip text is added as a text node, so it shows literally rather than as
                    // markup, and the pre keeps its spacing.
                    content.AddContent(27, _slip.text);
                    content.CloseElement();
                }
            }));
            builder.AddAttribute(28, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(29);
                actions.AddComponentParameter(30, "OnClick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Cancel()));
                actions.AddAttribute(31, "ChildContent", (RenderFragment)(text => text.AddContent(32, "Close")));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
