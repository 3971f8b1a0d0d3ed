/*
 * Attaches a JavaScript formatting module to the textarea inside the element matched by Into and,
 * when Buttons is set, draws a toolbar that calls into it. After the first render, the module is
 * imported and attach returns a listener id. Both are kept for CallAsync and for DisposeAsync,
 * which detaches the listener and releases the module. Each toolbar button goes through
 * FormatAsync, ColourAsync or ListAsync to CallAsync, which passes the textarea selector and the
 * button's argument to a named module function. Module failures are swallowed, leaving the
 * textarea usable without styling.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components.Support;

/// <summary>
/// Formatting toolbar for a textarea: bold, italic, underline, strikethrough,
/// a few text colours and a list. The styling is written into the text as
/// plain markers (<c>*words*</c>, <c>_words_</c>, <c>__words__</c>,
/// <c>~words~</c>, <c>{red}words{/red}</c>, a "-" before each list line);
/// <c>supportFormat.js</c> wraps the selection in them.
/// </summary>
public class SupportTextFormat : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Loaded by dynamic import after the first render; the _content/{library} form serves the
    /// script from this library's static assets.
    /// </summary>
    public const string Module = "./_content/JalsaLix.Waiter.Shared/supportFormat.js";

    /// <summary>
    /// Each entry yields one toolbar button: Name becomes the class suffix, the tooltip marker and
    /// the argument to colourBox, and Label becomes the tooltip and aria-label text.
    /// </summary>
    private static readonly (string Name, string Label)[] Colours =
    {
        ("red", "Red"),
        ("green", "Green"),
        ("blue", "Blue"),
    };

    /// <summary>CSS selector of the element that holds the textarea.</summary>
    [Parameter, EditorRequired] public string Into { get; set; } = "";

    /// <summary>Draw the toolbar. Off by default, so only the script is
    /// attached to the box.</summary>
    [Parameter] public bool Buttons { get; set; }

    /// <summary>Greys out the toolbar buttons and ignores formatting
    /// calls.</summary>
    [Parameter] public bool Disabled { get; set; }

    [Inject] private IJSRuntime JS { get; set; } = null!;

    /// <summary>
    /// Set only once attach has succeeded and the component is still alive, so non-null means
    /// CallAsync and DisposeAsync have a live module.
    /// </summary>
    private IJSObjectReference? _module;
    /// <summary>
    /// Id returned by attach, handed back to detach on disposal.
    /// </summary>
    private int? _listener;
    /// <summary>
    /// Set by DisposeAsync and checked after each await below, because disposal can happen while
    /// the import or attach call is still pending.
    /// </summary>
    private bool _disposed;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Interop runs here because the browser DOM exists after render, and only on the first
        // render, so the module is attached once.
        if (!firstRender) return;
        try
        {
            var module = await JS.InvokeAsync<IJSObjectReference>("import", Module);
            if (module is null) return;
            // If disposal happened during the import, DisposeAsync found _module null and returned
            // early, so the module is released here instead.
            if (_disposed) { await module.DisposeAsync(); return; }

            var listener = await module.InvokeAsync<int>("attach", Into);
            // Same race after attach: the listener is detached and the module released before
            // anything is stored, so neither outlives the component.
            if (_disposed)
            {
                await module.InvokeVoidAsync("detach", listener);
                await module.DisposeAsync();
                return;
            }
            _module = module;
            _listener = listener;
        }
        catch
        {
            // The plain textarea stays usable; styling is an aid, not a gate.
        }
    }

    /// <summary>
    /// kind is "bold", "italic", "underline" or "strike", supplied by the buttons below.
    /// </summary>
    private Task FormatAsync(string kind) => CallAsync("formatBox", kind);
    private Task ColourAsync(string name) => CallAsync("colourBox", name);
    private Task ListAsync() => CallAsync("listBox");

    private async Task CallAsync(string fn, params object[] args)
    {
        // Clicks made before attach finishes, or while Disabled, are dropped without a call.
        if (_module is null || Disabled) return;
        try
        {
            // The selector goes first: Into "#note" with ColourAsync("red") calls colourBox("#note
            // textarea", "red"); the spread keeps each arg a separate JS argument rather than one
            // nested array.
            object[] all = [Into + " textarea", .. args];
            await _module.InvokeAsync<bool>(fn, all);
        }
        catch { /* the box still holds its text */ }
    }

    public async ValueTask DisposeAsync()
    {
        // Set before any await, so an OnAfterRenderAsync still in progress sees it on its next
        // check.
        _disposed = true;
        if (_module is null) return;
        try
        {
            // Detach is a call on the module itself, so it must run before the module reference is
            // released.
            if (_listener is int id) await _module.InvokeVoidAsync("detach", id);
            await _module.DisposeAsync();
        }
        catch
        {
            // The circuit is already gone.
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // With Buttons off nothing is drawn, but OnAfterRenderAsync still runs, so the script is
        // attached to the box anyway.
        if (!Buttons) return;

        __builder.OpenElement(0, "span");
        __builder.AddAttribute(1, "class", "support-format");
        __builder.AddAttribute(2, "role", "toolbar");
        __builder.AddAttribute(3, "aria-label", "Formatting");
        // Cancelling the default mousedown keeps focus and selection in the textarea when a button
        // is pressed, so the module can still act on the selected text.
        __builder.AddEventPreventDefaultAttribute(4, "onmousedown", true);
        __builder.AddAttribute(5, "b-fy6dlq2ov6");

        __builder.OpenComponent<MudIconButton>(6);
        __builder.AddComponentParameter(7, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.6 10.79c.97-.67 1.65-1.77 1.65-2.79 0-2.26-1.75-4-4-4H7v14h7.04c2.09 0 3.71-1.7 3.71-3.79 0-1.52-.86-2.82-2.15-3.42zM10 6.5h3c.83 0 1.5.67 1.5 1.5s-.67 1.5-1.5 1.5h-3v-3zm3.5 9H10v-3h3.5c.83 0 1.5.67 1.5 1.5s-.67 1.5-1.5 1.5z\"/>");
        __builder.AddComponentParameter(8, "Size", Size.Small);
        __builder.AddComponentParameter(9, "Disabled", Disabled);
        __builder.AddComponentParameter(10, "Class", "support-format__bold");
        __builder.AddComponentParameter(11, "title", "Bold (Ctrl+B) - *words*");
        __builder.AddComponentParameter(12, "aria-label", "Bold");
        __builder.AddComponentParameter(13, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => FormatAsync("bold")));
        __builder.CloseComponent();
        __builder.AddMarkupContent(14, "\r\n        ");

        __builder.OpenComponent<MudIconButton>(15);
        __builder.AddComponentParameter(16, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M10 4v3h2.21l-3.42 8H6v3h8v-3h-2.21l3.42-8H18V4z\"/>");
        __builder.AddComponentParameter(17, "Size", Size.Small);
        __builder.AddComponentParameter(18, "Disabled", Disabled);
        __builder.AddComponentParameter(19, "Class", "support-format__italic");
        __builder.AddComponentParameter(20, "title", "Italic (Ctrl+I) - _words_");
        __builder.AddComponentParameter(21, "aria-label", "Italic");
        __builder.AddComponentParameter(22, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => FormatAsync("italic")));
        __builder.CloseComponent();
        __builder.AddMarkupContent(23, "\r\n        ");

        __builder.OpenComponent<MudIconButton>(24);
        __builder.AddComponentParameter(25, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 17c3.31 0 6-2.69 6-6V3h-2.5v8c0 1.93-1.57 3.5-3.5 3.5S8.5 12.93 8.5 11V3H6v8c0 3.31 2.69 6 6 6zm-7 2v2h14v-2H5z\"/>");
        __builder.AddComponentParameter(26, "Size", Size.Small);
        __builder.AddComponentParameter(27, "Disabled", Disabled);
        __builder.AddComponentParameter(28, "Class", "support-format__underline");
        __builder.AddComponentParameter(29, "title", "Underline (Ctrl+U) - __words__");
        __builder.AddComponentParameter(30, "aria-label", "Underline");
        __builder.AddComponentParameter(31, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => FormatAsync("underline")));
        __builder.CloseComponent();
        __builder.AddMarkupContent(32, "\r\n        ");

        __builder.OpenComponent<MudIconButton>(33);
        __builder.AddComponentParameter(34, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M10 19h4v-3h-4v3zM5 4v3h5v3h4V7h5V4H5zM3 14h18v-2H3v2z\"/>");
        __builder.AddComponentParameter(35, "Size", Size.Small);
        __builder.AddComponentParameter(36, "Disabled", Disabled);
        __builder.AddComponentParameter(37, "Class", "support-format__strike");
        __builder.AddComponentParameter(38, "title", "Strikethrough - ~words~");
        __builder.AddComponentParameter(39, "aria-label", "Strikethrough");
        __builder.AddComponentParameter(40, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => FormatAsync("strike")));
        __builder.CloseComponent();
        __builder.AddMarkupContent(41, "\r\n        <span class=\"support-format__gap\" aria-hidden=\"true\" b-fy6dlq2ov6></span>");

        // Every colour reuses sequence numbers 42 to 49, so the buttons are matched by position
        // across renders; each iteration's name is its own variable, so each lambda passes its own
        // colour.
        foreach (var (name, label) in Colours)
        {
            __builder.OpenComponent<MudIconButton>(42);
            __builder.AddComponentParameter(43, "Icon", "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M2,20h20v4H2V20z M5.49,17h2.42l1.27-3.58h5.65L16.09,17h2.42L13.25,3h-2.5L5.49,17z M9.91,11.39l2.03-5.79h0.12l2.03,5.79 H9.91z\"/></g>");
            __builder.AddComponentParameter(44, "Size", Size.Small);
            __builder.AddComponentParameter(45, "Disabled", Disabled);
            __builder.AddComponentParameter(46, "Class", "support-format__colour support-format__colour--" + name);
            // Doubled braces are literal braces, so for "red" the title reads "Red -
            // {red}words{/red}".
            __builder.AddComponentParameter(47, "title", $"{label} - {{{name}}}words{{/{name}}}");
            __builder.AddComponentParameter(48, "aria-label", label);
            __builder.AddComponentParameter(49, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ColourAsync(name)));
            __builder.CloseComponent();
        }

        __builder.AddMarkupContent(50, "<span class=\"support-format__gap\" aria-hidden=\"true\" b-fy6dlq2ov6></span>\r\n        ");
        __builder.OpenComponent<MudIconButton>(51);
        __builder.AddComponentParameter(52, "Icon", "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M4 10.5c-.83 0-1.5.67-1.5 1.5s.67 1.5 1.5 1.5 1.5-.67 1.5-1.5-.67-1.5-1.5-1.5zm0-6c-.83 0-1.5.67-1.5 1.5S3.17 7.5 4 7.5 5.5 6.83 5.5 6 4.83 4.5 4 4.5zm0 12c-.83 0-1.5.68-1.5 1.5s.68 1.5 1.5 1.5 1.5-.68 1.5-1.5-.67-1.5-1.5-1.5zM7 19h14v-2H7v2zm0-6h14v-2H7v2zm0-8v2h14V5H7z\"/>");
        __builder.AddComponentParameter(53, "Size", Size.Small);
        __builder.AddComponentParameter(54, "Disabled", Disabled);
        __builder.AddComponentParameter(55, "Class", "support-format__list");
        __builder.AddComponentParameter(56, "title", "List - a - before each line");
        __builder.AddComponentParameter(57, "aria-label", "List");
        // ListAsync takes no argument, so the method group is passed directly instead of a lambda.
        __builder.AddComponentParameter(58, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ListAsync));
        __builder.CloseComponent();
        __builder.CloseElement();
    }
}
