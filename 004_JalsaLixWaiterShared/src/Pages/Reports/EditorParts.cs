using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

/// <summary>
/// The small pieces the menu editor and the modifier template editor both draw with, each in a
/// region of its own so a caller numbers it once.
/// </summary>
internal static class EditorParts
{
    public static void Alert(RenderTreeBuilder b, int seq, Severity severity, string text)
    {
        b.OpenRegion(seq);
        b.OpenComponent<MudAlert>(0);
        b.AddComponentParameter(1, "Severity", severity);
        b.AddComponentParameter(2, "Variant", Variant.Outlined);
        b.AddComponentParameter(3, "Class", "mb-2");
        b.AddAttribute(4, "ChildContent", (RenderFragment)(t => t.AddContent(5, text)));
        b.CloseComponent();
        b.CloseRegion();
    }

    /// <summary>A small button with an icon; its click is handled by <paramref name="owner"/>, which then draws again.</summary>
    public static void Button(ComponentBase owner, RenderTreeBuilder b, int seq, string text, string icon, Func<Task> onClick, Variant variant, bool disabled = false, Color color = Color.Primary)
    {
        b.OpenRegion(seq);
        b.OpenComponent<MudButton>(0);
        b.AddComponentParameter(1, "Variant", variant);
        b.AddComponentParameter(2, "Color", color);
        b.AddComponentParameter(3, "Size", Size.Small);
        b.AddComponentParameter(4, "StartIcon", icon);
        b.AddComponentParameter(5, "Disabled", disabled);
        b.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(owner, onClick));
        b.AddAttribute(7, "ChildContent", (RenderFragment)(t => t.AddContent(8, text)));
        b.CloseComponent();
        b.CloseRegion();
    }

    public static void Button(ComponentBase owner, RenderTreeBuilder b, int seq, string text, string icon, Action onClick, Variant variant, bool disabled = false, Color color = Color.Primary)
        => Button(owner, b, seq, text, icon, () => { onClick(); return Task.CompletedTask; }, variant, disabled, color);
}
