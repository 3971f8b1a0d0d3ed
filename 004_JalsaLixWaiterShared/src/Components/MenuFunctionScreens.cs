/*
 * Builds a fixed catalogue of eleven named button pages for the waiter screens, each page holding
 * an ordered array of function buttons. The public list is assembled once, when the class is first
 * used, by calling the private factory for every button. The factory applies default font size and
 * column span and fills the shared button constructor. No state changes after that. Callers only
 * read the list and get the same screen and button objects each time.
 */
namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// Fixed function-button pages.
/// Each button is a direct POS function launcher with custom text and background.
/// </summary>
public static class MenuFunctionScreens
{
    /// <summary>
    /// Pages appear in declaration order, from Order 1 through Keyboard, and each page keeps its
    /// buttons in the order written. A function id does not identify a button on its own: 561
    /// appears many times on Settlement, told apart only by its qatData and ftSerial strings, and
    /// 602 on Basket differs only by qatData "2" to "10". Button texts also repeat, such as MISC on
    /// three pages and CL on two. Anything that looks buttons up should key on more than text or
    /// id. Adding or moving an entry changes the page contents directly, with no other registration
    /// step.
    /// </summary>
    public static readonly IReadOnlyList<MenuScreen> All = new MenuScreen[]
    {
        new(
            "Order 1",
            new[]
            {
                Btn(95008, "PRINT", "#008000", "devices_white32.png", 10m, fg: "#ff0000", coverCount: 2),
                Btn(95007, "KITCHEN SEND", "#006400", "coffee_white32.png", 9m, 6.75m),
                Btn(571, "X DISCOUNT CHECK", "#4466dd", "tag_white32.png", 9m, 6.75m),
                Btn(571, "DISCOUNT CHECK", "#4466dd", "tag_white32.png", 9m, 6.75m),
                Btn(572, "GRATUITY", "#008000", "gift_white32.png"),
                Btn(511, "VOID ITEM", "#ff0000", "trash_white32.png", 10m),
                Btn(95008, "PRINT NO PRICES", "#008000", "devices_white32.png", 10m, fg: "#ff0000", coverCount: 2),
                Btn(95006, "KITCHEN RESEND", "#006400", "coffee_white32.png", 9m, 6.75m, fg: "#ff0000", coverCount: 2),
                Btn(530, "X DISCOUNT ITEMS", "#4466dd", "tag_white32.png", 9m, 6.75m),
                Btn(530, "DISCOUNT ITEMS", "#4466dd", "tag_white32.png", 9m, 6.75m),
                Btn(572, "X GRATUITY", "#008000", "gift_white32.png"),
                Btn(512, "VOID CHECK", "#ff0000", "trash_white32.png", 9m, 6.75m),
                Btn(604, "TAKE AWAY", "#ff8c00", "basket_white32.png"),
                Btn(731, "TAG CHECK", "#2288ff", "star_white32.png", 9m, 6.75m),
                Btn(735, "TAG ITEM", "#2288ff", "tag_white32.png", 9m, 6.75m),
                Btn(778, "TAG MODIFS", "#2288ff", "tag_white32.png", 9m, 6.75m),
                Btn(821, "EXTRA STATUS", "#800080", "coffee_white32.png", 9m, 6.75m),
                Btn(821, "X EXTRA STATUS", "#800080", "coffee_white32.png", 9m, 6.75m),
                Btn(605, "TAKE AWAY CLEAR", "#ff8c00", "basket_white32.png", fg: "#ff0000", coverCount: 3),
                Btn(732, "CLEAR CHECK TAG", "#2288ff", "star_white32.png", 9m, 6.75m, fg: "#ff0000", coverCount: 2),
                Btn(736, "CLEAR ITEM TAG", "#2288ff", "tag_white32.png", 9m, 6.75m, fg: "#ff0000", coverCount: 2),
                Btn(239, "ORDER DETAILS", "#7b68ee", "search_white32.png", 9m, 6.75m),
                Btn(582, "REORDER CHECK", "#0000ff", "sync_white32.png"),
                Btn(584, "REORDER CUSTOMER CHECK", "#0000ff", "sync_white32.png"),
                Btn(525, "REORDER ITEM", "#4169e1", "sync_white32.png"),
                Btn(491, "REFUND", "#ff4500", "cross_white32.png", 10m),
                Btn(779, "REMOVE FREE MODIFS", "#dc143c", "trash_white32.png", 9m, 6.75m),
                Btn(581, "RECEIPT COPY", "#0000ff", "tabs_white32.png"),
                Btn(527, "EDIT PRICE", "#4169e1", "currencies_white32.png"),
                Btn(611, "X PRICE LEVEL", "#9400d3", "currencies_white32.png"),
                Btn(611, "PRICE LEVEL", "#9400d3", "currencies_white32.png"),
                Btn(612, "PRICE LVL CLEAR", "#9400d3", "currencies_white32.png", fg: "#ff0000", coverCount: 3),
                Btn(505, "ITEM LOOKUP", "#0000ff", "search_white32.png", 9m, 6.75m),
                Btn(581, "LAST RECEIPT COPY", "#0000ff", "tabs_white32.png", qatData: "last"),
                Btn(526, "EDIT MODIFIERS", "#4169e1", "plusminus_white32.png"),
                Btn(613, "X PRICE LEVEL", "#9400d3", "currencies_white32.png"),
                Btn(613, "PRICE LEVEL", "#9400d3", "currencies_white32.png"),
                Btn(614, "PRICE LVL CLEAR", "#9400d3", "currencies_white32.png", fg: "#ff0000", coverCount: 3),
                Btn(585, "RECIPE LOOKUP", "#0000ff", "document_white32.png"),
                Btn(727, "KITCHEN NOTE", "#008000", "tag_white32.png", 9m, 6.75m),
                Btn(741, "X LABEL", "#228b22", "tag_white32.png", 9m, 6.75m),
                Btn(559, "TRANSFER ITEMS", "#0000ff", "left_white32.png"),
                Btn(722, "GUEST QTY", "#d2691e", "users_white32.png"),
            }),

        new(
            "Order 2",
            new[]
            {
                Btn(95002, "SEND & LOGOUT", "#0000ff", "lock_white24.png", fg: "#ff0000", coverCount: 2),
                Btn(95004, "SEND NO LOGOUT", "#0000ff", "unlock_white32.png", fg: "#ff0000", coverCount: 2),
                Btn(95003, "SEND NO TIMEOUT", "#0000ff", "unlock_white32.png", fg: "#ff0000", coverCount: 2),
                Btn(7783, "SETTLE", "#ff8c00", "payments_white32.png", 10m),
                Btn(95002, "SEND & LOGOUT", "#9400d3", "lock_white24.png", qatData: "HOLD", fg: "#ff0000", coverCount: 2),
                Btn(95004, "SEND NO LOGOUT", "#9400d3", "unlock_white32.png", qatData: "HOLD", fg: "#ff0000", coverCount: 2),
                Btn(95003, "SEND NO TIMEOUT", "#9400d3", "unlock_white32.png", qatData: "HOLD", fg: "#ff0000", coverCount: 2),
                Btn(15500, "MISC", "#ff8c00", "gears_white32.png", 9m, 6.75m),
                Btn(95002, "SEND & LOGOUT", "#8a2be2", "lock_white24.png", qatData: "UNHOLD", fg: "#ff0000", coverCount: 2),
                Btn(95004, "SEND NO LOGOUT", "#8a2be2", "unlock_white32.png", qatData: "UNHOLD", fg: "#ff0000", coverCount: 2),
                Btn(95003, "SEND NO TIMEOUT", "#8a2be2", "unlock_white32.png", qatData: "UNHOLD", fg: "#ff0000", coverCount: 2),
                Btn(723, "HOLD ORDER", "#483d8b", "down_white32.png", 9m, 6.75m),
                Btn(724, "UNHOLD ORDER", "#483d8b", "up_white32.png", 9m, 6.75m),
                Btn(725, "HOLD ITEMS", "#9400d3", "down_white32.png", 9m, 6.75m),
                Btn(726, "UNHOLD ITEMS", "#9400d3", "up_white32.png", 9m, 6.75m),
                Btn(765, "ORDER FOC", "#0000ff", "gift_white32.png", 9m, 6.75m),
                Btn(766, "ORDER NO FOC", "#0000ff", "currencies_white32.png", 9m, 6.75m, fg: "#dc143c", coverCount: 4),
                Btn(761, "ITEM FOC", "#0000ff", "gift_white32.png", 9m, 6.75m),
                Btn(762, "ITEM NO FOC", "#0000ff", "currencies_white32.png", 9m, 6.75m, fg: "#dc143c", coverCount: 4),
                Btn(2350, "CREATE ORDER", "#0000cd", "users_white32.png"),
                Btn(2351, "CANCEL ORDER", "#0000cd", "user_white32.png", fg: "#ff0000", coverCount: 3),
                Btn(2357, "UPDATE DELIVERY ADDRESS", "#6a5acd", "sync_white32.png", fg: "#ff0000", coverCount: 1),
                Btn(805, "SMS PAYMENT LINK", "#4169e1", "mail_white32.png"),
                Btn(806, "SMS GET BALANCE", "#4169e1", "currencies_white32.png", fg: "#006400", coverCount: 2),
                Btn(818, "DRIVER SET", "#4169e1", "user_white32.png"),
                Btn(819, "DRIVER CLEAR", "#4169e1", "user_white32.png", fg: "#ff0000", coverCount: 2),
            }),

        new(
            "Order 3",
            new[]
            {
                Btn(540, "ITEM QTY LOOKUP", "#6a5acd", "search_white32.png", 9m, 6.75m),
                Btn(540, "ITEM QTY", "#6a5acd", "modifiers_white32.png", 9m, 6.75m, qatData: "1"),
                Btn(540, "ITEM QTY", "#6a5acd", "modifiers_white32.png", 9m, 6.75m, qatData: "50"),
                Btn(541, "ITEM QTY CLICK", "#6a5acd", "modifiers_white32.png", 9m, 6.75m),
                Btn(549, "ITEM QTY CLEAR ALL", "#ff0000", "user_white32.png", 9m, 6.75m),
                Btn(544, "MENU ITEM SOLD", "#483d8b", "modifiers_white32.png", 9m, 6.75m, qatData: "1"),
                Btn(544, "MENU ITEM SOLD", "#483d8b", "modifiers_white32.png", 9m, 6.75m, qatData: "50"),
                Btn(545, "MENU ITEM SOLD CLICK", "#483d8b", "modifiers_white32.png", 9m, 6.75m),
                Btn(548, "MENU ITEM CLEAR ALL", "#ff0000", "user_white32.png", 9m, 6.75m),
                Btn(800, "CUSTOMER LOOKUP", "#0000ff", "users_white32.png", 9m, 6.75m),
                Btn(801, "CLEAR CUSTOMER", "#0000ff", "user_white32.png", 9m, 6.75m, fg: "#ff0000", coverCount: 2),
                Btn(810, "DELIVERY ADDRESS", "#ff8c00", "basket_white32.png", 10m),
                Btn(811, "CLEAR DELIVERY ADDRESS", "#ff8c00", "basket_white32.png", 10m, fg: "#ff0000", coverCount: 2),
                Btn(812, "DELIVERY INSTR", "#b8860b", "star_white32.png", 10m),
                Btn(813, "DELIVERY INSTR CLEAR", "#b8860b", "star_white32.png", 10m, fg: "#ff0000", coverCount: 2),
                Btn(814, "DELIVERY MOBILE", "#0000ff", "mail_white32.png", 9m, 6.75m),
                Btn(815, "DELIVERY MOBILE CLEAR", "#0000ff", "mail_white32.png", 9m, 6.75m, fg: "#ff0000", coverCount: 2),
                Btn(816, "DELIVERY CUSTOMER", "#0000ff", "mail_white32.png", 9m, 6.75m),
                Btn(817, "DELIVERY CUSTOMER CLEAR", "#0000ff", "mail_white32.png", 9m, 6.75m, fg: "#ff0000", coverCount: 2),
                Btn(590, "SERVICE CHARGE CLEAR", "#8b008b", "gift_white32.png", fg: "#ff0000", coverCount: 3),
                Btn(591, "SERVICE CHARGE 0", "#8b008b", "gift_white32.png", qatData: "0", fg: "#ff0000", coverCount: 3),
                Btn(592, "SERVICE CHARGE %", "#8b008b", "gift_white32.png"),
                Btn(591, "SERVICE CHARGE AMOUNT", "#8b008b", "gift_white32.png"),
                Btn(592, "SERVICE CHARGE 15%", "#8b008b", "gift_white32.png", qatData: "15", fg: "#0000ff", coverCount: 2),
                Btn(591, "SERVICE CHARGE 50", "#8b008b", "gift_white32.png", qatData: "50", fg: "#0000ff", coverCount: 2),
            }),

        new(
            "Restaurant 1",
            new[]
            {
                Btn(15505, "EMPL", "#0000ff", "clockin_white32.png", 9m, 6.75m),
                Btn(15031, "TRANSFER TABLES", "#0000ff", "users_white32.png", 9m, 6.75m),
                Btn(15032, "TRANSFER TABS", "#0000ff", "tabs_white32.png", 9m, 6.75m),
                Btn(95101, "NEW TAB", "#0000ff", "basket_white32.png", 9m, 6.75m),
                Btn(15005, "OPEN TABLE BY NO.", "#0000ff", "coffee_white32.png", 9m, 6.75m),
                Btn(15030, "TAB MOVE", "#0000ff", "left_white32.png"),
                Btn(15029, "TABLE MOVE", "#0000ff", "left_white32.png"),
                Btn(15020, "MERGE TABLES", "#ff8c00", "expand_white32.png", 9m, 6.75m),
                Btn(94001, "CLOCK IN", "#0000ff", "clockin_white32.png", 9m, 6.75m),
                Btn(94002, "CLOCK OUT", "#0000ff", "clockout_white32.png", 9m, 6.75m),
                Btn(15025, "SELECT TABLES", "#1e90ff", "plusminus_white32.png", 9m, 6.75m),
                Btn(15025, "SELECT ALL TABLES", "#1e90ff", "check_white32.png", 9m, 6.75m, qatData: "ALL"),
                Btn(15025, "CLEAR ALL TABLES", "#1e90ff", "cross_white32.png", 9m, 6.75m, qatData: "NONE"),
                Btn(15021, "UNMERGE TABLES", "#ff8c00", "collapse_white32.png", 9m, 6.75m),
                Btn(94005, "START BREAK", "#9400d3", "clockout_white32.png", 9m, 6.75m),
                Btn(94006, "END BREAK", "#9400d3", "clockin_white32.png", 9m, 6.75m),
                Btn(1201, "REPORTS", "#006400", "reports_white32.png", 9m, 6.75m),
                Btn(1120, "DRAWER HISTORY", "#006400", "reports_white32.png"),
                Btn(491, "REFUND", "#ff4500", "cross_white32.png", 10m),
                Btn(850, "BALANCE PRINT", "#008000", "currencies_white32.png"),
                Btn(1102, "ASSIGN DRAWER", "#9400d3", "users_white32.png"),
                Btn(1112, "CHECK OUT DRAWER", "#a52a2a", "currencies_white32.png", 9m, 6.75m),
                Btn(1111, "CASHUP DRAWER", "#a52a2a", "currencies_white32.png", 9m, 6.75m),
                Btn(9996, "NEXT SCREEN", "#ff8c00", "right_white32.png", 9m, 6.75m),
                Btn(871, "PAYMENT CHANGE", "#0000ff", "paidin_white32.png", 9m, 6.75m),
                Btn(851, "BALANCE PAYMENT", "#008000", "paidin_white32.png", 9m, 6.75m),
                Btn(641, "CASH FLOAT", "#008000", "currencies_white32.png"),
                Btn(642, "PAID IN", "#008000", "paidin_white32.png"),
                Btn(643, "PAID OUT", "#008000", "paidout_white32.png"),
                Btn(649, "PAID IN OUT REPRINT", "#4169e1", "paidout_white32.png"),
                Btn(650, "END OF DAY", "#a52a2a", "home_white32.png", 9m, 6.75m),
                Btn(7255, "SWITCH DATABASE", "#0000cd", "sync_white32.png", 8.25m, 6.75m),
                Btn(95111, "KDS", "#ff1493", "modifiers_white32.png", 9m, 6.75m),
                Btn(95112, "ODS", "#800080", "modifiers_white32.png", 9m, 6.75m),
                Btn(15500, "MISC", "#ff8c00", "gears_white32.png", 9m, 6.75m),
                Btn(95100, "BACK OFFICE", "#ff4500", "user_white32.png", 9m, 6.75m),
                Btn(9997, "MINIMIZE", "#ff8c00", "down_white32.png", 9m, 6.75m),
                Btn(9999, "EXIT", "#ff0000", "exit_white32.png", 9m, 6.75m),
            }),

        new(
            "Restaurant 2",
            new[]
            {
                Btn(581, "RECEIPT COPY", "#0000ff", "tabs_white32.png"),
                Btn(582, "REORDER CHECK", "#0000ff", "sync_white32.png"),
                Btn(584, "REORDER CUSTOMER CHECK", "#0000ff", "sync_white32.png"),
                Btn(580, "PRINT INVOICE", "#0000ff", "tabs_white32.png"),
                Btn(583, "ORDER LOOKUP", "#0000ff", "tabs_white32.png"),
                Btn(581, "LAST RECEIPT COPY", "#0000ff", "document_white32.png", qatData: "last"),
                Btn(582, "REORDER LAST", "#0000ff", "sync_white32.png", qatData: "last"),
                Btn(584, "REORDER CUSTOMER LAST", "#0000ff", "sync_white32.png", qatData: "last"),
                Btn(580, "LAST PRINT INVOICE", "#0000ff", "document_white32.png", qatData: "last"),
                Btn(582, "REORDER LAST EATIN", "#006400", "sync_white32.png", qatData: "last", ftSerial: "61fdef3a-0f33-4986-b6d6-2f9fd7e0aab4"),
                Btn(584, "REORDER CUSTOMER LAST EATIN", "#006400", "sync_white32.png", qatData: "last", ftSerial: "61fdef3a-0f33-4986-b6d6-2f9fd7e0aab4"),
                Btn(582, "REORDER LAST TAKEAWAY", "#ff8c00", "sync_white32.png", qatData: "last", ftSerial: "a56ac31e-4dff-4a98-b3c3-c493c892a110"),
                Btn(584, "REORDER CUSTOMER LAST TAKEAWAY", "#ff8c00", "sync_white32.png", qatData: "last", ftSerial: "a56ac31e-4dff-4a98-b3c3-c493c892a110"),
                Btn(582, "REORDER LAST DELIVERY", "#9400d3", "sync_white32.png", qatData: "last", ftSerial: "1e1b3505-28bd-428e-9520-0e1966da30c7"),
                Btn(584, "REORDER CUSTOMER LAST DELIVERY", "#9400d3", "sync_white32.png", qatData: "last", ftSerial: "1e1b3505-28bd-428e-9520-0e1966da30c7"),
            }),

        new(
            "Settlement",
            new[]
            {
                Btn(563, "DELETE PAYMENT", "#ff0000", "trash_white32.png", 9m, 6.75m),
                Btn(571, "DISCOUNT CHECK", "#4466dd", "tag_white32.png", 9m, 6.75m),
                Btn(572, "GRATUITY", "#008000", "gift_white32.png"),
                Btn(95101, "CANCEL", "#ff0000", "cross_white32.png", 11m),
                Btn(95009, "FINALIZE", "#008000", "check_white32.png", 11m, 6.75m),
                Btn(561, "X PAYMENT", "#483d8b", "currencies_white32.png", 10m, qatData: "1bd092f9-1fe7-4c04-b420-d3218b876c88"),
                Btn(572, "X GRATUITY", "#008000", "gift_white32.png"),
                Btn(561, "GUEST", "#ff8c00", "home_white32.png", 10m, qatData: "6a6d6039-e70f-406c-bede-f7859c7c3fac"),
                Btn(561, "ON ACCOUNT", "#9400d3", "users_white32.png", 10m, qatData: "1bd092f9-1fe7-4c04-b420-d3218b876c88"),
                Btn(95008, "PRINT", "#008000", "devices_white32.png", 10m, fg: "#ff0000", coverCount: 2),
                Btn(561, "UBER EATS", "#556b2f", "gift_white32.png", 10m, qatData: "F5C849AD-ADF1-4363-ABAC-73EC4FE01918"),
                Btn(561, "ORDER IN", "#dc143c", "gift_white32.png", 10m, qatData: "8A19573A-B335-4823-B071-8AA0EE4F1079"),
                Btn(561, "MR DELIVERY", "#daa520", "gift_white32.png", 10m, qatData: "3F2B0E30-4B67-400D-A0B8-AEDCFF7C7F97"),
                Btn(561, "ZAPPER", "#1e90ff", "modifiers_white32.png", 10m, qatData: "a8d8ab4d-ed52-4fea-9b82-edbdaa5c4c82"),
                Btn(561, "CASH", "#008000", "currencies_white32.png", 10m, qatData: "D687710E-D99D-4938-BFC6-D4712552A95B"),
                Btn(561, "CASH 10", "#008000", "currencies_white32.png", qatData: "D687710E-D99D-4938-BFC6-D4712552A95B", ftSerial: "10"),
                Btn(561, "CASH 20", "#008000", "currencies_white32.png", qatData: "D687710E-D99D-4938-BFC6-D4712552A95B", ftSerial: "20"),
                Btn(561, "CASH 50", "#008000", "currencies_white32.png", qatData: "D687710E-D99D-4938-BFC6-D4712552A95B", ftSerial: "50"),
                Btn(561, "CASH 100", "#008000", "currencies_white32.png", qatData: "D687710E-D99D-4938-BFC6-D4712552A95B", ftSerial: "100"),
                Btn(561, "CASH 200", "#008000", "currencies_white32.png", qatData: "D687710E-D99D-4938-BFC6-D4712552A95B", ftSerial: "200"),
                Btn(561, "CREDIT CARD", "#0000ff", "payments_white32.png", qatData: "79215B76-DB38-4D61-BF69-3FE98E2F6501"),
                Btn(561, "CREDIT CARD 50", "#0000ff", "payments_white32.png", qatData: "79215B76-DB38-4D61-BF69-3FE98E2F6501", ftSerial: "50"),
                Btn(561, "CREDIT CARD 100", "#0000ff", "payments_white32.png", qatData: "79215B76-DB38-4D61-BF69-3FE98E2F6501", ftSerial: "100"),
            }),

        new(
            "KDS",
            new[]
            {
                Btn(3001, "BUMP", "#008000", "down_white32.png", 10m, 6.75m),
                Btn(3011, "RECALL LAST", "#ff0000", "up_white32.png", 10m, 6.75m),
                Btn(15500, "MISC", "#ff8c00", "gears_white32.png", 9m, 6.75m),
                Btn(3030, "ITEM COOKING", "#008000", "clockin_white32.png"),
                Btn(3031, "ITEM PREPARED", "#9400d3", "check_white32.png", qatData: "ALL"),
                Btn(3036, "ITEM SENT", "#ff0000", "right_white32.png"),
                Btn(3035, "ITEM COOKING", "#ff0000", "clockin_white32.png"),
                Btn(95102, "POS TERMINAL", "#ff1493", "home_white32.png", 10m, 6.75m),
                Btn(3050, "SCREEN SETTINGS", "#ff8c00", "gears_white32.png", 10m, 6.75m),
                Btn(9996, "NEXT SCREEN", "#ff8c00", "right_white32.png", 9m, 6.75m),
                Btn(95100, "BACK OFFICE", "#ff4500", "user_white32.png", 9m, 6.75m),
                Btn(9997, "MINIMIZE", "#ff8c00", "down_white32.png", 9m, 6.75m),
                Btn(9999, "EXIT", "#ff0000", "exit_white32.png", 9m, 6.75m),
            }),

        new(
            "Back Office",
            new[]
            {
                Btn(95200, "ITEMS", "#4466dd", "basket_white32.png", 8.25m, 6.75m),
                Btn(95240, "USERS", "#008000", "users_white32.png", 8.25m, 6.75m),
                Btn(95270, "STORE SETTINGS", "#4682b4", "basket_white32.png", 8.25m, 6.75m),
                Btn(95250, "REPORTS", "#cd853f", "reports_white32.png", 8.25m, 6.75m),
                Btn(95226, "FLOOR DESIGNER", "#8a2be2", "shapes_white32.png", 8.25m, 6.75m),
                Btn(95290, "SUPPORT SETTINGS", "#ff8c00", "gears_white32.png", 8.25m, 6.75m),
                Btn(95201, "GROUPS", "#4466dd", "tag_white32.png", 8.25m, 6.75m),
                Btn(95233, "DISCOUNTS", "#008000", "tag_white32.png", 8.25m, 6.75m),
                Btn(95273, "TERMINAL SETTINGS", "#4682b4", "computer_white32.png", 8.25m, 6.75m),
                Btn(95256, "EOD HISTORY", "#cd853f", "home_white32.png", 8.25m, 6.75m),
                Btn(95225, "TABLES", "#8a2be2", "plusminus_white32.png", 8.25m, 6.75m),
                Btn(95292, "SECURITY PROFILES", "#ff8c00", "unlock_white32.png", 8.25m, 6.75m),
                Btn(95220, "MENUS", "#4466dd", "shapes_white32.png", 8.25m, 6.75m),
                Btn(95234, "GRATUITIES", "#008000", "gift_white32.png", 8.25m, 6.75m),
                Btn(95274, "PRINTER GROUPS", "#4682b4", "devices_white32.png", 8.25m, 6.75m),
                Btn(95255, "CLOCK IN/OUT HISTORY", "#cd853f", "clockin_white32.png", 8.25m, 6.75m),
                Btn(95224, "PRICE LEVELS", "#8a2be2", "currencies_white32.png", 8.25m, 6.75m),
                Btn(95241, "POS TERMINALS", "#ff8c00", "computer_white32.png", 8.25m, 6.75m),
                Btn(95204, "CUSTOMERS", "#4466dd", "users_white32.png", 8.25m, 6.75m),
                Btn(95232, "DELETION CODES", "#008000", "cross_white32.png", 8.25m, 6.75m),
                Btn(95277, "PERMISSION SETTINGS", "#4682b4", "unlock_white32.png", 8.25m, 6.75m),
                Btn(95252, "LOGIN HISTORY", "#cd853f", "users_white32.png", 8.25m, 6.75m),
                Btn(95223, "PERIODS", "#8a2be2", "clockout_white32.png", 8.25m, 6.75m),
                Btn(95293, "TAXES", "#ff8c00", "currencies_white32.png", 8.25m, 6.75m),
                Btn(95205, "COMPANIES", "#4466dd", "bank_white32.png", 8.25m, 6.75m),
                Btn(95230, "PAYMENTS", "#008000", "payments_white32.png", 8.25m, 6.75m),
                Btn(95243, "USER JOBS", "#4682b4", "user_white32.png", 8.25m, 6.75m),
                Btn(95253, "ORDER HISTORY", "#cd853f", "search_white32.png", 8.25m, 6.75m),
                Btn(95221, "LABELS", "#8a2be2", "tag_white32.png", 8.25m, 6.75m),
                Btn(95294, "INSTALL WIZARD", "#ff8c00", "check_white32.png", 8.25m, 6.75m),
                Btn(95207, "MODIFIERS", "#4466dd", "modifiers_white32.png", 8.25m, 6.75m),
                Btn(95231, "CURRENCIES", "#008000", "currencies_white32.png", 8.25m, 6.75m),
                Btn(95275, "DEPARTMENTS", "#4682b4", "bank_white32.png", 8.25m, 6.75m),
                Btn(95254, "AUDIT TRIAL HISTORY", "#cd853f", "camera_white32.png", 8.25m, 6.75m),
                Btn(95227, "KITCHEN NOTES", "#8a2be2", "tabs_white32.png", 8.25m, 6.75m),
                Btn(95206, "IMAGES", "#4466dd", "star_white32.png", 8.25m, 6.75m),
                Btn(95235, "DENOMINATIONS", "#008000", "bank_white32.png", 8.25m, 6.75m),
                Btn(95276, "REVENUE CENTERS", "#4682b4", "briefcase_white32.png", 8.25m, 6.75m),
                Btn(95257, "CASHUP HISTORY", "#cd853f", "currencies_white32.png", 8.25m, 6.75m),
                Btn(95285, "MESSAGES", "#8a2be2", "mail_white32.png", 8.25m, 6.75m),
                Btn(95202, "RECIPES", "#4466dd", "document_white32.png", 8.25m, 6.75m),
                Btn(95228, "TICKET HISTORY", "#8a2be2", "modifiers_white32.png", 8.25m, 6.75m),
                Btn(85005, "SEND TRACE FILES", "#ff0000", "left_white32.png", 8.25m, 6.75m),
            }),

        new(
            "Basket",
            new[]
            {
                Btn(602, "X", "#ff8c00", null, 11m),
                Btn(521, "Item Increase", "#2288ff", "plus_32.png", 11m),
                Btn(205, "SELECT ALL", "#2288ff", null, 9m),
                Btn(230, "ORDER 1/12", "#ff8c00", null, 10m),
                Btn(602, "2 x", "#ff8c00", null, 11m, qatData: "2"),
                Btn(522, "Item Decrease", "#2288ff", "minus_32.png", 11m),
                Btn(206, "SELECT NONE", "#2288ff", null, 9m),
                Btn(231, "NEXT ORDER", "#ff8c00", null, 9m),
                Btn(602, "3 x", "#ff8c00", null, 11m, qatData: "3"),
                Btn(521, "+2", "#2288ff", "plus_32.png", 11m, qatData: "2"),
                Btn(203, "Basket Up End", "#2288ff", "up_end_alt.png", 24m),
                Btn(232, "PREV ORDER", "#ff8c00", null, 9m),
                Btn(602, "4 x", "#ff8c00", null, 11m, qatData: "4"),
                Btn(521, "+5", "#2288ff", "plus_32.png", 11m, qatData: "5"),
                Btn(201, "Basket Up", "#2288ff", "up_alt.png", 24m),
                Btn(602, "5 x", "#ff8c00", null, 11m, qatData: "5"),
                Btn(522, "-2", "#2288ff", "minus_32.png", 11m, qatData: "2"),
                Btn(202, "Basket Down", "#2288ff", "down_alt.png", 24m),
                Btn(100, "CL", "#ff0000", null, 11m),
                Btn(602, "10 x", "#ff8c00", null, 11m, qatData: "10"),
                Btn(522, "-5", "#2288ff", "minus_32.png", 11m, qatData: "5"),
                Btn(204, "Basket Down End", "#2288ff", "down_end_alt.png", 24m),
                Btn(210, "Basket Keyboard", "#4466dd", "keyboard_white32.png", 24m),
            }),

        new(
            "Discounts",
            new[]
            {
                Btn(531, "CLEAR ALL %", "#4466dd", null, 9m, fg: "#ff0000", coverCount: 2),
                Btn(533, "% ALL", "#4466dd", null, 9m, fg: "#ff8c00", coverCount: 2),
                Btn(533, "-10% ALL", "#4466dd", null, 9m, qatData: "10"),
                Btn(533, "-20% ALL", "#4466dd", null, 9m, qatData: "20"),
                Btn(533, "-50% ALL", "#4466dd", null, 9m, qatData: "50"),
                Btn(535, "CLEAR %", "#4466dd", null, 9m, qatData: "0", fg: "#ff0000", coverCount: 2),
                Btn(535, "%", "#4466dd", null, 11m),
                Btn(535, "-10%", "#4466dd", null, 11m, qatData: "10"),
                Btn(535, "-20%", "#4466dd", null, 11m, qatData: "20"),
                Btn(535, "-50%", "#4466dd", null, 11m, qatData: "50"),
                Btn(536, "(-)", "#4466dd", null, 11m),
                Btn(536, "-10", "#4466dd", null, 11m, qatData: "10"),
                Btn(536, "-50", "#4466dd", null, 11m, qatData: "50"),
                Btn(536, "-100", "#4466dd", null, 11m, qatData: "100"),
            }),

        new(
            "Keyboard",
            new[]
            {
                Btn(105, "Text Enter", "#0000ff", "enter_key_white.png", 11m),
                Btn(103, "6", "#4466dd", null, 11m, qatData: "6"),
                Btn(103, "3", "#4466dd", null, 11m, qatData: "3"),
                Btn(103, "0", "#4466dd", null, 11m, qatData: "0"),
                Btn(106, "BS", "#ff0000", null, 11m),
                Btn(101, "CL", "#ff0000", null, 11m),
                Btn(103, "00", "#4466dd", null, 11m, qatData: "00"),
            }),
    };

    /// <summary>
    /// Shortens the table above by supplying defaults. When only id, text, background and image are
    /// given, the font size is 9 and the span is 7. For example, Btn(572, "GRATUITY", "#008000",
    /// "gift_white32.png") yields size 9 and span 7, while most entries pass 9m, 6.75m explicitly
    /// to get a slightly narrower span. The qatData, ftSerial, fg and coverCount parameters default
    /// to null and are set by name in the table. A null childImage, as on the Basket, Discounts and
    /// Keyboard pages, is passed through unchanged for text-only buttons.
    /// </summary>
    private static MenuScreenButton Btn(
        int functionId, string defaultText,
        string bg, string? childImage, decimal fontSize = 9m, decimal colSpan = 7m,
        string? qatData = null, string? ftSerial = null, string? fg = null, int? coverCount = null)
    {
        // Arguments go to the constructor by position, so the order here must match the
        // MenuScreenButton parameter list: qatData and ftSerial come before the background colour,
        // and the foreground colour and coverCount come last. The fifth argument is passed as null
        // for every button built by this factory. A swap of two string positions would still
        // compile but would place colours or data in the wrong fields.
        return new MenuScreenButton(
            functionId,
            defaultText,
            qatData,
            ftSerial,
            null,
            bg,
            childImage,
            fontSize,
            colSpan,
            fg,
            coverCount
        );
    }
}
