namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// POS CONTROL MENU TYPES the app renders, from BusinessLogic\POSMNU\MenuType:
/// the order area, the two basket panels, the navigation strips and the
/// miscellaneous buttons.
/// </summary>
public static class PosMenuType
{
    /// <summary>ORDER.</summary>
    public const int ItemsMiddle = 0;

    /// <summary>BASKET TOP.</summary>
    public const int BasketTop = 6;

    /// <summary>BASKET.</summary>
    public const int BasketRight = 7;

    /// <summary>NAVIGATION bottom strip.</summary>
    public const int NavigationBottom = 10;

    /// <summary>NAVIGATION right strip.</summary>
    public const int NavigationRight = 12;

    /// <summary>MISCELLANEOUS BUTTONS.</summary>
    public const int Miscellaneous = 20;
}
