using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components
{
    /// <summary>
    /// Shows the privacy policy page INSIDE the app, in a dialog that stays on top, so the policy can be
    /// read without leaving the screen that sent the user there.
    ///
    /// LOADS OR SAYS IT CAN'T — a JS watcher reports whether the embedded page loaded. If it reports a
    /// failure before the page has loaded, the surface changes to "can't be shown right now" with the
    /// policy's address still printed; a load arriving afterwards puts the page back.
    /// </summary>
    public class PrivacyPolicyDialog : ComponentBase, IAsyncDisposable
    {
        [Inject] private IJSRuntime JS { get; set; } = default!;

        [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;

        /// <summary>
        /// Where the embedded page stands. While waiting, the frame is laid out but hidden.
        /// </summary>
        internal enum FrameState { Waiting, Shown, Unavailable }

        internal const string LoadedWord = "jalsalix-privacy-loaded";

        /// <summary>
        /// How long the watcher waits for the embed's first signal, in milliseconds (10 seconds).
        /// </summary>
        internal const int WaitMs = 10000;

        private FrameState _state = FrameState.Waiting;
        private string? _src;

        private ElementReference _frame;
        private IJSObjectReference? _module;
        private IJSObjectReference? _watch;

        // Handed to the JS watcher; released in DropWatchAsync.
        private DotNetObjectReference<PrivacyPolicyDialog>? _selfRef;
        private bool _disposed;

        /// <summary>Shows the policy inside a close-on-escape dialog.</summary>
        public static Task ShowAsync(IDialogService dialogs) => dialogs.ShowAsync<PrivacyPolicyDialog>("Privacy policy", new DialogOptions
        {
            MaxWidth = MaxWidth.Medium, FullWidth = true, CloseOnEscapeKey = true,
        });

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (!firstRender) return;

            try
            {
                _module = await JS.InvokeAsync<IJSObjectReference>("import", "./_content/JalsaLix.Waiter.Shared/Components/PrivacyPolicyDialog.razor.js");
                _selfRef = DotNetObjectReference.Create(this);
                // The watcher receives a reference back to this component, the frame element, the
                // loaded word and the timeout. It reports through FrameLoaded and FrameFailed.
                _watch = await _module.InvokeAsync<IJSObjectReference>("watch", _selfRef, _frame, LoadedWord, WaitMs);
            }
            catch (JSDisconnectedException) { return; }
            catch (Exception)
            {
                // No JS to watch with; the iframe shows regardless.
                _state = FrameState.Shown;
            }

            // A close that won the race needs no src and nothing left to dispose.
            if (_disposed)
            {
                await DropWatchAsync();
                return;
            }

            // The src is set only after the watcher is attached, so it can't miss the frame's
            // first load.
            _src = PrivacyUrl;
            StateHasChanged();
        }

        private static string PrivacyUrl => "https://policy-portal.example/privacy";

        /// <summary>
        /// Waiting keeps the frame's full height but hides it, so it can load in place. Unavailable
        /// collapses it to zero height.
        /// </summary>
        private string FrameStyle => _state switch
        {
            FrameState.Waiting => "height:min(70vh, 900px); visibility:hidden;",
            FrameState.Shown => "height:min(70vh, 900px);",
            _ => "height:0; visibility:hidden;",
        };

        [JSInvokable]
        public Task FrameLoaded() => InvokeAsync(() =>
        {
            // This is unconditional, so a load that arrives after a failure brings the page back
            // from Unavailable.
            _state = FrameState.Shown;
            StateHasChanged();
        });

        /// <summary>
        /// Called by the watcher when the embed fails; marks the surface unavailable unless the page
        /// has already been shown.
        /// </summary>
        [JSInvokable]
        public Task FrameFailed() => InvokeAsync(() =>
        {
            // A failure only counts while Waiting. Once shown, the page is kept, and a repeated
            // failure leaves Unavailable as it is.
            if (_state != FrameState.Waiting) return;
            _state = FrameState.Unavailable;
            StateHasChanged();
        });

        public async ValueTask DisposeAsync()
        {
            _disposed = true;
            await DropWatchAsync();
        }

        private async Task DropWatchAsync()
        {
            // The fields are cleared before any await, so a second call from DisposeAsync or the
            // raced close finds nothing left to release.
            var watch = _watch;
            _watch = null;
            var module = _module;
            _module = null;

            try
            {
                if (watch != null)
                {
                    // The watcher's own dispose runs first, then its JS reference is released,
                    // then the module.
                    await watch.InvokeVoidAsync("dispose");
                    await watch.DisposeAsync();
                }
                if (module != null) await module.DisposeAsync();
            }
            catch (JSDisconnectedException) { }
            catch (Exception) { }

            // This runs outside the try, so the component reference is released even when the JS
            // calls throw.
            _selfRef?.Dispose();
        }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<MudBlazor.MudDialog>(0);
            __builder.AddComponentParameter(1, "Style", "width:calc(100% - 16px)");
            __builder.AddComponentParameter(2, "ContentStyle", "padding:0 8px");
            __builder.AddAttribute(3, "DialogContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                if (_state == PrivacyPolicyDialog.FrameState.Unavailable)
                {
                    __builder2.OpenComponent<MudBlazor.MudText>(4);
                    __builder2.AddComponentParameter(5, "Typo", MudBlazor.Typo.body2);
                    __builder2.AddComponentParameter(6, "Class", "privacy-unavailable my-4");
                    __builder2.AddAttribute(7, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                        // The address stays readable as text when the embed can't be shown.
                        __builder3.AddMarkupContent(8, "\r\n                The privacy policy can\'t be shown right now. Read it at policy-portal.example/privacy on any device.\r\n            ");
                    }
                    ));
                    __builder2.CloseComponent();
                }
                else if (_state == PrivacyPolicyDialog.FrameState.Waiting)
                {
                    __builder2.OpenComponent<MudBlazor.MudProgressLinear>(9);
                    __builder2.AddComponentParameter(10, "Indeterminate", true);
                    __builder2.AddComponentParameter(11, "Color", MudBlazor.Color.Primary);
                    __builder2.AddComponentParameter(12, "Class", "privacy-waiting mb-2");
                    __builder2.CloseComponent();
                }
                __builder2.OpenElement(13, "iframe");
                __builder2.AddAttribute(14, "class", "privacy-frame");
                __builder2.AddAttribute(15, "src", _src);
                __builder2.AddAttribute(16, "title", "JalsaLix privacy policy");
                // Scripts and the same origin are allowed; forms, popups and top navigation stay
                // blocked by the sandbox.
                __builder2.AddAttribute(17, "sandbox", "allow-scripts allow-same-origin");
                __builder2.AddAttribute(18, "referrerpolicy", "no-referrer");
                __builder2.AddAttribute(19, "style", ("display:block; width:100%; border:0; " + FrameStyle));
                __builder2.AddElementReferenceCapture(20, (__value) => { _frame = __value; });
                __builder2.CloseElement();
            }
            ));
            __builder.AddAttribute(21, "DialogActions", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenComponent<MudBlazor.MudButton>(22);
                __builder2.AddComponentParameter(23, "Class", "privacy-close");
                __builder2.AddComponentParameter(24, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () =>
                        {
                            MudDialog.Close();
                        }
                        ));
                __builder2.AddAttribute(25, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.AddContent(26, "Close");
                }
                ));
                __builder2.CloseComponent();
            }
            ));
            __builder.CloseComponent();
        }
    }
}
