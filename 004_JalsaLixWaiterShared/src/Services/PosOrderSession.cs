using JalsaLix.ApiContracts;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// The order open on this device, as the POS service last sent it. Every answer that carries the
/// order (an op's envelope, a re-read) replaces it, so screens and the op runner compare against
/// the newest stamps.
/// </summary>
public sealed class PosOrderSession
{
    private readonly JalsaLixApi _api;
    private readonly List<Task> _work = new();

    public PosOrderSession(JalsaLixApi api) => _api = api;

    /// <summary>The open order's latest snapshot; null when no order is open.</summary>
    public OrderSnapshot_Api? Order { get; private set; }

    /// <summary>Takes the order an op answered with, when it carries one.</summary>
    public void ApplyEnvelope(OrderOpsResponse_Api response)
    {
        if (response.Order is not { } order) return;
        // An answer older than what is shown (a late reply to an earlier op) is not taken.
        if (Order is { } shown && shown.order_id == order.order_id && shown.stamp > order.stamp) return;
        Order = order;
    }

    /// <summary>Reads the order from the service and shows it; <paramref name="committed"/> asks
    /// for the order as last saved rather than as it is being edited.</summary>
    public Task<ApiResult<OrderOpsResponse_Api>> LoadAsync(Guid orderId, CancellationToken ct = default, bool committed = false)
        => Track(LoadCoreAsync(orderId, ct, committed));

    private async Task<ApiResult<OrderOpsResponse_Api>> LoadCoreAsync(Guid orderId, CancellationToken ct, bool committed)
    {
        var r = await _api.GetOrderAsync(orderId, ct, committed);
        if (r.Success && r.Value is { IsError: false } answer) ApplyEnvelope(answer);
        return r;
    }

    /// <summary>
    /// Waits for the order work still running (reads in flight) before the screen is left, but no
    /// longer than <paramref name="max"/>; whatever is still running then goes on by itself.
    /// </summary>
    public async Task WaitLeaveWorkAsync(TimeSpan max)
    {
        Task[] running;
        lock (_work) running = _work.ToArray();
        if (running.Length == 0) return;
        await Task.WhenAny(Task.WhenAll(running), Task.Delay(max));
    }

    private Task<T> Track<T>(Task<T> task)
    {
        lock (_work) _work.Add(task);
        // Removed however it ends, so a failed read is not waited for again.
        _ = task.ContinueWith(t => { lock (_work) _work.Remove(t); }, TaskScheduler.Default);
        return task;
    }
}
