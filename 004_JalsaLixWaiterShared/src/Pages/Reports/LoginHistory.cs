/*
 * Shows sign-in sessions for a chosen date range through the shared history list page. That page
 * passes dates, sort and paging to FetchAsync and renders AllColumns. A row goes to OpenAsync,
 * which opens SessionAuditDialog for that session's id. The dialog's subtitle joins the sign-in
 * time and place.
 */
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Layout;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

/// <summary>
/// Login History: who signed in where over the dates chosen, newest first. A row opens what that
/// sign-in did.
/// </summary>
[Layout(typeof(LoginLayout))]
[Route("/backoffice/login-history")]
public sealed class LoginHistory : HistoryListPage<Session_Api>
{
    protected override string Title => "Login History";
    protected override List<BreadcrumbItem> Trail => Crumbs.LoginHistory();
    protected override string GridId => "login-history";
    protected override (string One, string Many) Noun => ("login", "logins");
    /// <summary>
    /// The first load sorts by sign-in time, newest first.
    /// </summary>
    protected override GridSort? FirstSort => new(Session_Api.SortFields.session_created, Desc: true);

    protected override List<EntityColumn<Session_Api>> AllColumns() =>
    [
        EntityColumn<Session_Api>.Text("user", "Employee", s => s.session_user_name),
        EntityColumn<Session_Api>.Date("created", "Signed in", s => VenueTime.FromUnix(s.session_created), Session_Api.SortFields.session_created, "g"),
        EntityColumn<Session_Api>.Date("finished", "Signed out", s => VenueTime.FromUnix(s.session_finished), format: "g"),
        EntityColumn<Session_Api>.Text("type", "Type", s => s.session_type_name),
        EntityColumn<Session_Api>.Text("status", "Status", s => s.session_status_name),
        EntityColumn<Session_Api>.Text("where", "Where", s => UpdateReadiness.Where(s)),
        EntityColumn<Session_Api>.Text("job", "Job", s => s.session_user_job_name, defaultVisible: false),
        EntityColumn<Session_Api>.Text("profile", "Security profile", s => s.session_user_secprofile_name, defaultVisible: false),
        EntityColumn<Session_Api>.Text("appver", "App version", s => s.session_appver, defaultVisible: false),
    ];

    /// <summary>
    /// With no sort, SortBy is null and SortDesc is false, since null == true is false.
    /// </summary>
    protected override Task<ApiResult<PagedResult_Api<Session_Api>>> FetchAsync(DateTime? from, DateTime? to, string? search,
        GridSort? sort, int pageIndex, int pageSize) => Api.GetLoginHistoryAsync(new SessionListRequest_Api
        {
            FromDate = from,
            ToDate = to,
            SortBy = sort?.Field,
            SortDesc = sort?.Desc == true,
            PageIndex = pageIndex,
            PageSize = pageSize,
        });

    /// <summary>
    /// The dialog is extra large, full width, with a close button. The session id is the only key
    /// it gets.
    /// </summary>
    protected override Task OpenAsync(Session_Api s) => Dialog.ShowAsync<SessionAuditDialog>($"Login of {s.session_user_name}",
        new DialogParameters<SessionAuditDialog>
        {
            { x => x.SessionId, s.session_id },
            { x => x.Subtitle, $"{VenueTime.Fmt(s.session_created)} · {UpdateReadiness.Where(s)}" },
        },
        new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.ExtraLarge, FullWidth = true });
}
