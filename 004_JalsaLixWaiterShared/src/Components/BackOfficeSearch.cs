/*
 * Builds the list of pages the search box can find: first each route in the server's labels that
 * matches a known page, then every default page the operator's rights allow. Each route appears
 * once. Typed words filter that list, and the MudAutocomplete is assembled by hand in the render
 * tree. Picking an entry navigates to its route.
 */
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// The back office's "find a page" box: every page this operator may open, found by its name, the
/// server's category or its address; choosing one opens it.
/// </summary>
public class BackOfficeSearch : ComponentBase
{
    [Inject] private WaiterSession Session { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;

    /// <summary>
    /// The server's own label and category per route, when its navigation is loaded; those pages
    /// are found by the server's wording, the rest by their default titles.
    /// </summary>
    [Parameter] public IReadOnlyDictionary<string, (string Title, string Category)>? NavLabels { get; set; }

    /// <summary>One page the box can find.</summary>
    public sealed record Entry(BackOfficeLink Link, string Title, string? Category);

    public IEnumerable<Entry> Entries()
    {
        // Routes are compared without case. The server's labelled entry for a route therefore
        // shadows the default one added later.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var (route, (title, category)) in NavLabels ?? new Dictionary<string, (string, string)>())
        {
            // The route is looked up among the regular pages first, then among the numbered ones.
            // A route matching neither is skipped.
            var link = BackOfficeFnRoutes.AllPages.FirstOrDefault(p => p.Route.Equals(route, StringComparison.OrdinalIgnoreCase))
                       ?? BackOfficeFnRoutes.ByFnnr.Values.FirstOrDefault(p => p.Route.Equals(route, StringComparison.OrdinalIgnoreCase));
            if (link is null || !seen.Add(route)) continue;
            // A blank category becomes null, so no category text is rendered.
            yield return new Entry(link, title, string.IsNullOrWhiteSpace(category) ? null : category);
        }
        foreach (var page in BackOfficeFnRoutes.AllPages)
            if (BackOfficeCaps.Can(Session, page.Cap) && seen.Add(page.Route))
                yield return new Entry(page, page.Title, null);
    }

    /// <summary>Every word typed must appear in the page's name, category or address.</summary>
    public static bool Matches(Entry e, string? text)
    {
        // The route's slashes and hyphens become spaces, so a route such as
        // "backoffice/price-levels" also matches "price lev".
        var hay = $"{e.Title} {e.Category} {e.Link.Title} {e.Link.Route.Replace('/', ' ').Replace('-', ' ')}";
        // Words are split on spaces, and empty text has no words, so it matches every entry.
        return (text ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .All(w => hay.Contains(w, StringComparison.OrdinalIgnoreCase));
    }

    private Task<IEnumerable<Entry>> SearchAsync(string text, CancellationToken ct)
        => Task.FromResult(Entries().Where(e => Matches(e, text)).ToList().AsEnumerable());

    private void Open(Entry? e)
    {
        // A null value, from clearing the box, leaves the page as it is.
        if (e is not null) Nav.NavigateTo(e.Link.Route);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudAutocomplete<Entry>>(0);
        builder.AddComponentParameter(1, "Placeholder", "Find a page…");
        builder.AddComponentParameter(2, "AdornmentIcon", Icons.Material.Filled.Search);
        builder.AddComponentParameter(3, "Adornment", Adornment.Start);
        builder.AddComponentParameter(4, "Variant", Variant.Outlined);
        builder.AddComponentParameter(5, "Margin", Margin.Dense);
        builder.AddComponentParameter(6, "Dense", true);
        // At most twelve matches are offered.
        builder.AddComponentParameter(7, "MaxItems", (int?)12);
        builder.AddComponentParameter(8, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<Entry>>>(SearchAsync));
        builder.AddComponentParameter(9, "ToStringFunc", new Func<Entry, string>(e => e?.Title ?? ""));
        builder.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<Entry>(this, Open));
        builder.AddComponentParameter(11, "ItemTemplate", (RenderFragment<Entry>)(e => t =>
        {
            t.OpenElement(12, "div");
            t.AddAttribute(13, "class", "d-flex align-center");
            t.AddAttribute(14, "style", "gap:8px;");
            t.OpenComponent<MudIcon>(15);
            t.AddComponentParameter(16, "Icon", e.Link.Icon);
            t.AddComponentParameter(17, "Size", Size.Small);
            t.AddComponentParameter(18, "Color", e.Link.Color);
            t.CloseComponent();
            t.OpenElement(19, "span");
            t.AddContent(20, e.Title);
            t.CloseElement();
            // The category line is rendered only when the entry has one.
            if (e.Category is not null)
            {
                t.OpenElement(21, "span");
                t.AddAttribute(22, "style", "opacity:0.6; font-size:0.8em;");
                t.AddContent(23, e.Category);
                t.CloseElement();
            }
            t.CloseElement();
        }));
        builder.CloseComponent();
    }
}
