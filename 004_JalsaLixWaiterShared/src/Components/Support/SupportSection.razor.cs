/*
 * Renders a collapsible section whose header toggles the body on click, Enter or Space. It keeps
 * the open state per Name in browser localStorage, under KeyPrefix + Name, as "1" or "0".
 * OnInitializedAsync sets the first state from DefaultOpen, then from any saved value, then from
 * Attention. OnParametersSet reopens the section on each false-to-true change of Attention, which
 * it tracks in _attention. ToggleAsync flips the state and saves it, and the render reads _open
 * for the class, aria-expanded, the chevron and the hidden body.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components.Support;

/// <summary>
/// Collapsible section. The header holds an optional icon, the title, an
/// optional chip and a chevron (a MudIcon). The body sits below it.
///
/// <see cref="Attention"/> forces the section open whenever it turns on. The
/// open/shut state is remembered per section in localStorage.
/// </summary>
public class SupportSection : ComponentBase
{
    /// <summary>
    /// Stored keys are this prefix plus Name, so Name "tips" uses "support.section.tips"; two
    /// sections that share a Name also share one saved state.
    /// </summary>
    public const string KeyPrefix = "support.section.";

    /// <summary>
    /// Forms part of the storage key and is emitted as data-section; the empty default leaves the
    /// key as the bare prefix.
    /// </summary>
    [Parameter, EditorRequired] public string Name { get; set; } = "";
    [Parameter] public string Title { get; set; } = "";
    [Parameter] public string? Icon { get; set; }
    [Parameter] public Color IconColor { get; set; }
    [Parameter] public string? Chip { get; set; }

    /// <summary>First open state, used before any saved state exists.</summary>
    [Parameter] public bool DefaultOpen { get; set; } = true;

    /// <summary>Forces the section open on the first load and whenever this
    /// turns from false to true.</summary>
    [Parameter] public bool Attention { get; set; }

    [Parameter] public string? Class { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    [Inject] private IJSRuntime JS { get; set; } = null!;

    private bool _open;
    /// <summary>
    /// Holds the last Attention value seen, so OnParametersSet can react to a false-to-true change
    /// rather than reopening on every parameter update while Attention stays true.
    /// </summary>
    private bool _attention;
    /// <summary>
    /// Per-instance id that links the header's aria-controls to the body, built from the first
    /// eight hex characters of a new Guid, e.g. "support-section-3f9a1c0b".
    /// </summary>
    private readonly string _bodyId = "support-section-" + Guid.NewGuid().ToString("N")[..8];

    /// <summary>Whether the section is currently open.</summary>
    public bool Open => _open;

    /// <summary>
    /// The order sets priority: DefaultOpen, then any saved value, then Attention, so Attention
    /// overrides a saved closed state.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _open = DefaultOpen;
        try
        {
            var saved = await JS.InvokeAsync<string?>("localStorage.getItem", KeyPrefix + Name);
            // Any other value, including null when nothing is saved, leaves DefaultOpen in place.
            if (saved is "1" or "0") _open = saved == "1";
        }
        catch
        {
            // No localStorage - the default stands.
        }
        if (Attention) _open = true;
        // OnParametersSet runs after this method on the first load, so seeding _attention here
        // makes it see no change.
        _attention = Attention;
    }

    protected override void OnParametersSet()
    {
        // A fresh attention flag opens the section even if it was closed.
        if (Attention && !_attention) _open = true;
        // Stored even when false, so the next true counts as a fresh change; a parent that resends
        // true while Attention is already true does not reopen a section the user closed.
        _attention = Attention;
    }

    /// <summary>
    /// Flips before saving, so the render after the event shows the new state even when storage
    /// fails; only "1" or "0" is written, the two values OnInitializedAsync accepts.
    /// </summary>
    private async Task ToggleAsync()
    {
        _open = !_open;
        try { await JS.InvokeVoidAsync("localStorage.setItem", KeyPrefix + Name, _open ? "1" : "0"); }
        catch { /* storage unavailable - the state is just not remembered */ }
    }

    /// <summary>
    /// Keyboard path for the role=button header: Enter and Space (" ") toggle, and any other key
    /// does nothing.
    /// </summary>
    private Task KeyAsync(KeyboardEventArgs e)
        => e.Key is "Enter" or " " ? ToggleAsync() : Task.CompletedTask;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "section");
        // Class is appended after a space, so an open section with Class "wide" gets
        // "support-section support-section--open wide".
        __builder.AddAttribute(1, "class", "support-section " + (_open ? "support-section--open" : "support-section--closed") + " " + Class);
        __builder.AddAttribute(2, "data-section", Name);
        __builder.AddAttribute(3, "b-gfsudb2qw1");
        __builder.OpenElement(4, "div");
        __builder.AddAttribute(5, "class", "support-section__head");
        __builder.AddAttribute(6, "role", "button");
        __builder.AddAttribute(7, "tabindex", "0");
        __builder.AddAttribute(8, "aria-expanded", _open ? "true" : "false");
        __builder.AddAttribute(9, "aria-controls", _bodyId);
        __builder.AddAttribute(10, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new System.Func<System.Threading.Tasks.Task>(ToggleAsync)));
        __builder.AddAttribute(11, "onkeydown", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(this, new System.Func<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs, System.Threading.Tasks.Task>(KeyAsync)));
        __builder.AddAttribute(12, "b-gfsudb2qw1");
        if ((Icon) != null)
        {
            __builder.OpenComponent<global::MudBlazor.MudIcon>(13);
            __builder.AddComponentParameter(14, "Icon", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Icon));
            __builder.AddComponentParameter(15, "Size", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Size>(global::MudBlazor.Size.Small));
            __builder.AddComponentParameter(16, "Color", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Color>(IconColor));
            __builder.AddComponentParameter(17, "Class", "support-section__icon");
            __builder.CloseComponent();
        }
        __builder.OpenElement(18, "span");
        __builder.AddAttribute(19, "class", "support-section__title");
        __builder.AddAttribute(20, "b-gfsudb2qw1");
        __builder.AddContent(21, Title);
        __builder.CloseElement();
        if (!string.IsNullOrWhiteSpace(Chip))
        {
            __builder.OpenElement(22, "span");
            __builder.AddAttribute(23, "class", "support-section__chip");
            __builder.AddAttribute(24, "b-gfsudb2qw1");
            __builder.AddContent(25, Chip);
            __builder.CloseElement();
        }
        __builder.AddMarkupContent(26, "<span class=\"support-section__spacer\" b-gfsudb2qw1></span>\r\n        ");
        __builder.OpenComponent<global::MudBlazor.MudIcon>(27);
        // Picks one of two SVG paths by _open, so the chevron is redrawn on every toggle.
        __builder.AddComponentParameter(28, "Icon", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(_open
            ? "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 8l-6 6 1.41 1.41L12 10.83l4.59 4.58L18 14z\"/>"
            : "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M16.59 8.59L12 13.17 7.41 8.59 6 10l6 6 6-6z\"/>"));
        __builder.AddComponentParameter(29, "Size", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Size>(global::MudBlazor.Size.Small));
        __builder.AddComponentParameter(30, "Class", "support-section__chevron");
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(31, "\r\n    ");
        __builder.OpenElement(32, "div");
        __builder.AddAttribute(33, "id", _bodyId);
        __builder.AddAttribute(34, "class", "support-section__body");
        // Blazor emits a boolean attribute only when it is true, so the body is hidden only while
        // closed; ChildContent stays rendered in the DOM either way.
        __builder.AddAttribute(35, "hidden", !_open);
        __builder.AddAttribute(36, "b-gfsudb2qw1");
        __builder.AddContent(37, ChildContent);
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
