/*
 * Asks for confirmation, then calls the API with the skip-images choice and stores the outcome in
 * fields the render code reads. _busy disables the button and checkbox during the call; _ok drives
 * the status chip and _result the response text.
 */
using JalsaLix.Waiter.Shared.Services;

using Microsoft.AspNetCore.Components;

using MudBlazor;

// "Send Menu": push the selected menu to Uber Eats on demand, optionally without its images,
// and show the service's answer under "Responses:".
namespace JalsaLix.Waiter.Shared.Components;

public partial class UberEatsSendMenuCard : ComponentBase
{
    [Inject] WaiterSession Session { get; set; } = default!;
    [Inject] IDialogService Dialogs { get; set; } = default!;
    [Inject] JalsaLixApi Api { get; set; } = default!;

    bool _skipImages;
    bool _busy;
    /// <summary>
    /// Null means no finished attempt, so no chip is shown.
    /// </summary>
    bool? _ok;
    string? _result;

    async Task Send()
    {
        var confirmed = await Dialogs.ShowMessageBoxAsync("Send the menu to Uber Eats?",
            _skipImages ? "The POS menu replaces the menu customers see on Uber Eats now, WITHOUT its pictures (Uber then shows none)."
                        : "The POS menu, with its pictures, replaces the menu customers see on Uber Eats now.", yesText: "SEND", cancelText: "CANCEL");
        if (confirmed != true) return;

        // Clearing before the await hides stale results and shows "Sending…" during the call.
        _busy = true; _ok = null; _result = null; StateHasChanged();
        try
        {
            var sent = await Api.UberEatsSendMenuAsync(_skipImages);
            // Even when the call gets through, the service's own ok flag can still be false.
            if (sent.Success && sent.Value?.IsError == false && sent.Value.Item is not null)
            {
                _ok = sent.Value.Item.ok;
                _result = sent.Value.Item.result_text;
            }
            else
            {
                // Falls back from the payload message to the transport error to fixed text.
                _ok = false; _result = sent.Value?.Message ?? sent.Error ?? "Couldn't reach the service.";
            }
        }
        finally { _busy = false; StateHasChanged(); }
    }
}
