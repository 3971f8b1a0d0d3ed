using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>The updates panel and the one-click install path. It shows the site's update status, lets the user
/// install the update on every PC or on one register's PC, and follows the run until its PCs report back.
///
/// <para>Embedding contract:
/// <list type="bullet">
/// <item><c>Changed</c> fires whenever the panel's state changes (load, install, follow tick, refresh).</item>
/// <item><c>PcsInstalled</c> fires when a followed run sees PCs install - the host's chance to
/// reload what that changed.</item>
/// <item>Everything else - GETTING the status, autoload, auto-refresh - is the panel's own.</item>
/// <item>The host may <c>@ref</c> the panel and call <see cref="RefreshAsync"/>.</item></list></para></summary>
public partial class InstallUpdatePanel : ComponentBase, IAsyncDisposable {
    private UpdateStatus_Api? _upd;
    private bool _updUnsupported;
    private bool _installing;
    private string? _runError;
    private InstallUpdatesResult_Api? _run;
    private long _runStartedUnix;
    private bool _serviceAway;
    private readonly CancellationTokenSource _cts = new CancellationTokenSource();
    private readonly CancellationToken _ct;
    private CancellationTokenSource? _followCts;
    private bool _hidden;
    private bool _missedTick;
    private bool _disposed;
    private DotNetObjectReference<InstallUpdatePanel>? _selfRef;
    private IJSObjectReference? _visibilityModule;
    private IJSObjectReference? _visibilityHandle;

    private const string UpdateIcon = "<path d=\"M0 .5h24v24H0z\" fill=\"none\"/><path d=\"M12 16.5l4-4h-3v-9h-2v9H8l4 4zm9-13h-6v1.99h6v14.03H3V5.49h6V3.5H3c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h18c1.1 0 2-.9 2-2v-14c0-1.1-.9-2-2-2z\"/>";

    [Inject] private WaiterSession Session { get; set; } = default!;
    [Inject] private IDialogService Dialog { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private JalsaLixApi Api { get; set; } = default!;

    /// <summary>Raised with the panel itself whenever its state changes.</summary>
    [Parameter] public EventCallback<InstallUpdatePanel> Changed { get; set; }
    /// <summary>Invoked once a follow sees fleet PCs install.</summary>
    [Parameter] public EventCallback PcsInstalled { get; set; }
    /// <summary>Caller context for the install dialog (the desktop add-in's Update-apply note).</summary>
    [Parameter] public Func<(string Text, Severity Severity)?>? InstallNote { get; set; }

    /// <summary>The loaded update status. Null until loaded; the host may read it.</summary>
    public UpdateStatus_Api? Status => _upd;

    /// <summary>True while an install request is running.</summary>
    public bool Installing => _installing;

    /// <summary>True once the server answered 403/404 before any status was loaded - a device that can see the
    /// panel but not drive it. Read-only - the panel owns the flag.</summary>
    public bool Unsupported => _updUnsupported;

    public InstallUpdatePanel() {
        // The token is copied once, because reading Token from a disposed source throws, and loads
        // may still read it after DisposeAsync.
        _ct = _cts.Token;
    }

    /// <summary>
    /// Both a bearer token and debug read rights are required. Without them the panel never loads,
    /// so it never renders.
    /// </summary>
    private bool CanAsk => !string.IsNullOrEmpty(Api.BearerToken) && Session.CanReadDebug;

    protected override async Task OnInitializedAsync() {
        if (!CanAsk) {
            return;
        }
        // The host is also told when the panel turns unsupported, so it can react even though
        // nothing loaded.
        if (await LoadUpdateStatusAsync() || _updUnsupported) {
            await NotifyAsync();
        }
    }

    /// <summary>Reloads the update status and tells the host when it loaded.</summary>
    public async Task RefreshAsync() {
        if (CanAsk && await LoadUpdateStatusAsync()) {
            await NotifyAsync();
        }
    }

    private async Task NotifyAsync() {
        await Changed.InvokeAsync(this);
        StateHasChanged();
    }

    /// <summary>The status strip: service PC + the three ways out - off (Update settings), quiet (Support > Maintenance), in progress.</summary>
    private string UpdateHeader {
        get {
            UpdateStatus_Api u = _upd!;
            // A null held version reads as "no update".
            string s = "JalsaLix update · Service runs " + u.service_version + " · holds " + (u.service_holds ?? "no update");
            if (!u.enabled) {
                s += " · Silent install is off (Update settings)";
            } else if (!u.checkins_enabled) {
                s += " · Desktop check-ins are off (Support > Maintenance)";
            }
            if (u.run_started_unix is { } started) {
                s += " · an update run is in progress (started" + (u.run_by == null ? "" : " by " + u.run_by) + " at " + VenueTime.Fmt(started, "HH:mm") + ")";
            }
            return s;
        }
    }

    /// <summary>Renders a terminal's update breadcrumb as text (version IN THE TEXT); null when there isn't one.</summary>
    public static string? StateText(TerminalUpdateState_Api? s) {
        if (s?.state == null) {
            return null;
        }
        // No timestamp gives no suffix, leaving just the state and version.
        string when = s.updated_unix is { } at ? " · " + VenueTime.Fmt(at, "d MMM HH:mm") : "";
        return s.state switch {
            "installed" => "installed " + s.version + (s.reboot_pending ? " (Windows restart pending)" : "") + when,
            "failed"    => "failed " + s.version + ": " + s.reason + when,
            _           => s.state + " " + s.version + "…" + when
        };
    }

    /// <summary>True for an outcome that DID ask its PCs (worth following).</summary>
    private static bool Asked(InstallUpdateLine_Api line) => line.result is "accepted" or "service-next";

    /// <summary>One run row's live line - the latest of its cohort's breadcrumbs from this run onward.</summary>
    private string ProgressText(InstallUpdateLine_Api line) =>
        LineStates(line).Where(s => s.state != null && s.updated_unix >= _runStartedUnix - 60)
            .OrderByDescending(s => s.updated_unix)
            .Select(s => s.updated_unix)
            .FirstOrDefault()
        is null
            ? "waiting for the PC…"
            : StateText(LineStates(line)
                .Where(s => s.state != null && s.updated_unix >= _runStartedUnix - 60)
                .OrderByDescending(s => s.updated_unix)
                .First())!;

    /// <summary>Row icon by the run's per-line result vocabulary.</summary>
    private static string LineIcon(string? result) => (result ?? "") switch {
        "accepted" or "service-next" => "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm-2 15-5-5 1.41-1.41L10 14.17l7.59-7.59L19 8l-9 9z\"/>",
        "up-to-date"                 => "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M9 16.2L4.8 12l-1.4 1.4L9 19 21 7l-1.4-1.4L9 16.2z\"/>",
        "skipped"                    => "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 5.9c1.16 0 2.1.94 2.1 2.1s-.94 2.1-2.1 2.1S9.9 9.16 9.9 8s.94-2.1 2.1-2.1m0 9c2.97 0 6.1 1.46 6.1 2.1v1.1H5.9V17c0-.64 3.13-2.1 6.1-2.1M12 4C9.79 4 8 5.79 8 8s1.79 4 4 4 4-1.79 4-4-1.79-4-4-4zm0 9c-2.67 0-8 1.34-8 4v3h16v-3c0-2.66-5.33-4-8-4z\"/>",
        "unavailable" or "failed"    => "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M11 15h2v2h-2zm0-8h2v6h-2zm.99-5C6.47 2 2 6.48 2 12s4.47 10 9.99 10C17.52 22 22 17.52 22 12S17.52 2 11.99 2zM12 20c-4.42 0-8-3.58-8-8s3.58-8 8-8 8 3.58 8 8-3.58 8-8 8z\"/>",
        _                            => "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M11 7h2v2h-2zm0 4h2v6h-2zm1-9C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm0 18c-4.41 0-8-3.59-8-8s3.59-8 8-8 8 3.59 8 8-3.59 8-8 8z\"/>"
    };

    private static Color LineColor(string? result) => (result ?? "") switch {
        "accepted" or "service-next" => Color.Success,
        "skipped"                    => Color.Warning,
        "unavailable" or "failed"    => Color.Error,
        _                            => Color.Default
    };

    /// <summary>Loads the update state; flips Unsupported on the 403/404 "your login can't read this" answers.</summary>
    private async Task<bool> LoadUpdateStatusAsync() {
        // Once unsupported, the panel never asks again. After disposal, every pending or
        // follow-tick load returns false.
        if (_updUnsupported || _disposed) {
            return false;
        }

        try {
            ApiResult<EntityResult_Api<UpdateStatus_Api>> upd = await Api.GetUpdateStatusAsync(_ct);
            if (upd.Success && upd.Value?.Item is { } value) {
                _upd = value;
                return true;
            }

            // A 403/404 marks the panel unsupported only before any status was loaded; later
            // refusals keep the last status on screen.
            if (_upd == null && upd.HttpStatus is 403 or 404) {
                _updUnsupported = true;
            }
        } catch (OperationCanceledException) {
            // leaving - nothing to tell anyone
        }
        return false;
    }

    /// <summary>
    /// Confirms in the install dialog, then fires the install; a 403 from the server reads as missing Support
    /// access. <paramref name="target"/> null = the whole fleet (the server's own default); set = that ONE register's PC.
    /// </summary>
    public async Task InstallAsync(Target? target) {
        if (_upd == null) {
            return;
        }

        // A fleet install always includes the service PC. A single register includes it only when
        // its host name matches, trimmed and case-insensitive, and only then does the dialog name
        // it.
        bool includesService = target == null || string.Equals(target.Hostname?.Trim(), _upd.service_pc, StringComparison.OrdinalIgnoreCase);
        string who = target == null
            ? "every PC of this site"
            : "the PC of " + target.Label + (string.IsNullOrWhiteSpace(target.Hostname) ? "" : " (" + target.Hostname + ")");
        DialogParameters<InstallUpdateDialog> dlg = new DialogParameters<InstallUpdateDialog> {
            { x => x.Version, _upd.target_version ?? "" },
            { x => x.Target, who },
            { x => x.ServicePc, includesService ? _upd.service_pc : null }
        };
        (string text, Severity sev)? note = InstallNote?.Invoke();
        if (note is { } n) {
            dlg.Add(x => x.Note, n.text);
            dlg.Add(x => x.NoteSeverity, n.sev);
        }

        DialogResult? result = await (await Dialog.ShowAsync<InstallUpdateDialog>("Install update " + _upd.target_version, dlg, new DialogOptions {
            CloseButton = true,
            MaxWidth = MaxWidth.Large,
            FullWidth = true
        })).Result;
        // Anything but a confirmed dialog whose data is a bool is treated as cancel. That bool
        // becomes the request's force flag.
        if (result is not { Canceled: false, Data: bool force }) {
            return;
        }

        // A NEW install replaces any run still being followed.
        _followCts?.Cancel();
        _installing = true;
        _runError = null;
        _run = null;
        _serviceAway = false;
        await NotifyAsync();
        ApiResult<EntityResult_Api<InstallUpdatesResult_Api>> res = await Api.InstallUpdatesAsync(new InstallUpdatesRequest_Api {
            cr_ids = target == null ? null : [target.CrId],
            force = force
        }, _ct);
        _installing = false;

        if (res.Success && res.Value?.Item is { } value) {
            _run = value;
            // Taken on this machine after the response arrives, so both the 15 min cap and the
            // breadcrumb windows are measured from here, not from when the server started.
            _runStartedUnix = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            StartFollowing();
        } else {
            _runError = res.HttpStatus == 403 ? "Install update needs Support access." : res.Error ?? "Install update could not run.";
        }
        await LoadUpdateStatusAsync();
        await NotifyAsync();
    }
    /// <summary>Component-local dismissal of a finished/failed run panel - no server state to clear.</summary>
    private void DismissRun() {
        // Stops following too, so a dismissed run does not reappear on the next tick.
        _followCts?.Cancel();
        _run = null;
        _runError = null;
        _serviceAway = false;
    }

    /// <summary>Start following a fresh run until it settles - then PcsInstalled lets the host reload what that changed.</summary>
    private void StartFollowing() {
        // Runs where no line asked its PCs have nothing to wait for, so no loop starts.
        if (_run?.lines is not { } lines || !lines.Any(Asked)) {
            return;
        }
        // Linked to the panel's token, so disposal also stops the loop.
        _followCts = CancellationTokenSource.CreateLinkedTokenSource(_ct);
        // Not awaited: the loop catches every exception itself, so nothing escapes unobserved.
        _ = FollowLoopAsync(_followCts.Token);
    }

    /// <summary>
    /// Background poll while a run is settling - detached task, so every write-back site hops the renderer loop.
    /// It stops once every asked line has settled on this run's version, or after the 15 min cap. Backgrounded
    /// tab: skip instead of queue; a tick missed while hidden is redone once, on return.
    /// </summary>
    private async Task FollowLoopAsync(CancellationToken ct) {
        try {
            using PeriodicTimer timer = new PeriodicTimer(FollowEvery);
            while (await timer.WaitForNextTickAsync(ct)) {
                // The cap is measured from the run start, not from when the loop began: 15 min at
                // 10 s ticks is at most 90 polls.
                if (DateTimeOffset.UtcNow.ToUnixTimeSeconds() - _runStartedUnix > (long)FollowFor.TotalSeconds) {
                    break;
                }
                // However many ticks pass while hidden, only one flag is set, so returning to the
                // tab costs a single tick.
                if (_hidden) {
                    _missedTick = true;
                    continue;
                }
                // The loop runs off the renderer, so every state write goes through InvokeAsync.
                await InvokeAsync(FollowTickAsync);
                if (RunSettled()) {
                    // One more tick so a PC that JUST landed its breadcrumb renders its terminal state.
                    await timer.WaitForNextTickAsync(ct);
                    await InvokeAsync(async () => {
                        await LoadUpdateStatusAsync();
                        await PcsInstalled.InvokeAsync();
                        await NotifyAsync();
                    });
                    break;
                }
            }
        }
        catch (OperationCanceledException) {
            // leaving the page or superseded run - nothing to tell anyone
        }
        catch {
            // a tick that can't reach the server is background noise, not news
        }
    }

    /// <summary>One follow tick: reload the status, then - only when a fleet PC just installed - the host's
    /// reload so cards reflect the new versions WITHOUT a manual page reload.</summary>
    private async Task FollowTickAsync() {
        HashSet<Guid> before = InstalledNow();
        bool ok = await LoadUpdateStatusAsync();
        // A failed load during a run that asked the service PC next shows the "service PC is
        // installing" note instead of an error. The note clears on the next successful load.
        _serviceAway = !ok && _run?.service_pc_next == true;
        // Only registers newly at the run's version trigger the host reload, so a tick that loads
        // but changes nothing stays quiet. The service PC is not in this set.
        if (ok && InstalledNow().Except(before).Any()) {
            await PcsInstalled.InvokeAsync();
        }
        await NotifyAsync();
    }

    /// <summary>Registers whose PC reports the run's version installed.</summary>
    private HashSet<Guid> InstalledNow() => (_upd?.terminals ?? [])
        .Where(s => s.state == "installed" && s.version == _run?.version)
        .Select(s => s.cr_id)
        .ToHashSet();

    /// <summary>A run line's PCs' states - its terminals, plus the service PC for the service line.</summary>
    private List<TerminalUpdateState_Api> LineStates(InstallUpdateLine_Api line) {
        List<TerminalUpdateState_Api> states = (_upd?.terminals ?? [])
            .Where(s => line.cr_ids?.Contains(s.cr_id) == true)
            .ToList();
        // The service line's own state comes from the service entry, not from the terminal list.
        if (line.service_pc && _upd?.service != null) {
            states.Add(_upd.service);
        }
        return states;
    }

    /// <summary>
    /// A run is settled when every asked line has a PC that breadcrumbed ITS version (installed or failed) since
    /// the run started.
    /// </summary>
    private bool RunSettled() {
        if (_run?.lines is not { } lines || _upd == null) {
            return false;
        }
        // Only lines that asked their PCs have to settle; skipped or up-to-date lines never block
        // the stop.
        foreach (InstallUpdateLine_Api line in lines.Where(Asked)) {
            // A breadcrumb counts from 60 s before the recorded start, because the start time is
            // taken only after the install call returns (up to about 40 s, as the panel says), and
            // a fast PC may already have reported by then. A run started at 1000 accepts
            // breadcrumbs stamped 940 or later. A line is settled by either outcome, but only for
            // this run's version.
            if (!LineStates(line).Any(s => s.version == _run.version && s.state is "installed" or "failed" && s.updated_unix >= _runStartedUnix - 60)) {
                return false;
            }
        }
        return true;
    }

    /// <summary>The one register an install targets - its id, label and PC host name.</summary>
    public sealed record Target(Guid CrId, string Label, string Hostname);

    // The follow loop's cadence and cap.
    private static readonly TimeSpan FollowEvery = TimeSpan.FromSeconds(10);
    private static readonly TimeSpan FollowFor = TimeSpan.FromMinutes(15);

    /// <summary>Called by the page-visibility script - a hidden tab pauses the follow loop; a tick missed meanwhile is redone on return.</summary>
    [JSInvokable]
    public async Task OnVisibilityChanged(bool hidden) {
        // Repeated identical reports are ignored, so a missed tick is not redone twice.
        if (_hidden == hidden) {
            return;
        }

        _hidden = hidden;
        if (!hidden && _missedTick) {
            _missedTick = false;
            await InvokeAsync(FollowTickAsync);
        }
    }

    // Page-visibility subscription - lazy: the C# instance ref and the handle stay local until the browser subscribes.
    protected override async Task OnAfterRenderAsync(bool firstRender) {
        // Subscribes once, and only for users who can load status; otherwise no follow loop can
        // ever run.
        if (!firstRender || !CanAsk) {
            return;
        }

        try {
            _selfRef = DotNetObjectReference.Create(this);
            IJSObjectReference module = await JS.InvokeAsync<IJSObjectReference>("import", "./_content/JalsaLix.Waiter.Shared/pageVisibility.js");
            IJSObjectReference handle = await module.InvokeAsync<IJSObjectReference>("subscribe", _selfRef, nameof(OnVisibilityChanged));
            // The panel was disposed while the imports were awaited, so the subscription is
            // released right away instead of being stored.
            if (_disposed) {
                try {
                    await handle.InvokeVoidAsync("dispose");
                }
                catch {
                    // nothing to release - the caller is already gone
                }
                await handle.DisposeAsync();
                await module.DisposeAsync();
                return;
            }
            _visibilityModule = module;
            _visibilityHandle = handle;
        }
        catch {
            // page visibility is a background nicety - the follow loop just keeps polling while hidden
        }
    }

    public async ValueTask DisposeAsync() {
        // Set first, so loads and the visibility subscription racing with disposal see it and
        // stand down.
        _disposed = true;
        try {
            _cts.Cancel();
        }
        catch {
            // disposed CTS - nothing left to cancel
        }
        // The follow source is linked to this one, so cancelling here ends the loop before the
        // source goes away.
        _cts.Dispose();
        try {
            if (_visibilityHandle != null) {
                await _visibilityHandle.InvokeVoidAsync("dispose");
            }
        }
        catch {
            // the scripts element or page is already gone
        }
        try {
            if (_visibilityHandle != null) {
                await _visibilityHandle.DisposeAsync();
            }
        }
        catch {
            // already released
        }
        try {
            if (_visibilityModule != null) {
                await _visibilityModule.DisposeAsync();
            }
        }
        catch {
            // already released
        }
        _selfRef?.Dispose();
    }
}
