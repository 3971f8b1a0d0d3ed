/*
 * A Blazor page that loads the site's permission list and its security profiles, then lets the
 * user pick a minimum profile for each permission key and saves each change at once.
 * OnInitializedAsync sends the user to site selection if no site is chosen; otherwise LoadAsync
 * fetches both lists concurrently and seeds _sel with each permission's current profile id. The
 * render tree shows exactly one state, checked in this order: a spinner, a sign-in prompt, an
 * access warning, an error with retry, or collapsible sections of rows. Each row's select goes
 * through OnChangedAsync, which updates _sel before the server answers, disables that row while it
 * saves, and rolls the value back on failure.
 */
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

[Layout(typeof(Layout.LoginLayout)), Route("/backoffice/permissions")]
public class Permissions : ComponentBase
{
    [Inject] WaiterSession Session { get; set; } = null!;
    [Inject] ISnackbar Snackbar { get; set; } = null!;
    [Inject] AppCrumbs Crumbs { get; set; } = null!;
    [Inject] NavigationManager Nav { get; set; } = null!;
    [Inject] JalsaLixApi Api { get; set; } = null!;

    /// <summary>
    /// _needsLogin is set only by LoadAsync, when the API holds no bearer token. _loading stays
    /// true from just before the two fetches until their results are applied.
    /// </summary>
    bool _loading, _needsLogin;
    string? _error;
    /// <summary>
    /// Stays null until a permissions fetch succeeds. The rows render only when this is non-null
    /// and no earlier render branch applies.
    /// </summary>
    List<Permission_Api>? _perms;
    /// <summary>
    /// Starts empty, so if the profile fetch fails the selects still render but offer no choices.
    /// That failure sets no error message.
    /// </summary>
    List<SecProfile_Api> _profiles = new();
    // key -> chosen profile (null = no restriction)
    readonly Dictionary<string, Guid?> _sel = new();
    /// <summary>
    /// A key is added before its save call and removed in the finally block. Only that row's select
    /// is disabled, so other rows stay editable meanwhile.
    /// </summary>
    readonly HashSet<string> _busy = new(); // keys currently saving
    /// <summary>
    /// LoadAsync never clears this set, so sections that are open stay open after a retry.
    /// </summary>
    readonly HashSet<string> _expanded = new(); // start collapsed; open only what you need

    protected override async Task OnInitializedAsync()
    {
        // Without a selected site the page leaves for "sites" and never loads any data.
        if (!Api.IsSiteSelected) { Nav.NavigateTo("sites"); return; }
        await LoadAsync();
    }

    /// <summary>
    /// Also used as the retry handler of the error alert, so it can run more than once per page
    /// instance.
    /// </summary>
    async Task LoadAsync()
    {
        // not signed in → message + sign-in prompt
        if (string.IsNullOrEmpty(Api.BearerToken))
        {
            // Clearing _perms keeps the row list hidden, and the render's _needsLogin branch shows
            // the sign-in button.
            _needsLogin = true;
            _perms = null;
            return;
        }
        _needsLogin = false;

        // signed in but no access → stop here, no bounce back
        if (!Session.CanAccessStoreSettings) return;

        // Rendering here shows the spinner before the awaits begin.
        _loading = true; _error = null; StateHasChanged();

        // Both requests start before either is awaited, so they run concurrently. Each asks for
        // PageSize 1000, and only the Items of that one response are read.
        var permTask = Api.GetPermissionsAsync(new EntityListRequest_Api { PageSize = 1000 });
        var profTask = Api.GetSecProfilesAsync(new EntityListRequest_Api { PageSize = 1000 });
        // Once WhenAll finishes, both tasks are complete, so the .Result reads below don't block.
        await Task.WhenAll(permTask, profTask);

        // On failure _error is set and _perms keeps whatever it held before. The error branch
        // renders ahead of the list, so stale rows are not shown.
        if (permTask.Result.Success && permTask.Result.Value?.Items is not null)
        {
            _perms = permTask.Result.Value.Items;
            _sel.Clear();
            // A null secprofile_id means no restriction and is stored as a null entry for that
            // key.
            foreach (var p in _perms) _sel[p.permission_key] = p.secprofile_id;
        }
        else _error = permTask.Result.Error ?? "Couldn't load permissions.";

        // A failed profile fetch is ignored and _profiles keeps its earlier contents. Sorting is
        // by ascending display weight: weights 10, 20 and 5 list as 5, 10, 20.
        if (profTask.Result.Success && profTask.Result.Value?.Items is not null)
            _profiles = profTask.Result.Value.Items
                .OrderBy(s => s.secprofile_display_weight).ToList();

        _loading = false;
        StateHasChanged();
    }

    // grouped for display
    IEnumerable<string> Sections()
        => _perms is null ? Enumerable.Empty<string>()
           : _perms.Select(p => p.permission_section).Distinct();

    // open/close a section (click the header)
    void ToggleSection(string sect)
    { if (!_expanded.Add(sect)) _expanded.Remove(sect); }

    /// <summary>
    /// This count and SectionSet feed the header caption. For example, a section with 5
    /// permissions, 2 of them with a profile, shows "2 of 5 set". Both return 0 when _perms is
    /// null.
    /// </summary>
    int SectionTotal(string sect) => _perms?.Count(p => p.permission_section == sect) ?? 0;

    // how many have a role set - a quiet way to see where you may be too open
    int SectionSet(string sect) => _perms?.Count(p =>
        p.permission_section == sect && _sel.TryGetValue(p.permission_key, out var v) && v.HasValue) ?? 0;

    /// <summary>
    /// Returns null both for an unknown key and for a key explicitly set to no restriction.
    /// </summary>
    Guid? Sel(string key) => _sel.TryGetValue(key, out var v) ? v : null;

    // change one -> save immediately; revert if the server says no
    async Task OnChangedAsync(string key, Guid? value)
    {
        var prev = _sel.TryGetValue(key, out var p) ? p : null;
        // Re-picking the current profile, or clearing an already blank one, skips the server call.
        if (prev == value) return;
        _sel[key] = value; // optimistic
        _busy.Add(key); StateHasChanged();
        // The finally block clears the busy flag and re-renders even if the call throws.
        try
        {
            // Sends a one-element list holding only the changed key.
            var r = await Api.UpdatePermissionsAsync(new List<PermissionAssignment_Api>
            { new() { permission_key = key, secprofile_id = value } });

            // Three cases count as failure: the call failed, it returned no value, or the server
            // flagged an error. The message shown prefers the server's Message, then the call's
            // Error, then a fixed text.
            if (!r.Success || r.Value is null || r.Value.IsError)
            {
                // prev may be null, which restores "no restriction".
                _sel[key] = prev; // roll back
                Snackbar.Add(r.Value?.Message ?? r.Error ?? "Couldn't save.", Severity.Error);
            }
        }
        finally { _busy.Remove(key); StateHasChanged(); }
    }

    /// <summary>
    /// Each call site uses a fixed literal sequence number, and loop iterations reuse the same
    /// numbers. Blazor's diff matches output by these positions.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(t => t.AddContent(2, "Permissions")));
        builder.CloseComponent();

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "style", "max-width:840px; margin:0 auto; padding:16px;");

        builder.OpenComponent<AppBreadcrumbs>(6);
        builder.AddAttribute(7, "Items", Crumbs.Permissions());
        builder.CloseComponent();

        // header row: back + title
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "d-flex align-center mb-3");
        builder.AddAttribute(11, "style", "gap:8px;");
        builder.OpenComponent<BackButton>(12);
        builder.AddAttribute(13, "IconOnly", true);
        builder.CloseComponent();
        builder.OpenComponent<MudText>(15);
        builder.AddAttribute(16, "Typo", Typo.h6);
        builder.AddAttribute(17, "Class", "flex-grow-1");
        builder.AddAttribute(18, "ChildContent", (RenderFragment)(t => t.AddContent(19, "Permission Settings")));
        builder.CloseComponent();
        builder.CloseElement();

        // Only one branch renders. Loading beats sign-in, sign-in beats the access check, and the
        // access check beats errors.
        if (_loading)
        {
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "style", "display:flex; flex-direction:column; align-items:center; padding:32px 0;");
            builder.OpenComponent<MudProgressCircular>(22);
            builder.AddAttribute(23, "Indeterminate", true);
            builder.CloseComponent();
            builder.OpenComponent<MudText>(24);
            builder.AddAttribute(25, "Class", "mt-2");
            builder.AddAttribute(26, "ChildContent", (RenderFragment)(t => t.AddContent(27, "Loading…")));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (_needsLogin)
        {
            builder.OpenComponent<MudAlert>(28);
            builder.AddAttribute(29, "Severity", Severity.Info);
            builder.AddAttribute(30, "Variant", Variant.Outlined);
            builder.AddAttribute(31, "Class", "mb-3");
            builder.AddAttribute(32, "ChildContent", (RenderFragment)(t => t.AddContent(33, "Sign in to load this page.")));
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(35);
            builder.AddAttribute(36, "Variant", Variant.Filled);
            builder.AddAttribute(37, "Color", Color.Primary);
            builder.AddAttribute(38, "StartIcon", Icons.Material.Filled.Login);
            // returnUrl carries the current base-relative path, escaped, so the login page can
            // send the user back here.
            builder.AddAttribute(39, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => Nav.NavigateTo("login?returnUrl=" + Uri.EscapeDataString(Nav.ToBaseRelativePath(Nav.Uri)))));
            builder.AddAttribute(40, "ChildContent", (RenderFragment)(t => t.AddContent(41, "Sign in")));
            builder.CloseComponent();
        }
        else if (!Session.CanAccessStoreSettings)
        {
            builder.OpenComponent<MudAlert>(42);
            builder.AddAttribute(43, "Severity", Severity.Warning);
            builder.AddAttribute(44, "Variant", Variant.Outlined);
            builder.AddAttribute(45, "ChildContent", (RenderFragment)(t => t.AddContent(46, "You don't have permission to view this page.")));
            builder.CloseComponent();
        }
        else if (_error != null)
        {
            builder.OpenComponent<ApiErrorAlert>(47);
            builder.AddAttribute(48, "Error", _error);
            // Retry reruns LoadAsync. That clears _error only after the token and access checks
            // pass.
            builder.AddAttribute(49, "OnRetry", EventCallback.Factory.Create(this, LoadAsync));
            builder.CloseComponent();
        }
        else if (_perms != null)
        {
            builder.OpenComponent<MudText>(50);
            builder.AddAttribute(51, "Typo", Typo.body2);
            builder.AddAttribute(52, "Class", "mb-3");
            builder.AddAttribute(53, "Style", "opacity:0.7;");
            builder.AddAttribute(54, "ChildContent", (RenderFragment)(t => t.AddContent(55,
                "Set the minimum role required for each action. Leave blank for no restriction. Changes save automatically.")));
            builder.CloseComponent();

            // Sections appear in the order they first occur in _perms, since Distinct keeps
            // first-seen order.
            foreach (var sect in Sections())
            {
                var open = _expanded.Contains(sect);

                // section header (click to open/close)
                builder.OpenElement(56, "div");
                builder.AddAttribute(57, "class", "d-flex align-center mt-3");
                builder.AddAttribute(58, "style", "cursor:pointer; user-select:none; gap:4px;");
                // foreach gives each iteration its own sect, so each header toggles only its own
                // section.
                builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleSection(sect)));
                builder.OpenComponent<MudIcon>(60);
                builder.AddAttribute(61, "Icon", open ? Icons.Material.Filled.ExpandLess : Icons.Material.Filled.ExpandMore);
                builder.AddAttribute(62, "Size", Size.Small);
                builder.AddAttribute(63, "Style", "opacity:0.7;");
                builder.CloseComponent();
                builder.OpenComponent<MudText>(65);
                builder.AddAttribute(66, "Typo", Typo.subtitle1);
                builder.AddAttribute(67, "Class", "flex-grow-1");
                builder.AddAttribute(68, "Style", "font-weight:700;");
                builder.AddAttribute(69, "ChildContent", (RenderFragment)(t => t.AddContent(70, sect)));
                builder.CloseComponent();
                builder.OpenComponent<MudText>(72);
                builder.AddAttribute(73, "Typo", Typo.caption);
                builder.AddAttribute(74, "Style", "opacity:0.6;");
                builder.AddAttribute(75, "ChildContent", (RenderFragment)(t =>
                {
                    t.AddContent(76, SectionSet(sect));
                    t.AddContent(77, " of ");
                    t.AddContent(78, SectionTotal(sect));
                    t.AddContent(79, " set");
                }));
                builder.CloseComponent();
                builder.CloseElement();

                builder.OpenComponent<MudDivider>(81);
                builder.AddAttribute(82, "Class", "mb-2");
                builder.CloseComponent();

                // Collapsed sections still render their header, count caption and divider; only
                // the rows are skipped.
                if (!open) continue;

                builder.OpenComponent<MudStack>(83);
                builder.AddAttribute(84, "Spacing", 1);
                builder.AddAttribute(85, "ChildContent", (RenderFragment)(rows =>
                {
                    // This fragment runs later, during rendering, and reads _perms and _profiles
                    // at that moment rather than when the branch was built.
                    foreach (var p in _perms.Where(x => x.permission_section == sect))
                    {
                        rows.OpenElement(86, "div");
                        rows.AddAttribute(87, "class", "d-flex align-center");
                        // Rows flagged above_caller are dimmed, get a tooltip and a lock icon, and
                        // have their select disabled.
                        rows.AddAttribute(88, "style", "gap:12px; " + (p.above_caller ? "opacity:.55;" : ""));
                        // A null value makes Blazor omit the title attribute for normal rows.
                        rows.AddAttribute(89, "title", p.above_caller ? "Set above your own level - you can't change it." : null);

                        rows.OpenComponent<MudText>(90);
                        rows.AddAttribute(91, "Typo", Typo.body2);
                        rows.AddAttribute(92, "Class", "flex-grow-1");
                        rows.AddAttribute(93, "ChildContent", (RenderFragment)(label =>
                        {
                            label.AddContent(94, p.permission_label);
                            if (p.above_caller)
                            {
                                label.OpenComponent<MudIcon>(95);
                                label.AddAttribute(96, "Icon", Icons.Material.Filled.Lock);
                                label.AddAttribute(97, "Size", Size.Small);
                                label.AddAttribute(98, "Style", "font-size:14px; vertical-align:middle; opacity:.7;");
                                label.CloseComponent();
                            }
                        }));
                        rows.CloseComponent();

                        rows.OpenComponent<MudSelect<Guid?>>(100);
                        rows.AddAttribute(101, "Value", Sel(p.permission_key));
                        // Value is bound one way. A pick goes to OnChangedAsync, which decides
                        // whether it sticks, and clearing the select sends null.
                        rows.AddAttribute(102, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, v => OnChangedAsync(p.permission_key, v)));
                        rows.AddAttribute(103, "Clearable", true);
                        rows.AddAttribute(104, "Dense", true);
                        rows.AddAttribute(105, "Margin", Margin.Dense);
                        rows.AddAttribute(106, "Style", "min-width:220px;");
                        // The select is disabled while its own save is pending or when the
                        // permission is above the caller.
                        rows.AddAttribute(107, "Disabled", _busy.Contains(p.permission_key) || p.above_caller);
                        rows.AddAttribute(108, "ChildContent", (RenderFragment)(items =>
                        {
                            foreach (var sp in _profiles)
                            {
                                items.OpenComponent<MudSelectItem<Guid?>>(109);
                                // The cast to Guid? matches the item type to the MudSelect<Guid?>
                                // type, so the select can match the current value to an item.
                                items.AddAttribute(110, "Value", (Guid?)sp.secprofile_id);
                                items.AddAttribute(111, "ChildContent", (RenderFragment)(t => t.AddContent(112, sp.secprofile_name)));
                                items.CloseComponent();
                            }
                        }));
                        rows.CloseComponent();

                        rows.CloseElement();
                    }
                }));
                builder.CloseComponent();
            }
        }

        // Closes the centered container div that wraps every branch above.
        builder.CloseElement();
    }
}
