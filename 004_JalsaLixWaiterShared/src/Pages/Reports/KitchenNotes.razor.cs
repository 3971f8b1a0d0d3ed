/*
 * Lists kitchen notes from the API in a paged, sortable grid, and lets users with edit rights
 * create, edit, delete, reorder and bulk-change them. OnInitializedAsync loads the saved column
 * layout, builds the columns and calls LoadAsync. LoadAsync fills _result and sets the loading,
 * error and login flags that BuildRenderTree reads to decide which block to draw. The search,
 * sort, page and page-size controls store their values in fields and then call LoadAsync with a
 * page index. Dialogs and row actions call ReloadAsync to refresh the current page after a change.
 * Ticked notes stay in _picked across page loads until a bulk change succeeds or the user clears
 * them.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Layout;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

// Backoffice → Kitchen Notes: the generic, self-service notes offered per item on the
// till's kitchen-note popup.
/// <summary>Backoffice page: the generic (self-service) notes offered per item on the till's kitchen-note popup.</summary>
[Layout(typeof(LoginLayout))]
[Route("/backoffice/kitchennotes")]
public class KitchenNotes : ComponentBase
{
    /// <summary>
    /// Loads and saves the per-user column layout under GridId; it is used by OnInitializedAsync
    /// and OnColumnsChanged.
    /// </summary>
    [Inject] private GridColumnLayoutService Layouts { get; set; } = default!;
    /// <summary>
    /// Supplies the permission flags behind CanEdit, and the floor-designer check that gates both
    /// the search panel and the grid.
    /// </summary>
    [Inject] private WaiterSession Session { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IDialogService Dialog { get; set; } = default!;
    [Inject] private AppCrumbs Crumbs { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    /// <summary>
    /// Holds the bearer token and the site selection that are checked before loading, and runs the
    /// list, reorder and delete requests.
    /// </summary>
    [Inject] private JalsaLixApi Api { get; set; } = default!;

    /// <summary>
    /// Search text as typed. It is sent only when a load runs, so typing alone does not refilter
    /// the grid.
    /// </summary>
    private string? _search;
    /// <summary>
    /// Rows per request. When the top pager changes it, the list goes back to page 0.
    /// </summary>
    private int _pageSize = 100;
    private bool _includeInactive = true; // view-only: these browse filters don't save
    /// <summary>
    /// Starts on display weight ascending, which is the only sort under which reordering is
    /// offered.
    /// </summary>
    private GridSort _sort = new("kitchennote_display_weight", false);
    /// <summary>
    /// Only opens or closes the collapse that holds the status filter; it does not change the
    /// request.
    /// </summary>
    private bool _advanced;

    /// <summary>
    /// Set while a request runs. It swaps the grid for a spinner and disables the buttons that read
    /// it.
    /// </summary>
    private bool _loading;
    /// <summary>
    /// Set when no bearer token is present; the page then shows a sign-in prompt instead of
    /// loading.
    /// </summary>
    private bool _needsLogin;
    /// <summary>
    /// Message from the last failed load. It is drawn in place of the grid even while an older
    /// _result is still held.
    /// </summary>
    private string? _error;
    /// <summary>
    /// Last page returned by the API. A later load that fails leaves it unchanged.
    /// </summary>
    private PagedResult_Api<KitchenNote_Api>? _result;

    // Column chooser (shared widget + persisted per-user layout).
    private const string GridId = "kitchennotes";
    /// <summary>
    /// Replaced from Layouts in OnInitializedAsync. Until then the layout is empty, so each column
    /// falls back to its own default visibility.
    /// </summary>
    private ColumnLayout _layout = new();
    /// <summary>
    /// Every column the picker can offer. The tick column is never added to this list.
    /// </summary>
    private List<EntityColumn<KitchenNote_Api>> _allColumns = new();
    /// <summary>
    /// Columns the grid draws: those visible in _layout, plus the tick column first when the user
    /// can edit.
    /// </summary>
    private List<EntityColumn<KitchenNote_Api>> _visibleColumns = new();

    /// <summary>
    /// Builds the page by hand with sequence numbers, which must stay fixed for each source
    /// position so Blazor can diff one render against the next. Reusing or shuffling them would
    /// make the diff compare the wrong frames. After the header and the search panel, a chain of
    /// else-if blocks draws exactly one of these: the spinner, the error, the sign-in prompt, the
    /// permission warning, or the list.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenComponent<PageTitle>(0);
        b.AddComponentParameter(1, nameof(PageTitle.ChildContent), (RenderFragment)(t => t.AddContent(2, "Kitchen Notes")));
        b.CloseComponent();

        // Outer padded container; every block below sits inside it until the final CloseElement.
        b.OpenElement(3, "div");
        b.AddAttribute(4, "style", "padding:16px;");
        b.OpenComponent<AppBreadcrumbs>(5);
        b.AddComponentParameter(6, nameof(AppBreadcrumbs.Items), Crumbs.KitchenNotes());
        b.CloseComponent();

        // Header: back, title and "New".
        b.OpenElement(7, "div");
        b.AddAttribute(8, "class", "d-flex align-center mb-3");
        b.AddAttribute(9, "style", "gap:8px;");
        b.OpenComponent<BackButton>(10);
        b.AddComponentParameter(11, nameof(BackButton.IconOnly), true);
        b.CloseComponent();
        b.OpenComponent<MudText>(12);
        b.AddComponentParameter(13, nameof(MudText.Typo), Typo.h6);
        b.AddComponentParameter(14, nameof(MudText.Class), "flex-grow-1");
        b.AddComponentParameter(15, nameof(MudText.ChildContent), (RenderFragment)(t => t.AddContent(16, "Kitchen Notes")));
        b.CloseComponent();
        // The New button needs both a token and edit rights, and it is disabled while a load runs.
        if (!_needsLogin && CanEdit)
        {
            b.OpenComponent<MudButton>(17);
            b.AddComponentParameter(18, nameof(MudButton.Variant), Variant.Filled);
            b.AddComponentParameter(19, nameof(MudButton.Color), Color.Primary);
            b.AddComponentParameter(20, nameof(MudButton.Size), Size.Small);
            b.AddComponentParameter(21, nameof(MudButton.StartIcon),
                "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>");
            b.AddComponentParameter(22, nameof(MudButton.OnClick),
                EventCallback.Factory.Create<MouseEventArgs>(this, OpenCreate));
            b.AddComponentParameter(23, nameof(MudButton.Disabled), _loading);
            b.AddComponentParameter(24, nameof(MudButton.ChildContent), (RenderFragment)(t => t.AddContent(25, "New")));
            b.CloseComponent();
        }
        b.CloseElement();

        // Search bar with the advanced filters folded underneath.
        if (!_needsLogin && Session.CanAccessFloorDesigner)
        {
            // The search panel is drawn only for a signed-in user with floor-designer access. The
            // same access check later decides whether the grid can appear at all.
            b.OpenComponent<MudPaper>(26);
            b.AddComponentParameter(27, nameof(MudPaper.Class), "pa-4 mb-3");
            b.AddComponentParameter(28, nameof(MudPaper.Elevation), 1);
            b.AddComponentParameter(29, nameof(MudPaper.ChildContent), (RenderFragment)(p =>
            {
                p.OpenElement(30, "div");
                p.AddAttribute(31, "class", "d-flex flex-wrap align-end");
                p.AddAttribute(32, "style", "gap:12px;");

                p.OpenComponent<MudTextField<string>>(33);
                p.AddComponentParameter(34, nameof(MudTextField<string>.Label), "Search name");
                p.AddComponentParameter(35, nameof(MudTextField<string>.Margin), Margin.Dense);
                p.AddComponentParameter(36, nameof(MudTextField<string>.Class), "flex-grow-1");
                p.AddComponentParameter(37, nameof(MudTextField<string>.Style), "min-width:160px;");
                p.AddComponentParameter(38, nameof(MudTextField<string>.Value), _search);
                // Stores the typed text without loading. The Search button, a sort change or a
                // page change sends it.
                p.AddComponentParameter(39, nameof(MudTextField<string>.ValueChanged),
                    EventCallback.Factory.Create<string>(this, (Action<string>)(v => _search = v)));
                p.CloseComponent();

                // The badge shows _activeFilterCount, which is 1 when the status filter is set to
                // active only and 0 otherwise; at 0 the badge hides.
                p.OpenComponent<MudBadge>(40);
                p.AddComponentParameter(41, nameof(MudBadge.Content), (object)_activeFilterCount);
                p.AddComponentParameter(42, nameof(MudBadge.Visible), _activeFilterCount > 0);
                p.AddComponentParameter(43, nameof(MudBadge.Color), Color.Primary);
                p.AddComponentParameter(44, nameof(MudBadge.Overlap), true);
                p.AddComponentParameter(45, nameof(MudBadge.ChildContent), (RenderFragment)(a =>
                {
                    a.OpenComponent<MudButton>(46);
                    a.AddComponentParameter(47, nameof(MudButton.Variant), _advanced ? Variant.Filled : Variant.Outlined);
                    a.AddComponentParameter(48, nameof(MudButton.Color), Color.Default);
                    a.AddComponentParameter(49, nameof(MudButton.StartIcon),
                        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17v2h6v-2H3zM3 5v2h10V5H3zm10 16v-2h8v-2h-8v-2h-2v6h2zM7 9v2H3v2h4v2h2V9H7zm14 4v-2H11v2h10zm-6-4h2V7h4V5h-4V3h-2v6z\"/>");
                    a.AddComponentParameter(50, nameof(MudButton.EndIcon), _advanced
                        ? "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 8l-6 6 1.41 1.41L12 10.83l4.59 4.58L18 14z\"/>"
                        : "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M16.59 8.59L12 13.17 7.41 8.59 6 10l6 6 6-6z\"/>");
                    // Only flips the collapse open or shut. The callback made through the factory
                    // re-renders the page afterwards.
                    a.AddComponentParameter(51, nameof(MudButton.OnClick),
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => { _advanced = !_advanced; }));
                    a.AddComponentParameter(52, nameof(MudButton.ChildContent), (RenderFragment)(t => t.AddContent(53, "Advanced")));
                    a.CloseComponent();
                }));
                p.CloseComponent();

                p.OpenComponent<MudButton>(54);
                p.AddComponentParameter(55, nameof(MudButton.Variant), Variant.Filled);
                p.AddComponentParameter(56, nameof(MudButton.Color), Color.Primary);
                p.AddComponentParameter(57, nameof(MudButton.StartIcon),
                    "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>");
                // Search goes back to page 0, because the filtered list may have fewer pages than
                // the page being viewed.
                p.AddComponentParameter(58, nameof(MudButton.OnClick),
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadAsync(0)));
                p.AddComponentParameter(59, nameof(MudButton.Disabled), _loading);
                p.AddComponentParameter(60, nameof(MudButton.ChildContent), (RenderFragment)(t => t.AddContent(61, "Search")));
                p.CloseComponent();

                p.OpenComponent<MudButton>(62);
                p.AddComponentParameter(63, nameof(MudButton.Variant), Variant.Text);
                p.AddComponentParameter(64, nameof(MudButton.StartIcon),
                    "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 6.41L17.59 5 12 10.59 6.41 5 5 6.41 10.59 12 5 17.59 6.41 19 12 13.41 17.59 19 19 17.59 13.41 12z\"/>");
                // Reset clears the search text and the status filter, then reloads page 0. The
                // sort, page size and column layout are kept.
                p.AddComponentParameter(65, nameof(MudButton.OnClick),
                    EventCallback.Factory.Create<MouseEventArgs>(this, ResetFilters));
                p.AddComponentParameter(66, nameof(MudButton.Disabled), _loading);
                p.AddComponentParameter(67, nameof(MudButton.ChildContent), (RenderFragment)(t => t.AddContent(68, "Reset")));
                p.CloseComponent();

                // The picker receives _allColumns and the shared _layout. When it reports a
                // change, OnColumnsChanged saves the layout and rebuilds the visible columns.
                p.OpenComponent<ColumnPickerButton<KitchenNote_Api>>(69);
                p.AddComponentParameter(70, nameof(ColumnPickerButton<KitchenNote_Api>.Columns), _allColumns);
                p.AddComponentParameter(71, nameof(ColumnPickerButton<KitchenNote_Api>.Layout), _layout);
                p.AddComponentParameter(72, nameof(ColumnPickerButton<KitchenNote_Api>.Changed),
                    EventCallback.Factory.Create(this, OnColumnsChanged));
                p.CloseComponent();
                p.CloseElement();

                // The collapse holds only the status select and is open while _advanced is true.
                p.OpenComponent<MudCollapse>(73);
                p.AddComponentParameter(74, nameof(MudCollapse.Expanded), _advanced);
                p.AddComponentParameter(75, nameof(MudCollapse.ChildContent), (RenderFragment)(f =>
                {
                    f.OpenElement(76, "div");
                    f.AddAttribute(77, "class", "mt-4");
                    f.OpenElement(78, "div");
                    f.AddAttribute(79, "style", "display:grid; grid-template-columns:repeat(auto-fill, minmax(190px, 1fr));\r\n                                gap:8px 16px; align-items:start;");
                    f.OpenComponent<MudSelect<bool>>(80);
                    f.AddComponentParameter(81, nameof(MudSelect<bool>.Label), "Status");
                    f.AddComponentParameter(82, nameof(MudSelect<bool>.Dense), true);
                    f.AddComponentParameter(83, nameof(MudSelect<bool>.Margin), Margin.Dense);
                    f.AddComponentParameter(84, nameof(MudSelect<bool>.Value), _includeInactive);
                    // Like the search text, the status choice is only stored here and takes effect
                    // at the next load.
                    f.AddComponentParameter(85, nameof(MudSelect<bool>.ValueChanged),
                        EventCallback.Factory.Create<bool>(this, (Action<bool>)(v => _includeInactive = v)));
                    f.AddComponentParameter(86, nameof(MudSelect<bool>.ChildContent), (RenderFragment)(s =>
                    {
                        s.OpenComponent<MudSelectItem<bool>>(87);
                        s.AddComponentParameter(88, nameof(MudSelectItem<bool>.Value), true);
                        s.AddComponentParameter(89, nameof(MudSelectItem<bool>.ChildContent), (RenderFragment)(t => t.AddContent(90, "Active and inactive")));
                        s.CloseComponent();
                        s.OpenComponent<MudSelectItem<bool>>(91);
                        s.AddComponentParameter(92, nameof(MudSelectItem<bool>.Value), false);
                        s.AddComponentParameter(93, nameof(MudSelectItem<bool>.ChildContent), (RenderFragment)(t => t.AddContent(94, "Active only")));
                        s.CloseComponent();
                    }));
                    f.CloseComponent();
                    f.CloseElement();
                    f.CloseElement();
                }));
                p.CloseComponent();
            }));
            b.CloseComponent();
        }

        // Loading is checked first, so the spinner takes priority over any error or result still
        // held from an earlier request.
        if (_loading)
        {
            b.OpenElement(95, "div");
            b.AddAttribute(96, "style", "display:flex; flex-direction:column; align-items:center; padding:32px 0;");
            b.OpenComponent<MudProgressCircular>(97);
            b.AddComponentParameter(98, nameof(MudProgressCircular.Indeterminate), true);
            b.CloseComponent();
            b.OpenComponent<MudText>(99);
            b.AddComponentParameter(100, nameof(MudText.Class), "mt-2");
            b.AddComponentParameter(101, nameof(MudText.ChildContent), (RenderFragment)(t => t.AddContent(102, "Loading…")));
            b.CloseComponent();
            b.CloseElement();
        }
        else if (_error is not null)
        {
            // Retry reloads from page 0, not from the page that failed.
            b.OpenComponent<ApiErrorAlert>(103);
            b.AddComponentParameter(104, nameof(ApiErrorAlert.Error), _error);
            b.AddComponentParameter(105, nameof(ApiErrorAlert.OnRetry), EventCallback.Factory.Create(this, () => LoadAsync(0)));
            b.CloseComponent();
        }
        else if (_needsLogin)
        {
            // LoadAsync sets this flag and clears _error at the same time, so no error is shown
            // above this prompt when this branch is reached.
            b.OpenComponent<MudAlert>(106);
            b.AddComponentParameter(107, nameof(MudAlert.Severity), Severity.Info);
            b.AddComponentParameter(108, nameof(MudAlert.Variant), Variant.Outlined);
            b.AddComponentParameter(109, nameof(MudAlert.Class), "mb-3");
            b.AddComponentParameter(110, nameof(MudAlert.ChildContent), (RenderFragment)(t => t.AddContent(111, "Sign in to load this page.")));
            b.CloseComponent();
            b.OpenComponent<MudButton>(112);
            b.AddComponentParameter(113, nameof(MudButton.Variant), Variant.Filled);
            b.AddComponentParameter(114, nameof(MudButton.Color), Color.Primary);
            b.AddComponentParameter(115, nameof(MudButton.StartIcon),
                "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M11,7L9.6,8.4l2.6,2.6H2v2h10.2l-2.6,2.6L11,17l5-5L11,7z M20,19h-8v2h8c1.1,0,2-0.9,2-2V5c0-1.1-0.9-2-2-2h-8v2h8V19z\"/></g>");
            // Sends the user to login with this page as returnUrl. For a base-relative path of
            // backoffice/kitchennotes, the query becomes returnUrl=backoffice%2Fkitchennotes.
            b.AddComponentParameter(116, nameof(MudButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this,
                () => Nav.NavigateTo("login?returnUrl=" + Uri.EscapeDataString(Nav.ToBaseRelativePath(Nav.Uri)))));
            b.AddComponentParameter(117, nameof(MudButton.ChildContent), (RenderFragment)(t => t.AddContent(118, "Sign in")));
            b.CloseComponent();
        }
        else if (!Session.CanAccessFloorDesigner)
        {
            // Without floor-designer access nothing from _result is drawn, even after a successful
            // load.
            b.OpenComponent<MudAlert>(119);
            b.AddComponentParameter(120, nameof(MudAlert.Severity), Severity.Warning);
            b.AddComponentParameter(121, nameof(MudAlert.Variant), Variant.Outlined);
            b.AddComponentParameter(122, nameof(MudAlert.ChildContent),
                (RenderFragment)(t => t.AddContent(123, "You do not have permission to view this.")));
            b.CloseComponent();
        }
        else if (_result is not null)
        {
            // An empty or missing Items list shows a notice in place of the pager and grid.
            if (_result.Items is null || _result.Items.Count == 0)
            {
                b.OpenComponent<MudAlert>(124);
                b.AddComponentParameter(125, nameof(MudAlert.Severity), Severity.Info);
                b.AddComponentParameter(126, nameof(MudAlert.Variant), Variant.Outlined);
                b.AddComponentParameter(127, nameof(MudAlert.ChildContent), (RenderFragment)(t => t.AddContent(128, "No kitchen notes found.")));
                b.CloseComponent();
            }
            else
            {
                b.OpenComponent<MudText>(129);
                b.AddComponentParameter(130, nameof(MudText.Typo), Typo.subtitle2);
                b.AddComponentParameter(131, nameof(MudText.Class), "mb-2");
                // Uses the server's total rather than the row count on this page. A total of 1
                // reads "1 kitchen note"; 0 or 2 adds the plural s.
                b.AddComponentParameter(132, nameof(MudText.ChildContent), (RenderFragment)(t =>
                    t.AddContent(133, $"{_result.TotalCount} kitchen note{(_result.TotalCount == 1 ? "" : "s")}")));
                b.CloseComponent();
                b.OpenComponent<MudText>(134);
                b.AddComponentParameter(135, nameof(MudText.Typo), Typo.caption);
                b.AddComponentParameter(136, nameof(MudText.Class), "mb-2 d-block");
                b.AddComponentParameter(137, nameof(MudText.Style), "opacity:.75;");
                b.AddComponentParameter(138, nameof(MudText.ChildContent),
                    (RenderFragment)(t => t.AddContent(139, "This order is the order of the till's kitchen-note popup.")));
                b.CloseComponent();

                // Bulk bar: tick notes, then change their printer groups together.
                if (CanEdit)
                {
                    b.OpenElement(140, "div");
                    // The "on" class is added only while at least one note is ticked; otherwise
                    // the class reads "art-bulk " with a trailing space.
                    b.AddAttribute(141, "class", "art-bulk " + (_picked.Count > 0 ? "on" : ""));
                    b.OpenComponent<MudButton>(142);
                    b.AddComponentParameter(143, nameof(MudButton.Variant), Variant.Text);
                    b.AddComponentParameter(144, nameof(MudButton.Size), Size.Small);
                    b.AddComponentParameter(145, nameof(MudButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, TogglePage));
                    // PageAllPicked picks both the icon and the label, so the button turns into an
                    // untick once every row on the page is ticked.
                    b.AddComponentParameter(146, nameof(MudButton.StartIcon), PageAllPicked
                        ? "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 3H5c-1.11 0-2 .9-2 2v14c0 1.1.89 2 2 2h14c1.11 0 2-.9 2-2V5c0-1.1-.89-2-2-2zm-9 14l-5-5 1.41-1.41L10 14.17l7.59-7.59L19 8l-9 9z\"/>"
                        : "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 5v14H5V5h14m0-2H5c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2z\"/>");
                    b.AddComponentParameter(147, nameof(MudButton.ChildContent),
                        (RenderFragment)(t => t.AddContent(148, PageAllPicked ? "Untick this page" : "Tick this page")));
                    b.CloseComponent();
                    // With ticks present, the bar shows the count, a Clear button and the change
                    // menu; with none, it shows a hint instead.
                    if (_picked.Count > 0)
                    {
                        b.OpenElement(149, "span");
                        b.AddAttribute(150, "class", "art-bulk-n");
                        b.AddContent(151, $"{_picked.Count} ticked");
                        b.CloseElement();
                        b.OpenComponent<MudButton>(152);
                        b.AddComponentParameter(153, nameof(MudButton.Variant), Variant.Text);
                        b.AddComponentParameter(154, nameof(MudButton.Size), Size.Small);
                        // Clear empties _picked for every page, not only the current one.
                        b.AddComponentParameter(155, nameof(MudButton.OnClick),
                            EventCallback.Factory.Create<MouseEventArgs>(this, () => _picked.Clear()));
                        b.AddComponentParameter(156, nameof(MudButton.ChildContent), (RenderFragment)(t => t.AddContent(157, "Clear")));
                        b.CloseComponent();
                        // Each menu item opens the bulk dialog. The first uses mode printer_groups
                        // with no slot; the next five use mode printer_group_slot with slots 1 to
                        // 5.
                        b.OpenComponent<MudMenu>(158);
                        b.AddComponentParameter(159, nameof(MudMenu.Label), "Change ticked notes");
                        b.AddComponentParameter(160, nameof(MudMenu.Variant), Variant.Filled);
                        b.AddComponentParameter(161, nameof(MudMenu.Color), Color.Primary);
                        b.AddComponentParameter(162, nameof(MudMenu.Size), Size.Small);
                        b.AddComponentParameter(163, nameof(MudMenu.EndIcon),
                            "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M7 10l5 5 5-5z\"/>");
                        b.AddComponentParameter(164, nameof(MudMenu.Dense), true);
                        b.AddComponentParameter(165, nameof(MudMenu.AnchorOrigin), (Origin?)Origin.BottomLeft);
                        b.AddComponentParameter(166, nameof(MudMenu.TransformOrigin), Origin.TopLeft);
                        b.AddComponentParameter(167, nameof(MudMenu.ChildContent), (RenderFragment)(m =>
                        {
                            m.OpenComponent<MudMenuItem>(168);
                            m.AddComponentParameter(169, nameof(MudMenuItem.OnClick),
                                EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenBulk("printer_groups")));
                            m.AddComponentParameter(170, nameof(MudMenuItem.ChildContent), (RenderFragment)(t => t.AddContent(171, "Set printer groups…")));
                            m.CloseComponent();
                            for (int i = 1; i <= 5; i++)
                            {
                                // Copies the loop counter. A C# for-loop variable is shared across
                                // iterations, so without the copy every lambda would see 6 once
                                // the loop ends.
                                int slot = i;
                                m.OpenComponent<MudMenuItem>(172);
                                m.AddComponentParameter(173, nameof(MudMenuItem.OnClick),
                                    EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenBulk("printer_group_slot", slot)));
                                m.AddComponentParameter(174, nameof(MudMenuItem.ChildContent),
                                    (RenderFragment)(t => t.AddContent(175, $"Set printer group {slot}…")));
                                m.CloseComponent();
                            }
                        }));
                        b.CloseComponent();
                    }
                    else
                    {
                        b.OpenElement(176, "span");
                        b.AddAttribute(177, "class", "art-bulk-hint");
                        b.AddContent(178, "Tick notes to change their printer groups together.");
                        b.CloseElement();
                    }
                    b.CloseElement();
                }

                // The top pager also offers a page size. Both pagers load the chosen page through
                // LoadAsync.
                b.OpenComponent<EntityPager>(179);
                b.AddComponentParameter(180, nameof(EntityPager.PageIndex), _result.PageIndex);
                b.AddComponentParameter(181, nameof(EntityPager.PageSize), _pageSize);
                b.AddComponentParameter(182, nameof(EntityPager.TotalCount), _result.TotalCount);
                b.AddComponentParameter(183, nameof(EntityPager.Disabled), _loading);
                b.AddComponentParameter(184, nameof(EntityPager.ShowPageSize), true);
                b.AddComponentParameter(185, nameof(EntityPager.PageChanged), EventCallback.Factory.Create<int>(this, LoadAsync));
                b.AddComponentParameter(186, nameof(EntityPager.PageSizeChanged), EventCallback.Factory.Create<int>(this, OnPageSizeChanged));
                b.CloseComponent();

                // Rows open the edit dialog only when CanEdit is true, and the same flag shows the
                // action buttons.
                b.OpenComponent<EntityGrid<KitchenNote_Api>>(187);
                b.AddComponentParameter(188, nameof(EntityGrid<KitchenNote_Api>.Items), _result.Items);
                b.AddComponentParameter(189, nameof(EntityGrid<KitchenNote_Api>.Columns), _visibleColumns);
                b.AddComponentParameter(190, nameof(EntityGrid<KitchenNote_Api>.Sort), _sort);
                b.AddComponentParameter(191, nameof(EntityGrid<KitchenNote_Api>.SortChanged),
                    EventCallback.Factory.Create<GridSort>(this, OnSortChanged));
                b.AddComponentParameter(192, nameof(EntityGrid<KitchenNote_Api>.RowClick),
                    EventCallback.Factory.Create<KitchenNote_Api>(this, OpenEdit));
                b.AddComponentParameter(193, nameof(EntityGrid<KitchenNote_Api>.RowClickEnabled), CanEdit);
                b.AddComponentParameter(194, nameof(EntityGrid<KitchenNote_Api>.RowActions), _rowActions);
                b.AddComponentParameter(195, nameof(EntityGrid<KitchenNote_Api>.ShowRowActions), CanEdit);
                b.AddComponentParameter(196, nameof(EntityGrid<KitchenNote_Api>.Virtualize), true);
                b.CloseComponent();

                // The bottom pager repeats the page navigation without the page-size choice.
                b.OpenComponent<EntityPager>(197);
                b.AddComponentParameter(198, nameof(EntityPager.PageIndex), _result.PageIndex);
                b.AddComponentParameter(199, nameof(EntityPager.PageSize), _pageSize);
                b.AddComponentParameter(200, nameof(EntityPager.TotalCount), _result.TotalCount);
                b.AddComponentParameter(201, nameof(EntityPager.Disabled), _loading);
                b.AddComponentParameter(202, nameof(EntityPager.PageChanged), EventCallback.Factory.Create<int>(this, LoadAsync));
                b.CloseComponent();
            }
        }
        b.CloseElement();
    }

    // Editing needs write access and the Items permission.
    private bool CanEdit => Session.CanWrite && Session.CanAccessItems;

    // True when the loaded list was filtered by search text or the active-only choice.
    private bool _loadedFiltered;

    // A note's display order can only follow an unfiltered, complete, weight-sorted list.
    private bool CanReorder => CanEdit && _result?.Items is not null
        && string.IsNullOrWhiteSpace(_search) && !_loadedFiltered && _result.TotalCount == _result.Items.Count
        && _sort.Field == "kitchennote_display_weight" && !_sort.Desc;

    // Report-style advanced-filter summary badge (a count, one per non-default filter).
    private int _activeFilterCount => _includeInactive ? 0 : 1;

    private Task ResetFilters()
    {
        _search = null;
        // True means active and inactive notes, which matches the field's initial value, so
        // _activeFilterCount drops back to 0.
        _includeInactive = true;
        return LoadAsync(0);
    }

    /// <summary>
    /// Recomputes both column lists. It runs at start and after each layout change, and reads
    /// CanEdit each time, so the tick column follows the user's current rights.
    /// </summary>
    private void RebuildColumns()
    {
        _allColumns = AllColumns();
        // Keeps the order of AllColumns and asks the layout about each key, passing the column's
        // own default for keys the layout does not hold.
        _visibleColumns = _allColumns.Where(c => _layout.IsVisible(c.Key, c.DefaultVisible)).ToList();
        if (CanEdit) _visibleColumns.Insert(0, SelectColumn); // tick + bulk-set for the page
    }

    /// <summary>
    /// Builds a fresh list on each call. The name column is frozen and shows a dash for a blank or
    /// null name. The display-weight column carries kitchennote_display_weight as its sort field,
    /// which is the sort CanReorder requires.
    /// </summary>
    private static List<EntityColumn<KitchenNote_Api>> AllColumns() => new()
    {
        new() { Key = "name", Label = "Name", SortField = "kitchennote_name", Frozen = true, Cell = n => b =>
            b.AddContent(0, string.IsNullOrWhiteSpace(n.kitchennote_name) ? "—" : n.kitchennote_name) },
        EntityColumn<KitchenNote_Api>.Text("receiptname", "Receipt name", n => n.kitchennote_receiptname),
        // Point-of-sale.
        EntityColumn<KitchenNote_Api>.Bool("openname", "Open name", n => n.kitchennote_is_open_name),
        EntityColumn<KitchenNote_Api>.Text("printergroups", "Printer groups",
            n => n.kitchennote_printer_groups_display),
        // Display.
        EntityColumn<KitchenNote_Api>.Bool("active", "Active", n => n.kitchennote_is_active),
        EntityColumn<KitchenNote_Api>.Int("weight", "Order", n => n.kitchennote_display_weight,
            "kitchennote_display_weight", false),
    };

    // The first column: ticks the note, one tick per row.
    private EntityColumn<KitchenNote_Api> SelectColumn => new()
    {
        Key = "_select", Label = "", Hideable = false,
        Cell = n => b =>
            {
                b.OpenElement(0, "span");
                b.AddEventStopPropagationAttribute(1, "onclick", true); // don't also open the row
                b.AddAttribute(2, "class", "art-tick");
                b.OpenComponent<MudCheckBox<bool>>(3);
                // The box is checked by looking up the note's id in _picked, so a note ticked on
                // another page shows as ticked again when that page comes back.
                b.AddComponentParameter(4, nameof(MudCheckBox<bool>.Value), _picked.ContainsKey(n.kitchennote_id));
                // Ticking goes through TogglePick to update _picked. The factory callback then
                // re-renders, so the count and the bulk bar update.
                b.AddComponentParameter(5, nameof(MudCheckBox<bool>.ValueChanged),
                    Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, (Action<bool>)(v => TogglePick(n, v))));
                b.AddComponentParameter(6, nameof(MudCheckBox<bool>.Dense), true);
                b.AddComponentParameter(7, nameof(MudCheckBox<bool>.Size), Size.Small);
                b.AddComponentParameter(8, "aria-label", "Select " + n.kitchennote_name);
                b.CloseComponent();
                b.CloseElement();
            },
    };

    // The ticked notes with their names, kept across pages so one bulk change acts on them all.
    private readonly Dictionary<Guid, string> _picked = new();

    /// <summary>
    /// Ticking stores the id with its name, using an empty string for a null name; ticking the same
    /// note twice just overwrites the entry. Unticking an id that is not held does nothing.
    /// </summary>
    private void TogglePick(KitchenNote_Api n, bool on)
    {
        if (on) _picked[n.kitchennote_id] = n.kitchennote_name ?? "";
        else _picked.Remove(n.kitchennote_id);
    }

    /// <summary>
    /// False when there is no result or the page is empty, so the button then offers to tick.
    /// </summary>
    private bool PageAllPicked =>
        _result?.Items is { Count: > 0 } && _result.Items.All(n => _picked.ContainsKey(n.kitchennote_id));

    // Ticks/unticks every note on this page.
    private void TogglePage()
    {
        if (_result?.Items is not { } items) return;
        // Reads the state once before changing anything. With 3 of 5 rows ticked it is false, so
        // all 5 get ticked; with 5 of 5 it is true, so all 5 get unticked. Ticks on other pages
        // are left alone.
        var all = PageAllPicked;
        foreach (var n in items) TogglePick(n, !all);
    }

    // The bulk change panel for the ticked notes.
    private async Task OpenBulk(string mode, int? slot = null)
    {
        // Does nothing when no note is ticked.
        if (_picked.Count == 0) return;
        // The dialog receives the mode, the ticked ids from every page, the optional slot and the
        // noun. Its Result is awaited until the dialog closes.
        var ask = await (await Dialog.ShowAsync<ArticleBulkDialog>("Change kitchen notes", new DialogParameters<ArticleBulkDialog>
        {
            { x => x.Mode, mode }, { x => x.ArticleIds, _picked.Keys.ToList() }, { x => x.Slot, slot },
            { x => x.Noun, "kitchen note" },
        }, new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Small, FullWidth = true })).Result;
        // A cancel, a null result, or data of another type leaves the ticks in place so the user
        // can try again.
        if (ask is null || ask.Canceled || ask.Data is not ArticleBulkResult_Api outcome) return;
        // After a change, the report is shown first, then the ticks are cleared and the current
        // page is reloaded.
        await BulkReport.ShowAsync(Dialog, Snackbar, outcome, "kitchen note");
        _picked.Clear();
        await ReloadAsync();
    }

    // Reorder by swapping adjacent notes and saving the whole sequence.
    private async Task Move(int index, int delta)
    {
        // Reached only from the row buttons, which appear only under CanReorder, so items holds
        // the whole list of notes.
        if (_result?.Items is not { } items) return;
        int target = index + delta;
        // An out-of-range index or target stops the move. For example, moving row 0 up gives a
        // target of -1 and returns.
        if (index < 0 || target < 0 || index >= items.Count || target >= items.Count) return;
        (items[index], items[target]) = (items[target], items[index]);
        // Re-renders with the swapped rows before the request, so the new order shows at once.
        StateHasChanged();
        // Sends every id in the new order. With [A, B, C], Move(2, -1) produces [A, C, B], and
        // those three ids go to the API.
        var result = await Api.ReorderKitchenNotesAsync(items.Select(x => x.kitchennote_id).ToList());
        // A failure is either a failed call or a reply flagged IsError. The message falls back
        // from the reply's text, to the call's error, to a fixed sentence.
        if (!result.Success || result.Value is { IsError: true })
            Snackbar.Add(result.Value?.Message ?? result.Error ?? "Couldn't reorder kitchen notes.", Severity.Error);
        // Reloads whether or not the save worked, so a rejected swap is replaced by the order the
        // server holds.
        await ReloadAsync();
    }

    // Per-row actions: move up/down (weight order on the till), edit, delete.
    private RenderFragment<KitchenNote_Api> _rowActions => note => b =>
    {
        // CanReorder also needs every note on one page. With 120 notes at 100 per page, TotalCount
        // is 120 but Items holds 100, so no move buttons appear. It also reads the live search
        // box, so typing any text hides the buttons before a reload.
        if (CanReorder)
        {
            // The index is taken at render time and captured by both buttons. It is -1 if the note
            // is not found in Items.
            int idx = _result!.Items!.IndexOf(note);
            b.OpenComponent<MudIconButton>(0);
            b.AddComponentParameter(1, nameof(MudIconButton.Icon),
                "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M7.41 15.41 12 10.83l4.59 4.58L18 14l-6-6-6 6z\"/>");
            b.AddComponentParameter(2, nameof(MudIconButton.Size), Size.Small);
            b.AddComponentParameter(3, "aria-label", "Move up");
            // Up is disabled for the first row, for a not-found index, and while loading.
            b.AddComponentParameter(4, nameof(MudIconButton.Disabled), _loading || idx <= 0);
            b.AddComponentParameter(5, nameof(MudIconButton.OnClick),
                EventCallback.Factory.Create<MouseEventArgs>(this, () => Move(idx, -1)));
            b.CloseComponent();
            // Plain whitespace between the buttons, which keeps their spacing in the markup.
            b.AddContent(6, "\n                ");
            b.OpenComponent<MudIconButton>(7);
            b.AddComponentParameter(8, nameof(MudIconButton.Icon),
                "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M7.41 8.59 12 13.17l4.59-4.58L18 10l-6 6-6-6 1.41-1.41z\"/>");
            b.AddComponentParameter(9, nameof(MudIconButton.Size), Size.Small);
            b.AddComponentParameter(10, "aria-label", "Move down");
            // Down is disabled for the last row and, like up, for a not-found index.
            b.AddComponentParameter(11, nameof(MudIconButton.Disabled), _loading || idx < 0 || idx == _result!.Items!.Count - 1);
            b.AddComponentParameter(12, nameof(MudIconButton.OnClick),
                EventCallback.Factory.Create<MouseEventArgs>(this, () => Move(idx, 1)));
            b.CloseComponent();
        }
        // Edit and delete are built for every row; the grid shows these actions only when CanEdit
        // is true.
        b.OpenComponent<MudIconButton>(13);
        b.AddComponentParameter(14, nameof(MudIconButton.Icon),
            "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>");
        b.AddComponentParameter(15, nameof(MudIconButton.Size), Size.Small);
        b.AddComponentParameter(16, nameof(MudIconButton.Color), Color.Primary);
        b.AddComponentParameter(17, "aria-label", "Edit");
        b.AddComponentParameter(18, nameof(MudIconButton.OnClick),
            EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEdit(note)));
        b.AddComponentParameter(19, nameof(MudIconButton.Disabled), _loading);
        b.CloseComponent();
        b.AddContent(20, "\n            ");
        b.OpenComponent<MudIconButton>(21);
        b.AddComponentParameter(22, nameof(MudIconButton.Icon),
            "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>");
        b.AddComponentParameter(23, nameof(MudIconButton.Size), Size.Small);
        b.AddComponentParameter(24, nameof(MudIconButton.Color), Color.Error);
        b.AddComponentParameter(25, "aria-label", "Delete");
        b.AddComponentParameter(26, nameof(MudIconButton.OnClick),
            EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteItem(note)));
        b.AddComponentParameter(27, nameof(MudIconButton.Disabled), _loading);
        b.CloseComponent();
        b.AddContent(28, "\n        ");
    };

    /// <summary>
    /// A new sort reloads from page 0, because the old page index no longer points at the same
    /// rows.
    /// </summary>
    private Task OnSortChanged(GridSort sort)
    {
        _sort = sort;
        return LoadAsync(0);
    }

    /// <summary>
    /// Saves _layout under GridId before rebuilding, so the choice persists and the grid changes in
    /// the same step.
    /// </summary>
    private void OnColumnsChanged()
    {
        Layouts.Save(GridId, _layout);
        RebuildColumns();
    }

    protected override async Task OnInitializedAsync()
    {
        // Without a selected site, the page navigates to sites and skips loading, which leaves
        // _result null.
        if (!Api.IsSiteSelected) { Nav.NavigateTo("sites"); return; }
        // The layout must load before RebuildColumns, because RebuildColumns reads it to choose
        // the visible columns.
        _layout = Layouts.Load(GridId);
        RebuildColumns();
        await LoadAsync(0);
    }

    private async Task LoadAsync(int pageIndex)
    {
        // No token means no request. The page switches to the sign-in prompt and drops any held
        // result and error; the loading flag is not touched.
        if (string.IsNullOrEmpty(Api.BearerToken))
        {
            _needsLogin = true;
            _result = null;
            _error = null;
            return;
        }
        _needsLogin = false;
        _loading = true;
        _error = null;
        // Renders once before the await so the spinner appears while the request runs.
        StateHasChanged();

        // Sends the current search, sort, page size and status filter; a negative page index is
        // sent as 0.
        var req = new EntityListRequest_Api
        {
            Search = _search,
            SortBy = _sort.Field,
            SortDesc = _sort.Desc,
            PageIndex = pageIndex < 0 ? 0 : pageIndex,
            PageSize = _pageSize,
            IncludeInactive = _includeInactive,
        };
        var result = await Api.GetKitchenNotesAsync(req);
        // A result counts only when the call succeeded and returned a value. Otherwise _result
        // keeps the previous page and the error message is set.
        if (result.Success && result.Value is not null)
        {
            _result = result.Value;
            // Taken from the request just sent, not from the live fields, so changing the status
            // box afterwards has no effect until the next load.
            _loadedFiltered = !string.IsNullOrWhiteSpace(req.Search) || !req.IncludeInactive;
        }
        else _error = result.Error ?? "Couldn't load kitchen notes.";

        // Reached on both success and failure, so the spinner clears and the page re-renders
        // either way.
        _loading = false;
        StateHasChanged();
    }

    /// <summary>
    /// Reloads the page last shown, or page 0 when nothing has loaded yet.
    /// </summary>
    private Task ReloadAsync() => LoadAsync(_result?.PageIndex ?? 0);

    /// <summary>
    /// Returning to page 0 avoids an index past the end. Page 3 at 100 per page holds rows 300 to
    /// 399, but at 500 per page page 3 would start at row 1500.
    /// </summary>
    private Task OnPageSizeChanged(int size)
    {
        _pageSize = size;
        return LoadAsync(0);
    }

    private async Task OpenCreate()
    {
        // Opens the edit dialog without passing a note parameter.
        var opts = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Small, FullWidth = true };
        var dialog = await Dialog.ShowAsync<KitchenNoteEditDialog>("New kitchen note", opts);
        var result = await dialog.Result;
        // Only a dialog closed without cancelling counts as a save; a success message then shows
        // and the current page reloads. A null result is treated like a cancel.
        if (result is { Canceled: false })
        {
            Snackbar.Add("Kitchen note created.", Severity.Success);
            await ReloadAsync();
        }
    }

    private async Task OpenEdit(KitchenNote_Api k)
    {
        // Passes the row's own note object to the dialog.
        var parameters = new DialogParameters<KitchenNoteEditDialog> { { x => x.KitchenNote, k } };
        var opts = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Small, FullWidth = true };
        var dialog = await Dialog.ShowAsync<KitchenNoteEditDialog>("Edit kitchen note", parameters, opts);
        var result = await dialog.Result;
        if (result is { Canceled: false })
        {
            Snackbar.Add("Kitchen note saved.", Severity.Success);
            await ReloadAsync();
        }
    }

    private async Task DeleteItem(KitchenNote_Api k)
    {
        // Names the note in quotes when it has a name, and otherwise uses "this kitchen note".
        string what = string.IsNullOrWhiteSpace(k.kitchennote_name) ? "this kitchen note" : $"\"{k.kitchennote_name}\"";
        var confirm = await Dialog.ShowMessageBoxAsync("Delete kitchen note",
            $"Delete {what}? This can't be undone.", yesText: "Delete", cancelText: "Cancel");
        // Only a true answer proceeds; false or null stops here.
        if (confirm != true) return;
        var result = await Api.DeleteKitchenNoteAsync(k.kitchennote_id);
        // Success needs both a successful call and a reply that is not flagged IsError; a null
        // reply counts as failure.
        if (result.Success && result.Value is { IsError: false })
        {
            Snackbar.Add("Kitchen note deleted.", Severity.Success);
            // Deleting the only row on a page after the first loads the page before it. For
            // example, deleting the last note on page index 2 loads index 1, since index 2 would
            // now be empty.
            if (_result is { PageIndex: > 0, Items: { Count: 1 } })
                await LoadAsync(_result.PageIndex - 1);
            else
                await ReloadAsync();
        }
        else
        {
            // Shows the first non-null of the reply's message, the call's error, or a fixed
            // sentence.
            Snackbar.Add(result.Value?.Message ?? result.Error ?? "Couldn't delete the kitchen note.", Severity.Error);
        }
    }
}
