// Stand-in for the venue POS service (see Program.cs). Manager approval: PIN overrides, remote approval requests, station tasks.
using JalsaLix.ApiContracts;
using R = VenueService.Rights;

namespace VenueService;

/// <summary>What a step needs: a right (its Permissions row names the profile), or a profile of its own.</summary>
public sealed record Need(string Right, string What, Guid? Profile = null);

public enum Verdict { Allowed, NeedsApproval, WrongPin, NotAllowed, Pending, Denied }

/// <summary>The outcome of asking for a need: who approved it (null: the caller may do it alone).</summary>
public sealed record Approval(Verdict Verdict, VenueUser? By, string Message, AuthRequest? Request = null, int Level = 0)
{
    public bool Ok => Verdict == Verdict.Allowed;
}

/// <summary>
/// How a step above the caller's rights gets approved: a manager's PIN typed at the till, or a
/// remote approval request a manager answers from the Authorization screen. An approval request
/// approves exactly the subject it was made for, once.
/// </summary>
public static class ApprovalOps
{
    public static void Map(OpRegistry ops)
    {
        ops.Add("GetAuthRequests", GetAuthRequests);
        ops.Add("AnswerAuthRequest", AnswerAuthRequest, R.Authorize);
        ops.Add("CancelAuthRequest", CancelAuthRequest);
        ops.Add("GetAuthRequestStatus", c =>
        {
            var id = c.Body<GetAuthRequestStatusRequest_Api>().Id;
            var r = c.Store.AuthRequests.FirstOrDefault(x => x.Id == id);
            return Reply.Ok(new GetAuthRequestStatusResponse_Api { Request = r is null ? null! : c.Store.AuthRow(r) });
        });
        ops.Add("TillAuthorize", TillAuthorize);
    }

    public static Guid? ProfileFor(VenueStore store, Need need)
        => need.Profile ?? store.Permissions.FirstOrDefault(p => p.key == need.Right)?.secprofile_id;

    public static bool Holds(VenueStore store, VenueUser user, Need need)
        => need.Profile is { } p ? store.Rank(user.secprofile_id) <= store.Rank(p) : store.Granted(user, need.Right);

    /// <summary>
    /// Decides a need for the caller: their own rights, else the PIN given, else the remote
    /// request named by <paramref name="authRequestId"/>, else a new remote request when asked for.
    /// </summary>
    public static Approval Check(OpCall call, Need need, string? pin, bool remote = false, Guid? authRequestId = null,
        string subject = "", VenueOrder? order = null)
    {
        var store = call.Store;
        var level = store.LevelOf(ProfileFor(store, need));
        var me = store.UserOf(call.Caller!);
        if (me is not null && Holds(store, me, need)) return new Approval(Verdict.Allowed, null, "", Level: level);
        if (!string.IsNullOrWhiteSpace(pin))
        {
            var by = store.UserByPin(pin);
            if (by is null) return new Approval(Verdict.WrongPin, null, "Wrong PIN.", Level: level);
            return Holds(store, by, need)
                ? new Approval(Verdict.Allowed, by, "", Level: level)
                : new Approval(Verdict.NotAllowed, by, $"{by.user_name} may not {need.What}.", Level: level);
        }
        if (authRequestId is { } id)
        {
            var r = store.AuthRequests.FirstOrDefault(x => x.Id == id && x.Subject == subject);
            if (r is null) return new Approval(Verdict.Denied, null, "That approval request is not for this.", Level: level);
            var row = store.AuthRow(r);
            switch (row.Status)
            {
                case AuthRequestStatus_Api.Approved:
                    r.Status = AuthRequestStatus_Api.Consumed;
                    return new Approval(Verdict.Allowed, store.Users.FirstOrDefault(u => u.user_name == r.AnsweredBy), "", r, level);
                case AuthRequestStatus_Api.Pending:
                    return new Approval(Verdict.Pending, null, $"Waiting for a manager to approve: {need.What}.", r, level);
                case AuthRequestStatus_Api.Denied:
                    return new Approval(Verdict.Denied, null, $"{r.AnsweredBy} turned the request down.", r, level);
                default:
                    return new Approval(Verdict.Denied, null, $"The approval request is {row.StatusText.ToLowerInvariant()}: ask again.", r, level);
            }
        }
        if (remote)
        {
            var till = store.TillOf(call.Caller!);
            var r = new AuthRequest
            {
                Id = Guid.NewGuid(), Status = AuthRequestStatus_Api.Pending, Action = Capital(need.What), Right = need.Right,
                RightProfile = ProfileFor(store, need), Subject = subject, RequestedBy = call.Caller!.UserId,
                RequestedByName = call.Caller.UserName, Register = till is null ? null : VenueStore.TerminalTitle(till),
                OrderId = order?.Id, OrderCode = order?.Number, Detail = order is null ? null : $"{store.PlaceOf(order)}, {order.UserName}",
                Created = VenueStore.Now, Seconds = VenueStore.AuthRequestSeconds,
            };
            store.AuthRequests.Add(r);
            store.Log(call.Caller, "Remote approval asked", r.Action, r.Detail);
            return new Approval(Verdict.Pending, null, $"A manager has been asked to approve: {need.What}.", r, level);
        }
        return new Approval(Verdict.NeedsApproval, null, $"A manager must approve this: {need.What}.", Level: level);
    }

    /// <summary>
    /// The same decision for the calls that answer with PIN_REQUIRED, PIN_WRONG or FORBIDDEN (drawer,
    /// cash-up, stock and station calls): null when allowed, else the refusal code and message.
    /// </summary>
    public static (string Code, string Message)? CheckPin(OpCall call, Need need, string? pin, out VenueUser? by)
    {
        var a = Check(call, need, pin);
        by = a.By;
        return a.Verdict switch
        {
            Verdict.Allowed => null,
            Verdict.WrongPin => (CashupCodes.PinWrong, a.Message),
            Verdict.NotAllowed => (CashupCodes.Forbidden, a.Message),
            _ => (CashupCodes.PinRequired, $"A manager's PIN is needed to {need.What}."),
        };
    }

    private static string Capital(string s) => s.Length == 0 ? s : char.ToUpperInvariant(s[0]) + s[1..];

    /// <summary>Pending requests this caller may answer (oldest first), and the ones ended in the last hour (newest first).</summary>
    private static Reply GetAuthRequests(OpCall call)
    {
        var store = call.Store;
        var me = store.UserOf(call.Caller!);
        foreach (var r in store.AuthRequests.Where(r => r.Status == AuthRequestStatus_Api.Pending && r.ExpiresIn <= 0))
            r.Status = AuthRequestStatus_Api.Expired;
        var mine = store.AuthRequests.Where(r => me is not null && Holds(store, me, new Need(r.Right, r.Action, r.RightProfile))).ToList();
        return Reply.Ok(new GetAuthRequestsResponse_Api
        {
            Pending = mine.Where(r => r.Status == AuthRequestStatus_Api.Pending).OrderBy(r => r.Created).Select(store.AuthRow).ToList(),
            Recent = mine.Where(r => r.Status != AuthRequestStatus_Api.Pending && (long)(r.Answered ?? r.Created) > Wire.NowUnix - 3600)
                .OrderByDescending(r => r.Answered ?? r.Created).Select(store.AuthRow).ToList(),
        });
    }

    private static Reply AnswerAuthRequest(OpCall call)
    {
        var req = call.Body<AnswerAuthRequestRequest_Api>();
        var store = call.Store;
        var r = store.AuthRequests.FirstOrDefault(x => x.Id == req.Id);
        if (r is null) return Reply.Error(new AnswerAuthRequestResponse_Api(), "There is no such request.", 404);
        var me = store.UserOf(call.Caller!)!;
        if (!Holds(store, me, new Need(r.Right, r.Action, r.RightProfile)))
            return Reply.Error(new AnswerAuthRequestResponse_Api { Request = store.AuthRow(r) }, $"{me.user_name} may not approve this.", 403);
        if (store.AuthRow(r).Status != AuthRequestStatus_Api.Pending)
            return Reply.Ok(new AnswerAuthRequestResponse_Api { Answered = false, Request = store.AuthRow(r), Message = "This request was already dealt with." });
        r.Status = req.Approve ? AuthRequestStatus_Api.Approved : AuthRequestStatus_Api.Denied;
        r.AnsweredBy = me.user_name;
        r.Answered = VenueStore.Now;
        store.Log(call.Caller, req.Approve ? "Remote approval given" : "Remote approval refused", r.Action, r.RequestedByName);
        return Reply.Ok(new AnswerAuthRequestResponse_Api { Answered = true, Request = store.AuthRow(r) });
    }

    /// <summary>Withdraws a request still pending; only the one who asked, or someone who could answer it.</summary>
    private static Reply CancelAuthRequest(OpCall call)
    {
        var id = call.Body<CancelAuthRequestRequest_Api>().Id;
        var store = call.Store;
        var r = store.AuthRequests.FirstOrDefault(x => x.Id == id);
        if (r is null) return Reply.Error(new CancelAuthRequestResponse_Api(), "There is no such request.", 404);
        var me = store.UserOf(call.Caller!);
        if (r.RequestedBy != call.Caller!.UserId && (me is null || !Holds(store, me, new Need(r.Right, r.Action, r.RightProfile))))
            return Reply.Refuse(403, "Only the one who asked can withdraw this request.");
        if (store.AuthRow(r).Status != AuthRequestStatus_Api.Pending) return Reply.Ok(new CancelAuthRequestResponse_Api { Cancelled = false });
        r.Status = AuthRequestStatus_Api.Cancelled;
        return Reply.Ok(new CancelAuthRequestResponse_Api { Cancelled = true });
    }

    /// <summary>A station task of the till host (leaving the app, changing the board view) needs the authorise right.</summary>
    private static Reply TillAuthorize(OpCall call)
    {
        var req = call.Body<TillAuthorizeRequest_Api>();
        var what = req.action switch
        {
            TillAuthorizeActions.ExitApp => req.minimize ? "minimise the till" : "close the till",
            TillAuthorizeActions.ChangeBoardView => "change the order board view",
            _ => null,
        };
        if (what is null)
            return Reply.Error(new TillAuthorizeResponse_Api { code = TillAuthorizeResponse_Api.Forbidden }, $"There is no station task \"{req.action}\".", 403);
        if (CheckPin(call, new Need(R.Authorize, what), req.override_pin, out var by) is { } refused)
            return Reply.Error(new TillAuthorizeResponse_Api { code = refused.Code }, refused.Message, refused.Code == CashupCodes.Forbidden ? 403 : 401);
        call.Store.Log(call.Caller, "Station task", req.action, by?.user_name);
        return Reply.Ok(new TillAuthorizeResponse_Api { approved_by = by?.user_name ?? call.Caller!.UserName });
    }
}
