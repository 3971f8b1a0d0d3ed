/*
 * Renders a MudMenu labelled "Group" whose items are built inside its ChildContent fragment from
 * the Sites parameter. Groups from every site are merged by id and name and sorted by name. Each
 * group becomes an item showing its name and how many sites carry that id. Clicking an item
 * invokes OnGroupPicked with that group's id. When there are no groups, the menu holds a single
 * disabled placeholder.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using JalsaLix.Waiter.Shared.Models;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// The sites page's group filter. A single dropdown lists the distinct groups across the sites,
/// ordered by name, with a count of sites for each. Picking a group fires
/// <see cref="OnGroupPicked"/> with that group's id.
/// </summary>
public class SiteGroupMenu : ComponentBase
{
    private const string GroupIcon =
        "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><path d=\"M6,13c-2.2,0-4,1.8-4,4s1.8,4,4,4s4-1.8,4-4S8.2,13,6,13z M12,3C9.8,3,8,4.8,8,7s1.8,4,4,4s4-1.8,4-4S14.2,3,12,3z M18,13 c-2.2,0-4,1.8-4,4s1.8,4,4,4s4-1.8,4-4S20.2,13,18,13z\"/></g></g>";
    private const string DropDownIcon =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M7 10l5 5 5-5z\"/>";

    [Parameter] public IReadOnlyList<Site> Sites { get; set; } = Array.Empty<Site>();
    [Parameter] public EventCallback<string> OnGroupPicked { get; set; }
    [Parameter] public string? Class { get; set; } = "align-self-center";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudMenu>(0);
        builder.AddComponentParameter(1, "Label", "Group");
        builder.AddComponentParameter(2, "StartIcon", GroupIcon);
        builder.AddComponentParameter(3, "EndIcon", DropDownIcon);
        builder.AddComponentParameter(4, "Variant", Variant.Outlined);
        builder.AddComponentParameter(5, "Color", Color.Default);
        builder.AddComponentParameter(6, "Dense", true);
        builder.AddComponentParameter(7, "Class", Class);
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(menu =>
        {
            // Anonymous-type keys compare by value, so a group shared by several sites collapses
            // into one entry, while the same id under two different names yields two entries.
            // Example: sites A{g1} and B{g1,g2} give entries g1 and g2.
            var groups = Sites
                .SelectMany(s => s.Groups)
                .GroupBy(g => new { g.Id, g.Name })
                .OrderBy(g => g.Key.Name)
                .ToList();

            // An empty Sites list, or sites with no groups, shows only a disabled "No groups"
            // item, and the return skips the loop.
            if (groups.Count == 0)
            {
                menu.OpenComponent<MudMenuItem>(9);
                menu.AddComponentParameter(10, "Disabled", true);
                menu.AddAttribute(11, "ChildContent", (RenderFragment)(item => item.AddContent(12, "No groups")));
                menu.CloseComponent();
                return;
            }

            foreach (var group in groups)
            {
                // The key is copied into locals so that each item's click closure and content
                // fragment keep that item's own id and name.
                var gid = group.Key.Id;
                var gname = group.Key.Name;
                // This counts sites rather than memberships and matches by id only, so in the
                // example above g1 shows (2) and g2 shows (1).
                var gcount = Sites.Count(s => s.Groups.Any(x => x.Id == gid));

                menu.OpenComponent<MudMenuItem>(13);
                menu.AddComponentParameter(14, "OnClick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => OnGroupPicked.InvokeAsync(gid)));
                menu.AddAttribute(15, "ChildContent", (RenderFragment)(item =>
                {
                    item.AddContent(16, gname);
                    item.AddContent(17, " (");
                    item.AddContent(18, gcount);
                    item.AddContent(19, ")");
                }));
                menu.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }
}
