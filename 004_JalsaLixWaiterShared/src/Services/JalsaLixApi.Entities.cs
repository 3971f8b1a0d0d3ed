/*
 * Exposes the entity and order endpoints as one-line async wrappers, each naming a remote
 * operation by a string and handing a request body plus the cancellation token to one of four
 * shared helpers of this partial class. PostEntityListAsync takes an EntityListRequest_Api and
 * yields a PagedResult_Api. PostFilteredListAsync does the same for list requests with their own
 * filter type. PostEntityWriteAsync yields an EntityResult_Api wrapping one entity, and
 * PostOrderOpsAsync yields its result type unwrapped. The methods keep no state of their own,
 * though a few rewrite the caller's request before posting, such as passing date bounds through
 * VenueClock or forcing driver flags.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using JalsaLix.ApiContracts;

namespace JalsaLix.Waiter.Shared.Services
{
	public partial class JalsaLixApi
	{
        /// <summary>
        /// Sends the id list unchanged inside an EntityReorderRequest_Api. The reply is typed as a
        /// single LabelGroup_Api result, the same shape the printer group, floor and payment
        /// reorder calls use for their own entity types.
        /// </summary>
        public Task<ApiResult<EntityResult_Api<LabelGroup_Api>>> ReorderLabelGroupsAsync(
            List<Guid> ids, CancellationToken ct = default)
            => PostEntityWriteAsync<EntityReorderRequest_Api, LabelGroup_Api>(
                "ReorderLabelGroups", new EntityReorderRequest_Api { ids = ids }, ct);

        /// <summary>
        /// A read that still goes through PostEntityWriteAsync, so the defaults come back wrapped
        /// in an EntityResult_Api. The body is a freshly constructed RestaurantDefaultsRequest_Api
        /// with no fields set here.
        /// </summary>
        public Task<ApiResult<EntityResult_Api<RestaurantDefaults_Api>>> GetRestaurantDefaultsAsync(CancellationToken ct = default)
            => PostEntityWriteAsync<RestaurantDefaultsRequest_Api, RestaurantDefaults_Api>(
                "GetRestaurantDefaults", new RestaurantDefaultsRequest_Api(), ct);

        /// <summary>
        /// Generic paged listing: the caller's EntityListRequest_Api is posted as is, with no date
        /// rewriting, unlike the clock-in, session and receipt lists further down.
        /// </summary>
        public Task<ApiResult<PagedResult_Api<ApiAuth_Api>>> GetApiAuthsAsync(
            EntityListRequest_Api request, CancellationToken ct = default)
            => PostEntityListAsync<ApiAuth_Api>("GetApiAuths", request, ct);

        /// <summary>
        /// Create and UpdateApiAuthAsync below post the whole ApiAuth_Api as body and expect the
        /// same type back; only the operation string differs between them.
        /// </summary>
        public Task<ApiResult<EntityResult_Api<ApiAuth_Api>>> CreateApiAuthAsync(
            ApiAuth_Api x, CancellationToken ct = default)
            => PostEntityWriteAsync<ApiAuth_Api, ApiAuth_Api>("CreateApiAuth", x, ct);

        public Task<ApiResult<EntityResult_Api<ApiAuth_Api>>> UpdateApiAuthAsync(
            ApiAuth_Api x, CancellationToken ct = default)
            => PostEntityWriteAsync<ApiAuth_Api, ApiAuth_Api>("UpdateApiAuth", x, ct);

        /// <summary>
        /// Only the Guid is sent, wrapped in EntityDeleteRequest_Api; every Delete method in this
        /// class carries its id the same way.
        /// </summary>
        public Task<ApiResult<EntityResult_Api<ApiAuth_Api>>> DeleteApiAuthAsync(
            Guid id, CancellationToken ct = default)
            => PostEntityWriteAsync<EntityDeleteRequest_Api, ApiAuth_Api>(
                "DeleteApiAuth", new EntityDeleteRequest_Api { Id = id }, ct);

        /// <summary>
        /// Reads one record by id but reuses EntityDeleteRequest_Api as the id carrier and the
        /// write helper for its EntityResult_Api wrapper. Only the "GetApiAuth" operation string
        /// tells it apart from DeleteApiAuthAsync, so changing that string changes a read into a
        /// delete.
        /// </summary>
        public Task<ApiResult<EntityResult_Api<ApiAuth_Api>>> GetApiAuthAsync(
            Guid id, CancellationToken ct = default)
            => PostEntityWriteAsync<EntityDeleteRequest_Api, ApiAuth_Api>(
                "GetApiAuth", new EntityDeleteRequest_Api { Id = id }, ct);

        /// <summary>
        /// Posts an empty EntityListRequest_Api as the body, yet expects one UberEatsHours_Api back
        /// inside an EntityResult_Api rather than a page.
        /// </summary>
        public Task<ApiResult<EntityResult_Api<UberEatsHours_Api>>> GetUberEatsHoursAsync(CancellationToken ct = default)
            => PostEntityWriteAsync<EntityListRequest_Api, UberEatsHours_Api>(
                "GetUberEatsHours", new EntityListRequest_Api(), ct);

        /// <summary>
        /// Posts the whole hours object, which is also the reply type, so GetUberEatsHoursAsync and
        /// this call round-trip the same shape.
        /// </summary>
        public Task<ApiResult<EntityResult_Api<UberEatsHours_Api>>> SetUberEatsHoursAsync(
            UberEatsHours_Api hours, CancellationToken ct = default)
            => PostEntityWriteAsync<UberEatsHours_Api, UberEatsHours_Api>(
                "SetUberEatsHours", hours, ct);

        public Task<ApiResult<EntityResult_Api<PrinterGroup_Api>>> CreatePrinterGroupAsync(
            PrinterGroup_Api x, CancellationToken ct = default)
            => PostEntityWriteAsync<PrinterGroup_Api, PrinterGroup_Api>("CreatePrinterGroup", x, ct);

        public Task<ApiResult<EntityResult_Api<PrinterGroup_Api>>> UpdatePrinterGroupAsync(
            PrinterGroup_Api x, CancellationToken ct = default)
            => PostEntityWriteAsync<PrinterGroup_Api, PrinterGroup_Api>("UpdatePrinterGroup", x, ct);

        public Task<ApiResult<EntityResult_Api<PrinterGroup_Api>>> DeletePrinterGroupAsync(
            Guid id, CancellationToken ct = default)
            => PostEntityWriteAsync<EntityDeleteRequest_Api, PrinterGroup_Api>(
                "DeletePrinterGroup", new EntityDeleteRequest_Api { Id = id }, ct);

        /// <summary>
        /// Same reorder pattern as label groups: the id list goes out unchanged and the result is
        /// typed as one PrinterGroup_Api.
        /// </summary>
        public Task<ApiResult<EntityResult_Api<PrinterGroup_Api>>> ReorderPrinterGroupsAsync(
            List<Guid> ids, CancellationToken ct = default)
            => PostEntityWriteAsync<EntityReorderRequest_Api, PrinterGroup_Api>(
                "ReorderPrinterGroups", new EntityReorderRequest_Api { ids = ids }, ct);

        /// <summary>
        /// Floors follow the full list, create, update, delete and reorder pattern, while their
        /// layouts go through the order-ops helper below.
        /// </summary>
        public Task<ApiResult<PagedResult_Api<Floor_Api>>> GetFloorsAsync(
            EntityListRequest_Api request, CancellationToken ct = default)
            => PostEntityListAsync<Floor_Api>("GetFloors", request, ct);

        public Task<ApiResult<EntityResult_Api<Floor_Api>>> CreateFloorAsync(
            Floor_Api x, CancellationToken ct = default)
            => PostEntityWriteAsync<Floor_Api, Floor_Api>("CreateFloor", x, ct);

        public Task<ApiResult<EntityResult_Api<Floor_Api>>> UpdateFloorAsync(
            Floor_Api x, CancellationToken ct = default)
            => PostEntityWriteAsync<Floor_Api, Floor_Api>("UpdateFloor", x, ct);

        public Task<ApiResult<EntityResult_Api<Floor_Api>>> DeleteFloorAsync(
            Guid id, CancellationToken ct = default)
            => PostEntityWriteAsync<EntityDeleteRequest_Api, Floor_Api>(
                "DeleteFloor", new EntityDeleteRequest_Api { Id = id }, ct);

        public Task<ApiResult<EntityResult_Api<Floor_Api>>> ReorderFloorsAsync(
            List<Guid> ids, CancellationToken ct = default)
            => PostEntityWriteAsync<EntityReorderRequest_Api, Floor_Api>(
                "ReorderFloors", new EntityReorderRequest_Api { ids = ids }, ct);

        /// <summary>
        /// Every argument is optional, so a bare call sends floor_id null, include_inactive false
        /// and include_stock_images false. The result comes back as FloorLayoutResult_Api directly,
        /// not inside an EntityResult_Api.
        /// </summary>
        public Task<ApiResult<FloorLayoutResult_Api>> GetFloorLayoutAsync(
            Guid? floorId = null,
            bool includeInactive = false,
            bool includeStockImages = false,
            CancellationToken ct = default)
            => PostOrderOpsAsync<FloorLayoutRequest_Api, FloorLayoutResult_Api>(
                "GetFloorLayout",
                new FloorLayoutRequest_Api
                {
                    floor_id = floorId,
                    include_inactive = includeInactive,
                    include_stock_images = includeStockImages,
                }, ct);

        /// <summary>
        /// A null elements list is replaced with an empty list before posting, so floor_elements is
        /// never null in the body. Canvas width, height and back colour stay null unless given, and
        /// the reply uses the same FloorLayoutResult_Api type as GetFloorLayoutAsync.
        /// </summary>
        public Task<ApiResult<FloorLayoutResult_Api>> SaveFloorLayoutAsync(
            Guid floorId,
            List<FloorElement_Api> elements,
            int? canvasWidth = null,
            int? canvasHeight = null,
            int? canvasBackcolor = null,
            CancellationToken ct = default)
            => PostOrderOpsAsync<FloorLayoutSaveRequest_Api, FloorLayoutResult_Api>(
                "SaveFloorLayout",
                new FloorLayoutSaveRequest_Api
                {
                    floor_id = floorId,
                    floor_elements = elements ?? new List<FloorElement_Api>(),
                    canvas_width = canvasWidth,
                    canvas_height = canvasHeight,
                    canvas_backcolor = canvasBackcolor,
                }, ct);

        /// <summary>
        /// Export carries the floor id in EntityByIdRequest_Api and goes through the order-ops
        /// helper, returning FloorXmlResult_Api unwrapped.
        /// </summary>
        public Task<ApiResult<FloorXmlResult_Api>> ExportFloorLayoutAsync(
            Guid floorId, CancellationToken ct = default)
            => PostOrderOpsAsync<EntityByIdRequest_Api, FloorXmlResult_Api>(
                "ExportFloorLayout", new EntityByIdRequest_Api { Id = floorId }, ct);

        /// <summary>
        /// The counterpart to export: name and XML are copied into floor_name and floor_xml without
        /// checks, and the reply is the resulting Floor_Api entity, not a layout.
        /// </summary>
        public Task<ApiResult<EntityResult_Api<Floor_Api>>> ImportFloorLayoutAsync(
            string name, string xml, CancellationToken ct = default)
            => PostEntityWriteAsync<FloorXmlImportRequest_Api, Floor_Api>(
                "ImportFloorLayout", new FloorXmlImportRequest_Api { floor_name = name, floor_xml = xml }, ct);

        /// <summary>
        /// Both merge calls share MergeTableRequest_Api. override_pin defaults to null, so a PIN
        /// goes out only when the caller supplies one.
        /// </summary>
        public Task<ApiResult<MergeTableResult_Api>> MergeTableAsync(
            int tableNr, int masterTableNr, string overridePin = null, CancellationToken ct = default)
            => PostOrderOpsAsync<MergeTableRequest_Api, MergeTableResult_Api>(
                "MergeTable",
                new MergeTableRequest_Api
                {
                    table_nr = tableNr,
                    master_table_nr = masterTableNr,
                    override_pin = overridePin,
                }, ct);

        /// <summary>
        /// Only table_nr and override_pin are set, so master_table_nr goes out as the int default
        /// 0.
        /// </summary>
        public Task<ApiResult<MergeTableResult_Api>> UnmergeTableAsync(
            int tableNr, string overridePin = null, CancellationToken ct = default)
            => PostOrderOpsAsync<MergeTableRequest_Api, MergeTableResult_Api>(
                "UnmergeTable",
                new MergeTableRequest_Api { table_nr = tableNr, override_pin = overridePin }, ct);

        public Task<ApiResult<EntityResult_Api<UserJob_Api>>> CreateUserJobAsync(UserJob_Api x, CancellationToken ct = default)
            => PostEntityWriteAsync<UserJob_Api, UserJob_Api>("CreateUserJob", x, ct);
        public Task<ApiResult<EntityResult_Api<UserJob_Api>>> UpdateUserJobAsync(UserJob_Api x, CancellationToken ct = default)
            => PostEntityWriteAsync<UserJob_Api, UserJob_Api>("UpdateUserJob", x, ct);
        public Task<ApiResult<EntityResult_Api<UserJob_Api>>> DeleteUserJobAsync(Guid id, CancellationToken ct = default)
            => PostEntityWriteAsync<EntityDeleteRequest_Api, UserJob_Api>("DeleteUserJob", new EntityDeleteRequest_Api { Id = id }, ct);

        /// <summary>
        /// Menu categories are listed through the generic paged helper; no write calls for them
        /// appear in this class.
        /// </summary>
        public Task<ApiResult<PagedResult_Api<MenuCategory_Api>>> GetMenuCategoriesAsync(
            EntityListRequest_Api request, CancellationToken ct = default)
            => PostEntityListAsync<MenuCategory_Api>("GetMenuCategories", request, ct);

        // ── Labels ──
        public Task<ApiResult<PagedResult_Api<Label_Api>>> GetLabelsAsync(
            EntityListRequest_Api request, CancellationToken ct = default)
            => PostEntityListAsync<Label_Api>("GetLabels", request, ct);

        /// <summary>
        /// Label create, update and delete mirror the ApiAuth pattern, with the whole Label_Api as
        /// body for writes and only the id for delete.
        /// </summary>
        public Task<ApiResult<EntityResult_Api<Label_Api>>> CreateLabelAsync(
            Label_Api x, CancellationToken ct = default)
            => PostEntityWriteAsync<Label_Api, Label_Api>("CreateLabel", x, ct);

        public Task<ApiResult<EntityResult_Api<Label_Api>>> UpdateLabelAsync(
            Label_Api x, CancellationToken ct = default)
            => PostEntityWriteAsync<Label_Api, Label_Api>("UpdateLabel", x, ct);

        public Task<ApiResult<EntityResult_Api<Label_Api>>> DeleteLabelAsync(
            Guid id, CancellationToken ct = default)
            => PostEntityWriteAsync<EntityDeleteRequest_Api, Label_Api>(
                "DeleteLabel", new EntityDeleteRequest_Api { Id = id }, ct);

        // ── Kitchen notes ──
        public Task<ApiResult<PagedResult_Api<KitchenNote_Api>>> GetKitchenNotesAsync(
            EntityListRequest_Api request, CancellationToken ct = default)
            => PostEntityListAsync<KitchenNote_Api>("GetKitchenNotes", request, ct);

        /// <summary>
        /// Kitchen notes follow the same create, update and delete shape, each reply typed as one
        /// KitchenNote_Api.
        /// </summary>
        public Task<ApiResult<EntityResult_Api<KitchenNote_Api>>> CreateKitchenNoteAsync(
            KitchenNote_Api x, CancellationToken ct = default)
            => PostEntityWriteAsync<KitchenNote_Api, KitchenNote_Api>("CreateKitchenNote", x, ct);

        public Task<ApiResult<EntityResult_Api<KitchenNote_Api>>> UpdateKitchenNoteAsync(
            KitchenNote_Api x, CancellationToken ct = default)
            => PostEntityWriteAsync<KitchenNote_Api, KitchenNote_Api>("UpdateKitchenNote", x, ct);

        public Task<ApiResult<EntityResult_Api<KitchenNote_Api>>> DeleteKitchenNoteAsync(
            Guid id, CancellationToken ct = default)
            => PostEntityWriteAsync<EntityDeleteRequest_Api, KitchenNote_Api>(
                "DeleteKitchenNote", new EntityDeleteRequest_Api { Id = id }, ct);

        // ── Label groups ──
        public Task<ApiResult<PagedResult_Api<LabelGroup_Api>>> GetLabelGroupsAsync(
            EntityListRequest_Api request, CancellationToken ct = default)
            => PostEntityListAsync<LabelGroup_Api>("GetLabelGroups", request, ct);

        public Task<ApiResult<EntityResult_Api<LabelGroup_Api>>> CreateLabelGroupAsync(
            LabelGroup_Api x, CancellationToken ct = default)
            => PostEntityWriteAsync<LabelGroup_Api, LabelGroup_Api>("CreateLabelGroup", x, ct);

        public Task<ApiResult<EntityResult_Api<LabelGroup_Api>>> UpdateLabelGroupAsync(
            LabelGroup_Api x, CancellationToken ct = default)
            => PostEntityWriteAsync<LabelGroup_Api, LabelGroup_Api>("UpdateLabelGroup", x, ct);

        public Task<ApiResult<EntityResult_Api<LabelGroup_Api>>> DeleteLabelGroupAsync(
            Guid id, CancellationToken ct = default)
            => PostEntityWriteAsync<EntityDeleteRequest_Api, LabelGroup_Api>(
                "DeleteLabelGroup", new EntityDeleteRequest_Api { Id = id }, ct);

        // ── Functions (read-only) ──
        public Task<ApiResult<PagedResult_Api<Function_Api>>> GetFunctionsAsync(
            EntityListRequest_Api request, CancellationToken ct = default)
            => PostEntityListAsync<Function_Api>("GetFunctions", request, ct);

        // ── Payments (tender types) ──
        public Task<ApiResult<EntityResult_Api<Payment_Api>>> CreatePaymentAsync(
            Payment_Api payment, CancellationToken ct = default)
            => PostEntityWriteAsync<Payment_Api, Payment_Api>("CreatePayment", payment, ct);

        public Task<ApiResult<EntityResult_Api<Payment_Api>>> UpdatePaymentAsync(
            Payment_Api payment, CancellationToken ct = default)
            => PostEntityWriteAsync<Payment_Api, Payment_Api>("UpdatePayment", payment, ct);

        public Task<ApiResult<EntityResult_Api<Payment_Api>>> DeletePaymentAsync(
            Guid id, CancellationToken ct = default)
            => PostEntityWriteAsync<EntityDeleteRequest_Api, Payment_Api>(
                "DeletePayment", new EntityDeleteRequest_Api { Id = id }, ct);

        /// <summary>
        /// Reorders tender types the same way as the other reorder calls, sending the caller's id
        /// list as given.
        /// </summary>
        public Task<ApiResult<EntityResult_Api<Payment_Api>>> ReorderPaymentsAsync(
            List<Guid> ids, CancellationToken ct = default)
            => PostEntityWriteAsync<EntityReorderRequest_Api, Payment_Api>(
                "ReorderPayments", new EntityReorderRequest_Api { ids = ids }, ct);

        // ── Cashups, clock-ins, login sessions, employees ──
        public Task<ApiResult<PagedResult_Api<Cashup_Api>>> GetCashupsAsync(
            EntityListRequest_Api request, CancellationToken ct = default)
            => PostEntityListAsync<Cashup_Api>("GetCashups", request, ct);

        /// <summary>
        /// VenueClock is applied to both date bounds before posting, and the results are written
        /// back into the caller's request. Reusing the same request object for a second call
        /// therefore passes already converted dates through VenueClock again. The request must not
        /// be null, since its properties are read directly.
        /// </summary>
        public Task<ApiResult<PagedResult_Api<Clockin_Api>>> GetClockinsAsync(
            ClockinListRequest_Api request, CancellationToken ct = default)
        {
            request.FromDate = VenueClock(request.FromDate);
            request.ToDate = VenueClock(request.ToDate);
            return PostFilteredListAsync<ClockinListRequest_Api, Clockin_Api>("GetClockins", request, ct);
        }

        /// <summary>
        /// Same date handling as GetClockinsAsync, with SessionListRequest_Api as the filter type.
        /// </summary>
        public Task<ApiResult<PagedResult_Api<Session_Api>>> GetLoginHistoryAsync(
            SessionListRequest_Api request, CancellationToken ct = default)
        {
            request.FromDate = VenueClock(request.FromDate);
            request.ToDate = VenueClock(request.ToDate);
            return PostFilteredListAsync<SessionListRequest_Api, Session_Api>("GetLoginHistory", request, ct);
        }

        public Task<ApiResult<PagedResult_Api<EmployeeLookup_Api>>> GetEmployeesAsync(
            EntityListRequest_Api request, CancellationToken ct = default)
            => PostEntityListAsync<EmployeeLookup_Api>("GetEmployees", request, ct);

        /// <summary>
        /// Paid receipts over a filterable date range. Dates go up with the VENUE
        /// clock convention.
        /// </summary>
        public Task<ApiResult<PagedResult_Api<Receipt_Api>>> GetReceiptsAsync(
            ReceiptListRequest_Api request, CancellationToken ct = default)
        {
            // Both bounds are rewritten on the caller's object before PostFilteredListAsync sees
            // them, as in the clock-in and session lists.
            request.FromDate = VenueClock(request.FromDate);
            request.ToDate = VenueClock(request.ToDate);
            return PostFilteredListAsync<ReceiptListRequest_Api, Receipt_Api>("GetReceipts", request, ct);
        }
        /// <summary>
        /// No VenueClock step runs here; the filter request goes out exactly as passed.
        /// </summary>
        public Task<ApiResult<PagedResult_Api<PendingOrder_Api>>> GetPendingOrdersAsync(
            PendingOrderListRequest_Api request, CancellationToken ct = default)
            => PostFilteredListAsync<PendingOrderListRequest_Api, PendingOrder_Api>("GetPendingOrders", request, ct);

        /// <summary>
        /// A single-order read through the write helper, carrying the id in EntityByIdRequest_Api
        /// rather than the delete wrapper.
        /// </summary>
        public Task<ApiResult<EntityResult_Api<PendingOrder_Api>>> GetPendingOrderAsync(
            Guid id, CancellationToken ct = default)
            => PostEntityWriteAsync<EntityByIdRequest_Api, PendingOrder_Api>(
                "GetPendingOrder", new EntityByIdRequest_Api { Id = id }, ct);

        /// <summary>
        /// Driver view of the same "GetPendingOrders" operation, differing from
        /// GetPendingOrdersAsync only in the flags set below.
        /// </summary>
        public Task<ApiResult<PagedResult_Api<PendingOrder_Api>>> GetDriverPendingOrdersAsync(
            PendingOrderListRequest_Api request, CancellationToken ct = default)
        {
            // A null request becomes a fresh default request, so callers may pass null here,
            // unlike GetPendingOrdersAsync.
            var r = request ?? new PendingOrderListRequest_Api();
            // Both flags are forced regardless of what the caller set. A non-null request is
            // changed in place, so the caller's object keeps AllOrders true and IncludeAvailable
            // false afterwards.
            r.AllOrders = true;
            r.IncludeAvailable = false;
            return PostFilteredListAsync<PendingOrderListRequest_Api, PendingOrder_Api>(
                "GetPendingOrders", r, ct);
        }

        /// <summary>
        /// The cancellation token comes before committed in the parameter list, so setting
        /// committed means passing a token positionally or naming the argument. committed maps to
        /// read_committed and defaults to false.
        /// </summary>
        public Task<ApiResult<OrderOpsResponse_Api>> GetOrderAsync(
            Guid id, CancellationToken ct = default, bool committed = false)
            => PostOrderOpsAsync<GetOrderRequest_Api, OrderOpsResponse_Api>(
                "GetOrder", new GetOrderRequest_Api { Id = id, read_committed = committed }, ct);
        /// <summary>
        /// Posts a null body typed as object, so no request payload goes to the helper for this
        /// operation.
        /// </summary>
        public Task<ApiResult<DriverSettleOptions_Api>> GetOrderSettleOptionsAsync(
            CancellationToken ct = default)
            => PostOrderOpsAsync<object, DriverSettleOptions_Api>(
                "GetOrderSettleOptions", null, ct);
        /// <summary>
        /// date is a plain string passed through untouched and is null when omitted; no VenueClock
        /// conversion applies to it.
        /// </summary>
        public Task<ApiResult<DriverDaySummaryResponse_Api>> GetDriverDaySummaryAsync(
            string date = null, CancellationToken ct = default)
            => PostOrderOpsAsync<DriverDaySummaryRequest_Api, DriverDaySummaryResponse_Api>(
                "GetDriverDaySummary", new DriverDaySummaryRequest_Api { Date = date }, ct);
    }
}
