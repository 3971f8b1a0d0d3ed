/*
 * Renders a MudBreadcrumbs trail from the caller's Items, capped at four shown, but only when the
 * current page is not a pos/ route, not inside the cascaded BoShell and not under an external
 * report view; in any of those cases it renders nothing.
 */
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

public class AppBreadcrumbs : ComponentBase
{
    [CascadingParameter(Name = "BoShell")] public bool InBoShell { get; set; }

    /// <summary>The external report view: when present, no breadcrumbs are
    /// rendered.</summary>
    [CascadingParameter] public ExternalReportView? External { get; set; }
    /// <summary>
    /// The route is compared base-relative and case-insensitively, so "POS/orders" also counts,
    /// while a bare "pos" with no trailing slash does not.
    /// </summary>
    bool OnPosScreen => Nav.ToBaseRelativePath(Nav.Uri).StartsWith("pos/", StringComparison.OrdinalIgnoreCase);

    [Inject] NavigationManager Nav { get; set; } = null!;

    [Parameter, EditorRequired] public List<BreadcrumbItem> Items { get; set; } = [];

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!OnPosScreen && !InBoShell && External == null)
        {
            builder.OpenComponent<MudBreadcrumbs>(0);
            builder.AddComponentParameter(1, "Items", (IReadOnlyList<BreadcrumbItem>)Items);
            builder.AddComponentParameter(2, "Class", "px-0 pb-2");
            builder.AddComponentParameter(3, "MaxItems", (byte?)4);
            builder.CloseComponent();
        }
    }
}
