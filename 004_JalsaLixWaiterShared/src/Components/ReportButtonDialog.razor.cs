using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// Makes or edits a report button of a dashboard list: its label, the report page it opens and,
/// when set, the period the page opens on ("last 7 days", "last 3 EODs"). Closes with the edited
/// copy of <see cref="Button"/>; the original is left as it was.
/// </summary>
public partial class ReportButtonDialog : ComponentBase
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;

    [Parameter, EditorRequired] public ReportButton Button { get; set; } = default!;

    /// <summary>The built-in report pages a button can open.</summary>
    private readonly IReadOnlyList<ReportCatalog.Entry> _pages =
        ReportCatalog.Build(null).SelectMany(g => g.Entries).Where(e => !string.IsNullOrWhiteSpace(e.Button.Route)).ToList();

    private string? _label;
    private string? _route;
    private string? _phrase;
    private bool _tried;

    protected override void OnInitialized()
    {
        _label = Button.Label;
        _route = string.IsNullOrWhiteSpace(Button.Route) ? null : Button.Route;
        _phrase = Button.Phrase;
    }

    private string? LabelError => _tried && string.IsNullOrWhiteSpace(_label) ? "Give the button a name." : null;
    private string? RouteError => _tried && _route is null ? "Pick the report it opens." : null;
    private string? PhraseError => !string.IsNullOrWhiteSpace(_phrase) && PeriodPhrase.Parse(_phrase, VenueTime.Today) is null
        ? "Not a period this app knows: try \"yesterday\", \"last week\", \"last 7 days\" or \"last 3 EODs\"." : null;

    private string PageName(string? route) => _pages.FirstOrDefault(p => p.Button.Route == route)?.Name ?? route ?? "";

    private void PageChanged(string? route)
    {
        // A label left blank, or still the old page's name, follows the page picked.
        if (string.IsNullOrWhiteSpace(_label) || _label == PageName(_route)) _label = PageName(route);
        _route = route;
    }

    private void Save()
    {
        _tried = true;
        if (LabelError is not null || RouteError is not null || PhraseError is not null) return;
        var saved = Button.Clone();
        saved.Label = _label!.Trim();
        saved.Route = _route!;
        saved.ReportName = PageName(_route);
        saved.ReportId = null;
        saved.ReportType = null;
        saved.Phrase = string.IsNullOrWhiteSpace(_phrase) ? null : _phrase.Trim();
        MudDialog.Close(DialogResult.Ok(saved));
    }
}
