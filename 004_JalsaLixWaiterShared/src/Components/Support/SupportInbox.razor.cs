using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using JalsaLix.Waiter.Shared.Services;

namespace JalsaLix.Waiter.Shared.Components.Support;

/// <summary>
/// Renders a slot only when the caller is somebody who might be answering support tickets -
/// see <see cref="SupportRequests.ShowsInboxAsync"/> for who that is.
/// </summary>
public class SupportInbox : ComponentBase
{
    /// <summary>Receives the new count from the directory, which may be <see langword="null"/>.</summary>
    [Parameter, EditorRequired] public RenderFragment<int?> ChildContent { get; set; } = default!;

    private bool _show;
    private int? _new;

    [Inject] private IServiceProvider Services { get; set; } = default!;

    protected override async Task OnInitializedAsync()
    {
        // Services are resolved optionally, because this component may be hosted where some of
        // them are not registered. A missing session or LocalHostMode counts as not-till and
        // not-standalone.
        var directory = Services.GetService<DirectorySitesService>();

        var session = Services.GetService<WaiterSession>();
        var localHost = Services.GetService<LocalHostMode>();

        _show = await SupportRequests.ShowsInboxAsync(
            directory,
            Services.GetService<DirectorySession>(),
            isStandalone: localHost?.IsActive == true,
            isTill: session != null && (session.IsTill || session.IsTablet));

        // When the inbox is hidden, no count is fetched.
        if (!_show)
        {
            return;
        }

        // This render shows the slot with a null count while the count request is still in flight.
        StateHasChanged();
        // This dereference relies on ShowsInboxAsync returning true only when a directory is
        // present.
        _new = await directory!.GetSupportNewCountAsync();
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        if (_show)
        {
            // The slot gets _new as-is, so it can receive null both before the count arrives and
            // when the directory has none.
            __builder.AddContent(0, ChildContent(_new));
        }
    }
}
