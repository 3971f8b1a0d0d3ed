/*
 * Waits in a dialog for a remote authorization request to be answered, polling the API in a
 * background loop that starts on init. When a poll returns a status other than Pending, the dialog
 * closes with that request. When the local deadline passes, it closes with the last fetched
 * request, or a bare one carrying only the id, marked Expired. Between polls it refreshes the
 * countdown and the action description. Cancel and Dispose share one CancellationTokenSource, so
 * either one stops a pending delay or API call. The loop closes the dialog through InvokeAsync
 * because it runs outside the renderer.
 */
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// Waits while a manager answers a remote authorization request elsewhere. It polls the request
/// and closes with it once it is no longer pending (approved, denied, cancelled); when the time
/// runs out it closes with the request marked expired. Cancel withdraws the request and returns
/// nothing.
/// </summary>
public class RemoteAuthWaitDialog : ComponentBase, IDisposable
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
    [Inject] private JalsaLixApi Api { get; set; } = null!;

    [Parameter] public Guid AuthRequestId { get; set; }
    [Parameter] public int ExpiresInSec { get; set; }

    /// <summary>
    /// The delay comes before every poll, including the first, so the first status arrives about
    /// two seconds after the dialog opens.
    /// </summary>
    private const int PollMs = 2000;
    private readonly CancellationTokenSource _cts = new();
    private AuthRequestDto_Api? _last;
    private DateTime _until;
    /// <summary>
    /// Whole seconds left, rounded up and shown as m:ss.
    /// </summary>
    private int _left;

    protected override void OnInitialized()
    {
        // A missing expiry still waits a while rather than closing at once.
        _until = DateTime.UtcNow.AddSeconds(ExpiresInSec > 0 ? ExpiresInSec : 120);
        // Rounding up means that with 120 s the countdown starts at 120, and 0.2 s left still
        // shows as 1.
        _left = (int)Math.Ceiling((_until - DateTime.UtcNow).TotalSeconds);
        // The loop is not awaited, so OnInitialized returns and the dialog renders at once.
        _ = PollAsync(_cts.Token);
    }

    private async Task PollAsync(CancellationToken ct)
    {
        try
        {
            while (!ct.IsCancellationRequested)
            {
                await Task.Delay(PollMs, ct);
                // The token is passed along so that cancelling also stops a request that is still
                // in flight.
                var r = await Api.GetAuthRequestStatusAsync(AuthRequestId, ct);
                // A failed poll is only skipped: the next one may get through.
                if (r is { Success: true, Value: { IsError: false, Request: { } request } })
                {
                    _last = request;
                    // Any status other than Pending ends the wait and comes back as Ok. The caller
                    // has to read Status to tell approved from denied or cancelled.
                    if (request.Status != AuthRequestStatus_Api.Pending)
                    {
                        await InvokeAsync(() => MudDialog.Close(DialogResult.Ok(request)));
                        return;
                    }
                }
                // The deadline is checked after every poll, even a failed one. With ExpiresInSec
                // of 10, that gives about five polls before it expires.
                _left = Math.Max(0, (int)Math.Ceiling((_until - DateTime.UtcNow).TotalSeconds));
                if (_left == 0)
                {
                    // When a poll has succeeded, the stored request itself is changed to Expired
                    // rather than copied.
                    var expired = _last ?? new AuthRequestDto_Api { Id = AuthRequestId };
                    expired.Status = AuthRequestStatus_Api.Expired;
                    await InvokeAsync(() => MudDialog.Close(DialogResult.Ok(expired)));
                    return;
                }
                // Redraws the countdown on the renderer's thread.
                await InvokeAsync(StateHasChanged);
            }
        }
        catch (OperationCanceledException) { /* closed */ }
    }

    private async Task CancelAsync()
    {
        // The loop is cancelled first, so it cannot close the dialog while the withdrawal is still
        // being awaited.
        _cts.Cancel();
        // Withdrawing is best effort: an unanswered request expires on its own anyway.
        try { await Api.CancelAuthRequestAsync(AuthRequestId); } catch { }
        MudDialog.Cancel();
    }

    /// <summary>
    /// Cancels the loop when the component goes away, then releases the token source.
    /// </summary>
    public void Dispose()
    {
        _cts.Cancel();
        _cts.Dispose();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)(b =>
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "d-flex flex-column align-center");
            b.AddAttribute(2, "style", "gap:12px;");
            b.OpenComponent<MudProgressCircular>(3);
            b.AddAttribute(4, "Indeterminate", true);
            b.AddAttribute(5, "Color", Color.Primary);
            b.CloseComponent();
            b.OpenComponent<MudText>(6);
            b.AddAttribute(7, "Align", Align.Center);
            b.AddAttribute(8, "ChildContent", (RenderFragment)(t =>
                t.AddContent(0, "Waiting for a manager to approve this request on another device…")));
            b.CloseComponent();
            // The action text appears only after a successful poll returned a non-empty one.
            if (_last is { ActionDescr: { Length: > 0 } action })
            {
                b.OpenComponent<MudText>(9);
                b.AddAttribute(10, "Typo", Typo.caption);
                b.AddAttribute(11, "ChildContent", (RenderFragment)(t => t.AddContent(0, action)));
                b.CloseComponent();
            }
            b.OpenComponent<MudText>(12);
            b.AddAttribute(13, "Typo", Typo.caption);
            b.AddAttribute(14, "ChildContent", (RenderFragment)(t =>
                t.AddContent(0, $"Expires in {_left / 60}:{_left % 60:00}")));
            b.CloseComponent();
            b.CloseElement();
        }));
        builder.AddAttribute(2, "DialogActions", (RenderFragment)(b =>
        {
            b.OpenComponent<MudButton>(0);
            b.AddAttribute(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAsync));
            b.AddAttribute(2, "ChildContent", (RenderFragment)(t => t.AddContent(0, "Cancel")));
            b.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
