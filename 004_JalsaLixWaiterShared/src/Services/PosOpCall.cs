using JalsaLix.ApiContracts;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// One queued POS operation. OrderId is the order it works on; Key
/// is the idempotency key every send of the work replays; Send is
/// the wire; Money, when set, marks a payment operation. Money is
/// unset unless given.
/// </summary>
public sealed record PosOpCall(
    Guid OrderId,
    string Op,
    string Key,
    Func<Guid, CancellationToken, Task<ApiResult<OrderOpsResponse_Api>>> Send)
{
    /// <summary>
    /// A nullable flag: null means not given, which callers must not read as a confirmed
    /// non-payment unless they treat null and false alike.
    /// </summary>
    public bool? Money { get; init; }
}
