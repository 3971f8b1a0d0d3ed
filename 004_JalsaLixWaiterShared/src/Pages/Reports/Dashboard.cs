/*
 * Shows the reports dashboard as tabs: the built-in Standard layout first, then the user's own
 * tabs loaded for the selected site and user. Each visible panel sits on a 12-column grid and is
 * drawn by the component its type maps to, by the inline button list, or as a plain description.
 * The editing handlers change _tabs or a tab's panels and then save the whole list. A one-minute
 * timer raises _tick so panels get a new RefreshTick, and alert changes cause a re-render. Dispose
 * releases both.
 */
using JalsaLix.Waiter.Shared.Components.Dashboard;
using JalsaLix.Waiter.Shared.Layout;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

/// <summary>
/// The Dashboard (<c>/reports</c>): the built-in Reports tab (<see cref="StandardDashboard"/>)
/// and the tabs the user made, kept per site and user (<see cref="DashboardLayoutService"/>). Each
/// panel is drawn by its type. A tab of the user's own can be added to, renamed and removed; a new
/// tab starts from a template.
/// </summary>
[Layout(typeof(LoginLayout))]
[Route("/reports")]
public sealed class Dashboard : ComponentBase, IDisposable
{
    /// <summary>How often the panels are asked to load again.</summary>
    private static readonly TimeSpan Refresh = TimeSpan.FromMinutes(1);

    /// <summary>The built-in tab: the same for everyone, never edited in place.</summary>
    private static readonly DashboardLayout Standard = DashboardLayoutService.TryParse(StandardDashboard.Json)!;

    [Inject] private WaiterSession Session { get; set; } = default!;
    [Inject] private SiteStore Sites { get; set; } = default!;
    [Inject] private DashboardLayoutService Layouts { get; set; } = default!;
    [Inject] private DashboardAlertService Alerts { get; set; } = default!;
    [Inject] private IDialogService Dialog { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private JalsaLixApi Api { get; set; } = default!;

    /// <summary>
    /// Holds only the user's own tabs, never Standard, so _tabs[i] appears as Tabs[i + 1].
    /// </summary>
    private List<DashboardLayout> _tabs = [];
    /// <summary>
    /// The site and user ids captured at initialization, which every load, save and SetFirst call
    /// uses as the key. Either is empty when nothing is selected or no one is signed in.
    /// </summary>
    private string _site = "", _user = "";
    /// <summary>
    /// Index into Tabs, where 0 is the built-in tab. It is changed by the tab strip, by adding a
    /// tab and by removing one.
    /// </summary>
    private int _active;
    /// <summary>
    /// Goes up by one each time the timer fires and is passed to panels as RefreshTick, so a
    /// changed value tells them to load again.
    /// </summary>
    private int _tick;
    private Timer? _timer;

    /// <summary>
    /// Builds a new list on every access with Standard at position 0, so positions line up with
    /// _active and with the rendered tab panels.
    /// </summary>
    private List<DashboardLayout> Tabs => [Standard, .. _tabs];

    /// <summary>
    /// Clamping to 0.._tabs.Count (the last index of Tabs) keeps a stale index on a real tab. For
    /// example, _active 5 with two own tabs gives Tabs[2].
    /// </summary>
    private DashboardLayout Active => Tabs[Math.Clamp(_active, 0, _tabs.Count)];

    /// <summary>
    /// Any layout other than the built-in one counts as the user's own, and only those get the Add,
    /// Rename, Remove and per-panel edit controls.
    /// </summary>
    private static bool IsOwn(DashboardLayout tab) => tab != Standard;

    private static string Name(DashboardLayout tab) => tab.Name ?? "Reports";

    /// <summary>
    /// Ids of every site SiteStore knows, recomputed on each access. Their count chooses the
    /// offered templates, and the ids are handed to new tabs and panel editors.
    /// </summary>
    private List<string> StoreIds => [.. Sites.GetAll().Select(s => s.Id)];

    /// <summary>
    /// Loads the user's tabs and picks the opening tab, then starts listening for alerts and starts
    /// the refresh timer. With no site selected it sends the visitor to the site picker and stops
    /// before any of this.
    /// </summary>
    protected override void OnInitialized()
    {
        if (!Api.IsSiteSelected)
        {
            Nav.NavigateTo("sites");
            return;
        }
        _site = Sites.GetSelectedId() ?? "";
        _user = Session.Current?.Id.ToString() ?? "";
        _tabs = Layouts.Load(_site, _user);
        // The tab chosen to open first; the built-in one when none was, or it is gone.
        var first = Layouts.First(_site, _user);
        // FindIndex returns -1 when no own tab matches, for example because none was chosen or it
        // was removed, and +1 turns that into 0, the built-in tab. A match at _tabs[2] becomes
        // Tabs index 3.
        _active = _tabs.FindIndex(t => t.Id == first) + 1;
        // Unsubscribed in Dispose so the service doesn't keep calling a page that has gone.
        Alerts.Changed += OnAlertsChanged;
        // The timer callback runs outside the renderer, so the tick and re-render go through
        // InvokeAsync. The first tick comes one minute after the page opens.
        _timer = new Timer(_ => InvokeAsync(() => { _tick++; StateHasChanged(); }), null, Refresh, Refresh);
    }

    /// <summary>
    /// The event may be raised from outside the renderer's context, hence InvokeAsync.
    /// </summary>
    private void OnAlertsChanged() => InvokeAsync(StateHasChanged);

    /// <summary>
    /// Writes the whole list of own tabs; the built-in tab is not part of what is saved.
    /// </summary>
    private void Save() => Layouts.Save(_site, _user, _tabs);

    /// <summary>
    /// Every change to a tab's panels goes through here: it replaces the list and saves straight
    /// away.
    /// </summary>
    private void Apply(DashboardLayout tab, List<DashboardPanel> panels)
    {
        tab.Panels = panels;
        Save();
    }

    /// <summary>
    /// The template picker receives the current tab's id only when the built-in tab is showing. A
    /// tab is then built from the chosen template under a name that differs from the existing own
    /// tabs, and the wizard fills it. Cancelling at either dialog leaves _tabs untouched.
    /// </summary>
    private async Task NewTabAsync()
    {
        var from = Active;
        var template = await NewTabSheet.PickAsync(Dialog, DashboardTemplates.For(StoreIds.Count), IsOwn(from) ? null : from.Id);
        if (template is null) return;
        var tab = template.Create(DashboardTemplates.FreeName(template.TabName, _tabs.Select(t => Name(t))), StoreIds);
        // The wizard only closes with a name: "Create tab" stays off while it is blank.
        var made = await AddToTabSheet.ShowAsync(Dialog, tab, StoreIds, wizard: true);
        // The wizard returns a name only when it finished, so a null name means the new tab is
        // dropped.
        if (made?.Name is not { } name) return;
        tab.Name = name;
        _tabs.Add(tab);
        // Records the new tab as the one to open first next time, when the wizard asked for that.
        if (made.OpenFirst) Layouts.SetFirst(_site, _user, tab.Id);
        Apply(tab, made.Panels);
        // After Add, _tabs.Count equals the new tab's position in Tabs because Standard holds 0.
        // For example, two own tabs plus the new one gives index 3.
        _active = _tabs.Count;
    }

    /// <summary>
    /// Sets the picked report on the tab's contents, then saves the panels that result.
    /// </summary>
    private async Task AddReportAsync(DashboardLayout tab)
    {
        var report = await AddReportSheet.PickAsync(Dialog);
        if (report is null) return;
        var contents = new TabContents(tab, StoreIds);
        contents.SetReport(report, true);
        Apply(tab, contents.Panels());
    }

    /// <summary>
    /// Saves only when the sheet reports a change, so closing it without edits writes nothing.
    /// </summary>
    private async Task AddPanelAsync(DashboardLayout tab)
    {
        var result = await AddToTabSheet.ShowAsync(Dialog, tab, StoreIds, wizard: false);
        if (result is { Changed: true }) Apply(tab, result.Panels);
    }

    /// <summary>
    /// The new name is kept only when the dialog was confirmed and returned a string.
    /// </summary>
    private async Task RenameAsync(DashboardLayout tab)
    {
        var dialog = await Dialog.ShowAsync<DashboardNameDialog>("Rename tab",
            new DialogParameters<DashboardNameDialog> { { x => x.Name, tab.Name } });
        if (await dialog.Result is not { Canceled: false, Data: string name }) return;
        tab.Name = name;
        Save();
    }

    /// <summary>
    /// confirm != true treats both "Cancel" and a dismissed box (null) as no. If the removed tab
    /// was the one set to open first, that choice is cleared before saving, and the view goes back
    /// to the built-in tab.
    /// </summary>
    private async Task RemoveAsync(DashboardLayout tab)
    {
        var confirm = await Dialog.ShowMessageBoxAsync("Remove tab",
            $"Remove the tab \"{Name(tab)}\"? Its panels go with it.", yesText: "Remove", cancelText: "Cancel");
        if (confirm != true) return;
        _tabs.Remove(tab);
        if (Layouts.First(_site, _user) == tab.Id) Layouts.SetFirst(_site, _user, null);
        Save();
        _active = 0;
    }

    /// <summary>
    /// Edits a copy of the panel list and then swaps it in through Apply. The dialog returns either
    /// a replacement panel, put at the same position, or the RemoveResult marker, which drops the
    /// panel.
    /// </summary>
    private async Task EditPanelAsync(DashboardLayout tab, DashboardPanel panel)
    {
        var dialog = await Dialog.ShowAsync<PanelSimpleSheet>(Title(panel),
            new DialogParameters<PanelSimpleSheet> { { x => x.Panel, panel } });
        var result = await dialog.Result;
        if (result is not { Canceled: false }) return;
        var panels = tab.Panels.ToList();
        var at = panels.IndexOf(panel);
        if (result.Data is DashboardPanel edited) panels[at] = edited;
        else if (Equals(result.Data, PanelSimpleSheet.RemoveResult)) panels.RemoveAt(at);
        Apply(tab, panels);
    }

    /// <summary>A button opens its page, on its period when it names one, or the venue's report it names.</summary>
    private void Open(ReportButton button)
    {
        // A route takes priority over a report id. For example, a route with a phrase that parses
        // for today opens the route plus "?run=1" and the period suffix. A blank or unparsable
        // phrase opens the bare route.
        if (!string.IsNullOrWhiteSpace(button.Route))
            Nav.NavigateTo(button.Route + (!string.IsNullOrWhiteSpace(button.Phrase) && PeriodPhrase.Parse(button.Phrase, VenueTime.Today) is { } period
                ? "?run=1" + BackOfficeSearchService.PeriodSuffix(period) : ""));
        else if (button.ReportId is { } id)
            Nav.NavigateTo($"backoffice/sets?r={id}");
    }

    /// <summary>
    /// A blank title falls back to the type's default title; otherwise the trimmed title is used.
    /// </summary>
    private static string Title(DashboardPanel panel)
        => string.IsNullOrWhiteSpace(panel.Title) ? DashboardPanelCard.DefaultTitle(panel.Type) : panel.Title.Trim();

    /// <summary>
    /// A blank label falls back to the report name and then to the route.
    /// </summary>
    private static string Label(ReportButton button)
        => string.IsNullOrWhiteSpace(button.Label) ? button.ReportName ?? button.Route : button.Label;

    /// <summary>The component that draws a panel of this type, or null when it is drawn here.</summary>
    private static Type? PanelComponent(DashboardPanelType type) => type switch
    {
        DashboardPanelType.TodaySales or DashboardPanelType.CurrentEod => typeof(TodaySalesPanel),
        DashboardPanelType.TaxBreakdown => typeof(TaxBreakdownPanel),
        DashboardPanelType.LabourToday => typeof(LabourTodayPanel),
        DashboardPanelType.RecentEods => typeof(RecentEodsPanel),
        DashboardPanelType.LiveSales => typeof(LiveSalesPanel),
        DashboardPanelType.ActiveOrders => typeof(ActiveOrdersPanel),
        DashboardPanelType.RecentReceipts => typeof(RecentReceiptsPanel),
        DashboardPanelType.Cashups => typeof(CashupsPanel),
        DashboardPanelType.OnShift => typeof(OnShiftPanel),
        DashboardPanelType.DeletedToday => typeof(DeletedTodayPanel),
        DashboardPanelType.AuditTrail => typeof(AuditTrailPanel),
        DashboardPanelType.SalesTrend => typeof(SalesTrendPanel),
        DashboardPanelType.PrintQueue => typeof(PrintQueuePanel),
        DashboardPanelType.PrintQueueStores => typeof(PrintQueueStoresPanel),
        DashboardPanelType.ReportSearch => typeof(ReportSearchPanel),
        _ when SummaryBreakdownPanel.Draws(type) => typeof(SummaryBreakdownPanel),
        _ => null,
    };

    /// <summary>Columns of the 12-column grid a panel spans, as its thumbnail shows it.</summary>
    private static int Span(PanelSize size) => size switch { PanelSize.Compact => 4, PanelSize.Large => 12, _ => 6 };

    /// <summary>
    /// Draws the page title, the header, then either the permission warning or the alerts followed
    /// by one tab panel per layout.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(b => b.AddContent(2, "Dashboard")));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "style", "padding:16px;");
        // The header is drawn even without permission; it hides its own buttons in that case.
        RenderHeader(builder);

        if (!Session.CanViewReports)
        {
            builder.OpenComponent<MudAlert>(5);
            builder.AddComponentParameter(6, "Severity", Severity.Warning);
            builder.AddComponentParameter(7, "Variant", Variant.Outlined);
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(b => b.AddContent(9, "You do not have permission to view reports.")));
            builder.CloseComponent();
        }
        else
        {
            // Only alerts for the visible panels of the tab on screen are shown, one error bar
            // each.
            foreach (var alarm in Alerts.For(Active.Panels.Where(p => p.Visible)))
            {
                builder.OpenComponent<MudAlert>(10);
                builder.AddComponentParameter(11, "Severity", Severity.Error);
                builder.AddComponentParameter(12, "Dense", true);
                builder.AddComponentParameter(13, "Class", "mb-2 dashboard-alarm");
                builder.AddAttribute(14, "ChildContent", (RenderFragment)(b => b.AddContent(15, alarm)));
                builder.CloseComponent();
            }

            builder.OpenComponent<MudTabs>(16);
            builder.AddComponentParameter(17, "Rounded", true);
            builder.AddComponentParameter(18, "ApplyEffectsToContainer", true);
            builder.AddComponentParameter(19, "PanelClass", "pt-3");
            // Two-way binding: picking a tab writes its index back to _active, which Active and
            // the header then read.
            builder.AddComponentParameter(20, "ActivePanelIndex", _active);
            builder.AddComponentParameter(21, "ActivePanelIndexChanged", EventCallback.Factory.Create<int>(this, i => _active = i));
            builder.AddAttribute(22, "ChildContent", (RenderFragment)(tabs =>
            {
                foreach (var tab in Tabs)
                {
                    tabs.OpenComponent<MudTabPanel>(23);
                    // Keyed by the layout object so adding or removing tabs doesn't hand one tab's
                    // rendered content to another.
                    tabs.SetKey(tab);
                    tabs.AddComponentParameter(24, "Text", Name(tab));
                    tabs.AddAttribute(25, "ChildContent", (RenderFragment)(b => RenderTab(b, tab)));
                    tabs.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// "New tab" and "How to" appear for anyone who can view reports. Add, Rename and Remove appear
    /// only when an own tab is active, and they act on that tab.
    /// </summary>
    private void RenderHeader(RenderTreeBuilder builder)
    {
        var tab = Active;
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex align-center flex-wrap mb-2");
        builder.AddAttribute(2, "style", "gap:8px;");

        builder.OpenComponent<MudText>(3);
        builder.AddComponentParameter(4, "Typo", Typo.h6);
        builder.AddComponentParameter(5, "Class", "flex-grow-1");
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(b => b.AddContent(7, "Dashboard")));
        builder.CloseComponent();

        if (Session.CanViewReports)
        {
            Button(builder, 8, "New tab", Icons.Material.Filled.Add, NewTabAsync);
            if (IsOwn(tab))
            {
                builder.OpenComponent<MudMenu>(9);
                builder.AddComponentParameter(10, "Label", "Add");
                builder.AddComponentParameter(11, "StartIcon", Icons.Material.Filled.PlaylistAdd);
                builder.AddComponentParameter(12, "Size", Size.Small);
                builder.AddComponentParameter(13, "Dense", true);
                builder.AddComponentParameter(14, "AnchorOrigin", (Origin?)Origin.BottomLeft);
                builder.AddComponentParameter(15, "TransformOrigin", Origin.TopLeft);
                builder.AddAttribute(16, "ChildContent", (RenderFragment)(m =>
                {
                    m.OpenComponent<MudMenuItem>(17);
                    m.AddComponentParameter(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddReportAsync(tab)));
                    m.AddAttribute(19, "ChildContent", (RenderFragment)(t => t.AddContent(20, "A report…")));
                    m.CloseComponent();
                    m.OpenComponent<MudMenuItem>(21);
                    m.AddComponentParameter(22, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddPanelAsync(tab)));
                    m.AddAttribute(23, "ChildContent", (RenderFragment)(t => t.AddContent(24, "Panels…")));
                    m.CloseComponent();
                }));
                builder.CloseComponent();
                Button(builder, 25, "Rename", Icons.Material.Filled.Edit, () => RenameAsync(tab));
                Button(builder, 26, "Remove", Icons.Material.Filled.Delete, () => RemoveAsync(tab));
            }
            Button(builder, 27, "How to", Icons.Material.Filled.PlayCircleOutline, () => HowToFilmDialog.ShowAsync(Dialog));
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Wraps each button in a region so the inner sequence numbers 0–5 can repeat across calls.
    /// </summary>
    private void Button(RenderTreeBuilder builder, int sequence, string text, string icon, Func<Task> onClick)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Size", Size.Small);
        builder.AddComponentParameter(2, "StartIcon", icon);
        builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(b => b.AddContent(5, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Only visible panels are drawn. A tab with none shows a hint instead of an empty grid.
    /// </summary>
    private void RenderTab(RenderTreeBuilder builder, DashboardLayout tab)
    {
        var panels = tab.Panels.Where(p => p.Visible).ToList();
        if (panels.Count == 0)
        {
            builder.OpenComponent<MudText>(0);
            builder.AddComponentParameter(1, "Typo", Typo.body2);
            builder.AddComponentParameter(2, "Style", "opacity:0.7;");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(b => b.AddContent(4, "Nothing on this tab yet: Add a report or some panels.")));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudGrid>(5);
        builder.AddComponentParameter(6, "Spacing", 2);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(grid =>
        {
            foreach (var panel in panels)
            {
                grid.OpenComponent<MudItem>(8);
                // Keyed by panel so a removed or replaced panel doesn't reuse another panel's
                // component state.
                grid.SetKey(panel);
                // Full width on small screens; from the md breakpoint up the panel takes 4, 6 or
                // 12 of the 12 columns according to its size.
                grid.AddComponentParameter(9, "xs", 12);
                grid.AddComponentParameter(10, "md", Span(panel.Size));
                grid.AddAttribute(11, "ChildContent", (RenderFragment)(item => RenderPanel(item, tab, panel)));
                grid.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Each card has a header row (title, optional subtitle, link menu, and a tune button on own
    /// tabs) and a body chosen by panel type.
    /// </summary>
    private void RenderPanel(RenderTreeBuilder builder, DashboardLayout tab, DashboardPanel panel)
    {
        builder.OpenComponent<MudPaper>(0);
        builder.AddComponentParameter(1, "Class", "pa-3 dashboard-panel");
        builder.AddComponentParameter(2, "Elevation", 1);
        builder.AddComponentParameter(3, "Style", "height:100%;");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenElement(5, "div");
            card.AddAttribute(6, "class", "d-flex align-center mb-2");
            card.AddAttribute(7, "style", "gap:4px;");
            card.OpenElement(8, "div");
            card.AddAttribute(9, "class", "flex-grow-1");
            card.OpenComponent<MudText>(10);
            card.AddComponentParameter(11, "Typo", Typo.subtitle1);
            card.AddComponentParameter(12, "Style", "font-weight:600;");
            card.AddAttribute(13, "ChildContent", (RenderFragment)(t => t.AddContent(14, Title(panel))));
            card.CloseComponent();
            if (!string.IsNullOrWhiteSpace(panel.Subtitle))
            {
                card.OpenComponent<MudText>(15);
                card.AddComponentParameter(16, "Typo", Typo.caption);
                card.AddComponentParameter(17, "Style", "opacity:0.7;");
                card.AddAttribute(18, "ChildContent", (RenderFragment)(t => t.AddContent(19, panel.Subtitle)));
                card.CloseComponent();
            }
            card.CloseElement();
            if (PanelLinks.HasMenu(panel.Type))
            {
                card.OpenComponent<PanelLinkMenu>(20);
                card.AddComponentParameter(21, "Config", panel);
                card.CloseComponent();
            }
            // The built-in tab has no tune button, so its panels cannot be changed from here.
            if (IsOwn(tab))
            {
                card.OpenComponent<MudIconButton>(22);
                card.AddComponentParameter(23, "Icon", Icons.Material.Filled.Tune);
                card.AddComponentParameter(24, "Size", Size.Small);
                card.AddComponentParameter(25, "aria-label", "Change " + Title(panel));
                card.AddComponentParameter(26, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditPanelAsync(tab, panel)));
                card.CloseComponent();
            }
            card.CloseElement();

            // The button list is drawn inline, inside a region so RenderButtons can use its own
            // sequence numbers.
            if (panel.Type == DashboardPanelType.ReportButtons)
            {
                card.OpenRegion(27);
                RenderButtons(card, panel);
                card.CloseRegion();
            }
            else if (PanelComponent(panel.Type) is { } component)
            {
                // The panel component is chosen at run time. Each new _tick gives it a changed
                // RefreshTick.
                card.OpenComponent(28, component);
                card.AddComponentParameter(29, "Config", panel);
                card.AddComponentParameter(30, "RefreshTick", _tick);
                // A search hit opens its report as a button here does.
                if (panel.Type == DashboardPanelType.ReportSearch) card.AddComponentParameter(36, "OnOpen", EventCallback.Factory.Create<ReportButton>(this, Open));
                card.CloseComponent();
            }
            else
            {
                // Types with no component and that are not button lists show only their
                // description.
                card.OpenComponent<MudText>(31);
                card.AddComponentParameter(32, "Typo", Typo.body2);
                card.AddComponentParameter(33, "Style", "opacity:0.7;");
                card.AddAttribute(34, "ChildContent", (RenderFragment)(t => t.AddContent(35, DashboardPanelCard.Description(panel.Type))));
                card.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>A Reports list: its buttons as a list or a grid, then the venue's report sets when it shows them.</summary>
    private void RenderButtons(RenderTreeBuilder builder, DashboardPanel panel)
    {
        // The button size sets the grid's column count, the button size and the minimum height.
        var m = ReportButtonsPanel.Metrics(panel.ButtonSize);
        // ButtonsAsList is nullable, and only true gives the list layout; null or false gives the
        // grid.
        var asList = panel.ButtonsAsList == true;
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dashboard-buttons mb-2");
        builder.AddAttribute(2, "style", asList ? "display:flex; flex-direction:column; gap:4px;" : ReportButtonsPanel.GridStyle(m.Columns));
        // A template's button for a report page the application no longer has is left out.
        foreach (var button in (panel.Buttons ?? []).Where(b => !ReportCatalog.IsGone(b.Route)))
        {
            // A button with a caption is a full-width heading row rather than a button, and the
            // loop moves on without drawing a button for it.
            if (!string.IsNullOrWhiteSpace(button.Caption))
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "style", $"grid-column:1 / -1; padding:2px 8px; font-weight:600; background:{button.Color};");
                builder.AddContent(5, button.Caption);
                builder.CloseElement();
                continue;
            }
            builder.OpenComponent<MudButton>(6);
            builder.AddComponentParameter(7, "Variant", asList ? Variant.Text : Variant.Filled);
            builder.AddComponentParameter(8, "Color", Color.Secondary);
            builder.AddComponentParameter(9, "Size", m.Size);
            builder.AddComponentParameter(10, "FullWidth", true);
            // In a list, buttons have text style with no minimum height or colour. In the grid
            // they get the minimum height from the size metrics and their own background colour
            // when one is set.
            builder.AddComponentParameter(11, "Style", $"justify-content:flex-start; text-transform:none;{(asList ? "" : $" min-height:{m.Height}px;")}"
                + (!asList && !string.IsNullOrWhiteSpace(button.Color) ? $" background:{button.Color};" : ""));
            builder.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Open(button)));
            builder.AddAttribute(13, "ChildContent", (RenderFragment)(t => t.AddContent(14, Label(button))));
            builder.CloseComponent();
        }
        builder.CloseElement();

        // Report sets appear only when the panel asks for them, and they refresh on the same tick
        // as the other panels.
        if (panel.ShowReportSets == true)
        {
            builder.OpenComponent<ReportSetGroups>(15);
            builder.AddComponentParameter(16, "Config", panel);
            builder.AddComponentParameter(17, "RefreshTick", _tick);
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Stops the timer and unsubscribes from alerts so neither keeps this page alive or calls
    /// StateHasChanged after it has gone.
    /// </summary>
    public void Dispose()
    {
        _timer?.Dispose();
        Alerts.Changed -= OnAlertsChanged;
    }
}
