/*
 * Lists the report links the signed-in Directory account has shared. The list is loaded once in
 * OnInitializedAsync, and the page is then in one of three states: an error, loading (list still
 * null), or a list. Each share is drawn as a card with its title, period and stores, then its
 * created time, expiry, password flag and view count. Open navigates to the share's own route.
 * Views opens a dialog listing who opened it.
 */
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Layout;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

/// <summary>
/// The report links the signed-in Directory account has shared (<c>/reports/shared</c>), newest
/// first: each opens its report the way its link does, and shows who opened it.
/// </summary>
[Layout(typeof(LoginLayout))]
[Route("/reports/shared")]
public class SharedLinks : ComponentBase
{
    [Inject] private DirectorySitesService DirSites { get; set; } = default!;
    [Inject] private IDialogService Dialog { get; set; } = default!;
    [Inject] private AppCrumbs Crumbs { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;

    /// <summary>
    /// Null until a load succeeds. On failure it stays null and _error is set instead, so the two
    /// are never both set.
    /// </summary>
    private List<ReportShareInfo>? _shares;
    private string? _error;

    protected override async Task OnInitializedAsync()
    {
        var call = await DirSites.ListReportSharesAsync();
        if (call.Ok) _shares = call.Value;
        else _error = call.Status == DirectoryCallStatus.Forbidden ? ReportShares.ListForbidden : call.Error ?? ReportShares.Unreachable;
    }

    /// <summary>
    /// The relative path resolves against the app's base address, so the link works under any base
    /// path.
    /// </summary>
    private void Open(ReportShareInfo share) => Nav.NavigateTo($"reports/shared/{share.Id}");

    /// <summary>
    /// The share itself is passed to the dialog. The dialog is small but full width, with a close
    /// button.
    /// </summary>
    private Task ViewsAsync(ReportShareInfo share)
        => Dialog.ShowAsync<ReportShareViewsDialog>("Who opened it",
            new DialogParameters<ReportShareViewsDialog> { { x => x.Share, share } },
            new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Small, FullWidth = true });

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(b => b.AddContent(2, "Shared Reports")));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "style", "padding:16px;");

        builder.OpenComponent<AppBreadcrumbs>(5);
        builder.AddComponentParameter(6, "Items", Crumbs.SharedReports());
        builder.CloseComponent();

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "d-flex align-center mb-3");
        builder.AddAttribute(9, "style", "gap:8px;");
        builder.OpenComponent<BackButton>(10);
        builder.AddComponentParameter(11, "IconOnly", true);
        builder.CloseComponent();
        builder.OpenComponent<MudText>(12);
        builder.AddComponentParameter(13, "Typo", Typo.h6);
        builder.AddAttribute(14, "ChildContent", (RenderFragment)(b => b.AddContent(15, "Shared Reports")));
        builder.CloseComponent();
        builder.CloseElement();

        // Checks run in this order: error first, then a spinner while the list is null, then the
        // empty text, then the cards. Because _error and _shares are exclusive, the spinner shows
        // only before the load ends.
        if (_error is not null)
        {
            builder.OpenComponent<MudAlert>(16);
            builder.AddComponentParameter(17, "Severity", Severity.Warning);
            builder.AddComponentParameter(18, "Variant", Variant.Outlined);
            builder.AddAttribute(19, "ChildContent", (RenderFragment)(b => b.AddContent(20, _error)));
            builder.CloseComponent();
        }
        else if (_shares is null)
        {
            builder.OpenComponent<MudProgressCircular>(21);
            builder.AddComponentParameter(22, "Size", Size.Small);
            builder.AddComponentParameter(23, "Indeterminate", true);
            builder.CloseComponent();
        }
        else if (_shares.Count == 0)
        {
            builder.OpenComponent<MudText>(24);
            builder.AddComponentParameter(25, "Typo", Typo.body2);
            builder.AddAttribute(26, "ChildContent", (RenderFragment)(b => b.AddContent(27, "You haven't shared a report yet: use Share on a report's page.")));
            builder.CloseComponent();
        }
        else
        {
            foreach (var share in _shares)
            {
                // Each card gets its own region, so RenderShare's fixed sequence numbers can
                // repeat across iterations without clashing.
                builder.OpenRegion(28);
                RenderShare(builder, share);
                builder.CloseRegion();
            }
        }

        builder.CloseElement();
    }

    private void RenderShare(RenderTreeBuilder builder, ReportShareInfo share)
    {
        // Compared in UTC against the time of this render. A link expiring exactly now counts as
        // expired. The word changes only when the page renders again.
        var expired = share.ExpiresUtc <= DateTimeOffset.UtcNow;
        builder.OpenComponent<MudPaper>(0);
        // Keying by share id keeps each card tied to its share across re-renders.
        builder.SetKey(share.Id);
        builder.AddComponentParameter(1, "Class", "pa-3 mb-2 shared-link");
        builder.AddComponentParameter(2, "Elevation", 1);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenElement(4, "div");
            b.AddAttribute(5, "class", "d-flex align-center flex-wrap");
            b.AddAttribute(6, "style", "gap:8px;");

            b.OpenElement(7, "div");
            b.AddAttribute(8, "class", "flex-grow-1");
            b.OpenComponent<MudText>(9);
            b.AddComponentParameter(10, "Typo", Typo.subtitle1);
            b.AddAttribute(11, "ChildContent", (RenderFragment)(t => t.AddContent(12, share.Title)));
            b.CloseComponent();
            b.OpenComponent<MudText>(13);
            b.AddComponentParameter(14, "Typo", Typo.caption);
            b.AddComponentParameter(15, "Style", "display:block; opacity:0.75;");
            b.AddAttribute(16, "ChildContent", (RenderFragment)(t => t.AddContent(17,
                string.Join(" · ", new[] { share.Period, share.StoresText }.Where(x => !string.IsNullOrWhiteSpace(x))))));
            b.CloseComponent();
            b.OpenComponent<MudText>(18);
            b.AddComponentParameter(19, "Typo", Typo.caption);
            b.AddComponentParameter(20, "Style", "display:block; opacity:0.75;");
            // Both times are shown in local time with the short "g" pattern. The view count picks
            // its word: a count of 1 gives "opened 1 time" and 0 gives "opened 0 times".
            b.AddAttribute(21, "ChildContent", (RenderFragment)(t => t.AddContent(22,
                $"Shared {share.CreatedUtc.ToLocalTime():g} · {(expired ? "expired" : "expires")} {share.ExpiresUtc.ToLocalTime():g}"
                + (share.IsPasswordLink ? " · link and password" : "")
                + $" · opened {share.ViewCount} {(share.ViewCount == 1 ? "time" : "times")}")));
            b.CloseComponent();
            b.CloseElement();

            b.OpenComponent<MudButton>(23);
            b.AddComponentParameter(24, "Size", Size.Small);
            b.AddComponentParameter(25, "Variant", Variant.Outlined);
            b.AddComponentParameter(26, "Color", Color.Primary);
            // Each closure captures the share of its own card.
            b.AddComponentParameter(28, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Open(share)));
            b.AddAttribute(29, "ChildContent", (RenderFragment)(t => t.AddContent(30, "Open")));
            b.CloseComponent();

            b.OpenComponent<MudButton>(31);
            b.AddComponentParameter(32, "Size", Size.Small);
            b.AddComponentParameter(33, "Variant", Variant.Text);
            b.AddComponentParameter(34, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewsAsync(share)));
            b.AddAttribute(35, "ChildContent", (RenderFragment)(t => t.AddContent(36, "Views")));
            b.CloseComponent();

            b.CloseElement();
        }));
        builder.CloseComponent();
    }
}
