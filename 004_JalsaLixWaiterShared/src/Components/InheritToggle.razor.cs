/*
 * Shows a three-way choice for a nullable bool by rendering a Segmented<bool?> component, where
 * null means "use the group setting". The parent's value, callback, label and disabled flag pass
 * straight through, and picks go back through ValueChanged.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>Segmented Group&nbsp;/&nbsp;Yes&nbsp;/&nbsp;No control; label follows group default.</summary>
public class InheritToggle : ComponentBase
{
    [Parameter] public bool? Value { get; set; }
    [Parameter] public EventCallback<bool?> ValueChanged { get; set; }

    [Parameter] public bool? GroupValue { get; set; }

    [Parameter] public string? AriaLabel { get; set; }

    [Parameter] public bool Disabled { get; set; }

    /// <summary>
    /// Built anew on each read, so the null option's label follows the current GroupValue on every
    /// render.
    /// </summary>
    private IReadOnlyList<(bool? Value, string Label)> Choices => new[]
    {
        ((bool?)null, GroupText(GroupValue)),
        ((bool?)true, "Yes"),
        ((bool?)false, "No"),
    };

    /// <summary>
    /// For example, GroupText(false) yields "Group: no", and GroupText(null) yields plain "Group".
    /// </summary>
    public static string GroupText(bool? groupValue) => groupValue switch
    {
        true => "Group: yes",
        false => "Group: no",
        _ => "Group",
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals so Blazor's render-tree diffing can match frames
        // between renders.
        builder.OpenComponent<Segmented<bool?>>(0);
        builder.AddComponentParameter(1, "Value", Value);
        // Forwards the parent's ValueChanged so a pick in the segmented control reaches the
        // binding parent.
        builder.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<bool?>(this, ValueChanged));
        builder.AddComponentParameter(3, "Options", Choices);
        builder.AddComponentParameter(4, "AriaLabel", AriaLabel);
        builder.AddComponentParameter(5, "Disabled", Disabled);
        builder.CloseComponent();
    }
}
