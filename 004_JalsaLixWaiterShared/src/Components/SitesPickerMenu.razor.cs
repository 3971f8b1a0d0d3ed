using JalsaLix.Waiter.Shared.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// The Sites page's synced-sites picker. It is a menu over the sites with a search box, used to
/// choose which sites to sync. It is a thin wrapper over
/// <see cref="MultiPickerMenu{TItem, TKey}"/> with Site as the item.
/// </summary>
public class SitesPickerMenu : ComponentBase
{
    [Parameter] public List<Site> Sites { get; set; } = new();
    [Parameter] public IReadOnlyCollection<string> SelectedIds { get; set; } = new HashSet<string>();
    [Parameter] public EventCallback<IReadOnlyCollection<string>> SelectedIdsChanged { get; set; }
    [Parameter] public string Label { get; set; } = "Sites";
    [Parameter] public string? Class { get; set; }
    [Parameter] public string? Style { get; set; }
    /// <summary>Per-site status dot tooltip and style. The dot is shown only when
    /// <see cref="StatusDotStyle"/> is set.</summary>
    [Parameter] public Func<Site, string>? StatusLabel { get; set; }
    [Parameter] public Func<Site, string>? StatusDotStyle { get; set; }
    /// <summary>False until the page's first status pass lands. The dot is withheld until
    /// then.</summary>
    [Parameter] public bool StatusLoaded { get; set; } = true;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MultiPickerMenu<Site, string>>(0);
        // The cast is needed because the inner menu takes a read-only list, not List<Site>.
        builder.AddComponentParameter(1, "Items", (IReadOnlyList<Site>)Sites);
        // Sites are matched to SelectedIds by Id; the Name is only display text.
        builder.AddComponentParameter(2, "ValueOf", new Func<Site, string>(s => s.Id));
        builder.AddComponentParameter(3, "TextOf", new Func<Site, string>(s => s.Name));
        builder.AddComponentParameter(4, "SelectedValues", SelectedIds);
        builder.AddComponentParameter(5, "SelectedValuesChanged",
            EventCallback.Factory.Create<IReadOnlyCollection<string>>(this, SelectedIdsChanged));
        builder.AddComponentParameter(6, "Label", Label);
        builder.AddComponentParameter(7, "SearchPlaceholder", "Search site");
        builder.AddComponentParameter(8, "Class", Class);
        builder.AddComponentParameter(9, "Style", Style);
        builder.AddAttribute(10, "ItemExtra", (RenderFragment<Site>)(site => extra =>
        {
            // Read once so the fragment calls the same delegate it checked for null.
            var dotStyle = StatusDotStyle;
            // No dot while StatusLoaded is false, so sites don't show a status before the first
            // pass lands. A missing StatusLabel still shows the dot, with an empty tooltip.
            if (StatusLoaded && dotStyle is not null)
            {
                extra.OpenComponent<MudTooltip>(11);
                extra.AddComponentParameter(12, "Text", StatusLabel?.Invoke(site));
                extra.AddAttribute(13, "ChildContent", (RenderFragment)(tip =>
                {
                    tip.OpenElement(14, "span");
                    tip.AddAttribute(15, "style", dotStyle(site));
                    tip.CloseElement();
                }));
                extra.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }
}
