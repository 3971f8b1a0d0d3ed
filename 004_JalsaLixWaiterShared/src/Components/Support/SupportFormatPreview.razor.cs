/*
 * Shows a captioned preview of support text, rendered through SupportRichText, and only when that
 * text contains formatting.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components.Support;

public class SupportFormatPreview : ComponentBase
{
    [Parameter]
    public string? Text { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // If HasFormatting returns false, nothing is rendered at all, so the caption never appears
        // for unformatted text.
        if (!SupportRichText.HasFormatting(Text))
        {
            return;
        }

        // Sequence numbers are fixed literals so the renderer can match elements between renders.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "support-format-preview mt-1");
        // This valueless attribute lets the component's scoped CSS selectors match the wrapper
        // div.
        builder.AddAttribute(2, "b-v21i2r24tw");

        builder.OpenComponent<MudText>(3);
        builder.AddComponentParameter(4, nameof(MudText.Typo), Typo.caption);
        builder.AddComponentParameter(5, nameof(MudText.Class), "mud-text-secondary d-block");
        builder.AddAttribute(6, nameof(MudText.ChildContent), (RenderFragment)(content =>
        {
            content.AddContent(7, "How it will look");
        }));
        builder.CloseComponent();

        builder.AddMarkupContent(8, "\r\n        ");

        builder.OpenComponent<SupportRichText>(9);
        builder.AddComponentParameter(10, nameof(SupportRichText.Text), Text);
        builder.CloseComponent();

        builder.CloseElement();
    }
}
