/*
 * Blazor page that sends a raw SQL statement to the currently selected site through the API,
 * either as a dry run or, after a confirmation dialog, as a committed run, and shows the outcome.
 * OnInitialized chooses between redirecting to site selection, asking for sign-in, or loading the
 * site name. BuildRenderTree then picks one of three views from _needsLogin and the session's
 * debug permission. Both run buttons end in RunAsync, which sets the _running and _committing
 * flags, owns the CancellationTokenSource that the Cancel button reads, and replaces _results with
 * at most one entry per run. For SELECT results the rendering calls ParseRows to turn the returned
 * JSON into a column table.
 */
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Layout;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

/// <summary>
/// Routed page shown inside LoginLayout; its markup comes from the hand-written BuildRenderTree
/// below, so every piece of state is a plain field that shows up on the next render.
/// </summary>
[Layout(typeof(LoginLayout))]
[Route("/backoffice/sql-runner")]
public class SqlRunner : ComponentBase
{

    /// <summary>
    /// Services set by dependency injection before OnInitialized runs; default! only quiets
    /// nullable warnings until then.
    /// </summary>
    [Inject] private IDialogService Dialog { get; set; } = default!;
    [Inject] private WaiterSession Session { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private AppCrumbs Crumbs { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private SiteStore Sites { get; set; } = default!;
    [Inject] private JalsaLixApi Api { get; set; } = default!;

    /// <summary>
    /// Stays empty when OnInitialized returns early, so it only carries a name in the signed-in
    /// view.
    /// </summary>
    private string _siteName = "";
    /// <summary>
    /// Copied into the Force flag of each request; the checkbox's ValueChanged is its only writer.
    /// </summary>
    private bool _force;
    /// <summary>
    /// Set once in OnInitialized when there is no bearer token, and switches the render to the
    /// sign-in prompt.
    /// </summary>
    private bool _needsLogin;
    /// <summary>
    /// Bound two-way to the SQL text field; blank or whitespace-only text keeps CanRun false.
    /// </summary>
    private string _sql = "";
    /// <summary>
    /// _running blocks overlapping runs and shows the progress panel; _committing only labels that
    /// panel and is cleared in RunAsync's finally, whereas _lastCommitted outlives the run so the
    /// results header can still name the mode that produced them.
    /// </summary>
    private bool _running;
    private bool _committing;
    private bool _lastCommitted;
    /// <summary>
    /// Replaced by a fresh list at the start of each run, so old outcomes vanish as soon as a new
    /// run begins.
    /// </summary>
    private List<RowResult> _results = new();
    /// <summary>
    /// Exists only while a request is in flight: RunAsync creates it, then disposes and nulls it in
    /// finally, so the Cancel button's _cts?.Cancel() does nothing afterwards.
    /// </summary>
    private CancellationTokenSource? _cts;

    private sealed class RowResult
    {
        /// <summary>
        /// One row of the results table. When Ok is false the API reported a failure, and only Name
        /// and Message (the API's error text) are filled.
        /// </summary>
        public string Name  = "";
        public bool Ok;
        public bool Committed;
        public bool IsSelect;
        public int Affected;
        public int RowCount;
        /// <summary>
        /// RowsJson holds a SELECT's output as a JSON array of objects for ParseRows; Affected
        /// applies to other statements and RowCount to SELECTs.
        /// </summary>
        public string? RowsJson;
        public string? Message;
    }

    /// <summary>
    /// True only when no run is in flight and the SQL box has non-whitespace text; both buttons are
    /// disabled from it and both run paths check it again.
    /// </summary>
    private bool CanRun => !_running && !string.IsNullOrWhiteSpace(_sql);

    protected override void OnInitialized()
    {
        // Without a selected site there is no target, so the page redirects to the site picker
        // before the token is even checked.
        if (!Api.IsSiteSelected)
        {
            Nav.NavigateTo("sites");
            return;
        }
        // With a site but no bearer token the page stays here and renders a sign-in prompt instead
        // of the runner.
        if (string.IsNullOrEmpty(Api.BearerToken))
        {
            _needsLogin = true;
            return;
        }
        // Falls back to an empty name when the store returns no selected entry.
        _siteName = Sites.GetSelected()?.Name ?? "";
    }

    private async Task ConfirmCommitAsync()
    {
        // Mirrors the disabled button, so no commit can be requested while another run is active
        // or while the SQL is empty.
        if (!CanRun) return;
        // Only the commit path asks for confirmation, and the dialog names the target site; Dry
        // run calls RunAsync directly.
        var ok = await Dialog.ShowMessageBoxAsync("Run & commit?",
            (MarkupString)($"This will COMMIT the SQL on <b>{_siteName}</b>. This cannot be undone. Continue?"),
            yesText: "Run & commit", cancelText: "Cancel");
        // Only an explicit true from the message box commits; Cancel or dismissing the dialog
        // leaves everything as it was. RunAsync checks CanRun again, so a run started while the
        // dialog was open is not doubled.
        if (ok == true) await RunAsync(commit: true);
    }

    private async Task RunAsync(bool commit)
    {
        if (!CanRun) return;
        // Flags are set before the first await; _lastCommitted keeps the mode for the results
        // header after _committing is cleared in finally.
        _running = true; _committing = commit; _lastCommitted = commit;
        _results = new();
        _cts = new CancellationTokenSource();
        // Renders at once so the progress panel and the disabled buttons appear before the request
        // is awaited.
        StateHasChanged();
        try
        {
            // Takes the SQL text, the commit choice and the Force checkbox as they stand when the
            // run starts; later edits don't affect this request.
            var req = new SqlRequest_Api { Sql = _sql, Commit = commit, Force = _force };
            // If this call is cancelled or throws, the catches report it through a snackbar and
            // add no result row, so _results can stay empty. The finally block always clears the
            // running flags, disposes the token source and renders again.
            var r = await Api.RunSqlAsync(req, _cts.Token);
            // On success with a value, one Ok row is added whose Message is "select" for a SELECT
            // and otherwise follows the server's Committed flag, e.g. Committed false for an
            // UPDATE gives "rolled back". Success false or a null Value gives a failed row
            // carrying r.Error.
            if (r.Success && r.Value != null)
            {
                _results.Add(new RowResult {
                    Name = _siteName, Ok = true,
                    Committed = r.Value.Committed,
                    IsSelect = r.Value.IsSelect, Affected = r.Value.AffectedRows,
                    RowCount = r.Value.RowCount, RowsJson = r.Value.RowsJson,
                    Message = r.Value.IsSelect ? "select" : (r.Value.Committed ? "committed" : "rolled back")
                });
            }
            else _results.Add(new RowResult { Name = _siteName, Ok = false, Message = r.Error });
        }
        catch (OperationCanceledException) { Snackbar.Add("Cancelled.", Severity.Info); }
        catch (Exception ex) { Snackbar.Add(ex.Message, Severity.Error); }
        finally { _running = false; _committing = false; _cts?.Dispose(); _cts = null; StateHasChanged(); }
    }

    /// <summary>Parse a SELECT's JSON into its column names and per-row cell maps.</summary>
    private (List<string> Columns, List<Dictionary<string, string>> Rows) ParseRows(string? json)
    {
        var cols = new List<string>();
        var rows = new List<Dictionary<string, string>>();
        // Null, empty or whitespace input yields two empty lists, which the SELECT panel renders
        // as "No rows.".
        if (string.IsNullOrWhiteSpace(json)) return (cols, rows);
        try
        {
            // Parse reads the whole document up front, so malformed JSON throws here and the bare
            // catch returns the still-empty lists; using releases the document after every value
            // has been copied into strings.
            using var doc = System.Text.Json.JsonDocument.Parse(json);
            // Any root other than an array, such as a single object, counts as no data.
            if (doc.RootElement.ValueKind != System.Text.Json.JsonValueKind.Array) return (cols, rows);
            foreach (var row in doc.RootElement.EnumerateArray())
            {
                // Array elements that are not objects are skipped and never become rows.
                if (row.ValueKind != System.Text.Json.JsonValueKind.Object) continue;
                var dict = new Dictionary<string, string>();
                foreach (var p in row.EnumerateObject())
                {
                    // Columns are the union of property names in first-seen order, so rows of
                    // different shapes share one header. Example:
                    // [{"a":1,"b":null},{"b":"x","c":2}] gives columns a, b, c and rows {a:"1",
                    // b:""} and {b:"x", c:"2"}.
                    if (!cols.Contains(p.Name)) cols.Add(p.Name);
                    // JSON null becomes an empty cell; other values use JsonElement.ToString,
                    // giving a string's text or a number's raw text. A repeated property name in
                    // one object overwrites the earlier value through the indexer instead of
                    // throwing.
                    dict[p.Name] = p.Value.ValueKind == System.Text.Json.JsonValueKind.Null ? "" : p.Value.ToString();
                }
                rows.Add(dict);
            }
        }
        catch { }
        return (cols, rows);
    }

    /// <summary>
    /// Always emits the title, breadcrumbs and header, then exactly one of the sign-in prompt, the
    /// permission warning, or the runner with its optional progress and results panels. Sequence
    /// numbers are fixed literals per call site, as Blazor's diffing expects, and loops reuse the
    /// same numbers on each pass.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(b => b.AddContent(2, "SQL Runner")));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "style", "max-width:1000px; margin:0 auto; padding:16px;");

        builder.OpenComponent<AppBreadcrumbs>(5);
        builder.AddComponentParameter(6, "Items", Crumbs.SqlRunner());
        builder.CloseComponent();

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "d-flex align-center mb-3");
        builder.AddAttribute(9, "style", "gap:8px;");
        builder.OpenComponent<BackButton>(10);
        builder.AddComponentParameter(11, "IconOnly", true);
        builder.CloseComponent();
        builder.OpenComponent<MudText>(12);
        builder.AddComponentParameter(13, "Typo", Typo.h6);
        builder.AddComponentParameter(14, "Class", "flex-grow-1");
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(b => b.AddContent(16, "SQL Runner")));
        builder.CloseComponent();
        builder.CloseElement();

        // Branch order matters: a missing token shows the sign-in prompt before the permission
        // flag is even read.
        if (_needsLogin)
        {
            builder.OpenComponent<MudAlert>(17);
            builder.AddComponentParameter(18, "Severity", Severity.Info);
            builder.AddComponentParameter(19, "Variant", Variant.Outlined);
            builder.AddComponentParameter(20, "Class", "mb-3");
            builder.AddAttribute(21, "ChildContent", (RenderFragment)(b => b.AddContent(22, "Sign in to use this page.")));
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(23);
            builder.AddComponentParameter(24, "Variant", Variant.Filled);
            builder.AddComponentParameter(25, "Color", Color.Primary);
            builder.AddComponentParameter(26, "StartIcon", "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M11,7L9.6,8.4l2.6,2.6H2v2h10.2l-2.6,2.6L11,17l5-5L11,7z M20,19h-8v2h8c1.1,0,2-0.9,2-2V5c0-1.1-0.9-2-2-2h-8v2h8V19z\"/></g>");
            // The return URL is the current address relative to the app base, escaped as one query
            // value; at <base>/backoffice/sql-runner it becomes
            // login?returnUrl=backoffice%2Fsql-runner.
            builder.AddComponentParameter(27, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => Nav.NavigateTo("login?returnUrl=" + Uri.EscapeDataString(Nav.ToBaseRelativePath(Nav.Uri)))));
            builder.AddAttribute(28, "ChildContent", (RenderFragment)(b => b.AddContent(29, "Sign in")));
            builder.CloseComponent();
        }
        else if (!Session.CanReadDebug)
        {
            // Signed-in users whose session lacks CanReadDebug see only this warning; the editor
            // and run buttons are not rendered for them.
            builder.OpenComponent<MudAlert>(30);
            builder.AddComponentParameter(31, "Severity", Severity.Warning);
            builder.AddComponentParameter(32, "Variant", Variant.Outlined);
            builder.AddAttribute(33, "ChildContent", (RenderFragment)(b => b.AddContent(34, "The SQL runner is restricted to Support level users.")));
            builder.CloseComponent();
        }
        else
        {
            // Runner view: a warning naming the target site, the editor panel, then the progress
            // and results panels as the state allows.
            builder.OpenComponent<MudAlert>(35);
            builder.AddComponentParameter(36, "Severity", Severity.Warning);
            builder.AddComponentParameter(37, "Variant", Variant.Outlined);
            builder.AddComponentParameter(38, "Dense", true);
            builder.AddComponentParameter(39, "Class", "mb-3");
            builder.AddAttribute(40, "ChildContent", (RenderFragment)(b =>
            {
                b.AddMarkupContent(41, "Break-glass tool — runs raw SQL on ");
                b.OpenElement(42, "b");
                // The site name goes in through AddContent and is rendered as text, while the
                // fixed sentences around it use AddMarkupContent for their bold tags.
                b.AddContent(43, _siteName);
                b.CloseElement();
                b.AddContent(44, " (the current site only). ");
                b.AddMarkupContent(45, "<b>Dry run</b> previews the impact in a rolled-back transaction; ");
                b.AddMarkupContent(46, "<b>Run &amp; commit</b> persists it. For routine setting changes prefer the Directory settings push.");
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudPaper>(47);
            builder.AddComponentParameter(48, "Class", "pa-4 mb-3");
            builder.AddComponentParameter(49, "Elevation", 1);
            builder.AddAttribute(50, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenComponent<MudTextField<string>>(51);
                b.AddComponentParameter(52, "Label", "SQL");
                b.AddComponentParameter(53, "Variant", Variant.Outlined);
                b.AddComponentParameter(54, "Lines", 6);
                b.AddComponentParameter(55, "Placeholder", "UPDATE appsetts SET valuebool = 1 WHERE name = '...'");
                b.AddComponentParameter(56, "Class", "mb-2");
                b.AddComponentParameter(57, "Style", "font-family:monospace;");
                // Binding done by hand: Value shows _sql and ValueChanged writes it back; the
                // callback is created with this as receiver, so the component renders again and
                // CanRun is re-evaluated for both buttons.
                b.AddComponentParameter(58, "Value", _sql);
                b.AddComponentParameter(59, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _sql = v));
                b.CloseComponent();

                b.OpenElement(60, "div");
                b.AddAttribute(61, "class", "d-flex align-center flex-wrap");
                b.AddAttribute(62, "style", "gap:12px;");

                b.OpenComponent<MudCheckBox<bool>>(63);
                b.AddComponentParameter(64, "Color", Color.Error);
                b.AddComponentParameter(65, "Dense", true);
                b.AddComponentParameter(66, "Label", "Force (bypass DROP/TRUNCATE/ALTER + missing-WHERE guardrails)");
                b.AddComponentParameter(67, "Value", _force);
                // A change takes effect on the next run only, since RunAsync reads _force when it
                // builds the request.
                b.AddComponentParameter(68, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => _force = v));
                b.CloseComponent();

                b.OpenComponent<MudSpacer>(69);
                b.CloseComponent();

                b.OpenComponent<MudButton>(70);
                b.AddComponentParameter(71, "Variant", Variant.Outlined);
                b.AddComponentParameter(72, "Color", Color.Primary);
                b.AddComponentParameter(73, "StartIcon", "<g><rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M19,3H5C3.89,3,3,3.9,3,5v14c0,1.1,0.89,2,2,2h14c1.1,0,2-0.9,2-2V5C21,3.9,20.11,3,19,3z M19,19H5V7h14V19z M13.5,13 c0,0.83-0.67,1.5-1.5,1.5s-1.5-0.67-1.5-1.5c0-0.83,0.67-1.5,1.5-1.5S13.5,12.17,13.5,13z M12,9c-2.73,0-5.06,1.66-6,4 c0.94,2.34,3.27,4,6,4s5.06-1.66,6-4C17.06,10.66,14.73,9,12,9z M12,15.5c-1.38,0-2.5-1.12-2.5-2.5c0-1.38,1.12-2.5,2.5-2.5 c1.38,0,2.5,1.12,2.5,2.5C14.5,14.38,13.38,15.5,12,15.5z\"/></g>");
                // Dry run skips the confirmation and calls RunAsync with commit false.
                b.AddComponentParameter(74, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RunAsync(false)));
                // Recomputed on every render, so the button is enabled again once RunAsync's
                // finally clears _running.
                b.AddComponentParameter(75, "Disabled", !CanRun);
                b.AddAttribute(76, "ChildContent", (RenderFragment)(c => c.AddContent(77, "Dry run")));
                b.CloseComponent();

                b.OpenComponent<MudButton>(78);
                b.AddComponentParameter(79, "Variant", Variant.Filled);
                b.AddComponentParameter(80, "Color", Color.Error);
                b.AddComponentParameter(81, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M8 5v14l11-7z\"/>");
                // Run & commit goes through ConfirmCommitAsync, so the dialog sits between the
                // click and the request.
                b.AddComponentParameter(82, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmCommitAsync));
                b.AddComponentParameter(83, "Disabled", !CanRun);
                b.AddAttribute(84, "ChildContent", (RenderFragment)(c => c.AddContent(85, "Run & commit")));
                b.CloseComponent();

                b.CloseElement();
            }));
            builder.CloseComponent();

            // Visible between RunAsync's two StateHasChanged calls, i.e. while the request is
            // being awaited.
            if (_running)
            {
                builder.OpenComponent<MudPaper>(86);
                builder.AddComponentParameter(87, "Class", "pa-4 mb-3");
                builder.AddComponentParameter(88, "Elevation", 1);
                builder.AddAttribute(89, "ChildContent", (RenderFragment)(b =>
                {
                    b.OpenElement(90, "div");
                    b.AddAttribute(91, "class", "d-flex align-center");
                    b.AddAttribute(92, "style", "gap:8px;");

                    b.OpenComponent<MudProgressCircular>(93);
                    b.AddComponentParameter(94, "Size", Size.Small);
                    b.AddComponentParameter(95, "Indeterminate", true);
                    b.CloseComponent();

                    b.OpenComponent<MudText>(96);
                    b.AddComponentParameter(97, "Typo", Typo.body2);
                    b.AddComponentParameter(98, "Class", "flex-grow-1");
                    b.AddAttribute(99, "ChildContent", (RenderFragment)(c =>
                    {
                        // _committing picks the verb, so the label matches the mode chosen for
                        // this run.
                        c.AddContent(100, _committing ? "Committing" : "Dry-running");
                        c.AddContent(101, " on ");
                        c.AddContent(102, _siteName);
                        c.AddMarkupContent(103, "…");
                    }));
                    b.CloseComponent();

                    b.OpenComponent<MudButton>(104);
                    b.AddComponentParameter(105, "Size", Size.Small);
                    b.AddComponentParameter(106, "Variant", Variant.Outlined);
                    b.AddComponentParameter(107, "Color", Color.Error);
                    b.AddComponentParameter(108, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.47 2 2 6.47 2 12s4.47 10 10 10 10-4.47 10-10S17.53 2 12 2zm5 13.59L15.59 17 12 13.41 8.41 17 7 15.59 10.59 12 7 8.41 8.41 7 12 10.59 15.59 7 17 8.41 13.41 12 17 15.59z\"/>");
                    // Signals the token passed to RunSqlAsync; if the call observes it, RunAsync
                    // catches the OperationCanceledException and shows "Cancelled.".
                    b.AddComponentParameter(109, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _cts?.Cancel()));
                    b.AddAttribute(110, "ChildContent", (RenderFragment)(c => c.AddContent(111, "Cancel")));
                    b.CloseComponent();

                    b.CloseElement();
                }));
                builder.CloseComponent();
            }

            // Shown only after a run has added a row; a run that ended in an exception leaves this
            // section hidden.
            if (_results.Count > 0)
            {
                builder.OpenComponent<MudPaper>(112);
                builder.AddComponentParameter(113, "Class", "pa-2 mb-3");
                builder.AddComponentParameter(114, "Elevation", 1);
                builder.AddAttribute(115, "ChildContent", (RenderFragment)(b =>
                {
                    b.OpenComponent<MudText>(116);
                    b.AddComponentParameter(117, "Typo", Typo.subtitle2);
                    b.AddComponentParameter(118, "Class", "pa-2");
                    b.AddAttribute(119, "ChildContent", (RenderFragment)(c =>
                    {
                        // Reads _lastCommitted because _committing is already false by the time
                        // results show; with one failed row the line reads e.g. "Committed · 0/1
                        // succeeded".
                        c.AddContent(120, _lastCommitted ? "Committed" : "Dry run (rolled back)");
                        c.AddMarkupContent(121, " · ");
                        c.AddContent(122, _results.Count(r => r.Ok));
                        c.AddContent(123, "/");
                        c.AddContent(124, _results.Count);
                        c.AddMarkupContent(125, " succeeded");
                    }));
                    b.CloseComponent();

                    b.OpenComponent<MudSimpleTable>(126);
                    b.AddComponentParameter(127, "Dense", true);
                    b.AddComponentParameter(128, "Hover", true);
                    b.AddComponentParameter(129, "Striped", true);
                    b.AddAttribute(130, "ChildContent", (RenderFragment)(c =>
                    {
                        // The header never changes, so it is emitted as a single static markup
                        // block.
                        c.AddMarkupContent(131, "<thead><tr><th>Site</th><th>Result</th><th style=\"text-align:right;\">Affected / Rows</th><th>Message</th></tr></thead>");
                        c.OpenElement(132, "tbody");
                        foreach (var r in _results)
                        {
                            c.OpenElement(133, "tr");

                            c.OpenElement(134, "td");
                            c.AddContent(135, r.Name);
                            c.CloseElement();

                            c.OpenElement(136, "td");
                            if (r.Ok)
                            {
                                c.OpenComponent<MudText>(137);
                                c.AddComponentParameter(138, "Typo", Typo.body2);
                                // A successful row reads "committed" only when the server set
                                // Committed; any other successful row, SELECTs included, reads
                                // "dry-run".
                                c.AddComponentParameter(139, "Color", r.Committed ? Color.Success : Color.Info);
                                c.AddAttribute(140, "ChildContent", (RenderFragment)(d => d.AddContent(141, r.Committed ? "committed" : "dry-run")));
                                c.CloseComponent();
                            }
                            else
                            {
                                c.OpenComponent<MudText>(142);
                                c.AddComponentParameter(143, "Typo", Typo.body2);
                                c.AddComponentParameter(144, "Color", Color.Error);
                                c.AddAttribute(145, "ChildContent", (RenderFragment)(d => d.AddContent(146, "failed")));
                                c.CloseComponent();
                            }
                            c.CloseElement();

                            c.OpenElement(147, "td");
                            c.AddAttribute(148, "style", "text-align:right;");
                            // Failed rows show a dash; successful SELECTs show RowCount and other
                            // statements Affected, e.g. an UPDATE touching 3 rows shows "3 rows".
                            c.AddContent(149, r.Ok ? (r.IsSelect ? $"{r.RowCount} rows" : $"{r.Affected} rows") : "—");
                            c.CloseElement();

                            c.OpenElement(150, "td");
                            c.OpenComponent<MudText>(151);
                            c.AddComponentParameter(152, "Typo", Typo.button);
                            c.AddComponentParameter(153, "Style", "opacity:0.8;");
                            // Holds "select", "committed", "rolled back" or the API's error text,
                            // as set in RunAsync.
                            c.AddAttribute(154, "ChildContent", (RenderFragment)(d => d.AddContent(155, r.Message)));
                            c.CloseComponent();
                            c.CloseElement();

                            c.CloseElement();
                        }
                        c.CloseElement();
                    }));
                    b.CloseComponent();
                }));
                builder.CloseComponent();

                // Each successful SELECT with non-empty JSON gets its own expandable panel;
                // ParseRows runs here on every render, not once per run.
                foreach (var r in _results.Where(x => x.Ok && x.IsSelect && !string.IsNullOrEmpty(x.RowsJson)))
                {
                    var parsed = ParseRows(r.RowsJson);
                    builder.OpenComponent<MudExpansionPanels>(156);
                    builder.AddComponentParameter(157, "Elevation", 1);
                    builder.AddComponentParameter(158, "Class", "mb-3");
                    builder.AddAttribute(159, "ChildContent", (RenderFragment)(b =>
                    {
                        b.OpenComponent<MudExpansionPanel>(160);
                        // Singular only for exactly one row: RowCount 1 gives "1 row", while 0 or
                        // 2 give "rows". The count comes from the server, not from the parsed
                        // JSON.
                        b.AddComponentParameter(161, "Text", $"{r.Name} — {r.RowCount} row{(r.RowCount == 1 ? "" : "s")}");
                        b.AddAttribute(162, "ChildContent", (RenderFragment)(c =>
                        {
                            // No columns means the JSON held no object elements (an empty array,
                            // only non-object elements, or unparsable text), so a plain message
                            // replaces the table.
                            if (parsed.Columns.Count == 0)
                            {
                                c.OpenComponent<MudText>(163);
                                c.AddComponentParameter(164, "Typo", Typo.body2);
                                c.AddAttribute(165, "ChildContent", (RenderFragment)(d => d.AddContent(166, "No rows.")));
                                c.CloseComponent();
                                return;
                            }
                            c.OpenElement(167, "div");
                            // The table scrolls inside a box capped at 420px so a wide or long
                            // result doesn't stretch the page.
                            c.AddAttribute(168, "style", "overflow:auto; max-height:420px;");
                            c.OpenComponent<MudSimpleTable>(169);
                            c.AddComponentParameter(170, "Dense", true);
                            c.AddComponentParameter(171, "Striped", true);
                            c.AddComponentParameter(172, "Bordered", true);
                            c.AddAttribute(173, "ChildContent", (RenderFragment)(d =>
                            {
                                d.OpenElement(174, "thead");
                                d.OpenElement(175, "tr");
                                // Header cells follow ParseRows' first-seen column order, which
                                // every body row below also follows.
                                foreach (var col in parsed.Columns)
                                {
                                    d.OpenElement(176, "th");
                                    d.AddContent(177, col);
                                    d.CloseElement();
                                }
                                d.CloseElement();
                                d.CloseElement();

                                d.OpenElement(178, "tbody");
                                foreach (var row in parsed.Rows)
                                {
                                    d.OpenElement(179, "tr");
                                    foreach (var col in parsed.Columns)
                                    {
                                        d.OpenElement(180, "td");
                                        // A row that lacks a column gets an empty cell, keeping
                                        // every row aligned with the header.
                                        d.AddContent(181, row.TryGetValue(col, out var cell) ? cell : "");
                                        d.CloseElement();
                                    }
                                    d.CloseElement();
                                }
                                d.CloseElement();
                            }));
                            c.CloseComponent();
                            c.CloseElement();
                        }));
                        b.CloseComponent();
                    }));
                    builder.CloseComponent();
                }
            }
        }

        // Closes the outer container opened before the breadcrumbs, after whichever branch was
        // rendered.
        builder.CloseElement();
    }
}
