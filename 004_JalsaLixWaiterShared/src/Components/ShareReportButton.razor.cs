using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// Shares the report on the page as a link (<see cref="ShareReportDialog"/>). Shown only when
/// there is a report, the Directory account can share, and every store in it is a Directory
/// site (a store added by hand has no place to be shared from).
/// </summary>
public partial class ShareReportButton : ComponentBase
{
    [Inject] private ReportShares Shares { get; set; } = default!;
    [Inject] private IDialogService Dialog { get; set; } = default!;

    [Parameter] public bool Ready { get; set; }
    /// <summary>The stores the report is for.</summary>
    [Parameter] public IEnumerable<string>? SiteIds { get; set; }
    /// <summary>Takes the snapshot to share, at the moment of the click.</summary>
    [Parameter, EditorRequired] public Func<ReportSnapshot> Snapshot { get; set; } = default!;
    [Parameter] public bool Disabled { get; set; }

    private bool _busy;

    private bool Shown => Ready && Shares.CanShare
        && SiteIds?.ToList() is { Count: > 0 } ids && ids.All(ReportShares.IsDirectorySiteId);

    private async Task ShareAsync()
    {
        _busy = true;
        try
        {
            // A sign-in that can't be renewed (a two-step one after a refresh) is told to sign in
            // again instead of failing at the upload.
            var config = await Shares.ConfigAsync();
            var parameters = new DialogParameters<ShareReportDialog>
            {
                { x => x.Snapshot, Snapshot() },
                { x => x.SignInAgain, config.Status == DirectoryCallStatus.NotSignedIn },
            };
            await Dialog.ShowAsync<ShareReportDialog>("Share report", parameters,
                new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Small, FullWidth = true });
        }
        finally { _busy = false; }
    }
}
