using System.Diagnostics;
using JalsaLix.ApiContracts;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Runs one POS operation end-to-end for a screen. It handles the send budget, the stable OpId, and
/// the reconcile when there is no usable answer. It also keeps the busy status and writes the client
/// log. The screen supplies only the call: the send, and the order and key it belongs to.
/// </summary>
public sealed class PosOpRunner
{
    /// <summary>The plain status line while waiting for the POS.</summary>
    public const string WaitingText = "Waiting for the POS…";

    public static readonly IReadOnlySet<string> ReplayProbeOps = new HashSet<string>
    {
        "AddPayment", "ChangePayments", "VoidPayment", "OpenOrder", "ReorderAsNewOrder",
        "MoveOrder", "TransferOrder", "TransferItems", "SplitCheck", "CancelOrder", "VoidOrder",
        "FinalizeOrder", "VoidItems", "ChangeItemQty", "AddFreeModifier", "RemoveFreeModifiers",
        "EditItemModifiers", "ReorderFromReceipt", "PrintGuestCheck", "AddItems", "AddLabels",
        "AddKitchenNote", "SetOrderState", "ClaimOrder", "PrintReceiptCopy", "ResendToKitchen",
        "ReorderItems", "SetOrderRefund"
    };

    public static readonly IReadOnlySet<string> MoneyOps = new HashSet<string>
    {
        "AddPayment", "EditPayment", "VoidPayment", "ChangePayments", "FinalizeOrder"
    };

    // Refusal codes after which the same OpId is kept for the next attempt.
    private static readonly HashSet<string> KeepOpIdCodes = new()
    {
        "RECEIPT_BUSY", "OPEN_INPUT_REQUIRED", "NOT_CLOCKED_IN", "ON_BREAK",
        "LOOP_UNSENT", "SNAPSCAN_UNAPPLIED", "ZAPPER_UNAPPLIED", "ZAPPER_NOT_REFUNDED"
    };

    private readonly JalsaLixApi _api;
    private readonly PosOrderSession _session;
    private readonly PosClientLog _log;

    private readonly Dictionary<string, Pending> _byKey = new();
    private Guid _orderId;

    internal static TimeSpan FirstSendCap = TimeSpan.FromSeconds(15);
    internal static TimeSpan RetrySendCap = TimeSpan.FromSeconds(8);
    internal static TimeSpan RetryDelay = TimeSpan.FromSeconds(10);
    internal static TimeSpan ReconcileCap = TimeSpan.FromSeconds(10);
    internal static int MaxRetries = 2;
    internal static long SlowMs = 3000;

    /// <summary>
    /// These settings are static and internal so the timing can be replaced from outside. They are
    /// shared by every instance.
    /// </summary>
    internal static Func<long> NowMs = () => Environment.TickCount64;
    public static readonly TimeSpan StaleBoardReplay = TimeSpan.FromMinutes(2);

    private readonly Dictionary<string, Pending> _board = new();
    private PosSendPolicy? _activePolicy;

    internal static TimeSpan SlowSendAfter = TimeSpan.FromSeconds(2);

    public PosOpRunner(JalsaLixApi api, PosOrderSession session, PosClientLog log)
    {
        _api = api;
        _session = session;
        _log = log;
    }

    /// <summary>What the caller is waiting on right now, or null when idle.</summary>
    public string? Status { get; private set; }

    /// <summary>True while a resend is being waited on, when the caller may offer to stop waiting.</summary>
    public bool CanStopWaiting { get; private set; }

    /// <summary>Raised when the status changes, so the caller can refresh its own overlay.</summary>
    public event Action? Changed;

    /// <summary>
    /// Stop waiting for the send under way. The POS may still have done the thing. Does nothing when
    /// nothing is under way.
    /// </summary>
    public void StopWaiting()
    {
        _activePolicy?.StopWaiting();
    }

    /// <summary>
    /// The OpId to use for this screen action on the given order. The same key gives the same id
    /// until it is forgotten or the order changes.
    /// </summary>
    public Guid OpIdFor(Guid orderId, string key)
    {
        SwitchOrder(orderId);
        return GetOrAdd(_byKey, key).OpId;
    }

    /// <summary>The OpId to use for a move-board action, kept per key and per operator.</summary>
    public Guid BoardOpIdFor(string key)
    {
        return GetOrAddBoard(key).OpId;
    }

    /// <summary>Stop remembering a move-board id (the screen is leaving).</summary>
    public void ForgetBoard(string key) => _board.Remove(key);

    // A remembered board id is only reused for the operator it was made for.
    private Pending GetOrAddBoard(string key)
    {
        var byUser = _api.OperatorUserId;
        if (_board.TryGetValue(key, out var existing))
        {
            // A board OpId left by another operator is never reused. A fresh id is made, even if
            // that entry's answer was unknown.
            if (existing.Operator != byUser)
            {
                _log.Info($"board {key}: OpId {existing.OpId:N} was another operator's{(existing.Unknown ? " (its answer unknown)" : "")} - a new one for this operator");
                _board.Remove(key);
            }
        }

        var entry = GetOrAdd(_board, key);
        // The operator is only recorded on a new entry, so the first operator to use a key owns
        // it.
        if (entry.Operator == null) entry.Operator = byUser;

        return entry;
    }

    /// <summary>Drop a remembered key (the screen is left or the identity is spent).</summary>
    public void Forget(Guid orderId, string key)
    {
        if (orderId == _orderId)
            _byKey.Remove(key);
    }

    /// <summary>Whether any recorded payment attempt for this order is still unresolved.</summary>
    public bool HasUnknownMoney(Guid orderId) =>
        orderId == _orderId && _byKey.Values.Any(e => e.Unknown && e.Money);

    private static Pending GetOrAdd(Dictionary<string, Pending> map, string key)
    {
        if (!map.TryGetValue(key, out var entry))
        {
            entry = new Pending { Key = key, OpId = Guid.NewGuid(), CreatedMs = NowMs() };
            map[key] = entry;
        }

        return entry;
    }

    private void SwitchOrder(Guid orderId)
    {
        // Moving to another order forgets every keyed id of the previous one. Unknown entries are
        // only logged, because their answers cannot be resolved any more.
        if (orderId == _orderId) return;

        foreach (var stale in _byKey.Values.Where(e => e.Unknown))
            _log.Warn($"op {stale.Op} {stale.OpId:N} order {_orderId:N}: left the order with its answer unknown{(stale.Money ? " (money)" : "")}");

        _byKey.Clear();
        _orderId = orderId;
    }

    /// <summary>
    /// Drops the unresolved attempts on this order once a later read of the same order shows that the
    /// order has changed since they were sent.
    /// </summary>
    private void ApplyStampRule(Guid orderId, OrderSnapshot_Api? snap)
    {
        // The rule only applies to a snapshot of the order now tracked. A snapshot of another
        // order, or one read after the runner switched orders, must not resolve these entries.
        if (snap is null || orderId != _orderId || snap.order_id != orderId) return;

        foreach (var p in _byKey.Values.Where(e => e.Unknown && HasMoved(e, snap)).ToList())
        {
            _byKey.Remove(p.Key);
            _log.Info($"op {p.Op} {p.OpId:N} order {orderId:N}: answer was lost, the order has moved since - resolved");
        }
    }

    private static bool HasMoved(Pending p, OrderSnapshot_Api snap)
    {
        // A money op compares the content stamp when both sides have one; otherwise the order stamp.
        if (p.Money && p.ContentBefore != 0 && snap.content_stamp != 0)
            return p.ContentBefore != snap.content_stamp;

        return p.StampBefore != snap.stamp;
    }

    /// <summary>
    /// An entry counts as pending only while the same object is still stored under its key. A
    /// reconcile that removed it, or a newer entry under that key, makes this false.
    /// </summary>
    private bool IsPending(Pending p) =>
        _byKey.TryGetValue(p.Key, out var now) && ReferenceEquals(p, now);

    /// <summary>
    /// Run one operation on an order. Before a money op, a payment whose answer is still unknown is
    /// checked first. When no usable answer comes back, the order is re-read to decide what happened.
    /// </summary>
    public async Task<PosOpResult> RunAsync(PosOpCall call, CancellationToken ct = default)
    {
        var orderId = call.OrderId;
        SwitchOrder(orderId);
        var money = call.Money ?? MoneyOps.Contains(call.Op);

        await _api.RenewOperatorIfDueAsync();

        // Nothing more is taken while an earlier payment's answer is unknown. The order is re-read
        // first, and the new payment is blocked when that fails or shows the order moved.
        if (money && HasUnknownMoney(orderId))
        {
            // This snapshot is taken before the reconcile so that entries the reconcile removes
            // can be detected afterwards.
            var unknown = _byKey.Values.Where(e => e.Unknown && e.Money).ToList();
            var check = await ReconcileAsync(orderId, ct, false);

            if (check is null)
            {
                _log.Warn($"op {call.Op} order {orderId:N}: blocked - an earlier payment's answer is still unknown and the POS can't be reached");
                return new PosOpResult(
                    PosOpOutcome.Unreachable,
                    null,
                    null,
                    null,
                    new PosOpNotice.Notice("The POS service still can't be reached to check the last payment — nothing more is taken until it can. Check the connection and try again.", MudBlazor.Severity.Error, false),
                    Guid.Empty);
            }

            // Each unresolved payment is removed from the map by the reconcile once the order has
            // moved since it was sent. A missing entry therefore means the order changed, so this
            // op is not sent, and the operator has to check the order first.
            if (unknown.Any(e => !IsPending(e)))
            {
                return new PosOpResult(
                    PosOpOutcome.Moved,
                    check,
                    null,
                    null,
                    new PosOpNotice.Notice("The order changed while waiting for the POS — check it before you go on.", MudBlazor.Severity.Warning, false),
                    Guid.Empty);
            }
        }

        var p = call.Key != null
            ? GetOrAdd(_byKey, call.Key)
            : new Pending { Key = "#" + Guid.NewGuid().ToString("N"), OpId = Guid.NewGuid() };
        p.Op = call.Op;
        p.Money = money;
        var wasUnknown = p.Unknown;

        // A retry of an attempt whose answer is unknown keeps the stamps from its first send.
        // Those stamps are what the reconcile compares against, so taking new ones would hide a
        // change the first send made.
        if (!p.Unknown)
        {
            var onOrder = _session.Order?.order_id == orderId;
            p.StampBefore = onOrder ? _session.Order!.stamp : null;
            p.ContentBefore = onOrder ? _session.Order!.content_stamp : 0;
        }

        p.Unknown = false;

        var (result, policy, watchMs) = await SendAsync<OrderOpsResponse_Api>(
            call.Op, p.OpId, orderId, ReplayProbeOps.Contains(call.Op), c => call.Send(p.OpId, c), ct);

        if (result.Success && result.Value is { } response)
        {
            _session.ApplyEnvelope(response);
            ApplyStampRule(orderId, response.Order);

            // These refusals mean the POS did not act and is waiting on the operator. Keeping the
            // OpId lets the next tap be recognised as the same action. The entry is put back if a
            // reconcile removed it meanwhile.
            if (response.IsError && response.Code != null && KeepOpIdCodes.Contains(response.Code))
            {
                p.Unknown = false;
                if (call.Key != null && !IsPending(p))
                    _byKey[p.Key] = p;
            }
            else if (IsPending(p))
            {
                _byKey.Remove(p.Key);
            }

            if (!response.IsError)
            {
                var replayed = response.Results?.FirstOrDefault()?.Status == "REPLAYED";

                if (replayed || policy.Resent || watchMs > SlowMs)
                    _log.Info($"op {call.Op} {p.OpId:N} order {orderId:N} -> {(replayed ? "REPLAYED" : "OK")} in {watchMs} ms after {policy.Sends} send(s)");

                PosOpNotice.Notice? notice = null;
                if (replayed && wasUnknown && !policy.Resent)
                    notice = new PosOpNotice.Notice("That had already gone through — the screen shows it now.", MudBlazor.Severity.Info, false);

                return new PosOpResult(
                    replayed ? PosOpOutcome.Replayed : PosOpOutcome.Done,
                    response,
                    null,
                    null,
                    notice,
                    p.OpId);
            }

            _log.Info($"op {call.Op} {p.OpId:N} order {orderId:N} -> {response.Code} in {watchMs} ms after {policy.Sends} send(s)");

            // After a resend of a money op, this code likely means the first send already took the
            // payment. The result is reported as Moved rather than as a plain refusal.
            if (money && policy.Resent && response.Code == "RECEIPT_NOT_PENDING")
            {
                return new PosOpResult(
                    PosOpOutcome.Moved,
                    response,
                    null,
                    null,
                    new PosOpNotice.Notice("The order changed while waiting for the POS — check it before you go on.", MudBlazor.Severity.Warning, false),
                    p.OpId);
            }

            // A refusal with no order snapshot leaves the order state unknown, so it is marked
            // Unknown and re-read. RECEIPT_NOT_FOUND is left out because there is no order to
            // re-read.
            if (response.Order is null && orderId != Guid.Empty && response.Code != "RECEIPT_NOT_FOUND")
            {
                p.Unknown = true;
                if (call.Key != null)
                    _byKey[p.Key] = p;

                var reread = await ReconcileAsync(orderId, ct, false);
                // An unkeyed attempt is only held long enough for this reconcile to judge it. If
                // the re-read succeeded it is dropped, because no later tap could reuse its random
                // key.
                if (reread != null && call.Key == null)
                    _byKey.Remove(p.Key);
            }

            return new PosOpResult(
                PosOpOutcome.Refused,
                response,
                null,
                null,
                PosOpNotice.For(response, null, null, null),
                p.OpId);
        }

        // 499 is the status the send loop gives a cancel by the caller. It is kept apart from no
        // answer because no reconcile is run.
        if (result.HttpStatus == PosSendPolicy.CancelledStatus)
        {
            // The operator cancelled the wait: the POS may still have done the thing.
            p.Unknown = true;
            if (call.Key != null)
                _byKey[p.Key] = p;

            return new PosOpResult(PosOpOutcome.Cancelled, null, result.Error, result.HttpStatus, null, p.OpId);
        }

        if (!PosSendPolicy.IsUnknownOutcome(result.Success, result.HttpStatus))
        {
            _log.Warn($"op {call.Op} {p.OpId:N} order {orderId:N} -> HTTP {result.HttpStatus}: {result.Error}");

            return new PosOpResult(
                PosOpOutcome.Failed,
                null,
                result.Error,
                result.HttpStatus,
                new PosOpNotice.Notice(ApiErrorText.Friendly(result.Error, null, result.HttpStatus), MudBlazor.Severity.Error, false),
                p.OpId);
        }

        // No usable answer: the order is re-read to see whether the op happened.
        p.Unknown = true;
        // The entry is stored even without a key, so that the reconcile below can find it and
        // remove it when the order has moved.
        _byKey[p.Key] = p;
        _log.Warn($"op {call.Op} {p.OpId:N} order {orderId:N} -> no answer ({(result.HttpStatus.HasValue ? result.HttpStatus.Value.ToString() : "-")}: {result.Error}) after {policy.Sends} send(s), {watchMs} ms - checking the order");

        var order = await ReconcileAsync(orderId, ct, false);
        if (order is null)
        {
            _log.Warn($"op {call.Op} {p.OpId:N} order {orderId:N}: the order could not be re-read - unreachable");

            return new PosOpResult(
                PosOpOutcome.Unreachable,
                null,
                result.Error,
                result.HttpStatus,
                new PosOpNotice.Notice(
                    money
                        ? "Can't reach the POS service — the payment may have gone through. It is checked before anything else is taken."
                        : "Can't reach the POS service — check the connection, then try again.",
                    MudBlazor.Severity.Error,
                    false),
                p.OpId);
        }

        // The reconcile dropped nothing, so the order's stamps still match those taken before the
        // send and the op did not land. A keyed entry stays with Unknown set, so the next tap
        // reuses the same OpId.
        if (IsPending(p))
        {
            if (call.Key == null)
                _byKey.Remove(p.Key);

            _log.Info($"op {call.Op} {p.OpId:N} order {orderId:N}: order unchanged - not sent");

            return new PosOpResult(
                PosOpOutcome.NotSent,
                order,
                result.Error,
                result.HttpStatus,
                new PosOpNotice.Notice("No answer from the POS — nothing changed on the order. Try again.", MudBlazor.Severity.Warning, true),
                p.OpId);
        }

        return new PosOpResult(
            PosOpOutcome.Moved,
            order,
            result.Error,
            result.HttpStatus,
            new PosOpNotice.Notice("The order changed while waiting for the POS — check it before you go on.", MudBlazor.Severity.Warning, false),
            p.OpId);
    }

    /// <summary>
    /// Re-read the order from the POS within the reconcile budget. Returns null when it cannot be read.
    /// </summary>
    public async Task<OrderOpsResponse_Api?> ReconcileAsync(Guid orderId, CancellationToken ct = default, bool quiet = false)
    {
        // A quiet reconcile still shows its status while a payment is unresolved, so the operator
        // sees why the screen waits.
        if (!quiet || HasUnknownMoney(orderId))
            SetStatus("Checking the order with the POS…", false);

        try
        {
            using var cap = CancellationTokenSource.CreateLinkedTokenSource(ct);
            // The re-read gets its own cap, on top of any cancel by the caller.
            cap.CancelAfter(ReconcileCap);

            var loaded = await _session.LoadAsync(orderId, cap.Token, true);
            if (loaded.Success && loaded.Value is { Order: { } snap } response)
            {
                ApplyStampRule(orderId, snap);
                return response;
            }

            return null;
        }
        catch
        {
            return null;
        }
        finally
        {
            SetStatus(null, false);
        }
    }

    /// <summary>Run an operation that creates an order, keyed on the move board.</summary>
    public async Task<PosOpResult> RunCreateAsync(
        string op,
        string key,
        Func<Guid, CancellationToken, Task<ApiResult<OrderOpsResponse_Api>>> send,
        CancellationToken ct = default,
        string? unknownText = null)
    {
        await _api.RenewOperatorIfDueAsync();

        var p = GetOrAddBoard(key);
        p.Op = op;
        var wasUnknown = p.Unknown;
        p.Unknown = false;

        var (result, policy, watchMs) = await SendAsync<OrderOpsResponse_Api>(
            op, p.OpId, Guid.Empty, ReplayProbeOps.Contains(op), c => send(p.OpId, c), ct);

        if (result.Success && result.Value is { } response)
        {
            // The entry stays on the board, so the retry reuses the OpId. Any other answer spends
            // the id.
            if (response.IsError && response.Code != null && KeepOpIdCodes.Contains(response.Code))
                p.Unknown = false;
            else
                _board.Remove(key);

            var replayed = !response.IsError && response.Results?.FirstOrDefault()?.Status == "REPLAYED";
            // The age is clamped at 0 so a clock value below CreatedMs never gives a negative
            // span.
            var age = TimeSpan.FromMilliseconds(Math.Max(0, NowMs() - p.CreatedMs));

            if (response.IsError || replayed || policy.Resent || watchMs > SlowMs)
                _log.Info($"op {op} {p.OpId:N} -> {(response.IsError ? response.Code : replayed ? "REPLAYED" : "OK")} in {watchMs} ms after {policy.Sends} send(s)"
                    + (replayed && age > StaleBoardReplay ? $" (a stale replay: the OpId was {age.TotalSeconds:0} s old)" : ""));

            PosOpNotice.Notice? notice;
            if (response.IsError)
                notice = PosOpNotice.For(response, null, null, null);
            else if (replayed && wasUnknown && !policy.Resent)
                notice = new PosOpNotice.Notice("That had already gone through — the screen shows it now.", MudBlazor.Severity.Info, false);
            else
                notice = null;

            return new PosOpResult(
                response.IsError ? PosOpOutcome.Refused : replayed ? PosOpOutcome.Replayed : PosOpOutcome.Done,
                response,
                null,
                null,
                notice,
                p.OpId) { EntryAge = age };
        }

        if (result.HttpStatus == PosSendPolicy.CancelledStatus)
        {
            // The operator cancelled the wait: the POS may still have done the thing.
            p.Unknown = true;
            return new PosOpResult(PosOpOutcome.Cancelled, null, result.Error, result.HttpStatus, null, p.OpId);
        }

        if (!PosSendPolicy.IsUnknownOutcome(result.Success, result.HttpStatus))
        {
            _log.Warn($"op {op} {p.OpId:N} -> HTTP {result.HttpStatus}: {result.Error}");

            return new PosOpResult(
                PosOpOutcome.Failed,
                null,
                result.Error,
                result.HttpStatus,
                new PosOpNotice.Notice(ApiErrorText.Friendly(result.Error, null, result.HttpStatus), MudBlazor.Severity.Error, false),
                p.OpId);
        }

        // No usable answer: the op may or may not have happened.
        p.Unknown = true;
        _log.Warn($"op {op} {p.OpId:N} -> no answer ({(result.HttpStatus.HasValue ? result.HttpStatus.Value.ToString() : "-")}: {result.Error}) after {policy.Sends} send(s), {watchMs} ms");

        return new PosOpResult(
            PosOpOutcome.NotSent,
            null,
            result.Error,
            result.HttpStatus,
            new PosOpNotice.Notice(unknownText ?? "No answer from the POS — tap again: it won't open the order twice.", MudBlazor.Severity.Warning, true),
            p.OpId);
    }

    /// <summary>Run a simpler POS operation, keyed on the move board, without the order reconcile.</summary>
    /// <param name="keepOpId">Whether a response keeps the OpId for the next attempt.</param>
    public async Task<PosPlainResult<T>> RunPlainAsync<T>(
        string op,
        string key,
        bool replaySafe,
        Func<Guid, CancellationToken, Task<ApiResult<T>>> send,
        Func<T, bool>? keepOpId = null,
        CancellationToken ct = default)
        where T : BaseApiResponse
    {
        await _api.RenewOperatorIfDueAsync();

        var p = GetOrAddBoard(key);
        p.Op = op;
        // Unlike the create run, wasUnknown is not tracked here, because a plain op has no
        // "already gone through" notice.
        p.Unknown = false;

        var (result, policy, watchMs) = await SendAsync<T>(
            op, p.OpId, Guid.Empty, replaySafe, ct => send(p.OpId, ct), ct);

        if (result.Success && result.Value is { } value)
        {
            if (keepOpId?.Invoke(value) is true)
                p.Unknown = false;
            else
                _board.Remove(key);

            if (value.IsError || policy.Resent || watchMs > SlowMs)
                _log.Info($"op {op} {p.OpId:N} -> {(value.IsError ? "refused" : "OK")} in {watchMs} ms after {policy.Sends} send(s)");

            return new PosPlainResult<T>(
                value.IsError ? PosOpOutcome.Refused : PosOpOutcome.Done,
                result,
                null,
                p.OpId) { EntryAge = TimeSpan.FromMilliseconds(Math.Max(0, NowMs() - p.CreatedMs)) };
        }

        if (result.HttpStatus == PosSendPolicy.CancelledStatus)
        {
            // The operator cancelled the wait: the POS may still have done the thing.
            p.Unknown = true;
            return new PosPlainResult<T>(PosOpOutcome.Cancelled, result, null, p.OpId);
        }

        if (!PosSendPolicy.IsUnknownOutcome(result.Success, result.HttpStatus))
        {
            _log.Warn($"op {op} {p.OpId:N} -> HTTP {result.HttpStatus}: {result.Error}");

            return new PosPlainResult<T>(
                PosOpOutcome.Failed,
                result,
                new PosOpNotice.Notice(ApiErrorText.Friendly(result.Error, null, result.HttpStatus), MudBlazor.Severity.Error, false),
                p.OpId);
        }

        // No usable answer: the op may or may not have happened.
        p.Unknown = true;
        _log.Warn($"op {op} {p.OpId:N} -> no answer ({(result.HttpStatus.HasValue ? result.HttpStatus.Value.ToString() : "-")}: {result.Error}) after {policy.Sends} send(s), {watchMs} ms");

        return new PosPlainResult<T>(
            PosOpOutcome.NotSent,
            result,
            new PosOpNotice.Notice(UnknownPlainText(replaySafe), MudBlazor.Severity.Warning, replaySafe),
            p.OpId);
    }

    /// <summary>The notice for a plain op whose answer was lost.</summary>
    private static string UnknownPlainText(bool replaySafe) =>
        replaySafe
            ? "No answer from the POS — tap Save again: it won't be booked twice."
            : "No answer from the POS — check the drawer report before you try again: it may have been booked.";

    /// <summary>
    /// The one send loop, shared by every run kind. It sends under the retry policy, keeps the status
    /// line up to date and times the call. A cancel by the caller comes back as HTTP 499.
    /// </summary>
    private async Task<(ApiResult<T> result, PosSendPolicy policy, long watchMs)> SendAsync<T>(
        string op,
        Guid opId,
        Guid orderId,
        bool replaySafe,
        Func<CancellationToken, Task<ApiResult<T>>> send,
        CancellationToken ct)
    {
        var policy = new PosSendPolicy
        {
            ReplaySafe = replaySafe,
            FirstSendCap = FirstSendCap,
            RetrySendCap = RetrySendCap,
            RetryDelay = RetryDelay,
            MaxRetries = MaxRetries,
            Waiting = (int n, TimeSpan wait) =>
                SetStatus($"No answer from the POS — trying again ({n} of {MaxRetries})…", true),
            SlowAfter = SlowSendAfter,
            Slow = on =>
            {
                if (on)
                {
                    // The slow text is only shown while a send is active and no other status, such
                    // as a retry countdown, is showing.
                    if (Status is null && _activePolicy is not null) SetStatus(WaitingText, false);
                }
                else if (Status == WaitingText) SetStatus(null, false);
            },
            Sent = (attempt, ok, status, sendMs) =>
            {
                if (!ok && PosSendPolicy.IsUnknownOutcome(ok, status))
                    _log.Warn($"op {op} {opId:N} order {orderId:N} send {attempt + 1}: no answer ({(status.HasValue ? status.Value.ToString() : "-")}) after {sendMs} ms");
            },
        };

        var watch = Stopwatch.StartNew();
        _activePolicy = policy;

        try
        {
            using var _ = _api.UseSendPolicy(policy);

            ApiResult<T> result;
            try
            {
                result = await send(ct);
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                result = ApiResult<T>.Fail("Cancelled.", PosSendPolicy.CancelledStatus);
            }
            catch (Exception ex)
            {
                _log.Error($"op {op} {opId:N}: the send threw", ex);
                // A thrown send becomes a failure with no HTTP status. Whether that counts as an
                // unknown outcome is decided by PosSendPolicy.
                result = ApiResult<T>.Fail(ex.Message);
            }

            return (result, policy, watch.ElapsedMilliseconds);
        }
        finally
        {
            // This is cleared in the finally block, so StopWaiting can never reach a finished
            // send.
            _activePolicy = null;
            SetStatus(null, false);
        }
    }

    private void SetStatus(string? status, bool canStop)
    {
        if (Status == status && CanStopWaiting == canStop) return;

        Status = status;
        CanStopWaiting = canStop;

        // Handlers run synchronously on every status change, so one that throws is swallowed here.
        try { Changed?.Invoke(); }
        catch { /* a screen's refresh must not take the POS call down with it */ }
    }

    private sealed class Pending
    {
        public required string Key;
        public required Guid OpId;
        public bool Money;
        public long? StampBefore;
        public long ContentBefore;
        public bool Unknown;
        public long CreatedMs;
        public Guid? Operator;
        public string Op = "";
    }
}
