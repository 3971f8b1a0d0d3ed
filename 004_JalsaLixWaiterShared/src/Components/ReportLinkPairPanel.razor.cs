/*
 * Renders a panel with a link and a password, each in a read-only field with its own copy button,
 * then an optional expiry caption and an info alert. BuildRenderTree builds the markup by hand and
 * hands each field-and-button row to BuildCopyRow, passing in the value and the copy handler for
 * that row. Both copy handlers go through CopyAsync, which writes the text to the browser
 * clipboard through JS interop and reports the outcome in a snackbar. The component keeps no state
 * of its own beyond its parameters and injected services.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components
{
    public class ReportLinkPairPanel : ComponentBase
    {
        /// <summary>
        /// SVG path markup passed unchanged to each copy button as its start icon.
        /// </summary>
        private const string CopyIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M16 1H4c-1.1 0-2 .9-2 2v14h2V3h12V1zm3 4H8c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h11c1.1 0 2-.9 2-2V7c0-1.1-.9-2-2-2zm0 16H8V7h11v14z\"/>";

        [Parameter, EditorRequired] public string Link { get; set; } = "";
        [Parameter, EditorRequired] public string Password { get; set; } = "";
        /// <summary>
        /// When this is null, the expiry caption is left out and only the two rows and the alert
        /// are rendered.
        /// </summary>
        [Parameter] public DateTimeOffset? ExpiresUtc { get; set; }

        [Inject] private ISnackbar Snackbar { get; set; } = default!;
        [Inject] private IJSRuntime JS { get; set; } = default!;

        private Task CopyLinkAsync() => CopyAsync(Link, "Link copied.", "Copy isn't available here — select the link and copy it.");
        private Task CopyPasswordAsync() => CopyAsync(Password, "Password copied.", "Copy isn't available here — select the password and copy it.");

        /// <summary>
        /// Any exception from the interop call is caught and shown as a warning that tells the user
        /// to select and copy the text by hand, so a failed copy never escapes the click handler.
        /// </summary>
        private async Task CopyAsync(string text, string done, string unavailable)
        {
            try
            {
                await JS.InvokeVoidAsync("navigator.clipboard.writeText", text);
                // The success message is added only after the clipboard call has completed without
                // throwing.
                Snackbar.Add(done, Severity.Success);
            }
            catch
            {
                Snackbar.Add(unavailable, Severity.Warning);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "report-link-pair");

            // Each region gives its BuildCopyRow call a separate sequence-number scope, so the
            // numbers reused inside BuildCopyRow don't clash between the two rows or with the
            // numbers in this method.
            builder.OpenRegion(2);
            BuildCopyRow(builder, "mt-3", Link, "Link", "report-link-pair-link", "report-link-copy-link", CopyLinkAsync);
            builder.CloseRegion();

            builder.OpenRegion(3);
            BuildCopyRow(builder, "mt-2", Password, "Password", "report-link-pair-password", "report-link-copy-password", CopyPasswordAsync);
            builder.CloseRegion();

            if (ExpiresUtc is DateTimeOffset expires)
            {
                builder.OpenComponent<MudText>(4);
                builder.AddComponentParameter(5, "Typo", Typo.caption);
                builder.AddComponentParameter(6, "Style", "opacity:0.8;");
                builder.AddComponentParameter(7, "Class", "d-block mt-1");
                builder.AddComponentParameter(8, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddContent(0, "Expires ");
                    // The date is converted to the local time zone of the process doing the
                    // rendering and shown as a culture-specific short date, with no time of day.
                    content.AddContent(1, expires.ToLocalTime().ToString("d"));
                    content.AddContent(2, ". Anyone with the link and the password can open it until then; every opening is logged.");
                }));
                builder.CloseComponent();
            }

            // The alert is rendered whether or not an expiry is set.
            builder.OpenComponent<MudAlert>(9);
            builder.AddComponentParameter(10, "Severity", Severity.Info);
            builder.AddComponentParameter(11, "Variant", Variant.Outlined);
            builder.AddComponentParameter(12, "Dense", true);
            builder.AddComponentParameter(13, "Class", "mt-2 report-link-shown-once");
            builder.AddComponentParameter(14, "ChildContent", (RenderFragment)(content =>
                content.AddContent(0, "The password is shown only now. Lost it? Use New link + password in Shared reports — the old link stops working.")));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// The margin class is appended to the row's flex classes, while fieldClass and buttonClass
        /// give each row's field and button their own CSS class.
        /// </summary>
        private void BuildCopyRow(RenderTreeBuilder builder, string margin, string value, string label, string fieldClass, string buttonClass, Func<Task> onCopy)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex align-center " + margin);
            builder.AddAttribute(2, "style", "gap:8px;");

            builder.OpenComponent<MudTextField<string>>(3);
            builder.AddComponentParameter(4, "Value", value);
            builder.AddComponentParameter(5, "ReadOnly", true);
            builder.AddComponentParameter(6, "Variant", Variant.Outlined);
            builder.AddComponentParameter(7, "Label", label);
            builder.AddComponentParameter(8, "Class", "flex-grow-1 " + fieldClass);
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(9);
            builder.AddComponentParameter(10, "Variant", Variant.Outlined);
            builder.AddComponentParameter(11, "Color", Color.Primary);
            builder.AddComponentParameter(12, "StartIcon", CopyIcon);
            builder.AddComponentParameter(13, "Class", buttonClass);
            // The callback is tied to this component, so Blazor re-renders it once onCopy
            // completes; the mouse event arguments are dropped because onCopy takes no parameters.
            builder.AddComponentParameter(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onCopy));
            builder.AddComponentParameter(15, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Copy")));
            builder.CloseComponent();

            builder.CloseElement();
        }
    }
}
