using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// A small square picture from the venue's image library (items, payments, labels), read from the
/// selected service's <c>images/{id}</c> address. An image that can't be shown becomes a grey
/// placeholder, or nothing when <see cref="HidePlaceholder"/> is set.
/// </summary>
public class ThumbImage : ComponentBase
{
    [Inject] private JalsaLixApi Api { get; set; } = default!;

    [Parameter] public Guid ImageId { get; set; }
    /// <summary>The CSS width and height, e.g. "28px".</summary>
    [Parameter] public string Size { get; set; } = "40px";
    [Parameter] public string? Alt { get; set; }
    [Parameter] public bool HidePlaceholder { get; set; }

    private Guid _failedId;

    /// <summary>Where the service serves an image, or null without a selected service.</summary>
    public static string? Url(string? serviceBase, Guid imageId) =>
        string.IsNullOrWhiteSpace(serviceBase) || imageId == Guid.Empty
            ? null
            : $"{serviceBase.TrimEnd('/')}/images/{imageId:N}";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var url = Url(Api.EffectiveBaseUrl, ImageId);
        if (url is not null && _failedId != ImageId)
        {
            builder.OpenElement(0, "img");
            builder.AddAttribute(1, "src", url);
            builder.AddAttribute(2, "alt", Alt ?? "");
            builder.AddAttribute(3, "loading", "lazy");
            builder.AddAttribute(4, "style", $"width:{Size}; height:{Size}; object-fit:cover; border-radius:4px; flex-shrink:0;");
            // A missing picture falls back to the placeholder rather than a broken-image sign.
            var id = ImageId;
            builder.AddAttribute(5, "onerror", EventCallback.Factory.Create(this, () => _failedId = id));
            builder.CloseElement();
            return;
        }
        if (HidePlaceholder) return;
        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "title", Alt);
        builder.AddAttribute(8, "style",
            $"width:{Size}; height:{Size}; display:inline-flex; align-items:center; justify-content:center; border-radius:4px; background:rgba(128,128,128,.15); flex-shrink:0;");
        builder.OpenComponent<MudIcon>(9);
        builder.AddComponentParameter(10, "Icon", Icons.Material.Filled.Image);
        builder.AddComponentParameter(11, "Size", MudBlazor.Size.Small);
        builder.AddComponentParameter(12, "Style", "opacity:.5;");
        builder.CloseComponent();
        builder.CloseElement();
    }
}
