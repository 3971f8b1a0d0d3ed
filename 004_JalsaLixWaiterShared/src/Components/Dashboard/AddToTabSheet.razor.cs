using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components.Dashboard;

/// <summary>
/// Making a tab and turning one into something else are the same sheet — only the header
/// and the buttons move on it.
/// </summary>
public partial class AddToTabSheet : ComponentBase
{
    public const string WizardTitle = "What's on it";
    public const string CustomizeTitle = "What's on this tab";
    public const string NameTitle = "Name it";

    private TabContents _edit = null!;
    private string _query = "";
    // Wizard: no tab exists yet, so the naming is page two rather than a row.
    private bool _naming;
    private string _name = "";
    private bool _openFirst;

    // The venue's report sets, as a report catalog. Fetched once: until they
    // arrive the sheet offers the fixed reports and the sets simply are not there.
    private IReadOnlyList<ReportCatalog.Group> _groups = ReportCatalog.Build(null);
    private bool _loadingSets = true;

    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private JalsaLixApi Api { get; set; } = null!;

    [Parameter, EditorRequired] public DashboardLayout Tab { get; set; } = null!;
    /// <summary>The stores the tab covers.</summary>
    [Parameter] public IReadOnlyList<string> StoreIds { get; set; } = Array.Empty<string>();
    [Parameter] public bool Wizard { get; set; }

    public static DialogOptions Options => new()
    {
        CloseButton = true,
        MaxWidth = MaxWidth.Small,
        FullWidth = true,
    };

    public static async Task<Result?> ShowAsync(
        IDialogService dialog, DashboardLayout tab, IReadOnlyList<string> storeIds, bool wizard)
    {
        var parameters = new DialogParameters<AddToTabSheet>
        {
            { x => x.Tab, tab },
            { x => x.StoreIds, storeIds },
            { x => x.Wizard, wizard },
        };
        // This title only covers the first render. From then on TitleText drives the header,
        // including the "Name it" page.
        var dialogRef = await dialog.ShowAsync<AddToTabSheet>(wizard ? WizardTitle : CustomizeTitle, parameters, Options);
        var result = await dialogRef.Result;
        // Null when the sheet is cancelled or closed without a result, so callers only act on a
        // non-null Result.
        return result?.Canceled == false ? result.Data as Result : null;
    }

    private string TitleText => _naming ? NameTitle
        : Wizard ? WizardTitle
        : CustomizeTitle;

    protected override void OnInitialized()
    {
        // The working copy is built once from Tab and StoreIds. Later changes to those parameters
        // do not reach it, and the caller's tab is left as it was until the Result is applied.
        _edit = new TabContents(Tab, StoreIds);
        _name = Tab.Name;
    }

    protected override async Task OnInitializedAsync()
    {
        try
        {
            var result = await Api.GetReportSetsAsync();
            if (result.Success && result.Value is { IsError: false, Items: { } sets })
                _groups = ReportCatalog.Build(sets);
        }
        catch
        {
            // Offline, or the server hasn't the route yet: the fixed reports still apply.
        }
        // Cleared whether the fetch worked, failed or threw. The spinner always goes, and the
        // "Nothing matches" line can show after that.
        _loadingSets = false;
    }

    /// <summary>
    /// On a phone, the sheet becomes the whole window rather than a little card in the
    /// middle of it. The lists are long — every figure the venue keeps, and every report
    /// set it has — and a dialog made for two buttons is the wrong size for that.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender) return;
        try
        {
            var module = await JS.InvokeAsync<IJSObjectReference>(
                "import", "./_content/JalsaLix.Waiter.Shared/editDialog.js");
            await using (module)
            {
                if (await module.InvokeAsync<bool>("isPhone"))
                {
                    // Set before the resize, so the open-first switch reads "this phone".
                    // Everywhere else it keeps "device".
                    _deviceWord = "phone";
                    await MudDialog.SetOptionsAsync(Options with { FullScreen = true });
                }
            }
        }
        catch { }
    }

    private int FiguresOn => _edit.Figures.Count(f => _edit.Shows(f.Type));
    /// <summary>
    /// Counted by key after Distinct, so a button listed in two groups counts as one report on the
    /// tab.
    /// </summary>
    private int ReportsOn => _groups.SelectMany(g => g.Entries).Where(e => _edit.Has(e.Button))
        .Select(e => TabContents.KeyOf(e.Button)).Distinct().Count();

    /// <summary>
    /// aria-checked needs lowercase "true"/"false", and bool.ToString() gives "True".
    /// </summary>
    private static string Aria(bool on) => on ? "true" : "false";

    private static string Tick(bool on) => on ? MudBlazor.Icons.Material.Filled.CheckBox
        : MudBlazor.Icons.Material.Filled.CheckBoxOutlineBlank;

    /// <summary>A tab standing in for itself, one mode — memoised like any render-time layout.</summary>
    private readonly Dictionary<(DashboardPanelType, bool?), DashboardLayout> _glyphs = new();
    private DashboardLayout Glyph(DashboardPanelType type, bool? asList)
    {
        // Cached per (type, mode), so each render hands TabThumb the same layout instance rather
        // than a new one.
        if (!_glyphs.TryGetValue((type, asList),
            out var layout))
            _glyphs[(type, asList)] = layout = new DashboardLayout
            {
                Panels = { new() { Type = type, ButtonsAsList = asList, Size = PanelSize.Large } },
            };
        return layout;
    }

    // The stable key a list row toggles by — its place on the tab, not its copy.
    private int ListIndex(DashboardPanel list)
    {
        // Matched by reference, so two lists with equal contents still get their own keys. A list
        // not on the tab gives -1.
        for (var i = 0; i < _edit.Lists.Count; i++) if (ReferenceEquals(_edit.Lists[i], list)) return i;
        return -1;
    }

    // What a list is called when the dashboard draws it. Read where a row is drawn,
    // never stored — the same rule as every name on a tab.
    private static string ListName(DashboardPanel list)
        => string.IsNullOrWhiteSpace(list.Title)
            ? DashboardPanelCard.DefaultTitle(list.Type)
            : list.Title.Trim();

    private static string ListHint(DashboardPanel list)
    {
        // A list with no Buttons counts as zero. Without report sets that reads "0 reports".
        var count = list.Buttons?.Count ?? 0;
        if (list.ShowReportSets == true)
            return count > 0 ? $"Your venue's report sets and {count} more" : "Your venue's report sets";
        return count == 1 ? "1 report" : $"{count} reports";
    }

    // Searching words is honest only because every row says the same things as words.
    private string[] Terms => (_query ?? "").Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);

    private bool MatchesFigure(TabContents.Figure f)
    {
        // The group heading is included, so searching a heading finds all of its figures.
        var hay = $"{f.Name} {f.Hint} {TabContents.Heading(f.Group)}";
        return Terms.All(t => hay.Contains(t, StringComparison.OrdinalIgnoreCase));
    }

    private bool MatchesList(DashboardPanel list)
    {
        var hay = $"{ListName(list)} {ListHint(list)}";
        return Terms.All(t => hay.Contains(t, StringComparison.OrdinalIgnoreCase));
    }

    private string _deviceWord = "device";

    private static void OnRowKey(KeyboardEventArgs e, Action toggle)
    {
        // Enter or Space toggles, the same way as a native checkbox.
        if (e.Key is "Enter" or " ") toggle();
    }

    private void OnNameKey(KeyboardEventArgs e)
    {
        // Naming is the one field on the sheet, so enter is "do it" rather than "type".
        if (e.Key == "Enter") Create();
    }

    /// <summary>
    /// A plain update carries no name, and OpenFirst stays false.
    /// </summary>
    private void Update()
        => MudDialog.Close(DialogResult.Ok(new Result(_edit.Panels(), _edit.Changed)));

    private void Create()
    {
        // The name is the one thing worth writing down, so the button stays put until
        // there is one, rather than failing on a click after the fact.
        if (string.IsNullOrWhiteSpace(_name)) return;
        // The name is trimmed, e.g. "  Bar  " becomes "Bar". Only this path sends OpenFirst.
        MudDialog.Close(DialogResult.Ok(new Result(_edit.Panels(), _edit.Changed, _name.Trim(), _openFirst)));
    }

    public sealed record Result(
        List<DashboardPanel> Panels, bool Changed,
        string? Name = null, bool OpenFirst = false);
}
