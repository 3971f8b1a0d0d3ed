/*
 * Renders one MudBlazor alert chosen by the Kind of the Gate parameter, so a gated screen explains
 * in a single message why its feature can't be used. BuildRenderTree switches on that kind and
 * emits a fixed text for each case. Only the sign-in case adds a link button, whose target is
 * built from Back, and only the unreachable case adds a retry button that raises OnRetry. Every
 * alert is outlined and carries the support-gate class, and the alerts differ only in severity and
 * content. The component keeps no state of its own, so each render reflects the parameters as they
 * currently stand.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components.Support;

/// <summary>
/// One honest message for a gated screen, with at most a single action: a sign-in link
/// or a retry button.
/// </summary>
public class SupportGateAlert : ComponentBase
{
    /// <summary>Where a sign-in should return to.</summary>
    [Parameter] public string Back { get; set; } = "support";
    /// <summary>
    /// The gate whose Kind picks the message; when it is null the switch below matches no case and
    /// the component renders nothing.
    /// </summary>
    [Parameter] public JalsaLix.Waiter.Shared.Services.SupportGate? Gate { get; set; }

    /// <summary>Wired to a button only where a retry is genuinely possible.</summary>
    [Parameter] public EventCallback OnRetry { get; set; }

    /// <summary>
    /// Builds the alert for the current Gate by hand. Each frame uses a constant sequence number
    /// unique to its call site, which lets Blazor's diffing match frames across renders, so numbers
    /// must stay distinct and stable when branches are edited.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Gate?.Kind is null for a missing gate, and it matches no case, so nothing is emitted;
        // any kind without a case below likewise renders an empty fragment.
        switch (Gate?.Kind)
        {
            // Local mode gets an informational alert with text only and no action, because nothing
            // on this screen can change the situation.
            case Services.SupportGateKind.LocalMode:
                __builder.OpenComponent<MudBlazor.MudAlert>(0);
                // TypeCheck only enforces the parameter's type at compile time and passes the
                // value through unchanged.
                __builder.AddComponentParameter(1, "Severity", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Severity>(MudBlazor.Severity.Info));
                __builder.AddComponentParameter(2, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Variant>(MudBlazor.Variant.Outlined));
                __builder.AddComponentParameter(3, "Class", "support-gate");
                // The alert body is passed as a RenderFragment under ChildContent; the nested
                // builder writes into the alert's content rather than beside it.
                __builder.AddAttribute(4, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) =>
                {
                    __builder2.AddContent(5, "Get help works in the cloud app, not on the venue network - open help.example.");
                }));
                __builder.CloseComponent();
                break;
            // The sign-in case pairs the message with a button that navigates away instead of
            // invoking a callback.
            case Services.SupportGateKind.SignIn:
                __builder.OpenComponent<MudBlazor.MudAlert>(6);
                __builder.AddComponentParameter(7, "Severity", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Severity>(MudBlazor.Severity.Info));
                __builder.AddComponentParameter(8, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Variant>(MudBlazor.Variant.Outlined));
                __builder.AddComponentParameter(9, "Class", "support-gate");
                __builder.AddAttribute(10, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) =>
                {
                    // The flex row with wrap lets the growing span take the free width, and the
                    // button drops below the text when the row is too narrow.
                    __builder2.OpenElement(11, "div");
                    __builder2.AddAttribute(12, "class", "d-flex align-center flex-wrap");
                    __builder2.AddAttribute(13, "style", "gap:8px;");
                    __builder2.OpenElement(14, "span");
                    __builder2.AddAttribute(15, "class", "flex-grow-1");
                    __builder2.AddContent(16, "Sign in with your JalsaLix account to ask for help.");
                    __builder2.CloseElement();
                    // Keeps the whitespace between the span and the button so the spacing in the
                    // rendered markup matches the other rows.
                    __builder2.AddMarkupContent(17, "\r\n                ");
                    __builder2.OpenComponent<MudBlazor.MudButton>(18);
                    __builder2.AddComponentParameter(19, "Size", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Size>(MudBlazor.Size.Small));
                    __builder2.AddComponentParameter(20, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Variant>(MudBlazor.Variant.Filled));
                    __builder2.AddComponentParameter(21, "Color", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Color>(MudBlazor.Color.Primary));
                    // The link comes from SupportRequests.SignInPath applied to Back, so with the
                    // default Back of "support" the path is SignInPath("support"); callers set
                    // Back to change where sign-in returns to.
                    __builder2.AddComponentParameter(22, "Href", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string?>(Services.SupportRequests.SignInPath(Back)));
                    __builder2.AddAttribute(23, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder3) =>
                    {
                        __builder3.AddContent(24, "Sign in");
                    }));
                    __builder2.CloseComponent();
                    __builder2.CloseElement();
                }));
                __builder.CloseComponent();
                break;
            // Not-open uses Normal severity and text only. The second sentence is emitted as raw
            // markup, so it must stay free of characters that would be parsed as HTML.
            case Services.SupportGateKind.NotOpen:
                __builder.OpenComponent<MudBlazor.MudAlert>(25);
                __builder.AddComponentParameter(26, "Severity", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Severity>(MudBlazor.Severity.Normal));
                __builder.AddComponentParameter(27, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Variant>(MudBlazor.Variant.Outlined));
                __builder.AddComponentParameter(28, "Class", "support-gate");
                __builder.AddAttribute(29, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) =>
                {
                    __builder2.AddContent(30, "Get help isn't open yet.");
                    __builder2.AddMarkupContent(31, " For now, call or email JalsaLix support as usual.\r\n        ");
                }));
                __builder.CloseComponent();
                break;
            // Not-available shows a shorter Normal-severity notice without a fallback suggestion
            // or action.
            case Services.SupportGateKind.NotAvailable:
                __builder.OpenComponent<MudBlazor.MudAlert>(32);
                __builder.AddComponentParameter(33, "Severity", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Severity>(MudBlazor.Severity.Normal));
                __builder.AddComponentParameter(34, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Variant>(MudBlazor.Variant.Outlined));
                __builder.AddComponentParameter(35, "Class", "support-gate");
                __builder.AddAttribute(36, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) =>
                {
                    __builder2.AddContent(37, "Get help isn't available yet.");
                }));
                __builder.CloseComponent();
                break;
            // Unreachable is the only case that offers a retry, and it is raised to Warning to set
            // it apart from the informational gates.
            case Services.SupportGateKind.Unreachable:
                __builder.OpenComponent<MudBlazor.MudAlert>(38);
                __builder.AddComponentParameter(39, "Severity", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Severity>(MudBlazor.Severity.Warning));
                __builder.AddComponentParameter(40, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Variant>(MudBlazor.Variant.Outlined));
                __builder.AddComponentParameter(41, "Class", "support-gate");
                __builder.AddAttribute(42, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) =>
                {
                    __builder2.OpenElement(43, "div");
                    __builder2.AddAttribute(44, "class", "d-flex align-center flex-wrap");
                    __builder2.AddAttribute(45, "style", "gap:8px;");
                    __builder2.OpenElement(46, "span");
                    __builder2.AddAttribute(47, "class", "flex-grow-1");
                    // The text and the button share the same flex row layout as the sign-in case,
                    // so both actions line up the same way.
                    __builder2.AddContent(48, "Couldn't reach the Directory - check the connection and try again.");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(49, "\r\n                ");
                    __builder2.OpenComponent<MudBlazor.MudButton>(50);
                    __builder2.AddComponentParameter(51, "Size", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Size>(MudBlazor.Size.Small));
                    __builder2.AddComponentParameter(52, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Variant>(MudBlazor.Variant.Outlined));
                    // OnRetry is wrapped as a mouse-event callback with this component as
                    // receiver. The button is rendered even when the parent binds no OnRetry, in
                    // which case clicking it has no handler to run.
                    __builder2.AddComponentParameter(53, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnRetry)));
                    __builder2.AddAttribute(54, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder3) =>
                    {
                        // The button label is the only text inside the retry button; its outlined
                        // variant keeps it visually lighter than the filled sign-in button.
                        __builder3.AddContent(55, "Try again");
                    }));
                    __builder2.CloseComponent();
                    __builder2.CloseElement();
                }));
                __builder.CloseComponent();
                // After any case the builder has closed every element and component it opened,
                // keeping the render tree balanced.
                break;
        }
    }
}
