using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace JalsaLix.Waiter.Shared.Components.Pos
{
    /// <summary>
    /// Invisible bridge between Blazor markup and the <c>jalsaLix.typeTarget</c> keyboard relay.
    /// Renders nothing itself — it just attaches the relay to the element located by
    /// <see cref="Selector"/> (a CSS selector, e.g. <c>"#txtSearch"</c>), so keystrokes relayed by
    /// the script side reach that element and are reported back through <see cref="OnEnter"/> and
    /// <see cref="OnReveal"/>.
    /// Usage: `&lt;PosTypeTarget Selector="#txtSearch" OnEnter="SearchAsync"
    /// OnReveal="SearchAsync" /&gt;`.
    /// </summary>
    public partial class PosTypeTarget : ComponentBase, IAsyncDisposable
    {
        [Inject] private IJSRuntime JS { get; set; } = default!;

        /// <summary>CSS selector locating the element that should receive relayed keystrokes.</summary>
        [Parameter, EditorRequired] public string Selector { get; set; }

        /// <summary>
        /// Fires when the relay reports a typed Enter, with the element's current text.
        /// </summary>
        [Parameter] public EventCallback<string> OnEnter { get; set; }

        /// <summary>
        /// Fires when the relay reports a scanner auto-reveal.
        /// </summary>
        [Parameter] public EventCallback OnReveal { get; set; }

        private DotNetObjectReference<PosTypeTarget>? _ref;
        private int _id;

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Attach runs once, after the first render, because script interop is not available
            // during prerendering; later renders keep the same handle.
            if (!firstRender) return;
            _ref = DotNetObjectReference.Create(this);
            try
            {
                // Only a JSException is caught here; a failed attach leaves _id at zero, so the
                // component stays inert and later set and edit calls simply find no relay.
                _id = await JS.InvokeAsync<int>("jalsaLix.typeTarget.attach", _ref, Selector);
            }
            catch (JSException) { }
        }

        /// <summary>Programmatic fill of the target element's text, optionally only when it is empty.</summary>
        public async Task SetAsync(string text, bool onlyIfEmpty = false)
        {
            try { await JS.InvokeAsync<bool>("jalsaLix.typeTarget.set", Selector, text ?? "", onlyIfEmpty); }
            catch (JSDisconnectedException) { }
            catch (JSException) { }
        }

        /// <summary>
        /// Program-driven edit, e.g. `await typing.EditAsync("clear")` / `EditAsync("append", ch)` /
        /// `EditAsync("backspace")`. Returns `null` (falls back to a caller's own logic) when the JS
        /// relay is unavailable.
        /// </summary>
        public async Task<string?> EditAsync(string op, string? text = null)
        {
            // The text is passed as an empty string rather than null, so the script always
            // receives a string.
            try { return await JS.InvokeAsync<string?>("jalsaLix.typeTarget.edit", Selector, op, text ?? ""); }
            catch (JSDisconnectedException) { return null; }
            catch (JSException) { return null; }
        }

        /// <summary>
        /// Called from script outside the renderer's context; InvokeAsync marshals the callback
        /// back onto it.
        /// </summary>
        [JSInvokable]
        public Task OnTypeEnter(string text) => InvokeAsync(() => OnEnter.InvokeAsync(text));

        [JSInvokable]
        public Task OnTypeReveal() => InvokeAsync(() => OnReveal.InvokeAsync());

        public async ValueTask DisposeAsync()
        {
            // A zero id means attach never returned, because first render has not run or the
            // script threw, so there is no relay handle to release and detach is skipped.
            if (_id != 0)
            {
                try { await JS.InvokeVoidAsync("jalsaLix.typeTarget.detach", _id); }
                catch (JSDisconnectedException) { }
                catch (JSException) { }
            }
            // Disposed after detach so the script side does not call back into a released
            // reference.
            _ref?.Dispose();
        }
    }
}
