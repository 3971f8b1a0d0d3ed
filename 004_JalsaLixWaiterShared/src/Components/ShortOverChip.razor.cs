using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// The till variance on a till record. It shows a red "Short" when less was counted than
/// expected and an amber "Over" when more was counted. An exact match renders nothing.
/// </summary>
public class ShortOverChip : ComponentBase
{
    [Parameter] public decimal Counted { get; set; }
    [Parameter] public decimal Expected { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Equal amounts render no element at all, so a balanced till leaves no gap beside it.
        if (Counted != Expected)
        {
            var isShort = Counted < Expected;
            var color = isShort ? "var(--mud-palette-error)" : "var(--mud-palette-warning-darken)";
            // The amount is always the positive difference, two decimal places. Counted 95.50
            // against Expected 100 gives "Short 4.50"; counted 102 gives "Over 2.00".
            var text = isShort ? $"Short {Expected - Counted:N2}" : $"Over {Counted - Expected:N2}";

            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "ms-1");
            builder.AddAttribute(2, "style", "font-weight:600; color:" + color + ";");
            builder.AddContent(3, text);
            builder.CloseElement();
        }
    }
}
