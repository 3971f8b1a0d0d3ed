using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;

namespace JalsaLix.Waiter.Shared.Components.Pos;

/// <summary>
/// Wraps the POS area (the MainLayout body). Any unhandled exception in a POS screen is
/// caught here instead of the Blazor default "An unhandled error has occurred" + Reload banner, and
/// logged; the user gets a friendly screen with one-tap recovery (no data loss,
/// no error popup). Recovering re-renders the area; the screen reloads its own data on re-init.
/// Navigating away also clears the error, so the next screen loads fresh.
/// </summary>
public class PosErrorBoundary : ErrorBoundary, IDisposable
{
    // A dismissed dialog cancels its own in-flight request; the awaiting call may
    // surface that TaskCanceledException here when no screen's own try/catch handled the
    // cancellation. A cancelled task is never a crash, so benign cancellations just recover quietly;
    // if they ever run in a burst they are treated as a crash rather than looping forever.
    private string _ref = "";
    private int _quietRecovers;
    private DateTime _quietWindowUtc;

    protected override void OnInitialized()
    {
        base.OnInitialized();
        Nav.LocationChanged += OnLocationChanged;
    }

    protected override async Task OnErrorAsync(Exception exception)
    {
        // The reference is made before the cancellation check so the log line and the recovery
        // screen always show the same code; "N" gives 32 hex digits with no dashes, of which the
        // first 8 are kept.
        _ref = Guid.NewGuid().ToString("N")[..8];
        if (exception is OperationCanceledException)
        {
            // Starts a fresh one-minute window; on the first error the window time is still
            // DateTime.MinValue, so this branch always runs then.
            if (DateTime.UtcNow - _quietWindowUtc > TimeSpan.FromMinutes(1))
            {
                _quietWindowUtc = DateTime.UtcNow;
                _quietRecovers = 0;
            }
            // Up to 3 cancellations per window recover quietly; the 4th falls through and is
            // logged and shown as a crash, so a repeating cancellation cannot loop unseen.
            if (++_quietRecovers <= 3)
            {
                ClientLog.Info("screen: a cancelled task surfaced on " + Where() + " - recovered");
                // Recover is queued through the dispatcher rather than called here, so it runs
                // after the boundary has finished handling this error.
                _ = InvokeAsync(Recover);
                return;
            }
        }
        ClientLog.Error($"screen crashed on {Where()} (ref {_ref})", exception);
        await Task.CompletedTask;
    }

    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private Services.PosClientLog ClientLog { get; set; } = default!;

    private string Where()
    {
        // The query string is dropped so log lines carry only the route, which groups the same
        // screen together.
        var rel = Nav.ToBaseRelativePath(Nav.Uri);
        int q = rel.IndexOf('?');
        return q >= 0 ? rel[..q] : rel;
    }

    private void TryAgain() => Recover();

    private void BackToTables()
    {
        // Recover runs before navigating so the next screen renders as child content instead of
        // behind the error screen.
        Recover();
        Nav.NavigateTo("pos/restaurant", forceLoad: false);
    }

    private void OnLocationChanged(object? sender, LocationChangedEventArgs e)
    {
        // Only an active error is cleared, so ordinary navigation costs nothing; the handler goes
        // through InvokeAsync because LocationChanged is a plain event outside the render flow.
        if (CurrentException is not null) _ = InvokeAsync(Recover);
    }

    public void Dispose()
    {
        // Unsubscribing stops the NavigationManager from holding and calling a disposed boundary.
        Nav.LocationChanged -= OnLocationChanged;
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // With no error, only the child content is rendered, with no extra markup.
        if (CurrentException is null)
        {
            __builder.AddContent(0, ChildContent);
            return;
        }
        __builder.OpenElement(1, "div");
        __builder.AddAttribute(2, "class", "pos-crash");
        __builder.AddAttribute(3, "role", "alert");
        __builder.OpenElement(4, "div");
        __builder.AddAttribute(5, "class", "pos-crash-box");
        __builder.AddMarkupContent(6, "<div class=\"pos-crash-title\">Something went wrong on this screen</div>\r\n            ");
        __builder.OpenElement(7, "div");
        __builder.AddAttribute(8, "class", "pos-crash-text");
        __builder.AddMarkupContent(9, "\r\n                Nothing is lost - the order is kept on the POS. It has been logged for support (ref ");
        __builder.AddContent(10, _ref);
        __builder.AddMarkupContent(11, ").\r\n            ");
        __builder.CloseElement();
        __builder.AddMarkupContent(12, "\r\n            ");
        __builder.OpenElement(13, "div");
        __builder.AddAttribute(14, "class", "pos-crash-buttons");
        __builder.OpenElement(15, "button");
        __builder.AddAttribute(16, "type", "button");
        __builder.AddAttribute(17, "class", "tkey tkey--blue");
        __builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TryAgain));
        __builder.AddContent(19, "TRY AGAIN");
        __builder.CloseElement();
        __builder.AddMarkupContent(20, "\r\n                ");
        __builder.OpenElement(21, "button");
        __builder.AddAttribute(22, "type", "button");
        __builder.AddAttribute(23, "class", "tkey tkey--red");
        __builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BackToTables));
        __builder.AddContent(25, "BACK TO TABLES");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(26, "\r\n    ");
        // The fixed, full-inset overlay at a high z-index covers the whole POS area, so nothing
        // from the broken screen stays clickable.
        __builder.AddMarkupContent(27, "<style>\r\n        .pos-crash { position: fixed; inset: 0; z-index: 1300; display: flex; align-items: center; justify-content: center;\r\n            background: var(--mud-palette-background); }\r\n        .pos-crash-box { max-width: 520px; padding: 24px; text-align: center; }\r\n        .pos-crash-title { font-size: 1.4rem; font-weight: 700; margin-bottom: 12px; }\r\n        .pos-crash-text { margin-bottom: 20px; opacity: .85; }\r\n        .pos-crash-buttons { display: flex; gap: 12px; justify-content: center; }\r\n        .pos-crash-buttons .tkey { min-width: 160px; min-height: 56px; }\r\n    </style>");
    }
}
