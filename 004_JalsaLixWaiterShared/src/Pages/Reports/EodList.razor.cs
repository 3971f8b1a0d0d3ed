/*
 * Shows end-of-day records in pages of 20, sorted by descending EOD number and filtered by the
 * search text. Initialization sends the user to site selection when no site is chosen; otherwise
 * it loads page 0. LoadAsync stops with a login prompt when there is no bearer token, and
 * otherwise renders before and after the API call.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Layout;
using JalsaLix.Waiter.Shared.Services;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

[Layout(typeof(LoginLayout))]
[Route("/reports/eod-list")]
public partial class EodList
{
    const int PageSize = 20;

    [Inject] WaiterSession Session    { get; set; } = default!;
    [Inject] AppCrumbs     Crumbs     { get; set; } = default!;
    [Inject] NavigationManager   Nav     { get; set; } = default!;
    [Inject] JalsaLixApi  Api     { get; set; } = default!;

    string? _search;
    bool   _loading;
    bool   _needsLogin;
    string? _error;
    PagedResult_Api<Eod_Api>? _result;

    /// <summary>
    /// Example: 45 records at page size 20 gives ceil(2.25) = 3. With no result, or a page size of
    /// zero or less, this is 1, which avoids dividing by zero.
    /// </summary>
    int TotalPages =>
        _result is { PageSize: > 0 }
            ? Math.Max(1, (int)Math.Ceiling(_result.TotalCount / (double)_result.PageSize))
            : 1;

    static string FmtUnix(ulong u) => VenueTime.Fmt(u, "g", "—");
    /// <summary>
    /// A missing time is shown as "in progress".
    /// </summary>
    static string FmtUnix(ulong? u) => u is null ? "in progress" : FmtUnix(u.Value);

    protected override async Task OnInitializedAsync()
    {
        if (!Api.IsSiteSelected) { Nav.NavigateTo("sites"); return; }
        await LoadAsync(0);
    }

    async Task LoadAsync(int pageIndex)
    {
        if (string.IsNullOrEmpty(Api.BearerToken))
        {
            _needsLogin = true;
            // Clearing the result and error leaves only the login prompt, and no request is sent.
            _result = null;
            _error = null;
            return;
        }

        _needsLogin = false;
        _loading = true;
        _error = null;
        // Rendering before the await lets the loading state show.
        StateHasChanged();

        var req = new EntityListRequest_Api
        {
            Search = _search,
            SortBy = "eod_nr",
            SortDesc = true,
            PageIndex = pageIndex < 0 ? 0 : pageIndex,
            PageSize = PageSize,
        };
        var r = await Api.GetEodsAsync(req);
        if (r.Success && r.Value is not null)
        {
            _result = r.Value;
        }
        else
        {
            // On failure the previous _result is kept.
            _error = r.Error ?? "Couldn't load EODs.";
        }
        _loading = false;
        StateHasChanged();
    }
}
