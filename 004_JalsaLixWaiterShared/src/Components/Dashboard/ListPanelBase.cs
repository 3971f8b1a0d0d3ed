using static JalsaLix.ApiContracts.MobileReports;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components.Dashboard;

/// <summary>
/// What the dashboard's list panels share: a row of figures, then the first
/// <see cref="Shown"/> rows of a small table (none in the compact view), or a line saying there
/// is nothing to list. A panel loads, then sets <see cref="Figures"/> and <see cref="Items"/>.
/// </summary>
public abstract class ListPanelBase : DashboardPanelBase
{
    [Inject] protected JalsaLixApi Api { get; set; } = default!;

    /// <summary>One row of the table: its cells, what tapping it does (if anything) and its class.</summary>
    protected sealed record ListRow(string[] Cells, Func<Task>? Open = null, string? Class = null);

    /// <summary>What the panel shows, for the loading and error texts.</summary>
    protected abstract string Noun { get; }

    /// <summary>The line shown instead of the table when there is nothing to list.</summary>
    protected abstract string EmptyText { get; }

    /// <summary>The table's headings; the last column is right-aligned.</summary>
    protected abstract string[] Headings { get; }

    /// <summary>The figures above the table: a value and what it is.</summary>
    protected List<(string Value, string Label)> Figures { get; set; } = [];

    /// <summary>Every row there is; the table shows the first <see cref="Shown"/>.</summary>
    protected List<ListRow> Items { get; set; } = [];

    /// <summary>How many rows the table shows.</summary>
    protected virtual int Shown => Rows;

    /// <summary>A span of time as hours and minutes: "2h 05m".</summary>
    protected static string Hours(TimeSpan t) => $"{(int)t.TotalHours}h {t.Minutes:00}m";

    /// <summary>The current EOD, or null with the failure recorded.</summary>
    protected Task<Eods_Api?> CurrentEodAsync(CancellationToken ct) => FetchAsync(Api.GetCurrentEodAsync(ct));

    /// <summary>One section of a report over the current EOD, or null with the failure recorded.</summary>
    protected async Task<IReadOnlyList<T>?> CurrentEodSectionAsync<T>(string report, int type, string section, CancellationToken ct)
    {
        if (await CurrentEodAsync(ct) is not { } eod
            || await FetchAsync(Api.GetEodRangeReportAsync(report, type, eod, eod, ct, includeSections: [section])) is not { } r)
            return null;
        return ReadSection(r, section, out IReadOnlyList<T> rows) ? rows : null;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PanelBody>(0);
        builder.AddComponentParameter(1, "Loaded", Loaded);
        builder.AddComponentParameter(2, "Error", Error);
        builder.AddComponentParameter(3, "Status", Status);
        builder.AddComponentParameter(4, "Fetched", Fetched);
        builder.AddComponentParameter(5, "OnRetry", EventCallback.Factory.Create(this, RetryAsync));
        builder.AddComponentParameter(6, "Noun", Noun);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)RenderList);
        builder.CloseComponent();
    }

    private void RenderList(RenderTreeBuilder b)
    {
        if (Figures.Count > 0)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "kpi-row mb-3");
            foreach (var (value, label) in Figures) TaxBreakdownPanel.AddKpi(b, 2, value, label);
            b.CloseElement();
        }

        if (Shown <= 0) return;
        if (Items.Count == 0)
        {
            b.OpenComponent<MudAlert>(11);
            b.AddComponentParameter(12, "Severity", Severity.Info);
            b.AddComponentParameter(13, "Variant", Variant.Outlined);
            b.AddComponentParameter(14, "Dense", true);
            b.AddAttribute(15, "ChildContent", (RenderFragment)(alert => alert.AddContent(16, EmptyText)));
            b.CloseComponent();
            return;
        }

        b.OpenComponent<MudSimpleTable>(17);
        b.AddComponentParameter(18, "Dense", true);
        b.AddComponentParameter(19, "Elevation", 0);
        b.AddComponentParameter(20, "Bordered", false);
        b.AddAttribute(21, "ChildContent", (RenderFragment)(table =>
        {
            table.OpenElement(22, "thead");
            table.OpenElement(23, "tr");
            for (var i = 0; i < Headings.Length; i++) Cell(table, 24, "th", Headings[i], i == Headings.Length - 1);
            table.CloseElement();
            table.CloseElement();
            table.OpenElement(25, "tbody");
            foreach (var row in Items.Take(Shown))
            {
                table.OpenElement(26, "tr");
                table.AddAttribute(27, "class", row.Class);
                if (row.Open is { } open)
                {
                    table.AddAttribute(28, "style", "cursor:pointer;");
                    table.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, open));
                }
                for (var i = 0; i < row.Cells.Length; i++) Cell(table, 30, "td", row.Cells[i], i == row.Cells.Length - 1);
                table.CloseElement();
            }
            table.CloseElement();
        }));
        b.CloseComponent();
    }

    private static void Cell(RenderTreeBuilder b, int sequence, string tag, string text, bool right)
    {
        b.OpenRegion(sequence);
        b.OpenElement(0, tag);
        if (right) b.AddAttribute(1, "style", "text-align:right;");
        b.AddContent(2, text);
        b.CloseElement();
        b.CloseRegion();
    }
}
