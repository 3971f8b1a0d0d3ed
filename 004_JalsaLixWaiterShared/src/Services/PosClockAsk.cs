using System;
using System.Threading.Tasks;
using JalsaLix.ApiContracts;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>Recognises the "not clocked in" / "on break" answers of order
/// operations and asks whether to clock in or end the break now.</summary>
public static class PosClockAsk
{
    public static bool Is(OrderOpsResponse_Api? env) =>
        env is { IsError: true } && env.Code is "NOT_CLOCKED_IN" or "ON_BREAK";

    public static async Task<bool> AskAsync(
        IDialogService dialogs, ITillShell till, OrderOpsResponse_Api env, string cancelText = "Cancel")
    {
        bool onBreak = env.Code == "ON_BREAK";
        return await PosDialogs.ConfirmAsync(dialogs, till,
            onBreak ? "End Break" : "Clock In",
            onBreak ? (env.Message ?? "You are on break.") + "\n\nDo you want to End Break now?"
                    : (env.Message ?? "You are not clocked in.") + "\n\nDo you want to Clock IN now?",
            onBreak ? "End Break" : "Clock In", null, cancelText) == true;
    }
}
