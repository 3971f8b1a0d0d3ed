using Microsoft.AspNetCore.Components;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// The pager under and above a back-office list. It only reports the page or size the user
/// picked; the page reloads and passes the new <see cref="PageIndex"/> back in.
/// </summary>
public partial class EntityPager
{
    /// <summary>The shown page, zero-based, as echoed by the server's paged result.</summary>
    [Parameter] public int PageIndex { get; set; }

    [Parameter] public int PageSize { get; set; } = 20;

    /// <summary>Every matching row, not just this page's.</summary>
    [Parameter] public int TotalCount { get; set; }

    /// <summary>True while a load runs, so no second page is asked for meanwhile.</summary>
    [Parameter] public bool Disabled { get; set; }

    [Parameter] public bool ShowPageSize { get; set; }

    /// <summary>Raised with the zero-based index of the picked page.</summary>
    [Parameter] public EventCallback<int> PageChanged { get; set; }

    [Parameter] public EventCallback<int> PageSizeChanged { get; set; }

    // The sizes the pages start with (20, 50, 100), plus the current one if a page uses another.
    private IEnumerable<int> Sizes => new[] { 20, 50, 100, PageSize }.Where(s => s > 0).Distinct().Order();

    // 45 rows at 20 a page gives 3 pages.
    private int PageCount => PageSize <= 0 ? 1 : (TotalCount + PageSize - 1) / PageSize;

    private string Range
    {
        get
        {
            if (TotalCount <= 0) return "0 of 0";
            var first = PageIndex * PageSize + 1;
            var last = Math.Min(TotalCount, (PageIndex + 1) * PageSize);
            return $"{first}–{last} of {TotalCount}";
        }
    }

    private Task OnSelectedAsync(int page) =>
        page - 1 == PageIndex ? Task.CompletedTask : PageChanged.InvokeAsync(page - 1);

    private Task OnPageSizeAsync(int size) =>
        size == PageSize ? Task.CompletedTask : PageSizeChanged.InvokeAsync(size);
}
