/*
 * Exposes one typed async method per back-office operation. Each method pairs a fixed operation
 * name string with a request object and hands both to one of three shared helpers:
 * PostEntityListAsync for paged listings, PostEntityWriteAsync for create, update, delete, reorder
 * and several keyed reads, and PostOrderOpsAsync for the settings index and entity search. The
 * helper chosen fixes the result shape: a PagedResult_Api, an EntityResult_Api, or a bare result
 * type, always inside ApiResult. The wrappers keep no state and validate nothing. Every forwarded
 * CancellationToken defaults to one that can never be cancelled.
 */
using JalsaLix.ApiContracts;

namespace JalsaLix.Waiter.Shared.Services;

public partial class JalsaLixApi
{
    /// <summary>
    /// Listings pass only the entity type to PostEntityListAsync and forward the caller's
    /// EntityListRequest_Api unchanged, so paging and filtering are whatever the caller set. The
    /// operation name string is the only thing that tells the helper which list to fetch; nothing
    /// in this class checks that it matches the entity type.
    /// </summary>
    public Task<ApiResult<PagedResult_Api<Discount_Api>>> GetDiscountsAsync(
        EntityListRequest_Api request,
        CancellationToken ct = default)
        => PostEntityListAsync<Discount_Api>("GetDiscounts", request, ct);

    /// <summary>
    /// Same listing pattern as discounts; only the entity type and the operation name differ.
    /// </summary>
    public Task<ApiResult<PagedResult_Api<Gratuity_Api>>> GetGratuitiesAsync(
        EntityListRequest_Api request,
        CancellationToken ct = default)
        => PostEntityListAsync<Gratuity_Api>("GetGratuities", request, ct);

    public Task<ApiResult<PagedResult_Api<RevenueCenter_Api>>> GetRevenueCentersAsync(
        EntityListRequest_Api request,
        CancellationToken ct = default)
        => PostEntityListAsync<RevenueCenter_Api>("GetRevenueCenters", request, ct);

    public Task<ApiResult<PagedResult_Api<Payment_Api>>> GetPaymentsAsync(
        EntityListRequest_Api request,
        CancellationToken ct = default)
        => PostEntityListAsync<Payment_Api>("GetPayments", request, ct);

    public Task<ApiResult<PagedResult_Api<Company_Api>>> GetCompaniesAsync(
        EntityListRequest_Api request,
        CancellationToken ct = default)
        => PostEntityListAsync<Company_Api>("GetCompanies", request, ct);

    /// <summary>
    /// Currencies are listed like the other entities above; each Get method here differs only in
    /// its name string and type argument.
    /// </summary>
    public Task<ApiResult<PagedResult_Api<Currency_Api>>> GetCurrenciesAsync(
        EntityListRequest_Api request,
        CancellationToken ct = default)
        => PostEntityListAsync<Currency_Api>("GetCurrencies", request, ct);

    /// <summary>
    /// Writes use PostEntityWriteAsync with two type arguments. The first must match the request
    /// object passed, and the second fixes the entity type inside the returned EntityResult_Api.
    /// For create and update both are the entity type, so x itself is the request. There is no null
    /// check on x here.
    /// </summary>
    public Task<ApiResult<EntityResult_Api<RevenueCenter_Api>>> CreateRevenueCenterAsync(
        RevenueCenter_Api x,
        CancellationToken ct = default)
        => PostEntityWriteAsync<RevenueCenter_Api, RevenueCenter_Api>("CreateRevenueCenter", x, ct);

    /// <summary>
    /// Update differs from create only in the operation name. The same entity object is sent in
    /// both cases, so any id it carries travels with it either way.
    /// </summary>
    public Task<ApiResult<EntityResult_Api<RevenueCenter_Api>>> UpdateRevenueCenterAsync(
        RevenueCenter_Api x,
        CancellationToken ct = default)
        => PostEntityWriteAsync<RevenueCenter_Api, RevenueCenter_Api>("UpdateRevenueCenter", x, ct);

    /// <summary>
    /// Delete sends only the id, wrapped in a new EntityDeleteRequest_Api, yet the result is still
    /// typed as EntityResult_Api&lt;RevenueCenter_Api&gt;. That is why the second type argument is
    /// spelled out rather than inferred. Guid.Empty is forwarded like any other id.
    /// </summary>
    public Task<ApiResult<EntityResult_Api<RevenueCenter_Api>>> DeleteRevenueCenterAsync(
        Guid id,
        CancellationToken ct = default)
        => PostEntityWriteAsync<EntityDeleteRequest_Api, RevenueCenter_Api>(
            "DeleteRevenueCenter",
            new EntityDeleteRequest_Api { Id = id },
            ct);

    /// <summary>
    /// Companies follow the same create, update and delete triple as revenue centers, with their
    /// own operation names.
    /// </summary>
    public Task<ApiResult<EntityResult_Api<Company_Api>>> CreateCompanyAsync(
        Company_Api x,
        CancellationToken ct = default)
        => PostEntityWriteAsync<Company_Api, Company_Api>("CreateCompany", x, ct);

    public Task<ApiResult<EntityResult_Api<Company_Api>>> UpdateCompanyAsync(
        Company_Api x,
        CancellationToken ct = default)
        => PostEntityWriteAsync<Company_Api, Company_Api>("UpdateCompany", x, ct);

    public Task<ApiResult<EntityResult_Api<Company_Api>>> DeleteCompanyAsync(
        Guid id,
        CancellationToken ct = default)
        => PostEntityWriteAsync<EntityDeleteRequest_Api, Company_Api>(
            "DeleteCompany",
            new EntityDeleteRequest_Api { Id = id },
            ct);

    /// <summary>
    /// Recipes have write methods here but no listing method in this class.
    /// </summary>
    public Task<ApiResult<EntityResult_Api<Recipe_Api>>> CreateRecipeAsync(
        Recipe_Api x,
        CancellationToken ct = default)
        => PostEntityWriteAsync<Recipe_Api, Recipe_Api>("CreateRecipe", x, ct);

    public Task<ApiResult<EntityResult_Api<Recipe_Api>>> UpdateRecipeAsync(
        Recipe_Api x,
        CancellationToken ct = default)
        => PostEntityWriteAsync<Recipe_Api, Recipe_Api>("UpdateRecipe", x, ct);

    public Task<ApiResult<EntityResult_Api<Recipe_Api>>> DeleteRecipeAsync(
        Guid id,
        CancellationToken ct = default)
        => PostEntityWriteAsync<EntityDeleteRequest_Api, Recipe_Api>(
            "DeleteRecipe",
            new EntityDeleteRequest_Api { Id = id },
            ct);

    /// <summary>
    /// Currency writes mirror the revenue center pattern. Delete builds its EntityDeleteRequest_Api
    /// from the id alone.
    /// </summary>
    public Task<ApiResult<EntityResult_Api<Currency_Api>>> CreateCurrencyAsync(
        Currency_Api x,
        CancellationToken ct = default)
        => PostEntityWriteAsync<Currency_Api, Currency_Api>("CreateCurrency", x, ct);

    public Task<ApiResult<EntityResult_Api<Currency_Api>>> UpdateCurrencyAsync(
        Currency_Api x,
        CancellationToken ct = default)
        => PostEntityWriteAsync<Currency_Api, Currency_Api>("UpdateCurrency", x, ct);

    public Task<ApiResult<EntityResult_Api<Currency_Api>>> DeleteCurrencyAsync(
        Guid id,
        CancellationToken ct = default)
        => PostEntityWriteAsync<EntityDeleteRequest_Api, Currency_Api>(
            "DeleteCurrency",
            new EntityDeleteRequest_Api { Id = id },
            ct);

    /// <summary>
    /// Delete codes add a fourth operation, reorder, on top of the usual create, update and delete.
    /// </summary>
    public Task<ApiResult<EntityResult_Api<DeleteCode_Api>>> CreateDeleteCodeAsync(
        DeleteCode_Api x,
        CancellationToken ct = default)
        => PostEntityWriteAsync<DeleteCode_Api, DeleteCode_Api>("CreateDeleteCode", x, ct);

    public Task<ApiResult<EntityResult_Api<DeleteCode_Api>>> UpdateDeleteCodeAsync(
        DeleteCode_Api x,
        CancellationToken ct = default)
        => PostEntityWriteAsync<DeleteCode_Api, DeleteCode_Api>("UpdateDeleteCode", x, ct);

    /// <summary>
    /// The doubled word in the name comes from pairing the Delete prefix with the DeleteCode
    /// entity; it still removes one delete code by id.
    /// </summary>
    public Task<ApiResult<EntityResult_Api<DeleteCode_Api>>> DeleteDeleteCodeAsync(
        Guid id,
        CancellationToken ct = default)
        => PostEntityWriteAsync<EntityDeleteRequest_Api, DeleteCode_Api>(
            "DeleteDeleteCode",
            new EntityDeleteRequest_Api { Id = id },
            ct);

    /// <summary>
    /// Reorder sends the whole ids list in an EntityReorderRequest_Api, and the list order is the
    /// order being requested. For example, passing [c, a, b] asks for c first. An empty or null
    /// list is forwarded without a check. The reply is typed as a single-entity EntityResult_Api
    /// even though several entities are involved.
    /// </summary>
    public Task<ApiResult<EntityResult_Api<DeleteCode_Api>>> ReorderDeleteCodesAsync(
        List<Guid> ids,
        CancellationToken ct = default)
        => PostEntityWriteAsync<EntityReorderRequest_Api, DeleteCode_Api>(
            "ReorderDeleteCodes",
            new EntityReorderRequest_Api { ids = ids },
            ct);

    /// <summary>
    /// Desks have create, update and delete here but no listing method in this class.
    /// </summary>
    public Task<ApiResult<EntityResult_Api<Desk_Api>>> CreateDeskAsync(
        Desk_Api x,
        CancellationToken ct = default)
        => PostEntityWriteAsync<Desk_Api, Desk_Api>("CreateDesk", x, ct);

    public Task<ApiResult<EntityResult_Api<Desk_Api>>> UpdateDeskAsync(
        Desk_Api x,
        CancellationToken ct = default)
        => PostEntityWriteAsync<Desk_Api, Desk_Api>("UpdateDesk", x, ct);

    /// <summary>
    /// The desk delete follows the same id-only request as every other delete in this class.
    /// </summary>
    public Task<ApiResult<EntityResult_Api<Desk_Api>>> DeleteDeskAsync(
        Guid id,
        CancellationToken ct = default)
        => PostEntityWriteAsync<EntityDeleteRequest_Api, Desk_Api>(
            "DeleteDesk",
            new EntityDeleteRequest_Api { Id = id },
            ct);

    // ---------- Banknote ----------

    public Task<ApiResult<PagedResult_Api<Banknote_Api>>> GetBanknotesAsync(
        EntityListRequest_Api request,
        CancellationToken ct = default)
        => PostEntityListAsync<Banknote_Api>("GetBanknotes", request, ct);

    /// <summary>
    /// Banknote writes pair with the GetBanknotesAsync listing just above them and use the same
    /// two-type-argument write helper.
    /// </summary>
    public Task<ApiResult<EntityResult_Api<Banknote_Api>>> CreateBanknoteAsync(
        Banknote_Api x,
        CancellationToken ct = default)
        => PostEntityWriteAsync<Banknote_Api, Banknote_Api>("CreateBanknote", x, ct);

    public Task<ApiResult<EntityResult_Api<Banknote_Api>>> UpdateBanknoteAsync(
        Banknote_Api x,
        CancellationToken ct = default)
        => PostEntityWriteAsync<Banknote_Api, Banknote_Api>("UpdateBanknote", x, ct);

    /// <summary>
    /// A banknote is removed by id alone; the returned EntityResult_Api is typed to Banknote_Api.
    /// </summary>
    public Task<ApiResult<EntityResult_Api<Banknote_Api>>> DeleteBanknoteAsync(
        Guid id,
        CancellationToken ct = default)
        => PostEntityWriteAsync<EntityDeleteRequest_Api, Banknote_Api>(
            "DeleteBanknote",
            new EntityDeleteRequest_Api { Id = id },
            ct);

    // ---------- Discount write ----------

    public Task<ApiResult<EntityResult_Api<Discount_Api>>> CreateDiscountAsync(
        Discount_Api x,
        CancellationToken ct = default)
        => PostEntityWriteAsync<Discount_Api, Discount_Api>("CreateDiscount", x, ct);

    /// <summary>
    /// Discount update sends the full Discount_Api object, as create does.
    /// </summary>
    public Task<ApiResult<EntityResult_Api<Discount_Api>>> UpdateDiscountAsync(
        Discount_Api x,
        CancellationToken ct = default)
        => PostEntityWriteAsync<Discount_Api, Discount_Api>("UpdateDiscount", x, ct);

    public Task<ApiResult<EntityResult_Api<Discount_Api>>> DeleteDiscountAsync(
        Guid id,
        CancellationToken ct = default)
        => PostEntityWriteAsync<EntityDeleteRequest_Api, Discount_Api>(
            "DeleteDiscount",
            new EntityDeleteRequest_Api { Id = id },
            ct);

    /// <summary>
    /// Discounts reorder the same way as delete codes. The order of ids in the list is the
    /// requested order, and the reply is typed as EntityResult_Api&lt;Discount_Api&gt;.
    /// </summary>
    public Task<ApiResult<EntityResult_Api<Discount_Api>>> ReorderDiscountsAsync(
        List<Guid> ids,
        CancellationToken ct = default)
        => PostEntityWriteAsync<EntityReorderRequest_Api, Discount_Api>(
            "ReorderDiscounts",
            new EntityReorderRequest_Api { ids = ids },
            ct);

    // ---------- Gratuity ----------

    public Task<ApiResult<EntityResult_Api<Gratuity_Api>>> CreateGratuityAsync(
        Gratuity_Api x,
        CancellationToken ct = default)
        => PostEntityWriteAsync<Gratuity_Api, Gratuity_Api>("CreateGratuity", x, ct);

    public Task<ApiResult<EntityResult_Api<Gratuity_Api>>> UpdateGratuityAsync(
        Gratuity_Api x,
        CancellationToken ct = default)
        => PostEntityWriteAsync<Gratuity_Api, Gratuity_Api>("UpdateGratuity", x, ct);

    public Task<ApiResult<EntityResult_Api<Gratuity_Api>>> DeleteGratuityAsync(
        Guid id,
        CancellationToken ct = default)
        => PostEntityWriteAsync<EntityDeleteRequest_Api, Gratuity_Api>(
            "DeleteGratuity",
            new EntityDeleteRequest_Api { Id = id },
            ct);

    /// <summary>
    /// The gratuity reorder uses the same EntityReorderRequest_Api as the other reorder methods;
    /// only the operation name and result type differ.
    /// </summary>
    public Task<ApiResult<EntityResult_Api<Gratuity_Api>>> ReorderGratuitiesAsync(
        List<Guid> ids,
        CancellationToken ct = default)
        => PostEntityWriteAsync<EntityReorderRequest_Api, Gratuity_Api>(
            "ReorderGratuities",
            new EntityReorderRequest_Api { ids = ids },
            ct);

    // ---------- Tax ----------

    public Task<ApiResult<EntityResult_Api<Tax_Api>>> CreateTaxAsync(
        Tax_Api x,
        CancellationToken ct = default)
        => PostEntityWriteAsync<Tax_Api, Tax_Api>("CreateTax", x, ct);

    /// <summary>
    /// Tax update sends the full Tax_Api object. Taxes have no listing or reorder method in this
    /// class.
    /// </summary>
    public Task<ApiResult<EntityResult_Api<Tax_Api>>> UpdateTaxAsync(
        Tax_Api x,
        CancellationToken ct = default)
        => PostEntityWriteAsync<Tax_Api, Tax_Api>("UpdateTax", x, ct);

    public Task<ApiResult<EntityResult_Api<Tax_Api>>> DeleteTaxAsync(
        Guid id,
        CancellationToken ct = default)
        => PostEntityWriteAsync<EntityDeleteRequest_Api, Tax_Api>(
            "DeleteTax",
            new EntityDeleteRequest_Api { Id = id },
            ct);

    /// <summary>
    /// Security profiles get create, update and delete with the same shapes as the other entities.
    /// </summary>
    public Task<ApiResult<EntityResult_Api<SecProfile_Api>>> CreateSecProfileAsync(
        SecProfile_Api x,
        CancellationToken ct = default)
        => PostEntityWriteAsync<SecProfile_Api, SecProfile_Api>("CreateSecProfile", x, ct);

    public Task<ApiResult<EntityResult_Api<SecProfile_Api>>> UpdateSecProfileAsync(
        SecProfile_Api x,
        CancellationToken ct = default)
        => PostEntityWriteAsync<SecProfile_Api, SecProfile_Api>("UpdateSecProfile", x, ct);

    public Task<ApiResult<EntityResult_Api<SecProfile_Api>>> DeleteSecProfileAsync(
        Guid id,
        CancellationToken ct = default)
        => PostEntityWriteAsync<EntityDeleteRequest_Api, SecProfile_Api>(
            "DeleteSecProfile",
            new EntityDeleteRequest_Api { Id = id },
            ct);

    // ---------- Order State ----------

    public Task<ApiResult<PagedResult_Api<OrderState_Api>>> GetOrderStatesAsync(
        EntityListRequest_Api request,
        CancellationToken ct = default)
        => PostEntityListAsync<OrderState_Api>("GetOrderStates", request, ct);

    public Task<ApiResult<EntityResult_Api<OrderState_Api>>> CreateOrderStateAsync(
        OrderState_Api x,
        CancellationToken ct = default)
        => PostEntityWriteAsync<OrderState_Api, OrderState_Api>("CreateOrderState", x, ct);

    public Task<ApiResult<EntityResult_Api<OrderState_Api>>> UpdateOrderStateAsync(
        OrderState_Api x,
        CancellationToken ct = default)
        => PostEntityWriteAsync<OrderState_Api, OrderState_Api>("UpdateOrderState", x, ct);

    /// <summary>
    /// Order state delete sends only the id, like every other delete.
    /// </summary>
    public Task<ApiResult<EntityResult_Api<OrderState_Api>>> DeleteOrderStateAsync(
        Guid id,
        CancellationToken ct = default)
        => PostEntityWriteAsync<EntityDeleteRequest_Api, OrderState_Api>(
            "DeleteOrderState",
            new EntityDeleteRequest_Api { Id = id },
            ct);

    /// <summary>
    /// Order states are the fourth entity with a reorder operation. Like the others, the list order
    /// sent is the requested order.
    /// </summary>
    public Task<ApiResult<EntityResult_Api<OrderState_Api>>> ReorderOrderStatesAsync(
        List<Guid> ids,
        CancellationToken ct = default)
        => PostEntityWriteAsync<EntityReorderRequest_Api, OrderState_Api>(
            "ReorderOrderStates",
            new EntityReorderRequest_Api { ids = ids },
            ct);

    /// <summary>
    /// Terminals have the usual list, create, update and delete methods, plus two license methods
    /// further down.
    /// </summary>
    public Task<ApiResult<PagedResult_Api<Terminal_Api>>> GetTerminalsAsync(
        EntityListRequest_Api request,
        CancellationToken ct = default)
        => PostEntityListAsync<Terminal_Api>("GetTerminals", request, ct);

    public Task<ApiResult<EntityResult_Api<Terminal_Api>>> CreateTerminalAsync(
        Terminal_Api x,
        CancellationToken ct = default)
        => PostEntityWriteAsync<Terminal_Api, Terminal_Api>("CreateTerminal", x, ct);

    public Task<ApiResult<EntityResult_Api<Terminal_Api>>> UpdateTerminalAsync(
        Terminal_Api x,
        CancellationToken ct = default)
        => PostEntityWriteAsync<Terminal_Api, Terminal_Api>("UpdateTerminal", x, ct);

    public Task<ApiResult<EntityResult_Api<Terminal_Api>>> DeleteTerminalAsync(
        Guid id,
        CancellationToken ct = default)
        => PostEntityWriteAsync<EntityDeleteRequest_Api, Terminal_Api>(
            "DeleteTerminal",
            new EntityDeleteRequest_Api { Id = id },
            ct);

    /// <summary>
    /// Although this only reads, it goes through PostEntityWriteAsync with an EntityByIdRequest_Api
    /// rather than a delete request. As a result, the single license comes back inside
    /// EntityResult_Api rather than as a paged list.
    /// </summary>
    public Task<ApiResult<EntityResult_Api<TerminalLicense_Api>>> GetTerminalLicenseAsync(
        Guid id,
        CancellationToken ct = default)
        => PostEntityWriteAsync<EntityByIdRequest_Api, TerminalLicense_Api>(
            "GetTerminalLicense",
            new EntityByIdRequest_Api { Id = id },
            ct);

    /// <summary>
    /// Builds the license record from its two parts, the terminal id and the license text. The
    /// string goes into license_base64 with no conversion or check in this method. The same
    /// TerminalLicense_Api type is both the request and the result entity.
    /// </summary>
    public Task<ApiResult<EntityResult_Api<TerminalLicense_Api>>> SetTerminalLicenseAsync(
        Guid id,
        string licenseBase64,
        CancellationToken ct = default)
        => PostEntityWriteAsync<TerminalLicense_Api, TerminalLicense_Api>(
            "SetTerminalLicense",
            new TerminalLicense_Api
            {
                terminal_id = id,
                license_base64 = licenseBase64
            },
            ct);

    /// <summary>
    /// Settings are addressed by a group name string rather than an id. Any string, including an
    /// empty one, is forwarded as settings_group without a check.
    /// </summary>
    public Task<ApiResult<EntityResult_Api<SettingsGroup_Api>>> GetSettingsAsync(
        string group,
        CancellationToken ct = default)
        => PostEntityWriteAsync<SettingsRequest_Api, SettingsGroup_Api>(
            "GetSettings",
            new SettingsRequest_Api { settings_group = group },
            ct);

    /// <summary>
    /// The group name and the list of assignments travel in one request, so each call updates
    /// exactly one group. items is forwarded without checks.
    /// </summary>
    public Task<ApiResult<EntityResult_Api<SettingsGroup_Api>>> UpdateSettingsAsync(
        string group,
        List<SettingAssignment_Api> items,
        CancellationToken ct = default)
        => PostEntityWriteAsync<SettingsUpdateRequest_Api, SettingsGroup_Api>(
            "UpdateSettings",
            new SettingsUpdateRequest_Api
            {
                settings_group = group,
                items = items
            },
            ct);

    /// <summary>
    /// Unlike the entity methods, the settings index uses PostOrderOpsAsync. Its result is the bare
    /// SettingsIndexResult_Api inside ApiResult, with no EntityResult_Api wrapper. The method takes
    /// no arguments, so a new empty SettingsIndexRequest_Api is sent on every call.
    /// </summary>
    public Task<ApiResult<SettingsIndexResult_Api>> GetSettingsIndexAsync(
        CancellationToken ct = default)
        => PostOrderOpsAsync<SettingsIndexRequest_Api, SettingsIndexResult_Api>(
            "GetSettingsIndex",
            new SettingsIndexRequest_Api(),
            ct);

    /// <summary>
    /// Back-office search also goes through PostOrderOpsAsync. The caller's request is passed
    /// through unchanged, and the result is the bare BoEntitySearchResult_Api.
    /// </summary>
    public Task<ApiResult<BoEntitySearchResult_Api>> SearchBackOfficeEntitiesAsync(
        BoEntitySearchRequest_Api request,
        CancellationToken ct = default)
        => PostOrderOpsAsync<BoEntitySearchRequest_Api, BoEntitySearchResult_Api>(
            "SearchBackOfficeEntities",
            request,
            ct);

    /// <summary>
    /// The audit trail read sends a new empty AuditTrailRequest_Api, so there is nothing to filter
    /// by from this side. The whole group comes back inside EntityResult_Api.
    /// </summary>
    public Task<ApiResult<EntityResult_Api<AuditTrailGroup_Api>>> GetAuditTrailAsync(
        CancellationToken ct = default)
        => PostEntityWriteAsync<AuditTrailRequest_Api, AuditTrailGroup_Api>(
            "GetAuditTrail",
            new AuditTrailRequest_Api(),
            ct);

    /// <summary>
    /// Only the items list is sent. Unlike settings and receipt lines, the audit trail has no group
    /// key, so each update addresses the single audit trail group.
    /// </summary>
    public Task<ApiResult<EntityResult_Api<AuditTrailGroup_Api>>> UpdateAuditTrailAsync(
        List<AuditTrailItem_Api> items,
        CancellationToken ct = default)
        => PostEntityWriteAsync<AuditTrailUpdateRequest_Api, AuditTrailGroup_Api>(
            "UpdateAuditTrail",
            new AuditTrailUpdateRequest_Api { items = items },
            ct);

    /// <summary>
    /// Receipt lines are addressed by two strings, kind and section, copied into receipt_kind and
    /// receipt_section. Both are needed to pick one group, and neither is checked here.
    /// </summary>
    public Task<ApiResult<EntityResult_Api<ReceiptLinesGroup_Api>>> GetReceiptLinesAsync(
        string kind,
        string section,
        CancellationToken ct = default)
        => PostEntityWriteAsync<ReceiptLinesRequest_Api, ReceiptLinesGroup_Api>(
            "GetReceiptLines",
            new ReceiptLinesRequest_Api
            {
                receipt_kind = kind,
                receipt_section = section
            },
            ct);

    /// <summary>
    /// The update repeats the kind and section keys next to the items, so the lines replace or
    /// amend only that one kind and section pair. Calling it with a different section leaves the
    /// others untouched by this request.
    /// </summary>
    public Task<ApiResult<EntityResult_Api<ReceiptLinesGroup_Api>>> UpdateReceiptLinesAsync(
        string kind,
        string section,
        List<ReceiptLine_Api> items,
        CancellationToken ct = default)
        => PostEntityWriteAsync<ReceiptLinesUpdateRequest_Api, ReceiptLinesGroup_Api>(
            "UpdateReceiptLines",
            new ReceiptLinesUpdateRequest_Api
            {
                receipt_kind = kind,
                receipt_section = section,
                items = items
            },
            ct);
}
