/*
 * Shows a MudBlazor confirmation dialog before an update is installed, and hands the caller a
 * yes/no answer plus a Force choice. The caller passes the version, the target text, an optional
 * service PC name and an optional notice as parameters. Rendering builds the dialog body (notice,
 * summary sentence, bullet list of what will happen, Force checkbox) and two action buttons. The
 * checkbox writes the private `_force` flag, and the Install button closes the dialog with that
 * flag as its result.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

public class InstallUpdateDialog : ComponentBase
{
    /// <summary>
    /// Shown in bold in the summary sentence; the empty default keeps rendering from writing null
    /// when a caller leaves it unset.
    /// </summary>
    [Parameter, EditorRequired] public string Version { get; set; } = "";
    /// <summary>
    /// Inserted as plain text after "on", so the caller supplies the whole phrase naming what will
    /// be updated.
    /// </summary>
    [Parameter, EditorRequired] public string Target { get; set; } = "";
    /// <summary>
    /// Null or empty drops the fourth bullet; any other value is shown in bold inside that bullet.
    /// </summary>
    [Parameter] public string? ServicePc { get; set; }

    // Optional notice shown above the text; Info severity unless the caller sets another.
    [Parameter] public string? Note { get; set; }
    [Parameter] public Severity NoteSeverity { get; set; } = Severity.Info;

    /// <summary>
    /// Holds the checkbox state for this dialog instance. It starts false, so Install returns false
    /// unless the user ticks Force.
    /// </summary>
    private bool _force;

    /// <summary>
    /// The dialog instance MudBlazor cascades to content shown through its dialog service; both
    /// action buttons close or cancel through it.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    /// <summary>
    /// Each sequence number is a fixed constant so Blazor's diffing can match frames between
    /// renders. Conditional blocks keep their own numbers whether or not they render.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<MudDialog>(0);
        __builder.AddAttribute(1, "DialogContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder2 =>
        {
            // Null and empty are treated alike: the alert appears only for a non-empty note, using
            // the caller's severity.
            if (!string.IsNullOrEmpty(Note))
            {
                __builder2.OpenComponent<MudAlert>(2);
                __builder2.AddComponentParameter(3, "Severity", NoteSeverity);
                __builder2.AddComponentParameter(4, "Variant", Variant.Outlined);
                __builder2.AddComponentParameter(5, "Dense", true);
                __builder2.AddComponentParameter(6, "Class", "mb-2");
                __builder2.AddAttribute(7, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder3 =>
                {
                    __builder3.AddContent(8, Note);
                }));
                __builder2.CloseComponent();
            }
            // Builds "Install <Version> on <Target>." from several text frames with the version
            // bolded, so Version and Target are never parsed as markup.
            __builder2.OpenComponent<MudText>(9);
            __builder2.AddComponentParameter(10, "Typo", Typo.body2);
            __builder2.AddComponentParameter(11, "Class", "mb-2");
            __builder2.AddAttribute(12, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder3 =>
            {
                __builder3.AddContent(13, "Install JalsaLix ");
                __builder3.OpenElement(14, "b");
                __builder3.AddContent(15, Version);
                __builder3.CloseElement();
                __builder3.AddContent(16, " on ");
                __builder3.AddContent(17, Target);
                __builder3.AddContent(18, ".");
            }));
            __builder2.CloseComponent();
            // Whitespace-only markup between siblings; it affects only spacing in the rendered
            // HTML.
            __builder2.AddMarkupContent(19, "\r\n        ");
            __builder2.OpenElement(20, "ul");
            __builder2.AddAttribute(21, "style", "padding-left:18px; margin:0 0 8px 0;");
            __builder2.OpenElement(22, "li");
            __builder2.OpenComponent<MudText>(23);
            __builder2.AddComponentParameter(24, "Typo", Typo.body2);
            __builder2.AddAttribute(25, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder3 =>
            {
                // Static text with no caller input, so it can be emitted as markup.
                __builder3.AddMarkupContent(26, "JalsaLix closes for about 1–2 minutes on each PC while it installs, then starts again by itself.");
            }));
            __builder2.CloseComponent();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(27, "\r\n            ");
            __builder2.OpenElement(28, "li");
            __builder2.OpenComponent<MudText>(29);
            __builder2.AddComponentParameter(30, "Typo", Typo.body2);
            __builder2.AddAttribute(31, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder3 =>
            {
                __builder3.AddContent(32, "A PC where someone is signed in is skipped, unless you tick Force.");
            }));
            __builder2.CloseComponent();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(33, "\r\n            ");
            __builder2.OpenElement(34, "li");
            __builder2.OpenComponent<MudText>(35);
            __builder2.AddComponentParameter(36, "Typo", Typo.body2);
            __builder2.AddAttribute(37, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder3 =>
            {
                __builder3.AddContent(38, "PCs that are not checking in with the service right now are not asked.");
            }));
            __builder2.CloseComponent();
            __builder2.CloseElement();
            // The service PC bullet stays inside the still-open ul, so it renders as the last list
            // item when present.
            if (!string.IsNullOrEmpty(ServicePc))
            {
                __builder2.OpenElement(39, "li");
                __builder2.OpenComponent<MudText>(40);
                __builder2.AddComponentParameter(41, "Typo", Typo.body2);
                __builder2.AddAttribute(42, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder3 =>
                {
                    __builder3.AddContent(43, "The service PC (");
                    __builder3.OpenElement(44, "b");
                    __builder3.AddContent(45, ServicePc);
                    __builder3.CloseElement();
                    __builder3.AddContent(46, ") goes last. While it updates, this site can't be reached for about 2 minutes.");
                }));
                __builder2.CloseComponent();
                __builder2.CloseElement();
            }
            // Closes the ul opened before the first bullet, after the optional service PC item.
            __builder2.CloseElement();
            __builder2.AddMarkupContent(47, "\r\n        ");
            // Two-way binding by hand: Value feeds `_force` in, and ValueChanged assigns the new
            // value back. For example, ticking the box sets `_force` to true and the component
            // re-renders with the box checked.
            __builder2.OpenComponent<MudCheckBox<bool>>(48);
            __builder2.AddComponentParameter(49, "Dense", true);
            __builder2.AddComponentParameter(50, "Color", Color.Warning);
            __builder2.AddComponentParameter(51, "Label", (string)("Force - also where someone is signed in (JalsaLix closes in front of them)"));
            __builder2.AddComponentParameter(52, "Value", _force);
            __builder2.AddComponentParameter(53, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _force = __value, _force)));
            __builder2.CloseComponent();
        }));
        // Action buttons, with Cancel before the primary Install button.
        __builder.AddAttribute(54, "DialogActions", (Microsoft.AspNetCore.Components.RenderFragment)(__builder2 =>
        {
            __builder2.OpenComponent<MudButton>(55);
            // Cancelling gives the caller a canceled result with no Force value, so nothing should
            // be installed.
            __builder2.AddComponentParameter(56, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (global::System.Action)(() => MudDialog.Cancel())));
            __builder2.AddAttribute(57, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder3 =>
            {
                __builder3.AddContent(58, "Cancel");
            }));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(59, "\r\n        ");
            __builder2.OpenComponent<MudButton>(60);
            __builder2.AddComponentParameter(61, "Color", Color.Primary);
            __builder2.AddComponentParameter(62, "Variant", Variant.Filled);
            // Returns Ok with the current `_force`, so the caller reads the result's data as a
            // bool: true means install even where someone is signed in.
            __builder2.AddComponentParameter(63, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (global::System.Action)(() => MudDialog.Close(DialogResult.Ok(_force)))));
            __builder2.AddAttribute(64, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder3 =>
            {
                // The surrounding whitespace is kept as markup; browsers collapse it around the
                // button label.
                __builder3.AddMarkupContent(65, "\r\n            Install update\r\n        ");
            }));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
    }
}
