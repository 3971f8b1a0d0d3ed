/*
 * Adds speech-to-text beside a text box through a JavaScript module. After the first render it
 * imports the module and asks whether recognition is supported, and only then draws a microphone
 * button. A tap calls OnStart, then starts the module with a .NET reference to this component and
 * the UI culture name. The module calls OnDictated for each phrase and OnDictationEnded when
 * listening stops, which is the only place _listening becomes false. Disposal stops the module and
 * releases it and the reference.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components.Support;

/// <summary>
/// The microphone beside a text box: speak and the words are typed in (the browser's own speech
/// recogniser). Nothing shows where the browser has none.
/// </summary>
public class DictateButton : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// The path of the script module, as served from this library's static content.
    /// </summary>
    public const string Module = "./_content/JalsaLix.Waiter.Shared/dictate.js";

    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;

    /// <summary>Each phrase heard, to add to the text.</summary>
    [Parameter] public EventCallback<string> OnText { get; set; }
    /// <summary>Dictation is about to start, so other use of the microphone can stop first.</summary>
    [Parameter] public EventCallback OnStart { get; set; }
    [Parameter] public bool Disabled { get; set; }

    private IJSObjectReference? _module;
    private DotNetObjectReference<DictateButton>? _self;
    private bool _supported;
    private bool _listening;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // JS interop runs once, after the first render.
        if (!firstRender) return;
        // A module that can't load counts as no recogniser.
        try
        {
            _module = await JS.InvokeAsync<IJSObjectReference>("import", Module);
            _supported = await _module.InvokeAsync<bool>("isSupported");
        }
        catch (JSException) { _supported = false; }
        // Redraws only when supported. Otherwise the component stays empty.
        if (_supported) StateHasChanged();
    }

    private async Task ToggleAsync()
    {
        if (_listening)
        {
            await StopAsync();
            return;
        }
        // A failed import leaves no module, so a tap does nothing.
        if (_module is null) return;
        await OnStart.InvokeAsync();
        // The reference is created once and reused for every later start.
        _self ??= DotNetObjectReference.Create(this);
        // The module gets the UI culture name, such as "en-US", as the recognition language. A
        // false reply leaves the button idle and shows a warning.
        _listening = await _module.InvokeAsync<bool>("start", _self, System.Globalization.CultureInfo.CurrentUICulture.Name);
        if (!_listening) Snackbar.Add("Dictation couldn't start.", Severity.Warning);
    }

    /// <summary>Stops listening, if it is.</summary>
    public async Task StopAsync()
    {
        // This only asks the module to stop. _listening stays true until the module calls
        // OnDictationEnded.
        if (!_listening || _module is null) return;
        try { await _module.InvokeVoidAsync("stop"); } catch (JSException) { }
    }

    [JSInvokable]
    public Task OnDictated(string text) => InvokeAsync(() => OnText.InvokeAsync(text));

    [JSInvokable]
    public Task OnDictationEnded(string? error) => InvokeAsync(() =>
    {
        _listening = false;
        // These two are the Web Speech API's permission error codes. Any other error ends
        // dictation without a message.
        if (error is "not-allowed" or "service-not-allowed")
            Snackbar.Add("The microphone isn't allowed for this app.", Severity.Warning);
        StateHasChanged();
    });

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!_supported) return;
        builder.OpenComponent<MudTooltip>(0);
        builder.AddComponentParameter(1, "Text", _listening ? "Stop dictation" : "Dictate");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(tip =>
        {
            tip.OpenComponent<MudIconButton>(3);
            tip.AddComponentParameter(4, "Icon", _listening ? Icons.Material.Filled.MicOff : Icons.Material.Filled.Mic);
            tip.AddComponentParameter(5, "Color", _listening ? Color.Error : Color.Default);
            // Disabled applies only while not listening, so a running session can always be
            // stopped.
            tip.AddComponentParameter(6, "Disabled", Disabled && !_listening);
            tip.AddComponentParameter(7, "aria-label", _listening ? "Stop dictation" : "Dictate");
            tip.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleAsync));
            tip.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Stops and releases the module. A disconnected circuit or a failing script is ignored, since
    /// there is nothing left to stop.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_module is not null)
        {
            try
            {
                await _module.InvokeVoidAsync("stop");
                await _module.DisposeAsync();
            }
            catch (JSDisconnectedException) { }
            catch (JSException) { }
        }
        _self?.Dispose();
    }
}
