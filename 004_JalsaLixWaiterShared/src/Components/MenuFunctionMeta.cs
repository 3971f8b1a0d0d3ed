namespace JalsaLix.Waiter.Shared.Components;

// Which entity a single-argument function takes as its argument. A function missing
// from here has no argument picker.
public static class MenuFunctionMeta
{
    /// <summary>
    /// Returns null for unknown numbers; callers treat that as no argument picker.
    /// </summary>
    public static string? ArgEntity(int fnnr) => fnnr switch
    {
        530 or 571 => "Discount",
        572 => "Gratuity",
        611 or 613 => "PriceLevel",
        821 => "OrderState",
        561 => "Payment",
        741 => "Label group",
        728 => "Kitchen note",
        _ => null
    };
}
