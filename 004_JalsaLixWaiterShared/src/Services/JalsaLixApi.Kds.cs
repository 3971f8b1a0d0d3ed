using JalsaLix.ApiContracts;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// The kitchen display's calls: the station's board, bumping its items, and recalling tickets.
/// A cashregister_id of Guid.Empty names the kitchen screen the call comes from.
/// </summary>
public partial class JalsaLixApi
{
    /// <summary>The station's open tickets, its settings and gates, with the service's clock.</summary>
    public Task<ApiResult<KdsBoard_Api>> GetKdsBoardAsync(KdsTicketRequest_Api request, CancellationToken ct = default)
        => PostOrderOpsAsync<KdsTicketRequest_Api, KdsBoard_Api>("GetKdsBoard", request, ct);

    /// <summary>Moves a ticket's items on (cooking, prepared) or back; a ticket whose items are all prepared is bumped.</summary>
    public Task<ApiResult<KdsActionResponse_Api>> KdsSetItemsAsync(KdsSetItemsRequest_Api request, CancellationToken ct = default)
        => PostOrderOpsAsync<KdsSetItemsRequest_Api, KdsActionResponse_Api>("KdsSetItems", request, ct);

    /// <summary>Brings back the ticket this station bumped last.</summary>
    public Task<ApiResult<KdsActionResponse_Api>> KdsRecallLastAsync(KdsRecallLastRequest_Api request, CancellationToken ct = default)
        => PostOrderOpsAsync<KdsRecallLastRequest_Api, KdsActionResponse_Api>("KdsRecallLast", request, ct);

    /// <summary>The bumped tickets that can be recalled, newest first.</summary>
    public Task<ApiResult<KdsRecallList_Api>> GetKdsRecallListAsync(KdsTicketRequest_Api request, CancellationToken ct = default)
        => PostOrderOpsAsync<KdsTicketRequest_Api, KdsRecallList_Api>("GetKdsRecallList", request, ct);
}
