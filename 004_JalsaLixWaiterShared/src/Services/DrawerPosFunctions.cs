/*
 * Registers handlers that open cash-drawer dialogs for POS function ids, using the dispatcher's
 * dialog service. Register links each id to Show with a title and parameters. Show opens the
 * dialog and completes only once it closes. ParseLogType turns the reprint argument into a log
 * type filter.
 */
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components.Pos;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Services;

public static class DrawerPosFunctions
{
    public static void Register(PosFnDispatcher fn, ITillShell till)
    {
        var t = fn.Dialogs;

        // Drawer assignment gets a handler only on a till shell; elsewhere this method leaves that
        // function unhandled.
        if (till.IsTill)
        {
            fn.On(PosFn.CashDrawer_Assign, _ => Show<PosDrawerAssignDialog>(t, "Assign Cash Drawer",
                new DialogParameters<PosDrawerAssignDialog>()));
        }
        // Cashup and checkout open the same dialog and differ only in CountMode, true for cashup
        // and false for checkout.
        fn.On(PosFn.CashDrawer_Cashup, _ => Show<PosDrawerCashupDialog>(t, "Cashup Drawer",
            new DialogParameters<PosDrawerCashupDialog> { { x => x.CountMode, true } }));
        fn.On(PosFn.CashDrawer_Checkout, _ => Show<PosDrawerCashupDialog>(t, "Check Out Drawer",
            new DialogParameters<PosDrawerCashupDialog> { { x => x.CountMode, false } }));
        // Arg1 is parsed on each call: "Paid Out" gives 11, while "12" parses as a number outside
        // 0/10/11, matches no name, and gives null.
        fn.On(PosFn.PaidInOut_Reprint, c => Show<PosCashupLogsDialog>(t, "Paid In/Out Reprint",
            new DialogParameters<PosCashupLogsDialog>
            {
                { x => x.Context, "reprint" },
                { x => x.LogType, ParseLogType(c.Arg1) },
            }));
        fn.On(PosFn.CashDrawer_History, _ => Show<PosDrawerHistoryDialog>(t, "Drawer History",
            new DialogParameters<PosDrawerHistoryDialog>()));
    }

    private static async Task Show<T>(IDialogService dialogs, string title,
        DialogParameters<T> parameters) where T : IComponent
    {
        var opts = new DialogOptions { CloseOnEscapeKey = true, MaxWidth = MaxWidth.Medium, FullWidth = true };
        var dialog = await dialogs.ShowAsync<T>(title, parameters, opts);
        // Awaiting Result makes the handler's task finish when the dialog closes, not when it
        // opens.
        await dialog.Result;
    }

    /// <summary>
    /// Maps the reprint argument to a log type id: <c>0</c> = float, <c>10</c> = paid-in,
    /// <c>11</c> = paid-out (the numeric ids 0, 10 and 11 pass through as they are).
    /// A missing argument, or anything else, yields null (all log types).
    /// </summary>
    public static int? ParseLogType(string? arg1) => arg1?.Trim() switch
    {
        null or "" => null,
        var t when int.TryParse(t, out int id) && id is 0 or 10 or 11 => id,
        var t => t.Replace(" ", "").ToLowerInvariant() switch
        {
            "float" => 0,
            "paidin" => 10,
            "paidout" => 11,
            _ => null,
        },
    };
}
