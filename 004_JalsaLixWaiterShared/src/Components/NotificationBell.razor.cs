using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// An icon with a count badge that opens a menu of items: a heading, one entry per item
/// (<see cref="ItemTemplate"/>) or the <see cref="EmptyText"/>, and an optional footer.
/// </summary>
public partial class NotificationBell<T> : ComponentBase
{
    [Parameter] public IReadOnlyList<T> Items { get; set; } = [];
    /// <summary>The badge; none at zero.</summary>
    [Parameter] public int Count { get; set; }
    [Parameter] public string Icon { get; set; } = Icons.Material.Filled.Notifications;
    [Parameter] public Color IconColor { get; set; } = Color.Inherit;
    [Parameter] public string? Class { get; set; }
    [Parameter] public string? Title { get; set; }
    [Parameter] public string EmptyText { get; set; } = "Nothing new.";
    [Parameter] public EventCallback<T> OnItemClick { get; set; }
    /// <summary>Raised as the menu opens, so the owner can bring the items up to date.</summary>
    [Parameter] public EventCallback OnOpen { get; set; }
    [Parameter] public RenderFragment<T>? ItemTemplate { get; set; }
    [Parameter] public RenderFragment? Footer { get; set; }

    private Task OpenChangedAsync(bool open) => open ? OnOpen.InvokeAsync() : Task.CompletedTask;
}
