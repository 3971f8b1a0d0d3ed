/*
 * Lists the remote authorization requests that are still pending and lets a manager approve or
 * reject each one. On start it sends the user to the site list when no site is selected; otherwise
 * it subscribes to RemoteAuthMonitor and loads the list from JalsaLixApi, and every change signal
 * loads it again. Answering a request marks its id as busy, which disables both of its buttons,
 * reports the outcome in a snackbar and then reloads, so a request that has been answered drops
 * out of the list. The list, the error text and the busy ids are all that the render reads.
 */
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Layout;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages;

/// <summary>
/// Remote Authorization (<c>/authorize</c>): the requests waiting for a manager, oldest first, each
/// approved or rejected here. The till that asked is waiting on the request and goes on, or stops,
/// with the answer. The list is read again whenever <see cref="RemoteAuthMonitor"/> sees it change.
/// </summary>
[Layout(typeof(LoginLayout))]
[Route("/authorize")]
public class Authorize : ComponentBase, IDisposable
{
    [Inject] private JalsaLixApi Api { get; set; } = default!;
    [Inject] private RemoteAuthMonitor AuthMonitor { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;

    /// <summary>
    /// Null until the first successful load; it is kept when a later load fails.
    /// </summary>
    private List<AuthRequestDto_Api>? _pending;
    private string? _error;
    /// <summary>
    /// Ids of requests whose answer is still on its way, used to disable both buttons of each one.
    /// </summary>
    private readonly HashSet<Guid> _answering = [];

    protected override async Task OnInitializedAsync()
    {
        // Returning before subscribing means the redirect leaves nothing to undo except the
        // unsubscribe in Dispose, which is harmless.
        if (!Api.IsSiteSelected)
        {
            Nav.NavigateTo("sites");
            return;
        }
        AuthMonitor.Changed += OnMonitorChanged;
        await LoadAsync();
    }

    /// <summary>
    /// The monitor may signal from outside the renderer, so the reload and redraw are run through
    /// InvokeAsync.
    /// </summary>
    private void OnMonitorChanged() => InvokeAsync(async () =>
    {
        await LoadAsync();
        StateHasChanged();
    });

    private async Task LoadAsync()
    {
        var r = await Api.GetAuthRequestsAsync();
        // A load succeeds only when the call worked and the answer carries no error.
        if (r is { Success: true, Value: { IsError: false } answer })
        {
            // Only requests still pending are kept, and a missing list counts as empty, which
            // shows "No requests waiting."
            _pending = answer.Pending?.Where(p => p.Status == AuthRequestStatus_Api.Pending).ToList() ?? [];
            _error = null;
        }
        else _error = r.Value?.Message ?? r.Error ?? "Couldn't load the requests.";
    }

    private async Task AnswerAsync(AuthRequestDto_Api request, bool approve)
    {
        // Its buttons are off while the answer is on its way.
        _answering.Add(request.Id);
        try
        {
            // While this is awaited, the render that follows the handler's first step already
            // shows the buttons disabled.
            var r = await Api.AnswerAuthRequestAsync(request.Id, approve);
            // Four outcomes: the call failed, the server reported an error, the request had
            // already been answered elsewhere (shown as information, not as an error), or it was
            // answered now.
            if (r is not { Success: true, Value: { } answer }) Snackbar.Add(r.Value?.Message ?? r.Error ?? "Couldn't answer the request.", Severity.Error);
            else if (answer.IsError) Snackbar.Add(answer.Message ?? "Couldn't answer the request.", Severity.Error);
            else if (!answer.Answered) Snackbar.Add(answer.Message ?? "This request was already dealt with.", Severity.Info);
            else Snackbar.Add($"{(approve ? "Approved" : "Rejected")}: {request.RequestedByName} — {request.ActionDescr}", Severity.Success);
        }
        finally
        {
            // The id is cleared even when the call throws, so the buttons cannot stay disabled.
            _answering.Remove(request.Id);
        }
        // The list is loaded again after every outcome, including a failure, so it shows the
        // server's current state.
        await LoadAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(b => b.AddContent(2, "Remote Authorization")));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "style", "padding:16px;");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "d-flex align-center mb-3");
        builder.AddAttribute(7, "style", "gap:8px;");
        builder.OpenComponent<BackButton>(8);
        builder.AddComponentParameter(9, "IconOnly", true);
        builder.CloseComponent();
        builder.OpenComponent<MudText>(10);
        builder.AddComponentParameter(11, "Typo", Typo.h6);
        builder.AddComponentParameter(12, "Class", "flex-grow-1");
        builder.AddAttribute(13, "ChildContent", (RenderFragment)(b => b.AddContent(14, "Remote Authorization")));
        builder.CloseComponent();
        builder.OpenComponent<MudIconButton>(15);
        builder.AddComponentParameter(16, "Icon", Icons.Material.Filled.Refresh);
        builder.AddComponentParameter(17, "aria-label", "Refresh");
        // The refresh reloads directly, and the callback redraws the page when the load finishes.
        builder.AddComponentParameter(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
        builder.CloseComponent();
        builder.CloseElement();

        // The alert can appear above a list from an earlier load, because a failed load leaves the
        // list in place.
        if (_error is not null)
        {
            builder.OpenComponent<MudAlert>(19);
            builder.AddComponentParameter(20, "Severity", Severity.Warning);
            builder.AddComponentParameter(21, "Variant", Variant.Outlined);
            builder.AddComponentParameter(22, "Class", "mb-3");
            builder.AddAttribute(23, "ChildContent", (RenderFragment)(b => b.AddContent(24, _error)));
            builder.CloseComponent();
        }

        if (_pending is null)
        {
            // The spinner shows only before any result; a first load that fails shows the alert
            // alone.
            if (_error is null)
            {
                builder.OpenComponent<MudProgressCircular>(25);
                builder.AddComponentParameter(26, "Size", Size.Small);
                builder.AddComponentParameter(27, "Indeterminate", true);
                builder.CloseComponent();
            }
        }
        else if (_pending.Count == 0)
        {
            builder.OpenComponent<MudText>(28);
            builder.AddComponentParameter(29, "Typo", Typo.body2);
            builder.AddAttribute(30, "ChildContent", (RenderFragment)(b => b.AddContent(31, "No requests waiting.")));
            builder.CloseComponent();
        }
        else
        {
            foreach (var request in _pending)
            {
                // One region for each request keeps sequence numbers stable from item to item.
                builder.OpenRegion(32);
                RenderRequest(builder, request);
                builder.CloseRegion();
            }
        }

        builder.CloseElement();
    }

    private void RenderRequest(RenderTreeBuilder builder, AuthRequestDto_Api request)
    {
        var busy = _answering.Contains(request.Id);
        builder.OpenComponent<MudPaper>(0);
        // Keyed by id, so when an answered request leaves the list its neighbours keep their
        // elements and their busy state.
        builder.SetKey(request.Id);
        builder.AddComponentParameter(1, "Class", "pa-3 mb-2 auth-request");
        builder.AddComponentParameter(2, "Elevation", 1);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenElement(4, "div");
            b.AddAttribute(5, "class", "d-flex align-center flex-wrap");
            b.AddAttribute(6, "style", "gap:8px;");

            b.OpenElement(7, "div");
            b.AddAttribute(8, "class", "flex-grow-1");
            b.OpenElement(9, "div");
            b.OpenElement(10, "b");
            b.AddContent(11, request.RequestedByName);
            b.CloseElement();
            b.AddContent(12, " wants to: ");
            b.OpenElement(13, "b");
            b.AddContent(14, request.ActionDescr);
            b.CloseElement();
            b.CloseElement();
            if (!string.IsNullOrWhiteSpace(request.Detail))
            {
                b.OpenComponent<MudText>(15);
                b.AddComponentParameter(16, "Typo", Typo.body2);
                b.AddAttribute(17, "ChildContent", (RenderFragment)(t => t.AddContent(18, request.Detail)));
                b.CloseComponent();
            }
            b.OpenComponent<MudText>(19);
            b.AddComponentParameter(20, "Typo", Typo.caption);
            b.AddComponentParameter(21, "Style", "display:block; opacity:0.7;");
            // Blank parts are dropped: a request with no register and no order code shows only its
            // age and expiry, for example "12 min ago · expires in 45 s".
            b.AddAttribute(22, "ChildContent", (RenderFragment)(t => t.AddContent(23,
                string.Join(" · ", new[]
                {
                    request.RegisterName,
                    string.IsNullOrWhiteSpace(request.OrderCode) ? null : "Order " + request.OrderCode,
                    FormatAge(request.AgeSec) + " ago",
                    "expires in " + FormatAge(request.ExpiresInSec),
                }.Where(x => !string.IsNullOrWhiteSpace(x))))));
            b.CloseComponent();
            b.CloseElement();

            b.OpenComponent<MudButton>(24);
            b.AddComponentParameter(25, "Variant", Variant.Outlined);
            b.AddComponentParameter(26, "Color", Color.Error);
            b.AddComponentParameter(27, "Disabled", busy);
            b.AddComponentParameter(28, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AnswerAsync(request, false)));
            b.AddAttribute(29, "ChildContent", (RenderFragment)(t => t.AddContent(30, "Reject")));
            b.CloseComponent();

            b.OpenComponent<MudButton>(31);
            b.AddComponentParameter(32, "Variant", Variant.Filled);
            b.AddComponentParameter(33, "Color", Color.Success);
            b.AddComponentParameter(34, "Disabled", busy);
            b.AddComponentParameter(35, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AnswerAsync(request, true)));
            b.AddAttribute(36, "ChildContent", (RenderFragment)(t => t.AddContent(37, "Approve")));
            b.CloseComponent();

            b.CloseElement();
        }));
        builder.CloseComponent();
    }

    public void Dispose() => AuthMonitor.Changed -= OnMonitorChanged;

    /// <summary>
    /// How long a request has waited, short enough for a list line: "45 s", "12 min", "3 h 5 min".
    /// A negative age, from clocks that disagree, counts as none.
    /// </summary>
    public static string FormatAge(int seconds)
    {
        // Whole seconds are cut down, not rounded: 119 gives "1 min", and -5 gives "0 s".
        var s = Math.Max(seconds, 0);
        if (s < 60) return $"{s} s";
        if (s < 3600) return $"{s / 60} min";
        // 7200 gives "2 h"; 3900 has 300 seconds past the hour, so it gives "1 h 5 min".
        return s % 3600 / 60 == 0 ? $"{s / 3600} h" : $"{s / 3600} h {s % 3600 / 60} min";
    }
}
