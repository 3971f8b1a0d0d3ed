/*
 * A Blazor page, built by hand in BuildRenderTree, that lists the SnapScan payments recorded on
 * the POS and lets an operator run two SnapScan queries and read the raw text that comes back. On
 * start it sends the user to site selection when no site is chosen. Otherwise it checks for a
 * bearer token and either shows a sign-in prompt or loads the received list. LoadReceived and Run
 * share one pattern: set a flag, re-render, await the API, store a result or an error, then clear
 * the flag in finally and re-render. The render tree decides what to show from these private
 * fields, so each change to them needs a StateHasChanged call before the user sees it.
 */
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;

namespace JalsaLix.Waiter.Shared.Pages.Reports
{
    /// <summary>
    /// Back office → SnapScan — diagnostics. Lists the SnapScan payments recorded on the POS and runs
    /// simple SnapScan queries (get all payments / get a single payment), showing the raw response text
    /// so an operator can see what SnapScan says.
    /// </summary>
    [Route("/backoffice/snapscan-diagnostics")]
    [Layout(typeof(Layout.LoginLayout))]
    public class SnapScanDiagnostics: ComponentBase
    {
        [Inject] private AppCrumbs Crumbs { get; set; } = default!;
        [Inject] private NavigationManager Nav { get; set; } = default!;
        [Inject] private JalsaLixApi Api { get; set; } = default!;

        /// <summary>
        /// Set only in OnInitializedAsync, so signing in elsewhere does not flip it while this
        /// component instance lives.
        /// </summary>
        private bool _needsLogin;
        /// <summary>
        /// Holds the action name of the query in flight. Both query buttons are disabled while it
        /// is non-null, so the UI starts at most one Run at a time. The Get All label compares it
        /// with "get_all".
        /// </summary>
        private string? _busy;          // "get_all" | "get_one" | null
        /// <summary>
        /// Starts empty so the render's Count check works before any load. It is replaced as a
        /// whole on success and left unchanged on failure.
        /// </summary>
        private List<OutPayment_Api> _received = new();
        private bool _receivedLoading;
        private string? _receivedError;
        /// <summary>
        /// Bound to the Payment ID text field and passed as the id for "get_one". It can be an
        /// empty string.
        /// </summary>
        private string _paymentId = "";
        /// <summary>
        /// Raw query output for each panel. Null or empty makes OutputBlock render nothing.
        /// </summary>
        private string? _allText;
        private string? _oneText;

        protected override async Task OnInitializedAsync()
        {
            // Returns before the login check, so no API call is made until a site is selected.
            if (!Api.IsSiteSelected)
            {
                Nav.NavigateTo("sites");
                return;
            }

            // A null or empty token counts as signed out. In that case the load is skipped and the
            // render shows the sign-in prompt.
            _needsLogin = string.IsNullOrEmpty(Api.BearerToken);
            if (!_needsLogin) await LoadReceived();
        }

        /// <summary>Load the most recent SnapScan payments actually recorded on the POS.</summary>
        private async Task LoadReceived()
        {
            // The flag is raised, the old error cleared and a render forced before the await. This
            // makes the progress bar replace any earlier error or table right away.
            _receivedLoading = true;
            _receivedError = null;
            StateHasChanged();
            try
            {
                // Asks for up to 100 payments, newest first, which matches the caption shown above
                // the table.
                var res = await Api.GetSnapScanReceivedAsync(new OutPaymentListRequest_Api
                {
                    PageSize = 100,
                    SortDesc = true,
                });
                // Success needs both the flag and a non-null item list. A successful call with a
                // null Value falls to the error branch, which uses the fixed message when
                // res.Error is null.
                if (res.Success && res.Value?.Items is not null)
                    _received = res.Value.Items;
                else
                    _receivedError = res.Error ?? "Couldn't load received payments.";
            }
            finally
            {
                // Runs even if the call throws, so the progress bar goes away and Refresh is
                // enabled again. The exception itself still propagates.
                _receivedLoading = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Generic runner for the SnapScan query buttons. The action string goes straight to
        /// SnapScanActionAsync, and setResult lets each panel store the text in its own field. For
        /// example, Get All calls Run("get_all", null, t =&gt; _allText = t).
        /// </summary>
        private async Task Run(string action, string? id, Action<string?> setResult)
        {
            _busy = action;
            StateHasChanged();
            try
            {
                var res = await Api.SnapScanActionAsync(action, id);
                // The response text is used only when the call succeeded, IsError is false and
                // Item is non-null. A null result_text becomes "", which OutputBlock hides. Any
                // other outcome shows Value.Message, then Error, then a fixed text, in the same
                // output block a success would use.
                if (res.Success && res.Value is { IsError: false } && res.Value.Item is not null)
                    setResult(res.Value.Item.result_text ?? "");
                else
                    setResult(res.Value?.Message ?? res.Error ?? "Couldn't reach SnapScan.");
            }
            finally
            {
                // Cleared in finally so both buttons are enabled again even when the API call
                // throws.
                _busy = null;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Formats a payment's creation timestamp for the table through VenueTime.Fmt with the "g"
        /// pattern. The nullable result goes straight into the cell.
        /// </summary>
        private static string? FmtUnix(ulong? timestamp) =>
            VenueTime.Fmt(timestamp, "g");

        /// <summary>
        /// Returns a fragment that renders nothing for null or empty text. AddMarkupContent inserts
        /// its string as raw markup, so the response is HTML-encoded first. Without that, any tags
        /// in the response would become live elements instead of visible text. The pre block keeps
        /// line breaks, wraps long lines and scrolls past 55vh.
        /// </summary>
        private RenderFragment OutputBlock(string? text) => b =>
        {
            if (string.IsNullOrEmpty(text)) return;
            b.OpenComponent<MudPaper>(0);
            b.AddAttribute(1, nameof(MudPaper.Class), "pa-3 mt-3");
            b.AddAttribute(2, nameof(MudPaper.Elevation), 1);
            b.AddAttribute(3, nameof(MudPaper.ChildContent),
                (RenderFragment)(bb => bb.AddMarkupContent(0,
                    $"<pre style=\"white-space:pre-wrap; word-break:break-word; font-size:.8rem; margin:0; max-height:55vh; overflow:auto;\">{WebUtility.HtmlEncode(text)}</pre>")));
            b.CloseComponent();
        };

        /// <summary>
        /// Sequence numbers are literal and fixed so Blazor can diff frames between renders. Each
        /// nested RenderFragment lambda gets its own builder, which is why numbering restarts at 0
        /// inside them. The two login branches use separate ranges, 15–25 and 26–34.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, nameof(PageTitle.ChildContent),
                (RenderFragment)(t => t.AddContent(0, "SnapScan — Diagnostics")));
            builder.CloseComponent();

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "style", "max-width:900px; margin:0 auto; padding:16px;");

            builder.OpenComponent<AppBreadcrumbs>(4);
            // Breadcrumb items come from AppCrumbs.StoreSettingsGroup with this page's title as
            // the last entry.
            builder.AddAttribute(5, "Items", Crumbs.StoreSettingsGroup("SnapScan — Diagnostics"));
            builder.CloseComponent();

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "d-flex align-center mb-3");
            builder.AddAttribute(8, "style", "gap:8px;");
            builder.OpenComponent<BackButton>(9);
            builder.AddAttribute(10, "IconOnly", true);
            builder.CloseComponent();
            builder.OpenComponent<MudText>(11);
            builder.AddAttribute(12, nameof(MudText.Typo), Typo.h6);
            builder.AddAttribute(13, nameof(MudText.Class), "flex-grow-1");
            builder.AddAttribute(14, nameof(MudText.ChildContent),
                (RenderFragment)(t => t.AddContent(0, "SnapScan — Diagnostics")));
            builder.CloseComponent();
            builder.CloseElement();

            // The signed-out branch shows only an alert and a sign-in button. None of the panels
            // are built, so no query can be started without a token.
            if (_needsLogin)
            {
                builder.OpenComponent<MudAlert>(15);
                builder.AddAttribute(16, nameof(MudAlert.Severity), Severity.Info);
                builder.AddAttribute(17, nameof(MudAlert.Variant), Variant.Outlined);
                builder.AddAttribute(18, nameof(MudAlert.Class), "mb-3");
                builder.AddAttribute(19, nameof(MudAlert.ChildContent),
                    (RenderFragment)(t => t.AddContent(0, "Sign in to load this page.")));
                builder.CloseComponent();

                builder.OpenComponent<MudButton>(20);
                builder.AddAttribute(21, nameof(MudButton.Variant), Variant.Filled);
                builder.AddAttribute(22, nameof(MudButton.Color), Color.Primary);
                builder.AddAttribute(23, nameof(MudButton.StartIcon),
                    "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M11,7L9.6,8.4l2.6,2.6H2v2h10.2l-2.6,2.6L11,17l5-5L11,7z M20,19h-8v2h8c1.1,0,2-0.9,2-2V5c0-1.1-0.9-2-2-2h-8v2h8V19z\"/></g>");
                // Builds the login URL with returnUrl set to the current path relative to the base
                // URI, escaped so its slashes and any query stay inside a single parameter. For
                // example, on backoffice/snapscan-diagnostics the result is
                // login?returnUrl=backoffice%2Fsnapscan-diagnostics.
                builder.AddAttribute(24, nameof(MudButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this,
                    () => Nav.NavigateTo("login?returnUrl=" + Uri.EscapeDataString(Nav.ToBaseRelativePath(Nav.Uri)))));
                builder.AddAttribute(25, nameof(MudButton.ChildContent),
                    (RenderFragment)(t => t.AddContent(0, "Sign in")));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<MudAlert>(26);
                builder.AddAttribute(27, nameof(MudAlert.Severity), Severity.Info);
                builder.AddAttribute(28, nameof(MudAlert.Variant), Variant.Outlined);
                builder.AddAttribute(29, nameof(MudAlert.Dense), true);
                builder.AddAttribute(30, nameof(MudAlert.Class), "mb-3");
                // Points the operator to the SnapScan Payments page for reconciling payments
                // against orders. This page only shows the raw data.
                builder.AddAttribute(31, nameof(MudAlert.ChildContent), (RenderFragment)(a =>
                {
                    a.AddContent(0, "To see whether each payment is really on its order — and to find payments no order will ever book — use ");
                    a.OpenComponent<MudLink>(1);
                    a.AddAttribute(2, nameof(MudLink.Href), "backoffice/snapscan-payments");
                    a.AddAttribute(3, nameof(MudLink.Typo), Typo.inherit);
                    a.AddAttribute(4, nameof(MudLink.ChildContent),
                        (RenderFragment)(t => t.AddContent(0, "SnapScan Payments")));
                    a.CloseComponent();
                    a.AddContent(5, ".");
                }));
                builder.CloseComponent();

                // MultiExpansion lets each panel open and close on its own. Only the Received
                // Payments panel starts expanded.
                builder.OpenComponent<MudExpansionPanels>(32);
                builder.AddAttribute(33, nameof(MudExpansionPanels.MultiExpansion), true);
                builder.AddAttribute(34, nameof(MudExpansionPanels.ChildContent), (RenderFragment)(panels =>
                {
                    panels.OpenComponent<MudExpansionPanel>(0);
                    panels.AddAttribute(1, nameof(MudExpansionPanel.Text), "Received Payments");
                    panels.AddAttribute(2, nameof(MudExpansionPanel.Expanded), true);
                    panels.AddAttribute(3, nameof(MudExpansionPanel.ChildContent), (RenderFragment)(p =>
                    {
                        p.OpenElement(0, "div");
                        p.AddAttribute(1, "class", "d-flex align-center mb-2");
                        p.AddAttribute(2, "style", "gap:8px;");
                        p.OpenComponent<MudButton>(3);
                        p.AddAttribute(4, nameof(MudButton.Variant), Variant.Outlined);
                        p.AddAttribute(5, nameof(MudButton.Color), Color.Primary);
                        p.AddAttribute(6, nameof(MudButton.StartIcon),
                            "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17.65 6.35C16.2 4.9 14.21 4 12 4c-4.42 0-7.99 3.58-7.99 8s3.57 8 7.99 8c3.73 0 6.84-2.55 7.73-6h-2.08c-.82 2.33-3.04 4-5.65 4-3.310-6-2.69-6-6s2.69-6 6-6c1.66 0 3.14.69 4.22 1.78L13 11h7V4l-2.35 2.35z\"/>".Replace("3.310-6", "3.31 0-6"));
                        // Refresh reuses LoadReceived. Disabling it while _receivedLoading is true
                        // stops clicks from starting overlapping loads.
                        p.AddAttribute(7, nameof(MudButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, LoadReceived));
                        p.AddAttribute(8, nameof(MudButton.Disabled), _receivedLoading);
                        p.AddAttribute(9, nameof(MudButton.ChildContent),
                            (RenderFragment)(t => t.AddContent(0, "Refresh")));
                        p.CloseComponent();
                        p.OpenComponent<MudText>(10);
                        p.AddAttribute(11, nameof(MudText.Typo), Typo.caption);
                        p.AddAttribute(12, nameof(MudText.Style), "opacity:.6;");
                        p.AddAttribute(13, nameof(MudText.ChildContent),
                            (RenderFragment)(t => t.AddContent(0, "Most recent 100 SnapScan payments recorded on the POS.")));
                        p.CloseComponent();
                        p.CloseElement();

                        // Checks run in this order: loading, error, empty, table. Old rows are
                        // hidden while a reload runs, and an error hides the table even though
                        // _received still holds the last good list.
                        if (_receivedLoading)
                        {
                            p.OpenComponent<MudProgressLinear>(14);
                            p.AddAttribute(15, nameof(MudProgressLinear.Indeterminate), true);
                            p.CloseComponent();
                        }
                        else if (_receivedError != null)
                        {
                            p.OpenComponent<ApiErrorAlert>(16);
                            p.AddAttribute(17, "Error", _receivedError);
                            p.CloseComponent();
                        }
                        else if (_received.Count == 0)
                        {
                            p.OpenComponent<MudText>(18);
                            p.AddAttribute(19, nameof(MudText.Typo), Typo.body2);
                            p.AddAttribute(20, nameof(MudText.Style), "opacity:.7;");
                            p.AddAttribute(21, nameof(MudText.ChildContent),
                                (RenderFragment)(t => t.AddContent(0, "No SnapScan payments recorded.")));
                            p.CloseComponent();
                        }
                        else
                        {
                            p.OpenElement(22, "div");
                            p.AddAttribute(23, "style", "overflow-x:auto;");
                            p.OpenComponent<MudSimpleTable>(24);
                            p.AddAttribute(25, nameof(MudSimpleTable.Dense), true);
                            p.AddAttribute(26, nameof(MudSimpleTable.Bordered), true);
                            p.AddAttribute(27, nameof(MudSimpleTable.Hover), true);
                            p.AddAttribute(28, nameof(MudSimpleTable.Style), "min-width:520px;");
                            p.AddAttribute(29, nameof(MudSimpleTable.ChildContent), (RenderFragment)(t =>
                            {
                                // The header is static markup with four columns. Each payment
                                // below produces one row with exactly these four cells.
                                t.AddMarkupContent(0, "<thead><tr><th>Created</th><th>Type</th><th>Status</th><th>Message</th></tr></thead>");
                                t.OpenElement(1, "tbody");
                                // Sequence numbers repeat for every row because they mark
                                // positions in code, not items.
                                foreach (var payment in _received)
                                {
                                    t.OpenElement(2, "tr");
                                    t.OpenElement(3, "td");
                                    t.AddAttribute(4, "style", "white-space:nowrap;");
                                    t.AddContent(5, FmtUnix(payment.out_created));
                                    t.CloseElement();
                                    t.OpenElement(6, "td");
                                    t.AddContent(7, payment.out_type_name);
                                    t.CloseElement();
                                    t.OpenElement(8, "td");
                                    t.AddContent(9, payment.out_status_name);
                                    t.CloseElement();
                                    t.OpenElement(10, "td");
                                    t.AddContent(11, payment.out_msgname);
                                    t.CloseElement();
                                    t.CloseElement();
                                }
                                t.CloseElement();
                            }));
                            p.CloseComponent();
                            p.CloseElement();
                        }
                    }));
                    panels.CloseComponent();

                    panels.OpenComponent<MudExpansionPanel>(4);
                    panels.AddAttribute(5, nameof(MudExpansionPanel.Text), "Get All Payments");
                    panels.AddAttribute(6, nameof(MudExpansionPanel.ChildContent), (RenderFragment)(p =>
                    {
                        p.OpenComponent<MudButton>(0);
                        p.AddAttribute(1, nameof(MudButton.Variant), Variant.Filled);
                        p.AddAttribute(2, nameof(MudButton.Color), Color.Primary);
                        p.AddAttribute(3, nameof(MudButton.StartIcon),
                            "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><path d=\"M21.5,14.98c-0.02,0-0.03,0-0.05,0.01C21.2,13.3,19.76,12,18,12c-1.4,0-2.6,0.83-3.16,2.02C13.26,14.1,12,15.4,12,17 c0,1.66,1.34,3,3,3l6.5-0.02c1.38,0,2.5-1.12,2.5-2.5S22.88,14.98,21.5,14.98z M10,4.26v2.09C7.67,7.18,6,9.39,6,12 c0,1.77,0.78,3.34,2,4.44V14h2v6H4v-2h2.73C5.06,16.54,4,14.4,4,12C4,8.27,6.55,5.15,10,4.26z M20,6h-2.73 c1.43,1.26,2.41,3.01,2.66,5l-2.02,0C17.68,9.64,16.98,8.45,16,7.56V10h-2V4h6V6z\"/></g></g>");
                        p.AddAttribute(4, nameof(MudButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this,
                            () => Run("get_all", null, t => _allText = t)));
                        // Disabled while either query runs, so get_one cannot start during get_all
                        // or the other way round.
                        p.AddAttribute(5, nameof(MudButton.Disabled), _busy != null);
                        p.AddAttribute(6, nameof(MudButton.ChildContent),
                            (RenderFragment)(t => t.AddContent(0, _busy == "get_all" ? "Fetching…" : "Get All Payments")));
                        p.CloseComponent();
                        // The output renders below the button and stays until the next Get All run
                        // replaces it.
                        p.AddContent(7, OutputBlock(_allText));
                    }));
                    panels.CloseComponent();

                    panels.OpenComponent<MudExpansionPanel>(7);
                    panels.AddAttribute(8, nameof(MudExpansionPanel.Text), "Get Payment");
                    panels.AddAttribute(9, nameof(MudExpansionPanel.ChildContent), (RenderFragment)(p =>
                    {
                        p.OpenComponent<MudTextField<string>>(0);
                        p.AddAttribute(1, nameof(MudTextField<string>.Label), "Payment ID");
                        p.AddAttribute(2, nameof(MudTextField<string>.Margin), Margin.Dense);
                        p.AddAttribute(3, nameof(MudTextField<string>.Class), "mb-2");
                        p.AddAttribute(4, nameof(MudTextField<string>.Style), "max-width:360px;");
                        p.AddAttribute(5, nameof(MudTextField<string>.Value), _paymentId);
                        // ValueChanged writes each edit back to _paymentId. The Get Payment click
                        // reads the field at click time, so it sends the latest value.
                        p.AddAttribute(6, nameof(MudTextField<string>.ValueChanged),
                            EventCallback.Factory.Create<string>(this, v => _paymentId = v));
                        p.CloseComponent();
                        p.OpenComponent<MudButton>(7);
                        p.AddAttribute(8, nameof(MudButton.Variant), Variant.Outlined);
                        p.AddAttribute(9, nameof(MudButton.Color), Color.Primary);
                        p.AddAttribute(10, nameof(MudButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this,
                            () => Run("get_one", _paymentId, t => _oneText = t)));
                        p.AddAttribute(11, nameof(MudButton.Disabled), _busy != null);
                        p.AddAttribute(12, nameof(MudButton.ChildContent),
                            (RenderFragment)(t => t.AddContent(0, "Get Payment")));
                        p.CloseComponent();
                        // Shows the single-payment output, or nothing while _oneText is null or
                        // empty.
                        p.AddContent(13, OutputBlock(_oneText));
                    }));
                    panels.CloseComponent();
                }));
                builder.CloseComponent();
            }

            // Closes the outer centred container opened at the top, which wraps both the
            // signed-out and signed-in branches.
            builder.CloseElement();
        }
    }
}
