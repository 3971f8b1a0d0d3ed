/*
 * Names the POS function ids as int constants in two declarations: the order, basket, delivery,
 * tag and standalone shortcut ids first, then the navigation, keypad and device functions, whose
 * values follow the POS's own numbering. They are compile-time constants, so their values are
 * copied into every assembly that uses them, and a changed value reaches another assembly only
 * once it is rebuilt. The names stand as declared, since renaming one breaks every reference to
 * it.
 */
namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// The POS CONTROL function ids this app runs. Anything else lights no button.
/// </summary>
public static class PosFn
{
    /// <summary>
    /// No value repeats across this declaration and the navigation one below it. A new id must keep
    /// it so, because C# rejects two equal case labels in one switch over these constants. Related
    /// ids sit in runs: Basket_Up through Basket_Select_None take 201 to 206, and the delivery set
    /// and clear pairs take 810 to 817. Order_KitchenResend, at 95006, falls among the 9500x
    /// navigation ids, one below Order_KitchenSend at 95007.
    /// </summary>
    public const int Item_Buy_ID = 501, Item_Buy_Lookup = 505, Recipe_Lookup = 585, Receipt_Refund = 491, Item_Void = 511, Order_Void = 512,
        Item_Edit_Modifiers = 526, Receipt_ReOrder = 582, Receipt_Customer_ReOrder = 584, Receipt_Copy = 581,
        Kitchen_Note_ID = 728, Kitchen_Note_Search = 727,
        Flag_Multiply = 602, FreeModif_Remove = 779, Label_ID = 742, Item_Increase = 521, Item_Decrease = 522,
        Basket_Up = 201, Basket_Down = 202, Basket_Up_End = 203, Basket_Down_End = 204, Basket_Select_All = 205, Basket_Select_None = 206,
        Item_ReOrder = 525, Item_Edit_Price = 527,
        ServiceCharge_Clear = 590, ServiceCharge_Amount = 591, ServiceCharge_Percentage = 592,
        Split_Check = 721, Item_Transfer = 559, Guest_Qty = 722, Hold_Order = 723, Unhold_Order = 724, Hold_Items = 725, Unhold_Items = 726,
        Customer_Lookup = 800, Customer_Clear = 801,
        Delivery_Address_Set = 810, Delivery_Address_Clear = 811, Delivery_Instructions_Set = 812, Delivery_Instructions_Clear = 813, Delivery_Mobile_Set = 814, Delivery_Mobile_Clear = 815, Delivery_CustomerName_Set = 816, Delivery_CustomerName_Clear = 817,
        TakeAway_Set = 604, TakeAway_Unset = 605,
        PriceLevel_Order_Set = 611, PriceLevel_Order_Clear = 612, PriceLevel_Item_Set = 613, PriceLevel_Item_Clear = 614, OrderState_Set = 821,
        Loop_CreateOrder = 2350, Loop_CancelOrder = 2351, Loop_UpdateDeliveryAddress = 2357,
        Item_Discount_Predefined = 530, Receipt_Discount_Predefined = 571, Receipt_Tip_Predefined = 572,
        Order_Info = 239,
        Payment_Add = 561, Payment_Remove = 563, FreeModif_Buy = 775,
        Tag_Check = 731, Tag_Check_Clear = 732, Tag_Item = 735, Tag_Item_Clear = 736, Tag_Item_Clear_All = 737,
        Miscellaneous_Popup = 15500,
        SmsFactory_SendPaymentLink = 805, SmsFactory_GetBalance = 806,
        // Standalone shortcuts
        Settlement = 7783,
        Table_OpenBy_ID = 15000, Tab_OpenBy_ID = 15001, Table_OpenBy_No = 15005, Order_KitchenResend = 95006;

    // Navigation bottom row (panel type 10); values are the POS's own
    // enum (Client Server\BusinessLogic\POSFNC\POSFunction).
    public const int Order_Popup = 230, Order_Next = 231, Order_Prev = 232, Order_KitchenSend = 95007, Order_GuestCheckPrint = 95008, Finalize = 95009,
        Login = 95001, Logout = 95002, Login_Popup = 95005, Exit_NoLogout_NoTimeout = 95003, Exit_NoLogout = 95004,
        GoTo_Admin = 95100, GoTo_Order = 95101, GoTo_Restaurant = 95102, GoTo_KDS = 95111, GoTo_ODS = 95112,
        Receipt_Search = 583, Receipt_PaymentChange = 871, Table_Merge = 15020, Table_Unmerge = 15021, Table_Move = 15029, Tab_Move = 15030, Table_Transfer_Empl = 15031, Tab_Transfer_Empl = 15032,
        Clock_In = 94001, Clock_Out = 94002, Clock_Break_Start = 94005, Clock_Break_End = 94006, Employess_Popup = 15505,
        Float_Enter = 641, PaidIn_Enter = 642, PaidOut_Enter = 643, Report_Flash = 1201, End_Of_Day = 650,
        UserCashup_My = 1130, UserCashup_Manage = 1131, PaidInOut_Reprint = 649, CashDrawer_Assign = 1102, CashDrawer_Cashup = 1111, CashDrawer_Checkout = 1112, CashDrawer_History = 1120, CashDrawer_KickOut = 1101,
        Move_To_Next_Screen = 9996, Minimize_Application = 9997, Exit_Application = 9999,
        KDS_Bump_Ticket = 3001,
        // The KDS panel's recall buttons: restore bumped tickets — the last one, or the selected ones
        KDS_Recall_Tickets = 3010, KDS_Recall_Last_Ticket = 3011,
        // Keyboard & numpad functions (type 11)
        Zero = 100, Text_Clear = 101, Text_Set = 102, Text_Add = 103, Text_Insert = 104, Text_Enter = 105, Text_Backspace = 106,
        Basket_Keyboard = 210, Item_Qty_Edit = 540, Item_Qty_Edit_Click = 541, Item_Qty_ClearAll = 549, Balance_Print = 850, Balance_Payment = 851;
}
