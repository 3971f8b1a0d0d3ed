/*
 * Asks the POS service whether the waiter may open a screen, and loops through manager approval
 * until the answer is final. Each round calls AuthorizeScreenEntryAsync with what the previous
 * round gathered: a manager PIN, a flag to send a remote request, or the id of an approved remote
 * request. On success the returned token goes into the session. PIN_REQUIRED and PIN_WRONG prompt
 * for a manager PIN, and AUTH_PENDING waits in a remote-approval dialog. Service failures,
 * refusals and closed dialogs end the loop with an Outcome.
 */
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components.Pos;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Services;

public static class ScreenEntryGate
{
    /// <summary>
    /// Message is set only on the Refused path that carries the service's own error text; every
    /// other outcome leaves it null.
    /// </summary>
    public readonly record struct Outcome(Verdict Verdict, string? Message = null);

    public enum Verdict { Granted, Refused, Cancelled, Unreachable }

    public static async Task<Outcome> RunAsync(
        JalsaLixApi api, WaiterSession session, IDialogService dialogs, ITillShell till,
        ISnackbar snackbar, string screen)
    {
        var pin = (string?)null;
        var requestRemote = false;
        Guid? authRequestId = null;
        // The remote option is offered at most once per call; after the waiter picks it, later PIN
        // prompts hide it.
        var remoteLeft = true;

        while (true)
        {
            var auth = await api.AuthorizeScreenEntryAsync(screen, pin, requestRemote, authRequestId);
            // Inputs are cleared after each call, so a PIN, remote flag or request id is sent in
            // one round only, and the next round sends only what the dialogs produce anew.
            pin = null;
            requestRemote = false;
            authRequestId = null;

            if (!auth.Success)
            {
                // 403 and 404 mean no access and 401 counts as cancelled; any other failure shows
                // a warning and reports Unreachable.
                if (auth.HttpStatus is 403 or 404) return new(Verdict.Refused);
                if (auth.HttpStatus is 401) return new(Verdict.Cancelled);

                snackbar.Add("Can't check the permission with the POS service - try again.", Severity.Warning);
                return new(Verdict.Unreachable);
            }

            var perm = auth.Value!;
            if (!perm.IsError)
            {
                // A success without a token cannot start a screen entry, so it counts as refused.
                if (string.IsNullOrEmpty(perm.token)) return new(Verdict.Refused);

                session.BeginScreenEntry(screen, perm.token);
                if (!string.IsNullOrEmpty(perm.approved_by))
                    snackbar.Add($"Approved by {perm.approved_by}", Severity.Success);
                return new(Verdict.Granted);
            }

            var message = perm.Message;

            // A remote request is pending: wait for the manager's answer, then retry
            // with the request id.
            if (perm.code == "AUTH_PENDING" && perm.auth_request_id is { } pendingId)
            {
                var request = await WaitForManagerAsync(dialogs, pendingId, perm.auth_expires_in_sec);
                if (request is null) return new(Verdict.Cancelled);    // waiter closed the dialog

                // Status 1 is approval, and the loop retries with the request id. Status 2 builds
                // a denial message naming who answered, if known, and any other status gives the
                // expiry message. In both of those cases the waiter then gets the PIN prompt
                // showing that message.
                if (request.Status == 1)
                {
                    authRequestId = pendingId;
                    continue;
                }

                message = request.Status == 2
                    ? "Authorization was denied" +
                      (string.IsNullOrEmpty(request.AnsweredByName) ? "." : $" by {request.AnsweredByName}.")
                    : "The authorization request expired.";
                // fall through to the local PIN prompt
            }
            else if (perm.code is not ("PIN_REQUIRED" or "PIN_WRONG"))
            {
                // Errors other than the two PIN codes are final and are returned with the service
                // message.
                return new(Verdict.Refused, message);
            }

            var answer = await AskManagerAsync(dialogs, till, message, remoteLeft && session.RemoteAuthEnabled);
            if (answer is null) return new(Verdict.Cancelled);

            if (answer.RequestRemote)
            {
                remoteLeft = false;      // the remote request is offered only once
                requestRemote = true;
            }
            else
            {
                pin = answer.Pin;
            }
        }
    }

    private static async Task<PinPromptResult?> AskManagerAsync(
        IDialogService dialogs, ITillShell till, string message, bool offerRemote)
    {
        var dialog = till.Familiar
            ? await PosDialogs.ShowTillPinPadAsync(dialogs, "Manager PIN", message, "AUTHORIZE", offerRemote)
            : await dialogs.ShowAsync<PosPinDialog>("Manager PIN", new DialogParameters<PosPinDialog>
            {
                { x => x.Title, "Manager PIN" },
                { x => x.Message, message },
                { x => x.ConfirmText, "Authorize" },
                { x => x.ShowRemoteOption, offerRemote },
            }, new DialogOptions
            {
                CloseOnEscapeKey = true,
                MaxWidth = MaxWidth.ExtraSmall,
                FullWidth = true,
            });

        var result = await dialog.Result;
        if (result is null || result.Canceled) return null;

        // A non-blank string is taken as a trimmed PIN, the RemoteRequested marker asks for the
        // remote path, and anything else, such as a blank PIN, is handled like a cancel.
        return result.Data switch
        {
            string pin when !string.IsNullOrWhiteSpace(pin) => new(pin.Trim(), false),
            PosPinDialog.RemoteRequested => new(null, true),
            _ => null,
        };
    }

    /// <summary>
    /// Shows the remote-authorization wait dialog and returns the manager's answer,
    /// or null when the dialog was closed without one.
    /// </summary>
    private static async Task<AuthRequestDto_Api?> WaitForManagerAsync(
        IDialogService dialogs, Guid authRequestId, int expiresInSec)
    {
        // Escape and backdrop clicks are turned off, so the wait dialog closes only through its
        // own result.
        var dialog = await dialogs.ShowAsync<RemoteAuthWaitDialog>("Remote Authorization",
            new DialogParameters<RemoteAuthWaitDialog>
            {
                { x => x.AuthRequestId, authRequestId },
                { x => x.ExpiresInSec, expiresInSec },
            },
            new DialogOptions
            {
                CloseOnEscapeKey = false,
                BackdropClick = false,
                MaxWidth = MaxWidth.ExtraSmall,
                FullWidth = true,
            });

        var result = await dialog.Result;
        return result is { Canceled: false, Data: AuthRequestDto_Api request } ? request : null;
    }
}
