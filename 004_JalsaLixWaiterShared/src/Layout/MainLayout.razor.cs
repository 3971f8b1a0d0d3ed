using System.Globalization;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Components.Pos;
using Microsoft.AspNetCore.Components;
using JalsaLix.Waiter.Shared.Services;
using JalsaLix.Waiter.Shared.Theme;
using Microsoft.JSInterop;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Layout;

public partial class MainLayout : LayoutComponentBase, IDisposable
{
    [Inject] private PosOrderSession Orders { get; set; } = default!;
    [Inject] private PosClientLog ClientLog { get; set; } = default!;
    [Inject] private SiteSwitch Switch { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private PosLook Look { get; set; } = default!;
    [Inject] private ITabletShell Tablet { get; set; } = default!;
    [Inject] private ITillShell Till { get; set; } = default!;
    [Inject] private IDialogService DialogService { get; set; } = default!;
    [Inject] private PrintAreaService PrintAreas { get; set; } = default!;

    [Inject] private LocalHostMode Local { get; set; } = default!;          // the local server here?
    [Inject] private LanConnectionService Lan { get; set; } = default!;     // is the site reached over the LAN?
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private SiteStore SiteStore { get; set; } = default!;
    [Inject] private JalsaLixApi Api { get; set; } = default!;
    [Inject] private DirectorySitesService DirSites { get; set; } = default!;
    [Inject] private DirectorySession DirSession { get; set; } = default!;
    [Inject] private WaiterSession Session { get; set; } = default!;

    // Hooks the layout installed in OnInitialized, remembered so Dispose can
    // tell whether they are still OURS on Api before clearing them.
    private (Func<string, Task<PinPromptResult?>>? Pin,
             Func<Guid, int, Task<AuthRequestDto_Api?>>? RemoteWait,
             Func<Guid?>? Provider) _ownHooks;

    protected override void OnInitialized()
    {
        // Circuit-wide screen trail so every log note names the page the user was on.
        ClientLog.FollowPage(Nav);

        // A tablet onboards through the tablet screen; a phone through sign-in, sites and login.
        var tabletMode = TabletGate.OpensTablet(Tablet, DirSession);
        // The checks run in onboarding order: directory sign-in, then site choice, then operator
        // login; only the first missing step is sent to.
        if (!DirSession.IsSignedIn)
        {
            Nav.NavigateTo(tabletMode ? "tablet" : "signin",
                forceLoad: false, replace: false);
        }
        else if (!Api.IsSiteSelected)
        {
            Nav.NavigateTo(tabletMode ? "tablet" : "sites", forceLoad: false, replace: false);
        }
        else if (Session.Current is null)
        {
            Nav.NavigateTo(tabletMode ? "tablet" : "login", forceLoad: false, replace: false);
        }
        else if (Till.IsKitchenScreen)
        {
            // A till kitchen screen opens on the kitchen display.
            Nav.NavigateTo("kds", forceLoad: false, replace: true);
        }

        // Manager PIN prompt: a familiar till gets its own PIN pad, anything else the PosPinDialog.
        Api.ManagerPinPrompt = async message =>
        {
            IDialogReference dialog = Till.Familiar
                ? await PosDialogs.ShowTillPinPadAsync(DialogService, "Manager PIN", message, "AUTHORIZE", Session.RemoteAuthEnabled)
                : await DialogService.ShowAsync<PosPinDialog>("Manager PIN", new DialogParameters<PosPinDialog>
                {
                    { x => x.Title, "Manager PIN" },
                    { x => x.Message, message },
                    { x => x.ConfirmText, "Authorize" },
                    { x => x.ShowRemoteOption, Session.RemoteAuthEnabled }
                }, new DialogOptions { CloseOnEscapeKey = true, MaxWidth = MaxWidth.ExtraSmall, FullWidth = true });
            var result = await dialog.Result;
            // A cancelled dialog yields null even if it carried data, so escape never authorizes.
            object? data = result is { Canceled: false } ? result.Data : null;
            // A string is the typed PIN, RemoteRequested asks for remote approval, and anything
            // else is treated as no answer.
            return data switch
            {
                string pin => new PinPromptResult(pin, false),
                PosPinDialog.RemoteRequested => new PinPromptResult(null, RequestRemote: true),
                _ => null
            };
        };
        // The remote-authorization wait dialog. Returns the approved request, or null
        // when the dialog was closed or returned nothing.
        Api.RemoteAuthWait = async (authRequestId, expiresInSec) =>
        {
            // Escape and backdrop clicks are off so the wait can only end through the dialog
            // itself.
            IDialogReference dialog = await DialogService.ShowAsync<RemoteAuthWaitDialog>("Remote Authorization",
                new DialogParameters<RemoteAuthWaitDialog>
                {
                    { x => x.AuthRequestId, authRequestId },
                    { x => x.ExpiresInSec, expiresInSec }
                }, new DialogOptions { CloseOnEscapeKey = false, BackdropClick = false, MaxWidth = MaxWidth.ExtraSmall, FullWidth = true });
            var result = await dialog.Result;
            // Any result that is not an AuthRequestDto_Api, including a cancel, becomes null.
            return result is { Canceled: false } ? result.Data as AuthRequestDto_Api : null;
        };
        // Anything but a till stamps its effective printing area onto tracked writes;
        // a till leaves it null.
        Api.ActingCrIdProvider = () =>
            !Till.IsTill
            ? PrintAreas.EffectiveAreaId(Local.IsActive || Lan.IsLocal(SiteStore.GetSelectedId()))
            : null;
        // Captured after all three assignments so Dispose can compare against the exact delegate
        // instances this layout installed.
        _ownHooks = (Api.ManagerPinPrompt, Api.RemoteAuthWait, Api.ActingCrIdProvider);
        if (Till.IsTill)
            Till.DeviceActivity += OnTillDeviceActivity;
        // Re-render the layout when the look or the printing area changes.
        Look.Changed += OnLookChanged;
        PrintAreas.Changed += OnLookChanged;

        // Idle-timeout re-auth: leave the expired operator's page.
        Session.OperatorExpired += OnOperatorExpired;

        // Warnings from order operations are shown as snackbar lines.
        Api.OrderOpNotices += OnOrderOpNotices;
    }

    protected override void OnParametersSet()
    {
        // Set on every parameter pass so the look and log always read the current page through
        // this delegate.
        Look.OnPosScreen = OnPosScreen;
        ClientLog.OnPosScreen = OnPosScreen;
        ClientLog.SendPendingCrashNote();   // deliver a prior session's crash note, if any
    }

    // Outside a till, the look is resolved after the first render; the page body
    // stays hidden until it is known.
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs only once, after the first render, because watching needs JS interop; a till never
        // waits on the look, and a look already known needs no second watch.
        if (!firstRender || Till.IsTill || Look.Known)
            return;
        await Look.WatchAsync(JS);
        // The body is gated on Look.Known, so without this re-render it would stay hidden until
        // some other state change.
        StateHasChanged();
    }

    private void GoHome()
    {
        var site = SiteStore.GetSelected();
        Nav.NavigateTo(site is not null ? "mode?siteId=" + site.Id : "sites", forceLoad: false, replace: false);
    }

    private async Task OpenPrintArea()
    {
        // A till with its own window prints on its own printers; other tills ask the server where
        // they print, and only non-till devices may pick an area.
        if (Till.IsTill && Till.HasWindow)
        {
            Snackbar.Add("This till prints on its own printers.", Severity.Info);
            return;
        }
        if (Till.IsTill)
        {
            // A till's printing location comes from the server. Display-only.
            var status = await Api.GetPosPrintStatusAsync();
            var where = status.Value?.prints_at;
            // An empty or missing prints_at falls back to the own-printers message.
            Snackbar.Add(!string.IsNullOrEmpty(where)
                ? $"This till prints at {where} (set in Back Office > POS Terminals)."
                : "This till prints on its own printers.", Severity.Info);
            return;
        }
        var dialog = await DialogService.ShowAsync<PrintAreaPickerDialog>("Printing area",
            new DialogOptions { CloseOnEscapeKey = true, MaxWidth = MaxWidth.ExtraSmall, FullWidth = true });
        await dialog.Result;
        StateHasChanged();
    }

    // The toolbar connection chip: a till or tablet shows what it is paired with;
    // anything else opens the connection dialog.
    private async Task OpenConnection()
    {
        if (Till.IsTill)
        {
            Snackbar.Add($"This till is paired with {Till.ServiceBase}{(Till.ViaInternet ? " - over the internet now" : "")}.", Severity.Info);
            return;
        }
        if (Session.IsTablet)
        {
            Snackbar.Add($"This tablet is paired with {Tablet.ServiceBase ?? Api.EffectiveBaseUrl}{(Tablet.ViaInternet ? " - over the internet now" : "")}.", Severity.Info);
            return;
        }
        var dialog = await DialogService.ShowAsync<LanModeDialog>("Connection",
            new DialogOptions { CloseOnEscapeKey = true, MaxWidth = MaxWidth.ExtraSmall, FullWidth = true });
        await dialog.Result;
        StateHasChanged();
    }

    private async Task HandleSignOut()
    {
        // A till or a paired tablet returns to its own PIN sign-in, after waiting
        // up to 4 seconds for the work in flight.
        if (Till.IsTill || Session.IsTablet)
        {
            // Not awaited: the sign-out runs on its own, and the order session gets up to 4
            // seconds to finish work in flight.
            JalsaLix.Waiter.Shared.Services.TillSignOut.Run(Nav, Session,
                () => Orders.WaitLeaveWorkAsync(TimeSpan.FromSeconds(4)));
            return;
        }
        // Only a non-till, non-tablet device does a full account sign-out, forgetting the device
        // and rerunning LAN detection.
        await JalsaLix.Waiter.Shared.Services.AccountSignOut.RunAsync(
            Nav, Session, DirSession, DirSites, Switch,
            wasLocal: Local.IsActive, rerunLan: true, keepDevice: false);
    }

    /// <summary>
    /// Subscribed only on a till, matching the conditional unsubscribe in Dispose.
    /// </summary>
    private void OnTillDeviceActivity(string message, bool ok) =>
        // Device events may fire off the render context — hop onto the circuit's context.
        _ = InvokeAsync(() => Snackbar.Add(message, ok ? Severity.Normal : Severity.Error));

    /// <summary>
    /// The discard is deliberate: change events may come from any thread, and InvokeAsync marshals
    /// the re-render onto the circuit.
    /// </summary>
    private void OnLookChanged() => _ = InvokeAsync(StateHasChanged);

    // The signed-in operator's idle timer expired. If the current page is one the rule
    // applies to, a notice is shown once the app is in front and the page is left for
    // the target the rule gives.
    private void OnOperatorExpired() =>
        _ = InvokeAsync(async () =>
        {
            // Yield first so the expiry handler's caller finishes before the current URI is read
            // and navigation starts.
            await Task.Yield();
            var path = Nav.ToBaseRelativePath(Nav.Uri);
            if (!PosSignInRanOut.Applies(path))
                return;
            // The notice waits until the app is in front, but the page is left right away, so a
            // backgrounded device never shows the expired operator's page when it returns.
            AppForeground.WhenInFront(() => _ = InvokeAsync(() =>
                Snackbar.Add("Your sign-in ran out — sign in again.", Severity.Info)));
            var target = PosSignInRanOut.LeaveTo(path);
            if (target is not null)
                Nav.NavigateTo(target, forceLoad: false, replace: false);
        });

    // Show each order-operation notice as its own warning snackbar line, on the UI context.
    private void OnOrderOpNotices(IReadOnlyList<string> notices) => _ = InvokeAsync(() =>
    {
        foreach (var notice in notices)
            Snackbar.Add(notice, Severity.Warning);
    });

    public void Dispose()
    {
        // Must mirror the subscription condition in OnInitialized.
        if (Till.IsTill)
            Till.DeviceActivity -= OnTillDeviceActivity;
        Look.Changed -= OnLookChanged;
        PrintAreas.Changed -= OnLookChanged;
        Session.OperatorExpired -= OnOperatorExpired;
        Api.OrderOpNotices -= OnOrderOpNotices;
        // Only-if-mine: clear just the hooks THIS layout installed.
        if (Api.ManagerPinPrompt == _ownHooks.Pin)
            Api.ManagerPinPrompt = null;
        if (Api.RemoteAuthWait == _ownHooks.RemoteWait)
            Api.RemoteAuthWait = null;
        if (Api.ActingCrIdProvider == _ownHooks.Provider)
            Api.ActingCrIdProvider = null;
    }

    // A POS screen is any /pos/ page.
    private bool OnPosScreen =>
        Nav.ToBaseRelativePath(Nav.Uri).StartsWith("pos/", StringComparison.OrdinalIgnoreCase);

    // The familiar till's styling root; null for every other device.
    private string? RootClass => Till.Familiar
        ? !OnPosScreen ? "till-familiar"
        : $"till-familiar till-pos {(Look.Dark ? "till-dark" : "till-light")}"
        : null;

    private string? RootStyle => PxPerMmStyle(Till.Familiar, Till.CssPxPerMm);

    // The --px-per-mm root-style line, formatted with the invariant culture;
    // null unless the till is familiar and the value is positive.
    internal static string? PxPerMmStyle(bool familiar, double? pxPerMm) =>
        familiar && pxPerMm is > 0
            ? string.Create(CultureInfo.InvariantCulture, $"--px-per-mm:{pxPerMm:0.####}")
            : null;
}
