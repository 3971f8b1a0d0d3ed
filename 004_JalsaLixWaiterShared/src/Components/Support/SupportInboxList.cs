/*
 * Shows the support inbox as a filter bar above a list of request rows, each a link to its
 * request. OnParametersSetAsync asks DirectorySitesService again only when the status band or the
 * search text changes, while the type filter and the order are applied to the rows already loaded,
 * by Shown, at every render. Every filter control writes its value into the address through
 * SetQuery, and the new values come back as parameters, so the address is the one place the chosen
 * filters are kept. ReloadAsync sets the loaded page, an error text and a loading flag, and
 * BuildRenderTree reads them to choose between the alert, the spinner, the empty notice and the
 * rows.
 */
using JalsaLix.Waiter.Shared.Pages.Support;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components.Support;

/// <summary>
/// The support staff's inbox on the Get help page: every venue's requests, by status band, with a
/// search, a type filter and an order. The filters live in the page's address (show=, type=, q=,
/// sort=), so a Back from a request returns to the inbox as it was.
/// </summary>
public class SupportInboxList : ComponentBase
{
    [Inject] private DirectorySitesService DirSites { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;

    [Parameter] public SupportConfig Config { get; set; } = default!;
    /// <summary>The status band: new, investigating, waiting, answered, closed or archived; empty = all open.</summary>
    [Parameter] public string? Show { get; set; }
    /// <summary>Only requests of this type; empty = every type.</summary>
    [Parameter] public string? Type { get; set; }
    /// <summary>
    /// The search text sent to the Directory; the search box is set back to it on every parameter
    /// set.
    /// </summary>
    [Parameter] public string? Q { get; set; }
    /// <summary>"created", "site" or "number"; empty = last change first.</summary>
    [Parameter] public string? Sort { get; set; }
    /// <summary>Where the page's Back leads, passed on to the requests opened from here.</summary>
    [Parameter] public string? Back { get; set; }
    /// <summary>The sign-in ran out: the page shows its sign-in prompt.</summary>
    [Parameter] public EventCallback OnSignIn { get; set; }

    /// <summary>
    /// The empty value is the "Open" band and matches an empty Show, so no show= in the address
    /// selects it.
    /// </summary>
    private static readonly (string Value, string Label)[] Bands =
        [("", "Open"), ("new", "New"), ("investigating", "Investigating"), ("waiting", "Waiting"),
         ("answered", "Answered"), ("closed", "Closed"), ("archived", "Archived")];

    private static readonly (string Value, string Label)[] Orders =
        [("", "Last change"), ("created", "Newest"), ("site", "Site"), ("number", "Number")];

    /// <summary>
    /// The last page that loaded; a later failed load leaves it in place, so the old rows stay
    /// under the error alert.
    /// </summary>
    private SupportTicketPage? _page;
    private string? _error;
    private bool _loading;
    /// <summary>
    /// The band and search key of the last request, compared so that a type or order change does
    /// not cause a reload.
    /// </summary>
    private string? _loadedFor;
    /// <summary>
    /// What the search box holds; it reaches the address, and so the Directory, only on Enter or
    /// when the box is cleared.
    /// </summary>
    private string _search = "";

    protected override async Task OnParametersSetAsync()
    {
        // Resetting the box here means text typed but never sent is dropped when the address
        // changes, for example when a band is picked.
        _search = Q ?? "";
        // Only the band and the search are asked of the Directory; type and order are applied here.
        var key = $"{Show}|{Q}";
        // For example, going from show=new to show=new&type=x keeps the key "new|", so only the
        // render changes.
        if (key == _loadedFor) return;
        _loadedFor = key;
        await ReloadAsync();
    }

    /// <summary>Asks the Directory for the inbox again (the page's refresh).</summary>
    public async Task ReloadAsync()
    {
        // StateHasChanged here lets the spinner appear before the call is awaited; the spinner
        // shows only while no page has loaded yet.
        _loading = true;
        _error = null;
        StateHasChanged();
        try
        {
            // Always the first 100 rows of the inbox for the band and search; anything beyond that
            // is only counted in the page's Total.
            var r = await DirSites.ListSupportTicketsAsync("inbox", Show, Q, 0, 100);
            if (r.Ok)
            {
                _page = r.Value;
                // Called only after a successful load.
                SupportRequests.KeepListPath(DirSites, Nav);
                return;
            }
            // An expired sign-in goes to the page's sign-in prompt and sets no error text.
            if (r.Status == DirectoryCallStatus.NotSignedIn)
            {
                await OnSignIn.InvokeAsync();
                return;
            }
            // Any status other than Forbidden, success or not signed in is shown as a connection
            // problem.
            _error = r.Status == DirectoryCallStatus.Forbidden
                ? "The inbox is open to support staff only."
                : "Couldn't reach the Directory - check the connection and try again.";
        }
        finally
        {
            // Runs on every path, including the early returns after success and after the sign-in
            // callback.
            _loading = false;
        }
    }

    // The filters are written into the address; the page hands them back as parameters.
    private void SetQuery(string name, string? value)
        => Nav.NavigateTo(Nav.GetUriWithQueryParameter(name, string.IsNullOrWhiteSpace(value) ? null : value.Trim()),
            forceLoad: false, replace: true);

    /// <summary>
    /// Only Enter sends the search, so each key press does not navigate and reload.
    /// </summary>
    private void OnSearchKey(KeyboardEventArgs e)
    {
        if (e.Key == "Enter") SetQuery("q", _search);
    }

    /// <summary>The rows shown: of the chosen type, in the chosen order.</summary>
    internal static IEnumerable<SupportTicketRow> Shown(IEnumerable<SupportTicketRow> rows, string? type, string? sort)
    {
        // The chosen type is trimmed and matched without regard to case, so " Bug" and "bug"
        // select the same rows.
        var typed = string.IsNullOrWhiteSpace(type)
            ? rows
            : rows.Where(t => string.Equals(t.Type, type.Trim(), StringComparison.OrdinalIgnoreCase));
        // The order is matched in lower case, so "Site" picks the site order; an unknown value
        // falls to last change first.
        return (sort ?? "").ToLowerInvariant() switch
        {
            "created" => typed.OrderByDescending(t => t.CreatedUtc),
            "site" => typed.OrderBy(t => t.SiteName, StringComparer.OrdinalIgnoreCase).ThenByDescending(t => t.UpdatedUtc),
            "number" => typed.OrderByDescending(t => t.Number ?? 0),
            _ => typed.OrderByDescending(t => t.UpdatedUtc),
        };
    }

    /// <summary>
    /// Null when no page or no counts have loaded, so the band labels show without a number. "Open"
    /// is the sum of the four open states, leaving out closed and archived: 2 new, 1 investigating,
    /// 0 waiting and 3 answered gives "Open (6)".
    /// </summary>
    private int? CountOf(string band) => _page?.Counts is not { } c ? null : band switch
    {
        "new" => c.New,
        "investigating" => c.Investigating,
        "waiting" => c.Waiting,
        "answered" => c.Answered,
        "closed" => c.Closed,
        "archived" => c.Archived,
        _ => c.New + c.Investigating + c.Waiting + c.Answered,
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The filters are drawn first and always, so they stay usable while loading and after an
        // error.
        RenderFilters(builder);

        if (_error is not null)
        {
            builder.OpenComponent<MudAlert>(40);
            builder.AddComponentParameter(41, "Severity", Severity.Warning);
            builder.AddComponentParameter(42, "Variant", Variant.Outlined);
            builder.AddComponentParameter(43, "Class", "mb-3");
            builder.AddAttribute(44, "ChildContent", (RenderFragment)(t => t.AddContent(45, _error)));
            builder.CloseComponent();
        }

        if (_page is null)
        {
            // With no page and no load running, for example after a failed first load, nothing
            // follows the filters and the alert.
            if (_loading)
            {
                builder.OpenElement(46, "div");
                builder.AddAttribute(47, "class", "support-center");
                builder.OpenComponent<MudProgressCircular>(48);
                builder.AddComponentParameter(49, "Indeterminate", true);
                builder.CloseComponent();
                builder.CloseElement();
            }
            return;
        }

        // The type filter can empty a non-empty page, and then the notice below says there are no
        // requests.
        var rows = Shown(_page.Items, Type, Sort).ToList();
        if (rows.Count == 0)
        {
            builder.OpenComponent<MudAlert>(50);
            builder.AddComponentParameter(51, "Severity", Severity.Normal);
            builder.AddComponentParameter(52, "Variant", Variant.Outlined);
            builder.AddAttribute(53, "ChildContent", (RenderFragment)(t => t.AddContent(54, "No requests here.")));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudPaper>(55);
        builder.AddComponentParameter(56, "Elevation", 1);
        builder.AddComponentParameter(57, "Class", "support-list");
        builder.AddAttribute(58, "ChildContent", (RenderFragment)(list =>
        {
            foreach (var t in rows)
                RenderRow(list, t);
        }));
        builder.CloseComponent();

        // Compared with the loaded rows, not with the filtered ones: a Total of 240 against 100
        // loaded rows shows "Showing the latest 100 of 240".
        if (_page.Total > _page.Items.Count)
        {
            builder.OpenComponent<MudText>(59);
            builder.AddComponentParameter(60, "Typo", Typo.caption);
            builder.AddComponentParameter(61, "Class", "mud-text-secondary d-block mt-2");
            builder.AddAttribute(62, "ChildContent", (RenderFragment)(c =>
                c.AddContent(63, $"Showing the latest {_page.Items.Count} of {_page.Total} - search to narrow them down.")));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Sequence numbers 40 to 63 are used in BuildRenderTree, so the order select here goes on from
    /// 64.
    /// </summary>
    private void RenderFilters(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "d-flex align-center flex-wrap mb-3");
        b.AddAttribute(2, "style", "gap:8px;");

        b.OpenComponent<MudToggleGroup<string>>(3);
        b.AddComponentParameter(4, "Value", Show ?? "");
        // Picking "Open" sends an empty value, which SetQuery turns into removing show= from the
        // address.
        b.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, v => SetQuery("show", v)));
        b.AddComponentParameter(6, "Size", Size.Small);
        b.AddComponentParameter(7, "Color", Color.Primary);
        b.AddComponentParameter(8, "SelectionMode", SelectionMode.SingleSelection);
        b.AddComponentParameter(9, "Class", "support-bands");
        b.AddAttribute(10, "ChildContent", (RenderFragment)(g =>
        {
            foreach (var (value, label) in Bands)
            {
                var count = CountOf(value);
                g.OpenComponent<MudToggleItem<string>>(11);
                g.AddComponentParameter(12, "Value", value);
                g.AddComponentParameter(13, "Text", count is null ? label : $"{label} ({count})");
                g.CloseComponent();
            }
        }));
        b.CloseComponent();

        b.OpenComponent<MudTextField<string>>(14);
        b.AddComponentParameter(15, "Value", _search);
        // Only the local text changes while typing; the address stays as it is until Enter.
        b.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _search = v ?? ""));
        b.AddComponentParameter(17, "Immediate", true);
        b.AddComponentParameter(18, "Placeholder", "Search - press Enter");
        b.AddComponentParameter(19, "Adornment", Adornment.Start);
        b.AddComponentParameter(20, "AdornmentIcon", Icons.Material.Filled.Search);
        b.AddComponentParameter(21, "Margin", Margin.Dense);
        b.AddComponentParameter(22, "Variant", Variant.Outlined);
        b.AddComponentParameter(23, "Clearable", true);
        // Clearing the box removes q= at once, which starts a reload without the search.
        b.AddComponentParameter(24, "OnClearButtonClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetQuery("q", null)));
        b.AddComponentParameter(25, "OnKeyUp", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnSearchKey));
        b.AddComponentParameter(26, "Style", "max-width:260px;");
        b.CloseComponent();

        // The type choices come from the loaded rows only, without blanks and without duplicates
        // that differ only in case.
        var types = _page?.Items.Select(t => t.Type).Where(t => !string.IsNullOrWhiteSpace(t))
            .Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(t => t).ToList() ?? [];
        // A type that is already chosen keeps the select on screen even when no loaded row has it,
        // so the filter can still be cleared.
        if (types.Count > 0 || !string.IsNullOrWhiteSpace(Type))
        {
            b.OpenComponent<MudSelect<string>>(27);
            b.AddComponentParameter(28, "Value", Type ?? "");
            b.AddComponentParameter(29, "ValueChanged", EventCallback.Factory.Create<string>(this, v => SetQuery("type", v)));
            b.AddComponentParameter(30, "Label", "Type");
            b.AddComponentParameter(31, "Dense", true);
            b.AddComponentParameter(32, "Margin", Margin.Dense);
            b.AddComponentParameter(33, "Style", "max-width:180px;");
            b.AddAttribute(34, "ChildContent", (RenderFragment)(s =>
            {
                Option(s, 35, "", "Every type");
                foreach (var type in types)
                    Option(s, 36, type!, SupportRequests.TypeChip(type, true) ?? type!);
            }));
            b.CloseComponent();
        }

        b.OpenComponent<MudSelect<string>>(37);
        b.AddComponentParameter(38, "Value", Sort ?? "");
        b.AddComponentParameter(39, "ValueChanged", EventCallback.Factory.Create<string>(this, v => SetQuery("sort", v)));
        b.AddComponentParameter(64, "Label", "Order");
        b.AddComponentParameter(65, "Dense", true);
        b.AddComponentParameter(66, "Margin", Margin.Dense);
        b.AddComponentParameter(67, "Style", "max-width:160px;");
        b.AddAttribute(68, "ChildContent", (RenderFragment)(s =>
        {
            foreach (var (value, label) in Orders)
                Option(s, 69, value, label);
        }));
        b.CloseComponent();

        b.CloseElement();
    }

    private static void Option(RenderTreeBuilder b, int sequence, string value, string label)
    {
        // A region gives each option its own sequence numbers, so the same sequence can be used
        // for every option in a loop.
        b.OpenRegion(sequence);
        b.OpenComponent<MudSelectItem<string>>(0);
        b.AddComponentParameter(1, "Value", value);
        b.AddAttribute(2, "ChildContent", (RenderFragment)(t => t.AddContent(3, label)));
        b.CloseComponent();
        b.CloseRegion();
    }

    private void RenderRow(RenderTreeBuilder b, SupportTicketRow t)
    {
        b.OpenElement(0, "a");
        // Keying the link by the request id lets rows keep their elements when the order or filter
        // moves them around.
        b.SetKey(t.Id);
        b.AddAttribute(1, "class", "support-row");
        // The id is escaped for the address, and the page's Back is passed on so the request can
        // lead back to this inbox.
        b.AddAttribute(2, "href", SupportRequests.WithFrom("support/" + Uri.EscapeDataString(t.Id), Back));

        b.OpenElement(3, "div");
        b.AddAttribute(4, "class", "support-row__main");
        b.OpenElement(5, "div");
        b.AddAttribute(6, "class", "support-row__summary");
        // For example, number 12 with no summary text shows "#12 (no text)"; a request without a
        // number has no prefix.
        b.AddContent(7, (t.Number is { } nr ? $"#{nr} " : "")
                        + (string.IsNullOrWhiteSpace(t.Summary) ? "(no text)" : SupportRichText.Plain(t.Summary)));
        b.CloseElement();
        if (!string.IsNullOrWhiteSpace(t.InShort))
        {
            b.OpenElement(8, "div");
            b.AddAttribute(9, "class", "support-row__inshort");
            b.AddContent(10, t.InShort);
            b.CloseElement();
        }
        b.OpenElement(11, "div");
        b.AddAttribute(12, "class", "support-row__meta");
        // The change time is shown in the device's local time, in the short date and time form;
        // media counts of zero are left out.
        b.AddContent(13, $"{t.SiteName} · {t.FiledBy} · {t.UpdatedUtc.ToLocalTime():g}"
                         + (t.PhotoCount > 0 ? $" · {t.PhotoCount} photo(s)" : "")
                         + (t.VoiceCount > 0 ? $" · {t.VoiceCount} voice" : "")
                         + (t.VideoCount > 0 ? $" · {t.VideoCount} video" : ""));
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(14, "div");
        b.AddAttribute(15, "class", "support-row__side");
        // HasFinding may be unset; only a true value shows the icon.
        if (t.HasFinding == true)
        {
            b.OpenComponent<MudIcon>(16);
            b.AddComponentParameter(17, "Icon", Icons.Material.Filled.AutoAwesome);
            b.AddComponentParameter(18, "Size", Size.Small);
            b.AddComponentParameter(19, "Color", Color.Secondary);
            b.AddComponentParameter(20, "title", "Claude's finding is in");
            b.CloseComponent();
        }
        // The type chip appears only when TypeChip gives text for the type; the status chip is
        // always shown.
        if (SupportRequests.TypeChip(t.Type, true) is { } type)
            Chip(b, 21, type, Color.Default);
        Chip(b, 22, SupportRequests.StatusLabel(t.Status, true), SupportHome.StatusColor(t.Status));
        b.CloseElement();

        b.CloseElement();
    }

    private static void Chip(RenderTreeBuilder b, int sequence, string text, Color color)
    {
        // Its own region gives each chip a fresh sequence space, as for the options above.
        b.OpenRegion(sequence);
        b.OpenComponent<MudChip<string>>(0);
        b.AddComponentParameter(1, "Size", Size.Small);
        b.AddComponentParameter(2, "Variant", Variant.Outlined);
        b.AddComponentParameter(3, "Color", color);
        b.AddAttribute(4, "ChildContent", (RenderFragment)(c => c.AddContent(5, text)));
        b.CloseComponent();
        b.CloseRegion();
    }
}
