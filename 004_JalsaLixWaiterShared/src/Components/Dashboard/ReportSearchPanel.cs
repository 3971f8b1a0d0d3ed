using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components.Dashboard;

/// <summary>
/// Find a report: a search box over the reports directory (<see cref="ReportCatalog"/>: the
/// built-in pages, and the venue's report sets once they have come). Each hit is opened through
/// <see cref="OnOpen"/>, as a Reports panel's button is; a period said after the words ("sales
/// last week") goes with it, so a report page opens on that period.
/// </summary>
public class ReportSearchPanel : DashboardPanelBase
{
    [Inject] private JalsaLixApi Api { get; set; } = default!;

    /// <summary>Opens a hit's report, as the dashboard opens a button.</summary>
    [Parameter] public EventCallback<ReportButton> OnOpen { get; set; }

    /// <summary>The built-in pages until the venue's sets come, and when they can't.</summary>
    private IReadOnlyList<ReportCatalog.Group> _groups = ReportCatalog.Build(null);
    private string? _query;

    protected override TimeSpan MinRefresh => TimeSpan.FromMinutes(5);

    protected override async Task LoadAsync(CancellationToken ct)
    {
        if (await FetchAsync(Api.GetReportSetsAsync(false, ct)) is not { } sets) return;
        _groups = ReportCatalog.Build(sets.Items ?? []);
        Ok();
    }

    /// <summary>The words to look for and the period said after them, if any: "sales last week" is "sales" on last week.</summary>
    private static (string Words, PeriodPhrase? Period) Read(string query)
    {
        var words = PeriodPhrase.Words(query);
        for (var i = 0; i < words.Length; i++)
            if (PeriodPhrase.Parse(string.Join(' ', words[i..]), VenueTime.Today) is { } period)
                return (string.Join(' ', words[..i]), period);
        return (query, null);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "Value", _query);
        builder.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _query = v));
        builder.AddComponentParameter(3, "Immediate", true);
        builder.AddComponentParameter(4, "Clearable", true);
        builder.AddComponentParameter(5, "Placeholder", "e.g. sales last week");
        builder.AddComponentParameter(6, "Adornment", Adornment.Start);
        builder.AddComponentParameter(7, "AdornmentIcon", Icons.Material.Filled.Search);
        builder.AddComponentParameter(8, "Variant", Variant.Outlined);
        builder.AddComponentParameter(9, "Margin", Margin.Dense);
        builder.AddComponentParameter(10, "Class", "report-search");
        builder.CloseComponent();
        if (string.IsNullOrWhiteSpace(_query)) return;

        var (words, period) = Read(_query);
        var hits = ReportCatalog.Search(_groups, words).SelectMany(g => g.Entries).ToList();
        if (hits.Count == 0)
        {
            builder.OpenComponent<MudText>(11);
            builder.AddComponentParameter(12, "Typo", Typo.body2);
            builder.AddComponentParameter(13, "Class", "mt-2");
            builder.AddComponentParameter(14, "Style", "opacity:0.75;");
            builder.AddAttribute(15, "ChildContent", (RenderFragment)(t => t.AddContent(16, $"Nothing matches “{_query.Trim()}”. Try another word.")));
            builder.CloseComponent();
            return;
        }
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "mt-2");
        builder.AddAttribute(19, "style", "display:flex; flex-direction:column; gap:4px; max-height:240px; overflow:auto;");
        foreach (var hit in hits)
        {
            // Only a report page reads a period; a venue report opens as it is set up.
            var button = hit.Button.Clone();
            if (!string.IsNullOrWhiteSpace(button.Route)) button.Phrase = period?.Phrase;
            builder.OpenComponent<MudButton>(20);
            builder.AddComponentParameter(21, "Variant", Variant.Text);
            builder.AddComponentParameter(22, "Color", Color.Secondary);
            builder.AddComponentParameter(23, "StartIcon", hit.Icon);
            builder.AddComponentParameter(24, "FullWidth", true);
            builder.AddComponentParameter(25, "Style", "justify-content:flex-start; text-transform:none;");
            builder.AddComponentParameter(26, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnOpen.InvokeAsync(button)));
            builder.AddAttribute(27, "ChildContent", (RenderFragment)(t => t.AddContent(28, hit.Name + (button.Phrase is null ? "" : $" ({period!.Label})"))));
            builder.CloseComponent();
        }
        builder.CloseElement();
    }
}
