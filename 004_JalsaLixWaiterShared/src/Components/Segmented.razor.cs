using Microsoft.AspNetCore.Components;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// A tap-through group of two or more choices: a light container holding `button` segments in a row.
/// Exactly one is selected; picking one await-fires ValueChanged with that value. Pure markup: no JS;
/// keyboard reachable via Tab and buttons respond to Enter/Space natively.
///
/// Markup is plain `button` elements — not MudButton — on purpose: a Mud component adds its own text
/// case and icon affordances that read as one task-button among the data table's own buttons on the
/// report pages.
/// </summary>
public partial class Segmented<T>
{
    /// <summary>
    /// The choices in display order, each a value and its label. An empty list renders an empty row.
    /// </summary>
    [Parameter] public IReadOnlyList<(T Value, string Text)> Options { get; set; } = Array.Empty<(T, string)>();

    [Parameter] public T? Value { get; set; }

    [Parameter] public EventCallback<T> ValueChanged { get; set; }

    [Parameter] public string? AriaLabel { get; set; }

    [Parameter] public bool Disabled { get; set; }

    [Parameter] public string? Class { get; set; }

    private async Task Pick(T value)
    {
        // Picking the already selected segment neither reassigns Value nor fires ValueChanged.
        if (EqualityComparer<T?>.Default.Equals(value, Value))
        {
            return;
        }

        // Set locally first so the row redraws with the new choice even if the parent does not
        // bind Value back.
        Value = value;
        await ValueChanged.InvokeAsync(value);
    }
}
