using System.Globalization;
using JalsaLix.ApiContracts;
using static JalsaLix.ApiContracts.MobileReports;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// The operations the screens call beyond the entity basics. As in the other parts, the string
/// literal is the operation name sent to the server, normally the member name without Async.
/// </summary>
public partial class JalsaLixApi
{
    // ---------- Customers ----------

    /// <summary>
    /// The customer filter extends the list request, so it goes through the filtered-list helper
    /// to keep its fields in the body.
    /// </summary>
    public Task<ApiResult<PagedResult_Api<Customer_Api>>> GetCustomersAsync(
        CustomerListRequest_Api request, CancellationToken ct = default)
        => PostFilteredListAsync<CustomerListRequest_Api, Customer_Api>("GetCustomers", request, ct);

    public Task<ApiResult<EntityResult_Api<Customer_Api>>> GetCustomerAsync(Guid id, CancellationToken ct = default)
        => PostEntityWriteAsync<EntityByIdRequest_Api, Customer_Api>(
            "GetCustomer", new EntityByIdRequest_Api { Id = id }, ct);

    /// <summary>
    /// The next free customer number arrives as Item.customer_nr; the request carries nothing.
    /// An older POS answers 404.
    /// </summary>
    public Task<ApiResult<EntityResult_Api<Customer_Api>>> GetCustomerNextNrAsync(CancellationToken ct = default)
        => PostEntityWriteAsync<object, Customer_Api>("GetCustomerNextNr", null, ct);

    public Task<ApiResult<EntityResult_Api<Customer_Api>>> CreateCustomerAsync(
        Customer_Api x, CancellationToken ct = default)
        => PostEntityWriteAsync<Customer_Api, Customer_Api>("CreateCustomer", x, ct);

    public Task<ApiResult<EntityResult_Api<Customer_Api>>> UpdateCustomerAsync(
        Customer_Api x, CancellationToken ct = default)
        => PostEntityWriteAsync<Customer_Api, Customer_Api>("UpdateCustomer", x, ct);

    /// <summary>
    /// newBalance is the final balance, not a difference; the server works out the change.
    /// </summary>
    public Task<ApiResult<AdjustCustomerBalanceResponse_Api>> AdjustCustomerBalanceAsync(
        Guid customerId, decimal newBalance, string? notes, CancellationToken ct = default)
        => PostOrderOpsAsync<AdjustCustomerBalanceRequest_Api, AdjustCustomerBalanceResponse_Api>(
            "AdjustCustomerBalance",
            new AdjustCustomerBalanceRequest_Api { customer_id = customerId, new_balance = newBalance, notes = notes },
            ct);

    /// <summary>
    /// Sets every customer the filter matches to newBalance. With previewOnly the server only
    /// counts (dry_run), so the same call shows what a real run would change.
    /// </summary>
    public Task<ApiResult<AdjustCustomerBalancesResponse_Api>> AdjustCustomerBalancesAsync(
        CustomerListRequest_Api filter,
        decimal newBalance,
        string? notes,
        bool previewOnly,
        CancellationToken ct = default)
        => PostOrderOpsAsync<AdjustCustomerBalancesRequest_Api, AdjustCustomerBalancesResponse_Api>(
            "AdjustCustomerBalances",
            new AdjustCustomerBalancesRequest_Api
            {
                filter = filter,
                new_balance = newBalance,
                notes = notes,
                dry_run = previewOnly
            },
            ct);

    // ---------- Departments, groups, articles ----------

    public Task<ApiResult<PagedResult_Api<Department_Api>>> GetDepartmentsAsync(
        EntityListRequest_Api request, CancellationToken ct = default)
        => PostEntityListAsync<Department_Api>("GetDepartments", request, ct);

    /// <summary>
    /// A create sends Guid.Empty as department_id; the server gives the new id back in Item.
    /// </summary>
    public Task<ApiResult<EntityResult_Api<Department_Api>>> CreateDepartmentAsync(
        Department_Api x, CancellationToken ct = default)
        => PostEntityWriteAsync<Department_Api, Department_Api>("CreateDepartment", x, ct);

    public Task<ApiResult<EntityResult_Api<Department_Api>>> UpdateDepartmentAsync(
        Department_Api x, CancellationToken ct = default)
        => PostEntityWriteAsync<Department_Api, Department_Api>("UpdateDepartment", x, ct);

    /// <summary>
    /// Moves the department's items to targetId and deletes it, in one server call.
    /// </summary>
    public Task<ApiResult<EntityResult_Api<Department_Api>>> DeleteDepartmentMoveItemsAsync(
        Guid departmentId, Guid targetId, CancellationToken ct = default)
        => PostEntityWriteAsync<DepartmentDeleteRequest_Api, Department_Api>(
            "DeleteDepartmentMoveItems",
            new DepartmentDeleteRequest_Api { Id = departmentId, move_to_id = targetId },
            ct);

    public Task<ApiResult<PagedResult_Api<Group_Api>>> GetGroupsAsync(
        EntityListRequest_Api request, CancellationToken ct = default)
        => PostEntityListAsync<Group_Api>("GetGroups", request, ct);

    /// <summary>
    /// Same one-call move and delete as for departments.
    /// </summary>
    public Task<ApiResult<EntityResult_Api<Group_Api>>> DeleteGroupMoveItemsAsync(
        Guid groupId, Guid targetId, CancellationToken ct = default)
        => PostEntityWriteAsync<GroupDeleteRequest_Api, Group_Api>(
            "DeleteGroupMoveItems", new GroupDeleteRequest_Api { Id = groupId, move_to_id = targetId }, ct);

    /// <summary>
    /// The article filters extend the list request, so it goes through the filtered-list helper
    /// to keep them in the body.
    /// </summary>
    public Task<ApiResult<PagedResult_Api<Article_Api>>> GetArticlesAsync(
        ArticleListRequest_Api request, CancellationToken ct = default)
        => PostFilteredListAsync<ArticleListRequest_Api, Article_Api>("GetArticles", request, ct);

    /// <summary>One article whole: its prices and printer groups, which list rows carry only on request.</summary>
    public Task<ApiResult<EntityResult_Api<Article_Api>>> GetArticleAsync(Guid id, CancellationToken ct = default)
        => PostEntityWriteAsync<EntityByIdRequest_Api, Article_Api>(
            "GetArticle", new EntityByIdRequest_Api { Id = id }, ct);

    /// <summary>
    /// A create sends Guid.Empty as article_id; prices, printer groups and a set stock quantity
    /// travel with the article.
    /// </summary>
    public Task<ApiResult<EntityResult_Api<Article_Api>>> CreateArticleAsync(Article_Api x, CancellationToken ct = default)
        => PostEntityWriteAsync<Article_Api, Article_Api>("CreateArticle", x, ct);

    public Task<ApiResult<EntityResult_Api<Article_Api>>> UpdateArticleAsync(Article_Api x, CancellationToken ct = default)
        => PostEntityWriteAsync<Article_Api, Article_Api>("UpdateArticle", x, ct);

    /// <summary>How the site numbers new articles: whether PLUs count up, and the next one.</summary>
    public Task<ApiResult<EntityResult_Api<ItemDefaults_Api>>> GetItemDefaultsAsync(CancellationToken ct = default)
        => PostEntityWriteAsync<ItemDefaultsRequest_Api, ItemDefaults_Api>(
            "GetItemDefaults", new ItemDefaultsRequest_Api(), ct);

    /// <summary>
    /// One change applied to many articles; the counts come back in Item.
    /// </summary>
    public Task<ApiResult<EntityResult_Api<ArticleBulkResult_Api>>> BulkEditArticlesAsync(
        ArticleBulkEditRequest_Api request, CancellationToken ct = default)
        => PostEntityWriteAsync<ArticleBulkEditRequest_Api, ArticleBulkResult_Api>("BulkEditArticles", request, ct);

    /// <summary>
    /// Adds the articles to a menu tab or a modifier step; the articles themselves are not
    /// changed. The reply has the same shape as a bulk edit.
    /// </summary>
    public Task<ApiResult<EntityResult_Api<ArticleBulkResult_Api>>> SendArticlesToMenuAsync(
        ArticleSendToMenuRequest_Api request, CancellationToken ct = default)
        => PostEntityWriteAsync<ArticleSendToMenuRequest_Api, ArticleBulkResult_Api>("SendArticlesToMenu", request, ct);

    // ---------- Menus and modifier templates ----------

    public Task<ApiResult<PagedResult_Api<Menu_Api>>> GetMenusAsync(
        MenuListRequest_Api request, CancellationToken ct = default)
        => PostFilteredListAsync<MenuListRequest_Api, Menu_Api>("GetMenus", request, ct);

    /// <summary>
    /// The full menu with its categories, where the list row carries only summary fields.
    /// </summary>
    public Task<ApiResult<EntityResult_Api<Menu_Api>>> GetMenuDetailAsync(Guid menuId, CancellationToken ct = default)
        => PostEntityWriteAsync<EntityByIdRequest_Api, Menu_Api>(
            "GetMenuDetail", new EntityByIdRequest_Api { Id = menuId }, ct);

    public Task<ApiResult<EntityResult_Api<Menu_Api>>> CreateMenuAsync(Menu_Api x, CancellationToken ct = default)
        => PostEntityWriteAsync<Menu_Api, Menu_Api>("CreateMenu", x, ct);

    public Task<ApiResult<EntityResult_Api<Menu_Api>>> DeleteMenuAsync(Guid id, CancellationToken ct = default)
        => PostEntityWriteAsync<EntityDeleteRequest_Api, Menu_Api>(
            "DeleteMenu", new EntityDeleteRequest_Api { Id = id }, ct);

    /// <summary>
    /// cancel = true takes the default mark off this menu; false makes it the default.
    /// </summary>
    public Task<ApiResult<EntityResult_Api<Menu_Api>>> SetDefaultMenuAsync(
        Guid menuId, bool cancel, CancellationToken ct = default)
        => PostEntityWriteAsync<MenuSetDefaultRequest_Api, Menu_Api>(
            "SetDefaultMenu", new MenuSetDefaultRequest_Api { Id = menuId, unset = cancel }, ct);

    /// <summary>
    /// Saves one category of a menu, its settings and its button grid; the category is found by
    /// category_id.
    /// </summary>
    public Task<ApiResult<EntityResult_Api<MenuCategoryEdit_Api>>> UpdateMenuCategoryAsync(
        MenuCategoryEdit_Api x, CancellationToken ct = default)
        => PostEntityWriteAsync<MenuCategoryEdit_Api, MenuCategoryEdit_Api>("UpdateMenuCategory", x, ct);

    /// <summary>The menu editor's grid and font defaults for new categories and modifier steps.</summary>
    public Task<ApiResult<EntityResult_Api<MenuEditorDefaults_Api>>> GetMenuEditorDefaultsAsync(CancellationToken ct = default)
        => PostEntityWriteAsync<MenuEditorDefaultsRequest_Api, MenuEditorDefaults_Api>(
            "GetMenuEditorDefaults", new MenuEditorDefaultsRequest_Api(), ct);

    /// <summary>The defaults as saved come back in Item.</summary>
    public Task<ApiResult<EntityResult_Api<MenuEditorDefaults_Api>>> SetMenuEditorDefaultsAsync(
        MenuEditorDefaultsSet_Api x, CancellationToken ct = default)
        => PostEntityWriteAsync<MenuEditorDefaultsSet_Api, MenuEditorDefaults_Api>("SetMenuEditorDefaults", x, ct);

    public Task<ApiResult<PagedResult_Api<ModifierTemplate_Api>>> GetModifierTemplatesAsync(
        EntityListRequest_Api request, CancellationToken ct = default)
        => PostEntityListAsync<ModifierTemplate_Api>("GetModifierTemplates", request, ct);

    /// <summary>
    /// One template with its steps, which the list rows leave out.
    /// </summary>
    public Task<ApiResult<EntityResult_Api<ModifierTemplate_Api>>> GetModifierTemplateAsync(
        Guid id, CancellationToken ct = default)
        => PostEntityWriteAsync<EntityByIdRequest_Api, ModifierTemplate_Api>(
            "GetModifierTemplate", new EntityByIdRequest_Api { Id = id }, ct);

    /// <summary>Where a template is used: the items that carry it and the menu buttons that set it.</summary>
    public Task<ApiResult<ModifierTemplateUsageResponse_Api>> GetModifierTemplateUsageAsync(
        Guid id, CancellationToken ct = default)
        => PostOrderOpsAsync<EntityByIdRequest_Api, ModifierTemplateUsageResponse_Api>(
            "GetModifierTemplateUsage", new EntityByIdRequest_Api { Id = id }, ct);

    public Task<ApiResult<EntityResult_Api<ModifierTemplate_Api>>> CreateModifierTemplateAsync(
        ModifierTemplate_Api x, CancellationToken ct = default)
        => PostEntityWriteAsync<ModifierTemplate_Api, ModifierTemplate_Api>("CreateModifierTemplate", x, ct);

    public Task<ApiResult<EntityResult_Api<ModifierTemplate_Api>>> UpdateModifierTemplateAsync(
        ModifierTemplate_Api x, CancellationToken ct = default)
        => PostEntityWriteAsync<ModifierTemplate_Api, ModifierTemplate_Api>("UpdateModifierTemplate", x, ct);

    public Task<ApiResult<EntityResult_Api<ModifierTemplate_Api>>> DeleteModifierTemplateAsync(
        Guid id, CancellationToken ct = default)
        => PostEntityWriteAsync<EntityDeleteRequest_Api, ModifierTemplate_Api>(
            "DeleteModifierTemplate", new EntityDeleteRequest_Api { Id = id }, ct);

    // ---------- Other entity lists and reorders ----------

    public Task<ApiResult<PagedResult_Api<DeleteCode_Api>>> GetDeleteCodesAsync(
        EntityListRequest_Api request, CancellationToken ct = default)
        => PostEntityListAsync<DeleteCode_Api>("GetDeleteCodes", request, ct);

    public Task<ApiResult<PagedResult_Api<Tax_Api>>> GetTaxesAsync(
        EntityListRequest_Api request, CancellationToken ct = default)
        => PostEntityListAsync<Tax_Api>("GetTaxes", request, ct);

    public Task<ApiResult<PagedResult_Api<PriceLevel_Api>>> GetPriceLevelsAsync(
        EntityListRequest_Api request, CancellationToken ct = default)
        => PostEntityListAsync<PriceLevel_Api>("GetPriceLevels", request, ct);

    public Task<ApiResult<EntityResult_Api<PriceLevel_Api>>> CreatePriceLevelAsync(
        PriceLevel_Api x, CancellationToken ct = default)
        => PostEntityWriteAsync<PriceLevel_Api, PriceLevel_Api>("CreatePriceLevel", x, ct);

    public Task<ApiResult<EntityResult_Api<PriceLevel_Api>>> UpdatePriceLevelAsync(
        PriceLevel_Api x, CancellationToken ct = default)
        => PostEntityWriteAsync<PriceLevel_Api, PriceLevel_Api>("UpdatePriceLevel", x, ct);

    /// <summary>
    /// The ids go in the wanted display order, as in the other reorder calls.
    /// </summary>
    public Task<ApiResult<EntityResult_Api<PriceLevel_Api>>> ReorderPriceLevelsAsync(
        List<Guid> ids, CancellationToken ct = default)
        => PostEntityWriteAsync<EntityReorderRequest_Api, PriceLevel_Api>(
            "ReorderPriceLevels", new EntityReorderRequest_Api { ids = ids }, ct);

    public Task<ApiResult<EntityResult_Api<KitchenNote_Api>>> ReorderKitchenNotesAsync(
        List<Guid> ids, CancellationToken ct = default)
        => PostEntityWriteAsync<EntityReorderRequest_Api, KitchenNote_Api>(
            "ReorderKitchenNotes", new EntityReorderRequest_Api { ids = ids }, ct);

    public Task<ApiResult<PagedResult_Api<PrinterGroup_Api>>> GetPrinterGroupsAsync(
        EntityListRequest_Api request, CancellationToken ct = default)
        => PostEntityListAsync<PrinterGroup_Api>("GetPrinterGroups", request, ct);

    public Task<ApiResult<PagedResult_Api<Recipe_Api>>> GetRecipesAsync(
        EntityListRequest_Api request, CancellationToken ct = default)
        => PostEntityListAsync<Recipe_Api>("GetRecipes", request, ct);

    public Task<ApiResult<PagedResult_Api<Eod_Api>>> GetEodsAsync(
        EntityListRequest_Api request, CancellationToken ct = default)
        => PostEntityListAsync<Eod_Api>("GetEods", request, ct);

    /// <summary>
    /// Cash-up history with its status, user and EOD filters.
    /// </summary>
    public Task<ApiResult<PagedResult_Api<Cashup_Api>>> GetCashupsFilteredAsync(
        CashupListRequest_Api request, CancellationToken ct = default)
        => PostFilteredListAsync<CashupListRequest_Api, Cashup_Api>("GetCashupsFiltered", request, ct);

    // ---------- Security profiles, permissions, report sets ----------

    public Task<ApiResult<PagedResult_Api<SecProfile_Api>>> GetSecProfilesAsync(
        EntityListRequest_Api request, CancellationToken ct = default)
        => PostEntityListAsync<SecProfile_Api>("GetSecProfiles", request, ct);

    /// <summary>
    /// Moves the profile's users to targetId and deletes the profile in one call.
    /// </summary>
    public Task<ApiResult<EntityResult_Api<SecProfile_Api>>> DeleteSecProfileMoveUsersAsync(
        Guid profileId, Guid targetId, CancellationToken ct = default)
        => PostEntityWriteAsync<SecProfileDeleteRequest_Api, SecProfile_Api>(
            "DeleteSecProfileMoveUsers", new SecProfileDeleteRequest_Api { Id = profileId, move_to_id = targetId }, ct);

    public Task<ApiResult<PagedResult_Api<Permission_Api>>> GetPermissionsAsync(
        EntityListRequest_Api request, CancellationToken ct = default)
        => PostEntityListAsync<Permission_Api>("GetPermissions", request, ct);

    /// <summary>
    /// The assignments are sent as given; only the ones listed change.
    /// </summary>
    public Task<ApiResult<BaseApiResponse>> UpdatePermissionsAsync(
        List<PermissionAssignment_Api> items, CancellationToken ct = default)
        => PostOrderOpsAsync<PermissionsUpdateRequest_Api, BaseApiResponse>(
            "UpdatePermissions", new PermissionsUpdateRequest_Api { items = items }, ct);

    /// <summary>
    /// All report sets with their reports in one answer. Inactive sets come only when asked for.
    /// </summary>
    public Task<ApiResult<ReportSetsResult_Api>> GetReportSetsAsync(
        bool includeInactive = false, CancellationToken ct = default)
        => PostOrderOpsAsync<EntityListRequest_Api, ReportSetsResult_Api>(
            "GetReportSets", new EntityListRequest_Api { IncludeInactive = includeInactive }, ct);

    public Task<ApiResult<EntityResult_Api<ReportSet_Api>>> CreateReportSetAsync(
        ReportSet_Api x, CancellationToken ct = default)
        => PostEntityWriteAsync<ReportSet_Api, ReportSet_Api>("CreateReportSet", x, ct);

    public Task<ApiResult<EntityResult_Api<ReportSet_Api>>> UpdateReportSetAsync(
        ReportSet_Api x, CancellationToken ct = default)
        => PostEntityWriteAsync<ReportSet_Api, ReportSet_Api>("UpdateReportSet", x, ct);

    /// <summary>
    /// The remote approval requests of this venue: the pending ones a manager must answer, and
    /// the recent ones.
    /// </summary>
    public Task<ApiResult<GetAuthRequestsResponse_Api>> GetAuthRequestsAsync(CancellationToken ct = default)
        => PostOrderOpsAsync<AuthRequestsListRequest_Api, GetAuthRequestsResponse_Api>(
            "GetAuthRequests", new AuthRequestsListRequest_Api(), ct);

    /// <summary>A manager's answer to a pending request: approves it, or rejects it when <paramref name="approve"/> is false.</summary>
    public Task<ApiResult<AnswerAuthRequestResponse_Api>> AnswerAuthRequestAsync(Guid id, bool approve, CancellationToken ct = default)
        => PostOrderOpsAsync<AnswerAuthRequestRequest_Api, AnswerAuthRequestResponse_Api>(
            "AnswerAuthRequest", new AnswerAuthRequestRequest_Api { Id = id, Approve = approve }, ct);

    /// <summary>The requester's view of one request it filed: answered yet? Request is null for an unknown id.</summary>
    public Task<ApiResult<GetAuthRequestStatusResponse_Api>> GetAuthRequestStatusAsync(Guid id, CancellationToken ct = default)
        => PostOrderOpsAsync<GetAuthRequestStatusRequest_Api, GetAuthRequestStatusResponse_Api>(
            "GetAuthRequestStatus", new GetAuthRequestStatusRequest_Api { Id = id }, ct);

    /// <summary>Withdraws a request still pending; Cancelled is false when it was already answered or expired.</summary>
    public Task<ApiResult<CancelAuthRequestResponse_Api>> CancelAuthRequestAsync(Guid id, CancellationToken ct = default)
        => PostOrderOpsAsync<CancelAuthRequestRequest_Api, CancelAuthRequestResponse_Api>(
            "CancelAuthRequest", new CancelAuthRequestRequest_Api { Id = id }, ct);

    /// <summary>
    /// Asks the service to allow a station task of the till host (e.g. exit_app); the first round
    /// goes without a PIN, a later one with a manager's.
    /// </summary>
    public Task<ApiResult<TillAuthorizeResponse_Api>> TillAuthorizeAsync(
        string action, string? overridePin, bool minimize, CancellationToken ct = default)
        => PostOrderOpsAsync<TillAuthorizeRequest_Api, TillAuthorizeResponse_Api>(
            "TillAuthorize",
            new TillAuthorizeRequest_Api { action = action, override_pin = overridePin, minimize = minimize },
            ct);

    /// <summary>
    /// Asks to open a protected screen. The first round goes without credentials; later rounds
    /// carry a manager PIN, a request for remote approval, or the id of an approved request.
    /// </summary>
    public Task<ApiResult<ScreenEntryResponse_Api>> AuthorizeScreenEntryAsync(
        string screen, string? pin, bool requestRemote, Guid? authRequestId, CancellationToken ct = default)
        => PostOrderOpsAsync<ScreenEntryRequest_Api, ScreenEntryResponse_Api>(
            "AuthorizeScreenEntry",
            new ScreenEntryRequest_Api
            {
                screen = screen,
                override_pin = pin,
                request_remote_auth = requestRemote,
                auth_request_id = authRequestId
            },
            ct);

    // ---------- Back office pages ----------

    /// <summary>
    /// The back office menu as the server arranges it for this operator.
    /// </summary>
    public Task<ApiResult<AdminNav_Api>> GetAdminNavigationAsync(CancellationToken ct = default)
        => PostOrderOpsAsync<object, AdminNav_Api>("GetAdminNavigation", null, ct);

    public Task<ApiResult<PagedResult_Api<KTicket_Api>>> GetKitchenTicketsAsync(
        KTicketListRequest_Api request, CancellationToken ct = default)
        => PostFilteredListAsync<KTicketListRequest_Api, KTicket_Api>("GetKitchenTickets", request, ct);

    /// <summary>
    /// Orders of one cash-up, clock-in, EOD or login session: the request names one of them.
    /// </summary>
    public Task<ApiResult<PagedResult_Api<Receipt_Api>>> GetHistoryOrdersAsync(
        HistoryOrdersRequest_Api request, CancellationToken ct = default)
        => PostFilteredListAsync<HistoryOrdersRequest_Api, Receipt_Api>("GetHistoryOrders", request, ct);

    public Task<ApiResult<PagedResult_Api<SessionAuditLog_Api>>> GetSessionAuditLogsAsync(
        SessionAuditLogsRequest_Api request, CancellationToken ct = default)
        => PostFilteredListAsync<SessionAuditLogsRequest_Api, SessionAuditLog_Api>("GetSessionAuditLogs", request, ct);

    /// <summary>
    /// The activity log rows that followed one row; none when it was never superseded.
    /// </summary>
    public Task<ApiResult<SecLogChildrenResponse_Api>> GetSecLogChildrenAsync(
        Guid seclogId, CancellationToken ct = default)
        => PostOrderOpsAsync<SecLogChildrenRequest_Api, SecLogChildrenResponse_Api>(
            "GetSecLogChildren", new SecLogChildrenRequest_Api { seclog_id = seclogId }, ct);

    /// <summary>
    /// Everything about one receipt: its slips as text, items, payments, kitchen tickets, activity
    /// log, delivery messages and print jobs.
    /// </summary>
    public Task<ApiResult<ReceiptDetailsResponse_Api>> GetReceiptDetailsAsync(
        Guid receiptId, CancellationToken ct = default)
        => PostOrderOpsAsync<ReceiptDetailsRequest_Api, ReceiptDetailsResponse_Api>(
            "GetReceiptDetails", new ReceiptDetailsRequest_Api { receipt_id = receiptId }, ct);

    /// <summary>
    /// One outgoing order message with its raw body (the list is POST /admin/outorder/list).
    /// </summary>
    public Task<ApiResult<EntityResult_Api<OutOrderDetail_Api>>> GetOutOrderAsync(
        Guid id, CancellationToken ct = default)
        => PostEntityWriteAsync<EntityByIdRequest_Api, OutOrderDetail_Api>(
            "GetOutOrder", new EntityByIdRequest_Api { Id = id }, ct);

    /// <summary>One payment provider message with its raw body, the payment side of GetOutOrderAsync.</summary>
    public Task<ApiResult<EntityResult_Api<OutPaymentDetail_Api>>> GetOutPaymentAsync(
        Guid id, CancellationToken ct = default)
        => PostEntityWriteAsync<EntityByIdRequest_Api, OutPaymentDetail_Api>(
            "GetOutPayment", new EntityByIdRequest_Api { Id = id }, ct);

    /// <summary>
    /// Payment provider messages (contract: POST /admin/outpayment/list). The dates are
    /// calendar dates of the venue, so they go through VenueClock in place like the receipt list;
    /// the times of day are already text.
    /// </summary>
    public Task<ApiResult<PagedResult_Api<OutPayment_Api>>> GetOutPaymentsAsync(
        OutPaymentListRequest_Api request, CancellationToken ct = default)
    {
        request.FromDate = VenueClock(request.FromDate);
        request.ToDate = VenueClock(request.ToDate);
        return PostFilteredListAsync<OutPaymentListRequest_Api, OutPayment_Api>("GetOutPayments", request, ct);
    }

    /// <summary>
    /// The SnapScan payments the service received, in the same row shape as the payment messages.
    /// </summary>
    public Task<ApiResult<PagedResult_Api<OutPayment_Api>>> GetSnapScanReceivedAsync(
        OutPaymentListRequest_Api request, CancellationToken ct = default)
        => PostFilteredListAsync<OutPaymentListRequest_Api, OutPayment_Api>("GetSnapScanReceived", request, ct);

    /// <summary>
    /// One SnapScan diagnostics action (SnapScanActions) on one payment id; the outcome text is in
    /// Item.result_text.
    /// </summary>
    public Task<ApiResult<EntityResult_Api<SnapScanAction_Api>>> SnapScanActionAsync(
        string action, string? id, CancellationToken ct = default)
        => PostEntityWriteAsync<SnapScanActionRequest_Api, SnapScanAction_Api>(
            "SnapScanAction", new SnapScanActionRequest_Api { action = action, id = id }, ct);

    /// <summary>
    /// Uber Eats orders between two venue dates, optionally narrowed to times of day, problem
    /// orders, or one order id or number. Dates go as "yyyy-MM-dd" text.
    /// </summary>
    public Task<ApiResult<UberEatsOrdersResponse_Api>> GetUberEatsOrdersAsync(
        DateTime? from,
        DateTime? to,
        bool problemsOnly,
        string? orderId,
        string? orderNumber,
        int maxRows,
        TimeSpan? fromTime,
        TimeSpan? toTime,
        CancellationToken ct = default)
        => PostOrderOpsAsync<UberEatsOrdersRequest_Api, UberEatsOrdersResponse_Api>(
            "GetUberEatsOrders",
            new UberEatsOrdersRequest_Api
            {
                from_date = from?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                to_date = to?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                from_time = TimeOfDayString(fromTime),
                to_time = TimeOfDayString(toTime),
                problems_only = problemsOnly,
                order_id = orderId,
                order_number = orderNumber,
                max_rows = maxRows
            },
            ct);

    /// <summary>
    /// Pushes the menu to Uber Eats. confirm is always set: the server sends nothing without it.
    /// </summary>
    public Task<ApiResult<EntityResult_Api<UberEatsAction_Api>>> UberEatsSendMenuAsync(
        bool skipImages, CancellationToken ct = default)
        => PostEntityWriteAsync<UberEatsSendMenuRequest_Api, UberEatsAction_Api>(
            "UberEatsSendMenu", new UberEatsSendMenuRequest_Api { confirm = true, skip_images = skipImages }, ct);

    /// <summary>
    /// Status of every settings group, or of one group when it is named.
    /// </summary>
    /// <summary>
    /// Runs one of an integration's API tests on the service; with neither an integration nor a
    /// test id the reply lists the tests there are. The service checks the master switches itself.
    /// </summary>
    public Task<ApiResult<EntityResult_Api<IntegrationTest_Api>>> RunIntegrationTestAsync(
        string? integration, string? testId, CancellationToken ct = default)
        => PostEntityWriteAsync<IntegrationTestRequest_Api, IntegrationTest_Api>(
            "RunIntegrationTest", new IntegrationTestRequest_Api { integration = integration, test_id = testId }, ct);

    public Task<ApiResult<SettingsStatusResult_Api>> GetSettingsStatusAsync(
        string? group = null, CancellationToken ct = default)
        => PostOrderOpsAsync<SettingsStatusRequest_Api, SettingsStatusResult_Api>(
            "GetSettingsStatus", new SettingsStatusRequest_Api { settings_group = group }, ct);

    public Task<ApiResult<EntityResult_Api<UpdateStatus_Api>>> GetUpdateStatusAsync(CancellationToken ct = default)
        => PostEntityWriteAsync<UpdateStatusRequest_Api, UpdateStatus_Api>(
            "GetUpdateStatus", new UpdateStatusRequest_Api(), ct);

    public Task<ApiResult<EntityResult_Api<InstallUpdatesResult_Api>>> InstallUpdatesAsync(
        InstallUpdatesRequest_Api request, CancellationToken ct = default)
        => PostEntityWriteAsync<InstallUpdatesRequest_Api, InstallUpdatesResult_Api>("InstallUpdates", request, ct);

    /// <summary>
    /// Runs one SQL text on the venue database; Commit and Force are the caller's.
    /// </summary>
    public Task<ApiResult<SqlResult_Api>> RunSqlAsync(SqlRequest_Api request, CancellationToken ct = default)
        => PostOrderOpsAsync<SqlRequest_Api, SqlResult_Api>("RunSql", request, ct);

    /// <summary>
    /// The service packs its logs (and, with all_pos, the tills') and uploads them itself; the
    /// lines it reports come back in Item.lines.
    /// </summary>
    public Task<ApiResult<EntityResult_Api<TraceSendResult_Api>>> SendTraceToAzureAsync(
        TracePackRequest_Api request, CancellationToken ct = default)
        => PostEntityWriteAsync<TracePackRequest_Api, TraceSendResult_Api>("SendTraceToAzure", request, ct);

    /// <summary>
    /// New start and end of one clock-in as venue-local "yyyy-MM-dd HH:mm" text; a null end keeps
    /// an open shift open. The changed row comes back in Item.
    /// </summary>
    public Task<ApiResult<EntityResult_Api<Clockin_Api>>> UpdateClockinTimesAsync(
        Guid clockinId, string start, string? end, CancellationToken ct = default)
        => PostEntityWriteAsync<ClockinTimesUpdateRequest_Api, Clockin_Api>(
            "UpdateClockinTimes",
            new ClockinTimesUpdateRequest_Api
            {
                clockin_id = clockinId,
                clockin_started_local = start,
                clockin_ended_local = end
            },
            ct);

    // ---------- Stock counts ----------

    public Task<ApiResult<ItemStockQtyResponse_Api>> GetItemStockQtyAsync(
        Guid articleId, CancellationToken ct = default)
        => PostOrderOpsAsync<ItemStockQtyRequest_Api, ItemStockQtyResponse_Api>(
            "GetItemStockQty", new ItemStockQtyRequest_Api { article_id = articleId }, ct);

    /// <summary>
    /// A null qty stops counting the item's stock.
    /// </summary>
    public Task<ApiResult<SetItemStockQtyResponse_Api>> SetItemStockQtyAsync(
        Guid articleId, decimal? qty, string? pin, CancellationToken ct = default)
        => PostOrderOpsAsync<SetItemStockQtyRequest_Api, SetItemStockQtyResponse_Api>(
            "SetItemStockQty",
            new SetItemStockQtyRequest_Api { article_id = articleId, qty = qty, override_pin = pin },
            ct);

    /// <summary>
    /// confirm is set because the caller has already asked the user.
    /// </summary>
    public Task<ApiResult<ClearAllItemStockQtyResponse_Api>> ClearAllItemStockQtyAsync(
        string? pin, CancellationToken ct = default)
        => PostOrderOpsAsync<ClearAllItemStockQtyRequest_Api, ClearAllItemStockQtyResponse_Api>(
            "ClearAllItemStockQty", new ClearAllItemStockQtyRequest_Api { confirm = true, override_pin = pin }, ct);

    // ---------- Cash drawers and drawer cash-ups (till) ----------

    public Task<ApiResult<DrawerAssignStateResponse_Api>> GetDrawerAssignStateAsync(CancellationToken ct = default)
        => PostOrderOpsAsync<DrawerAssignStateRequest_Api, DrawerAssignStateResponse_Api>(
            "GetDrawerAssignState", new DrawerAssignStateRequest_Api(), ct);

    /// <summary>
    /// Assigns drawer slot option to the target, or releases it (assign false; option 0 releases
    /// whatever drawer the target holds).
    /// </summary>
    public Task<ApiResult<AssignCashDrawerResponse_Api>> AssignCashDrawerAsync(
        Guid target, int option, bool assign, string? pin, CancellationToken ct = default)
        => PostOrderOpsAsync<AssignCashDrawerRequest_Api, AssignCashDrawerResponse_Api>(
            "AssignCashDrawer",
            new AssignCashDrawerRequest_Api
            {
                target_user_id = target,
                option = option,
                assign = assign,
                override_pin = pin
            },
            ct);

    /// <summary>
    /// Kicks one drawer slot open. Each call is a new op_id: a PIN retry follows a refusal, so it
    /// can never open the drawer twice.
    /// </summary>
    public Task<ApiResult<TillOpenDrawerResponse_Api>> OpenTillDrawerSlotAsync(
        int option, string? pin, CancellationToken ct = default)
        => PostOrderOpsAsync<TillOpenDrawerRequest_Api, TillOpenDrawerResponse_Api>(
            "OpenTillDrawerSlot",
            new TillOpenDrawerRequest_Api { drawer_option = option, override_pin = pin, op_id = Guid.NewGuid() },
            ct);

    public Task<ApiResult<DrawerHistoryResponse_Api>> GetDrawerHistoryAsync(CancellationToken ct = default)
        => PostOrderOpsAsync<object, DrawerHistoryResponse_Api>("GetDrawerHistory", null, ct);

    public Task<ApiResult<EmployeesClockStateResponse_Api>> GetEmployeesClockStateAsync(CancellationToken ct = default)
        => PostOrderOpsAsync<object, EmployeesClockStateResponse_Api>("GetEmployeesClockState", null, ct);

    /// <summary>
    /// countMode lists the checked-out cash-ups as well, the ones waiting to be counted.
    /// </summary>
    public Task<ApiResult<DrawerCashupsResponse_Api>> GetDrawerCashupsAsync(
        bool countMode, CancellationToken ct = default)
        => PostOrderOpsAsync<DrawerCashupsRequest_Api, DrawerCashupsResponse_Api>(
            "GetDrawerCashups", new DrawerCashupsRequest_Api { include_checked_out = countMode }, ct);

    /// <summary>
    /// The count form of one cash-up; kick asks the server to open the drawer as well.
    /// </summary>
    public Task<ApiResult<DrawerCashupCountResponse_Api>> GetDrawerCashupCountAsync(
        Guid cashupId, bool kick, string? pin, CancellationToken ct = default)
        => PostOrderOpsAsync<DrawerCashupCountRequest_Api, DrawerCashupCountResponse_Api>(
            "GetDrawerCashupCount",
            new DrawerCashupCountRequest_Api { cashup_id = cashupId, kick = kick, override_pin = pin },
            ct);

    /// <summary>
    /// One step on a drawer cash-up (DrawerCashupActions). opId makes a resend of the same step
    /// harmless; Guid.Empty is used for a plain comment.
    /// </summary>
    public Task<ApiResult<DrawerCashupActionResponse_Api>> DrawerCashupActionAsync(
        string action,
        Guid cashupId,
        IReadOnlyCollection<DeclaredAmount_Api>? declared,
        string? comment,
        Guid opId,
        string? pin,
        CancellationToken ct = default)
        => PostOrderOpsAsync<DrawerCashupActionRequest_Api, DrawerCashupActionResponse_Api>(
            "DrawerCashupAction",
            new DrawerCashupActionRequest_Api
            {
                action = action,
                cashup_id = cashupId,
                declared = declared?.ToArray(),
                comment = comment,
                op_id = opId,
                override_pin = pin
            },
            ct);

    public Task<ApiResult<DrawerCashupPrintResponse_Api>> PrintDrawerCashupReportAsync(
        Guid cashupId, string? pin, CancellationToken ct = default)
        => PostOrderOpsAsync<DrawerCashupPrintRequest_Api, DrawerCashupPrintResponse_Api>(
            "PrintDrawerCashupReport",
            new DrawerCashupPrintRequest_Api { cashup_id = cashupId, override_pin = pin },
            ct);

    /// <summary>
    /// Cash-up logs narrowed by EOD, cash-up and log type (a null leaves that filter out); context
    /// is a CashupContexts value.
    /// </summary>
    public Task<ApiResult<CashupLogsResponse_Api>> GetCashupLogsAsync(
        int? eodNr, Guid? cashupId, int? logType, string context, string? pin, CancellationToken ct = default)
        => PostOrderOpsAsync<CashupLogsRequest_Api, CashupLogsResponse_Api>(
            "GetCashupLogs",
            new CashupLogsRequest_Api
            {
                eod_nr = eodNr,
                cashup_id = cashupId,
                log_type = logType,
                context = context,
                override_pin = pin
            },
            ct);

    /// <summary>
    /// Prints the slip of one cash-up log again, at this till's print area.
    /// </summary>
    public Task<ApiResult<ReprintCashupLogResponse_Api>> ReprintCashupLogAsync(
        Guid cashuplogId, string? pin, CancellationToken ct = default)
        => PostOrderOpsAsync<ReprintCashupLogRequest_Api, ReprintCashupLogResponse_Api>(
            "ReprintCashupLog",
            new ReprintCashupLogRequest_Api
            {
                cashuplog_id = cashuplogId,
                acting_cr_id = ActingCrIdProvider?.Invoke(),
                override_pin = pin
            },
            ct);

    public Task<ApiResult<CashupOrdersResponse_Api>> GetCashupOrdersAsync(
        Guid cashupId, string context, string? pin, CancellationToken ct = default)
        => PostOrderOpsAsync<CashupOrdersRequest_Api, CashupOrdersResponse_Api>(
            "GetCashupOrders",
            new CashupOrdersRequest_Api { cashup_id = cashupId, context = context, override_pin = pin },
            ct);

    // ---------- Back office and staff cash-ups ----------

    /// <summary>
    /// The back office count form has the till's count shape (tenders and banknotes); again asks
    /// for a recount of a counted cash-up.
    /// </summary>
    public Task<ApiResult<DrawerCashupCountResponse_Api>> GetBackOfficeCashupCountAsync(
        Guid cashupId, bool again, CancellationToken ct = default)
        => PostOrderOpsAsync<BackOfficeCashupCountRequest_Api, DrawerCashupCountResponse_Api>(
            "GetBackOfficeCashupCount",
            new BackOfficeCashupCountRequest_Api { cashup_id = cashupId, again = again },
            ct);

    /// <summary>
    /// One BackOfficeCashupActions step; the answer is the till's action answer (amounts_mismatch
    /// asks for a comment).
    /// </summary>
    public Task<ApiResult<DrawerCashupActionResponse_Api>> BackOfficeCashupActionAsync(
        BackOfficeCashupActionRequest_Api request, CancellationToken ct = default)
        => PostOrderOpsAsync<BackOfficeCashupActionRequest_Api, DrawerCashupActionResponse_Api>(
            "BackOfficeCashupAction", request, ct);

    /// <summary>
    /// A staff member's own cash-up: by id, or by user and EOD; with no ids the server picks the
    /// signed-in user's current one. An older POS answers 404.
    /// </summary>
    public Task<ApiResult<UserCashupResponse_Api>> GetUserCashupAsync(
        Guid? userCashupId, Guid? userId, int? eodNr, bool includePayments, CancellationToken ct = default)
        => PostOrderOpsAsync<UserCashupRequest_Api, UserCashupResponse_Api>(
            "GetUserCashup",
            new UserCashupRequest_Api
            {
                user_cashup_id = userCashupId,
                user_id = userId,
                eod_nr = eodNr,
                include_payments = includePayments
            },
            ct);

    /// <summary>
    /// Opens a staff cash-up or moves cash in or out of one (action is the mode). opId stays the
    /// same for a resend of the same move, so it cannot be booked twice.
    /// </summary>
    public Task<ApiResult<UserCashupActionResponse_Api>> UserCashupActionAsync(
        string action,
        Guid? userCashupId = null,
        Guid? userId = null,
        decimal? amount = null,
        string? comment = null,
        Guid opId = default,
        CancellationToken ct = default)
        => PostOrderOpsAsync<UserCashupActionRequest_Api, UserCashupActionResponse_Api>(
            "UserCashupAction",
            new UserCashupActionRequest_Api
            {
                action = action,
                user_cashup_id = userCashupId,
                user_id = userId,
                amount = amount,
                comment = comment,
                acting_cr_id = ActingCrIdProvider?.Invoke(),
                op_id = opId
            },
            ct);

    // ---------- EODs and the classic summaries ----------

    public Task<ApiResult<EodState_Api>> GetEodStateAsync(CancellationToken ct = default)
        => PostOrderOpsAsync<EodStateRequest_Api, EodState_Api>("GetEodState", new EodStateRequest_Api(), ct);

    /// <summary>
    /// offset and fetch count rows. sortKey is a SortProperties name, "_DESC" appended for newest
    /// first (e.g. "eod_nr_DESC").
    /// </summary>
    public Task<ApiResult<List<Eods_Api>>> GetEodsSummaryAsync(
        int offset, int fetch, string sortKey, CancellationToken ct = default)
        => PostOrderOpsAsync<SummaryListRequest_Api, List<Eods_Api>>(
            "GetEodsSummary", new SummaryListRequest_Api { offset = offset, fetch = fetch, sort_key = sortKey }, ct);

    /// <summary>
    /// The n most recent EODs, newest first.
    /// </summary>
    public Task<ApiResult<List<Eods_Api>>> GetLastEodsAsync(int count, CancellationToken ct = default)
        => GetEodsSummaryAsync(0, count, Eods_Api.SortProperties.eod_nr + "_DESC", ct);

    public Task<ApiResult<List<Cashups_Api>>> GetCashupsSummaryAsync(
        int offset, int fetch, string sortKey, CancellationToken ct = default)
        => PostOrderOpsAsync<SummaryListRequest_Api, List<Cashups_Api>>(
            "GetCashupsSummary", new SummaryListRequest_Api { offset = offset, fetch = fetch, sort_key = sortKey }, ct);

    /// <summary>
    /// The same call for callers that name the sort "sort".
    /// </summary>
    public Task<ApiResult<List<Cashups_Api>>> GetCashupsSummaryAsync(int offset, int fetch, string sort)
        => GetCashupsSummaryAsync(offset, fetch, sortKey: sort);

    /// <summary>
    /// The rows of one EOD or one cash-up (the other id null), one page at a time: pageIndex and
    /// pageSize are turned into a row offset.
    /// </summary>
    public Task<ApiResult<List<Users_Api>>> GetUsersSummaryAsync(
        Guid? eodId, Guid? cashupId, int pageIndex, int pageSize, string sort, CancellationToken ct = default)
        => PostOrderOpsAsync<SummaryListRequest_Api, List<Users_Api>>(
            "GetUsersSummary", SummaryPage(eodId, cashupId, pageIndex, pageSize, sort), ct);

    public Task<ApiResult<List<VoidItems_Api>>> GetVoidItemsSummaryAsync(
        Guid? eodId, Guid? cashupId, int pageIndex, int pageSize, string sort, CancellationToken ct = default)
        => PostOrderOpsAsync<SummaryListRequest_Api, List<VoidItems_Api>>(
            "GetVoidItemsSummary", SummaryPage(eodId, cashupId, pageIndex, pageSize, sort), ct);

    public Task<ApiResult<List<Group_ItemSales_Api>>> GetGroupsSummaryAsync(
        Guid? eodId, Guid? cashupId, int pageIndex, int pageSize, string sort, CancellationToken ct = default)
        => PostOrderOpsAsync<SummaryListRequest_Api, List<Group_ItemSales_Api>>(
            "GetGroupsSummary", SummaryPage(eodId, cashupId, pageIndex, pageSize, sort), ct);

    public Task<ApiResult<List<Article_ItemSales_Api>>> GetItemsSummaryAsync(
        Guid? eodId, Guid? cashupId, Guid groupId, int pageIndex, int pageSize, string sort, CancellationToken ct = default)
    {
        var request = SummaryPage(eodId, cashupId, pageIndex, pageSize, sort);
        request.group_id = groupId;
        return PostOrderOpsAsync<SummaryListRequest_Api, List<Article_ItemSales_Api>>("GetItemsSummary", request, ct);
    }

    /// <summary>
    /// mode is "tables" or "tabs".
    /// </summary>
    public Task<ApiResult<List<Orders_Api>>> GetOrdersSummaryAsync(
        Guid? eodId, Guid? cashupId, string mode, int pageIndex, int pageSize, string sort, CancellationToken ct = default)
    {
        var request = SummaryPage(eodId, cashupId, pageIndex, pageSize, sort);
        request.orders_mode = mode;
        return PostOrderOpsAsync<SummaryListRequest_Api, List<Orders_Api>>("GetOrdersSummary", request, ct);
    }

    private static SummaryListRequest_Api SummaryPage(Guid? eodId, Guid? cashupId, int pageIndex, int pageSize, string sort)
        => new()
        {
            eod_id = eodId,
            cashup_id = cashupId,
            offset = Math.Max(0, pageIndex) * pageSize,
            fetch = pageSize,
            sort_key = sort
        };

    /// <summary>
    /// The time of day the venue's business day starts, kept in DayStart once known. Null when the
    /// service does not say; the caller then counts days from midnight.
    /// </summary>
    public async Task<TimeSpan?> GetDayStartAsync(CancellationToken ct = default)
    {
        var r = await PostOrderOpsAsync<object, WebSetting_Api>("GetDayStart", null, ct);
        if (r.Success && r.Value is { IsError: false } v
            && TimeSpan.TryParse(v.setting_value, CultureInfo.InvariantCulture, out var start))
            DayStart = start;
        return DayStart;
    }

    // ---------- POS board ----------

    /// <summary>
    /// A POS menu (the order area, a basket panel, a navigation strip: <see cref="PosMenuType"/>)
    /// as the signed-in user sees it. With the stamps of the copy held, the answer may be
    /// not_modified and carry no menu.
    /// </summary>
    public Task<ApiResult<PosMenuResponse_Api>> GetPosMenuAsync(PosMenuRequest_Api request, CancellationToken ct = default)
        => PostOrderOpsAsync<PosMenuRequest_Api, PosMenuResponse_Api>("GetPosMenu", request, ct);

    /// <summary>
    /// One floor's layout as the board draws it. GetFloorLayout answers with the layout's own
    /// fields beside the envelope's (FloorLayoutResult_Api declares none of them), so the answer
    /// is read here as the layout.
    /// </summary>
    public Task<ApiResult<FloorLayout_Api>> GetFloorViewAsync(Guid floorId, CancellationToken ct = default)
        => PostOrderOpsAsync<FloorLayoutRequest_Api, FloorLayout_Api>(
            "GetFloorLayout", new FloorLayoutRequest_Api { floor_id = floorId }, ct);

    // ---------- Printing ----------

    /// <summary>
    /// The venue's cash registers with where each prints: the printing areas a device that is not
    /// a till of its own can print at.
    /// </summary>
    public Task<ApiResult<PagedResult_Api<CashRegister_Api>>> GetCashRegistersAsync(
        EntityListRequest_Api request, CancellationToken ct = default)
        => PostEntityListAsync<CashRegister_Api>("GetCashRegisters", request, ct);

    /// <summary>
    /// Where this till's printing goes (prints_at), for the print area it acts for.
    /// </summary>
    public Task<ApiResult<PosPrintStatusResponse_Api>> GetPosPrintStatusAsync(CancellationToken ct = default)
        => PostOrderOpsAsync<PosPrintStatusRequest_Api, PosPrintStatusResponse_Api>(
            "GetPosPrintStatus", new PosPrintStatusRequest_Api { area_cr_id = ActingCrIdProvider?.Invoke() }, ct);

    /// <summary>
    /// The venue's print queue for the dashboard: slips waiting, failing and given up, and the
    /// oldest still waiting (its counts only: no job rows are asked for).
    /// </summary>
    public Task<ApiResult<PrintQueueStatusResponse_Api>> GetPrintQueueStatusAsync(CancellationToken ct = default)
        => PostOrderOpsAsync<PrintQueueStatusRequest_Api, PrintQueueStatusResponse_Api>(
            "GetPrintQueueStatus", new PrintQueueStatusRequest_Api(), ct);

    /// <summary>
    /// The print jobs one order op (opId) queued for a receipt, for the printed / failed toast.
    /// </summary>
    public Task<ApiResult<PrintJobsResponse_Api>> GetPrintJobsAsync(
        Guid receiptId, Guid opId, CancellationToken ct = default)
        => PostOrderOpsAsync<PrintJobsRequest_Api, PrintJobsResponse_Api>(
            "GetPrintJobs", new PrintJobsRequest_Api { order_id = receiptId, op_id = opId }, ct);

    public Task<ApiResult<PrintJobTextResponse_Api>> GetPrintJobTextAsync(Guid jobId, CancellationToken ct = default)
        => PostOrderOpsAsync<PrintJobTextRequest_Api, PrintJobTextResponse_Api>(
            "GetPrintJobText", new PrintJobTextRequest_Api { job_id = jobId }, ct);

    public Task<ApiResult<PrintReportSlipsResponse_Api>> PrintClockOutSummaryAsync(
        Guid clockinId, string? overridePin = null, CancellationToken ct = default)
        => PostOrderOpsAsync<PrintClockOutSummaryRequest_Api, PrintReportSlipsResponse_Api>(
            "PrintClockOutSummary",
            new PrintClockOutSummaryRequest_Api { clockin_id = clockinId, override_pin = overridePin },
            ct);

    /// <summary>
    /// The Sales Summary of a closed EOD, printed again.
    /// </summary>
    public Task<ApiResult<PrintReportSlipsResponse_Api>> PrintClosedEodReportAsync(
        int eodNr, string? overridePin = null, CancellationToken ct = default)
        => PostOrderOpsAsync<PrintClosedEodReportRequest_Api, PrintReportSlipsResponse_Api>(
            "PrintClosedEodReport",
            new PrintClosedEodReportRequest_Api { eod_nr = eodNr, override_pin = overridePin },
            ct);

    /// <summary>
    /// A back office print for one receipt (BackOfficeReceiptPrintRequest_Api actions), at the
    /// print area this screen acts for. opId stays the same while the same print is retried.
    /// </summary>
    public Task<ApiResult<BackOfficeReceiptPrintResponse_Api>> BackOfficeReceiptPrintAsync(
        Guid receiptId, string action, Guid opId, string? pin, CancellationToken ct = default)
        => PostOrderOpsAsync<BackOfficeReceiptPrintRequest_Api, BackOfficeReceiptPrintResponse_Api>(
            "BackOfficeReceiptPrint",
            new BackOfficeReceiptPrintRequest_Api
            {
                receipt_id = receiptId,
                action = action,
                op_id = opId,
                acting_cr_id = ActingCrIdProvider?.Invoke(),
                override_pin = pin
            },
            ct);

    // ---------- Order ops and the till's order screens ----------

    /// <summary>
    /// Asks whether command may run, without running it (order op CheckGate). Sent once as it is:
    /// the caller does its own PIN prompting and retry.
    /// </summary>
    public Task<ApiResult<OrderOpsResponse_Api>> CheckOrderGateAsync(
        Guid orderId, OrderOpCommand_Api command, string? pin, CancellationToken ct = default)
        => SendOrderOpRequestAsync(new OrderOpsRequest_Api
        {
            ReceiptId = orderId,
            Ops = new List<OrderOpCommand_Api>
            {
                new OrderOpCommand_Api
                {
                    Op = OrderOpNames.CheckGate,
                    OpId = Guid.NewGuid(),
                    CheckGate = new CheckGateArgs_Api { command = command }
                }
            },
            OverridePin = string.IsNullOrWhiteSpace(pin) ? null : pin.Trim(),
            ActingCrId = ActingCrIdProvider?.Invoke()
        }, ct);

    private string? _orderOpsLearnedAt;

    /// <summary>
    /// Learns once per service whether it answers the tap-time check (it lists CheckGate among its
    /// order ops) and sets PosChecksAtTap. An older POS (403/404) counts as not checking; with no
    /// answer nothing is learned and the next tap asks again.
    /// </summary>
    public async Task LearnOrderOpsAsync(CancellationToken ct = default)
    {
        var at = EffectiveBaseUrl;
        if (_orderOpsLearnedAt == at) return;
        var r = await PostOrderOpsAsync<object, OrderOpsInfo_Api>("LearnOrderOps", null, ct);
        if (!r.Success && r.HttpStatus is not (403 or 404)) return;
        PosChecksAtTap = r.Success && r.Value is { IsError: false, ops: { } ops } && ops.Contains(OrderOpNames.CheckGate);
        _orderOpsLearnedAt = at;
    }

    /// <summary>
    /// Prints a copy of a receipt (order op PrintReceiptCopy). opId is kept by the caller across
    /// resends, so a copy is never printed twice; the tap's approval is used first, then the
    /// manager prompt if the POS still asks.
    /// </summary>
    public Task<ApiResult<OrderOpsResponse_Api>> PrintReceiptCopyAsync(
        Guid receiptId, Guid opId, CancellationToken ct = default, TapApproval? approval = null)
        => SendOrderOpAsync(receiptId, new OrderOpCommand_Api
        {
            Op = OrderOpNames.PrintReceiptCopy,
            OpId = opId,
            PrintReceiptCopy = new PrintReceiptCopyArgs_Api()
        }, tap: approval, allowOverridePrompt: true, ct: ct);

    /// <summary>
    /// Opens order id as a new order holding the items of sourceReceiptId (order op
    /// ReorderAsNewOrder). The manager PIN, when given, goes with the first send.
    /// </summary>
    public Task<ApiResult<OrderOpsResponse_Api>> ReorderAsNewOrderAsync(
        Guid id, Guid sourceReceiptId, bool allowClockIn, CancellationToken ct = default, string? managerPin = null)
        => SendOrderOpAsync(id, new OrderOpCommand_Api
        {
            Op = OrderOpNames.ReorderAsNewOrder,
            OpId = Guid.NewGuid(),
            ReorderAsNewOrder = new ReorderAsNewOrderArgs_Api
            {
                source_receipt_id = sourceReceiptId,
                allow_clock_in = allowClockIn
            }
        }, initialOverridePin: managerPin, ct: ct);

    /// <summary>
    /// The customer search of the order screens: part of a name, '#nnnn' for one customer
    /// number, or '*' for all.
    /// </summary>
    public Task<ApiResult<OrderCustomersResponse_Api>> GetOrderCustomersAsync(string? search, CancellationToken ct = default)
        => PostOrderOpsAsync<OrderCustomerSearchRequest_Api, OrderCustomersResponse_Api>(
            "GetOrderCustomers", new OrderCustomerSearchRequest_Api { search = search }, ct);

    public Task<ApiResult<OrderCustomerAddressesResponse_Api>> GetOrderCustomerAddressesAsync(
        Guid customerId, CancellationToken ct = default)
        => PostOrderOpsAsync<OrderCustomerAddressesRequest_Api, OrderCustomerAddressesResponse_Api>(
            "GetOrderCustomerAddresses", new OrderCustomerAddressesRequest_Api { customer_id = customerId }, ct);

    /// <summary>
    /// Saves a customer edited from the till. opId stays the same while the outcome is unknown,
    /// so a resend repeats the same save.
    /// </summary>
    public Task<ApiResult<OrderCustomerDetailResponse_Api>> SaveOrderCustomerAsync(
        OrderCustomerDetail_Api detail, string? pin, Guid opId, CancellationToken ct = default)
        => PostOrderOpsAsync<SaveOrderCustomerRequest_Api, OrderCustomerDetailResponse_Api>(
            "SaveOrderCustomer",
            new SaveOrderCustomerRequest_Api { customer = detail, override_pin = pin, op_id = opId },
            ct);

    /// <summary>
    /// The Zapper QR code the customer scans to pay the order.
    /// </summary>
    public Task<ApiResult<ZapperPayQrResponse_Api>> GetZapperPayQrAsync(Guid orderId, CancellationToken ct = default)
        => PostOrderOpsAsync<ZapperPayQrRequest_Api, ZapperPayQrResponse_Api>(
            "GetZapperPayQr", new ZapperPayQrRequest_Api { order_id = orderId }, ct);

    // ---------- Devices: pairing, terminal sign-in, logs ----------

    /// <summary>
    /// A one-time code that pairs a device as terminal crId. An older POS answers 404.
    /// </summary>
    public Task<ApiResult<TillPairingCodeResponse_Api>> CreateTillPairingCodeAsync(
        Guid crId, CancellationToken ct = default)
        => PostOrderOpsAsync<TillPairingCodeRequest_Api, TillPairingCodeResponse_Api>(
            "CreateTillPairingCode", new TillPairingCodeRequest_Api { cr_id = crId }, ct);

    /// <summary>
    /// The service PC's own name, addresses, port and path, for the pairing link.
    /// </summary>
    public Task<ApiResult<LanInfoResponse_Api>> GetLanInfoAsync(CancellationToken ct = default)
        => PostOrderOpsAsync<object, LanInfoResponse_Api>("GetLanInfo", null, ct);

    /// <summary>
    /// Saves one device slot (slotKey) of terminal crId.
    /// </summary>
    public Task<ApiResult<EntityResult_Api<TerminalDevConf_Api>>> SaveTerminalDevConfAsync(
        Guid crId, string slotKey, TerminalDevConf_Api devconf, CancellationToken ct = default)
        => PostEntityWriteAsync<SaveTerminalDevConfRequest_Api, TerminalDevConf_Api>(
            "SaveTerminalDevConf",
            new SaveTerminalDevConfRequest_Api { cr_id = crId, slot_key = slotKey, devconf = devconf },
            ct);

    /// <summary>
    /// Pairs this device with the service at baseUrl, before any site is chosen, so it goes to
    /// that address without a token. A lost answer (NoAnswer) may still have spent the code.
    /// </summary>
    public Task<ApiResult<TillPairResponse_Api>> PairTillAtAsync(
        string baseUrl, TillPairRequest_Api request, CancellationToken ct = default)
        => PostAtAsync<TillPairRequest_Api, TillPairResponse_Api>(baseUrl, "PairTill", request, null, ct);

    /// <summary>
    /// Signs a paired terminal in at baseUrl with its secret; the token is in the answer and is
    /// not kept here.
    /// </summary>
    public Task<ApiResult<LoginResponse_Api>> TerminalLoginAtAsync(
        string baseUrl, Guid crId, string secret, CancellationToken ct = default)
        => PostAtAsync<TerminalLoginRequest_Api, LoginResponse_Api>(
            baseUrl, "TerminalLogin", new TerminalLoginRequest_Api { CrId = crId, Secret = secret }, null, ct);

    /// <summary>
    /// Signs a person in at the selected site with their PIN. The current token goes along, so a
    /// sign-in at a till or tablet belongs to that terminal; a refusal (a wrong PIN is a 401) is
    /// not answered by signing the terminal in again. The token is in the answer and is not kept here.
    /// </summary>
    public Task<ApiResult<LoginResponse_Api>> PinLoginAsync(string pin, CancellationToken ct = default)
        => PostSignInAsync("PinLogin", new PinLoginRequest_Api { Pin = pin }, ct);

    /// <summary>Signs a person in at the selected site with their user name and password, as <see cref="PinLoginAsync"/>.</summary>
    public Task<ApiResult<LoginResponse_Api>> LoginAsync(string userName, string password, CancellationToken ct = default)
        => PostSignInAsync("Login", new LoginRequest_Api { Username = userName, Password = password }, ct);

    /// <summary>Signs in at the selected site with the POS token the Directory minted for it.</summary>
    public Task<ApiResult<LoginResponse_Api>> DirectoryLoginAsync(string posToken, CancellationToken ct = default)
        => PostSignInAsync("Login", new LoginRequest_Api { DirectoryToken = posToken }, ct);

    private Task<ApiResult<LoginResponse_Api>> PostSignInAsync<TReq>(string op, TReq body, CancellationToken ct)
        => EffectiveBaseUrl is { } at
            ? PostAtAsync<TReq, LoginResponse_Api>(at, op, body, BearerToken, ct)
            : Task.FromResult(ApiResult<LoginResponse_Api>.Fail(NoSiteError));

    /// <summary>
    /// Releases terminal crId at baseUrl with an explicit token (the terminal's own), whatever
    /// site is selected.
    /// </summary>
    public Task<ApiResult<BaseApiResponse>> UnpairTillAtAsync(
        string baseUrl, string token, Guid crId, CancellationToken ct = default)
        => PostAtAsync<TillUnpairRequest_Api, BaseApiResponse>(
            baseUrl, "UnpairTill", new TillUnpairRequest_Api { cr_id = crId }, token, ct);

    /// <summary>
    /// This tablet releases itself on the selected site, with a manager's PIN.
    /// </summary>
    public Task<ApiResult<BaseApiResponse>> UnpairTabletSelfAsync(
        Guid crId, string managerPin, CancellationToken ct = default)
        => PostOrderOpsAsync<TillUnpairRequest_Api, BaseApiResponse>(
            "UnpairTabletSelf", new TillUnpairRequest_Api { cr_id = crId, override_pin = managerPin }, ct);

    public Task<ApiResult<BaseApiResponse>> PostClientLogAsync(
        ClientLogRequest_Api request, CancellationToken ct = default)
        => PostOrderOpsAsync<ClientLogRequest_Api, BaseApiResponse>("PostClientLog", request, ct);

    /// <summary>
    /// Expiry (Unix seconds) of the operator token in BearerToken; set by the sign-in that gave
    /// the token, moved on by each renewal. Null means nothing to renew.
    /// </summary>
    public long? OperatorTokenExpiryUnix { get; set; }

    /// <summary>
    /// How long before expiry the operator token is renewed.
    /// </summary>
    private const long RenewBeforeSeconds = 300;

    private Task? _renewing;

    /// <summary>
    /// Renews the operator token when it expires within RenewBeforeSeconds, so a till op never
    /// starts on a token about to lapse. Calls at the same time share one renewal; a failed
    /// renewal is left for the op's own 401 to show.
    /// </summary>
    public Task RenewOperatorIfDueAsync()
    {
        if (OperatorTokenExpiryUnix is not { } expiry || string.IsNullOrEmpty(BearerToken)
            || DateTimeOffset.UtcNow.ToUnixTimeSeconds() < expiry - RenewBeforeSeconds)
            return Task.CompletedTask;
        var renewing = _renewing;
        if (renewing is null)
        {
            renewing = RenewOperatorAsync();
            _renewing = renewing.IsCompleted ? null : renewing;
        }
        return renewing;
    }

    private async Task RenewOperatorAsync()
    {
        try
        {
            var r = await PostOrderOpsAsync<object, OperatorTokenRenew_Api>("RenewOperatorToken", null, CancellationToken.None);
            if (r.Success && r.Value is { IsError: false, token: { Length: > 0 } token } renewed)
            {
                BearerToken = token;
                OperatorTokenExpiryUnix = renewed.token_expiry_unix;
            }
        }
        finally
        {
            _renewing = null;
        }
    }
}
