/*
 * Lets the user choose the image of a button through a two-way bound ImageId: a thumbnail or "No
 * image", a menu of pictures, and a clear button. The picture library is loaded the first time the
 * menu opens, from every item (inactive ones included), and is kept for the life of the component.
 * Picking only raises ImageIdChanged; the shown image changes once the parent passes the new id
 * back.
 */
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// The image of a button (an item, label or modifier step): the current picture, and a menu to
/// take one of the pictures the venue's items already use, or none.
/// </summary>
public class ImagePicker : ComponentBase
{
    /// <summary>
    /// Size of the current-image thumbnail; thumbnails in the menu use 48px.
    /// </summary>
    private const string Size = "56px";

    [Inject] private JalsaLixApi Api { get; set; } = default!;

    [Parameter] public Guid? ImageId { get; set; }
    [Parameter] public EventCallback<Guid?> ImageIdChanged { get; set; }

    /// <summary>
    /// null means not loaded yet, and an empty list means loaded with no pictures; RenderMenu shows
    /// different text for each.
    /// </summary>
    private List<Guid>? _library;
    private bool _loading;
    private string? _error;

    // Read when the menu first opens: every picture an item carries, once each.
    private async Task OnOpenChangedAsync(bool open)
    {
        // Skips loading on close, when the library is already loaded, or while a load is running.
        // A failed load leaves _library null, so the next opening tries again.
        if (!open || _library is not null || _loading) return;
        _loading = true;
        _error = null;
        try
        {
            var r = await Api.GetArticlesAsync(new ArticleListRequest_Api { PageSize = 1000, IncludeInactive = true });
            if (r.Success && r.Value?.Items is { } items)
                _library = items.Select(a => a.article_image_id).OfType<Guid>().Where(g => g != Guid.Empty).Distinct().ToList();
            else
                _error = r.Error ?? "Couldn't load the pictures.";
        }
        finally
        {
            _loading = false;
        }
    }

    /// <summary>
    /// Only notifies the parent; null means no image.
    /// </summary>
    private Task PickAsync(Guid? id) => ImageIdChanged.InvokeAsync(id);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex align-center");
        builder.AddAttribute(2, "style", "gap:8px;");
        if (ImageId is { } id && id != Guid.Empty)
        {
            builder.OpenComponent<ThumbImage>(3);
            builder.AddComponentParameter(4, "ImageId", id);
            builder.AddComponentParameter(5, "Size", Size);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<MudText>(6);
            builder.AddComponentParameter(7, "Typo", Typo.body2);
            builder.AddComponentParameter(8, "Style", "opacity:.7;");
            builder.AddAttribute(9, "ChildContent", (RenderFragment)(t => t.AddContent(10, "No image")));
            builder.CloseComponent();
        }

        builder.OpenComponent<MudMenu>(11);
        builder.AddComponentParameter(12, "Label", "Choose…");
        builder.AddComponentParameter(13, "Variant", Variant.Outlined);
        builder.AddComponentParameter(14, "Size", MudBlazor.Size.Small);
        builder.AddComponentParameter(15, "OpenChanged", EventCallback.Factory.Create<bool>(this, OnOpenChangedAsync));
        builder.AddAttribute(16, "ChildContent", (RenderFragment)RenderMenu);
        builder.CloseComponent();

        // The clear button appears only when an image is set, and it picks null.
        if (ImageId is { } set && set != Guid.Empty)
        {
            builder.OpenComponent<MudIconButton>(17);
            builder.AddComponentParameter(18, "Icon", Icons.Material.Filled.Clear);
            builder.AddComponentParameter(19, "Size", MudBlazor.Size.Small);
            builder.AddComponentParameter(20, "aria-label", "No image");
            builder.AddComponentParameter(21, "title", "No image");
            builder.AddComponentParameter(22, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickAsync(null)));
            builder.CloseComponent();
        }
        builder.CloseElement();
    }

    private void RenderMenu(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "pa-2");
        b.AddAttribute(2, "style", "max-width:320px;");
        // Checked in this order: loading, error, empty, list. Before the first opening none of
        // these match, so the menu is just an empty div.
        if (_loading)
        {
            b.OpenComponent<MudProgressLinear>(3);
            b.AddComponentParameter(4, "Indeterminate", true);
            b.CloseComponent();
        }
        else if (_error is not null)
        {
            Caption(b, 5, _error);
        }
        else if (_library is { Count: 0 })
        {
            Caption(b, 6, "None of the items has a picture yet.");
        }
        else if (_library is { } library)
        {
            Caption(b, 7, "Pictures the items use:");
            b.OpenElement(8, "div");
            b.AddAttribute(9, "style", "display:flex; flex-wrap:wrap; gap:6px; max-height:260px; overflow:auto;");
            foreach (var id in library)
            {
                b.OpenElement(10, "button");
                // Keying by image id lets each thumbnail button keep its identity when the list is
                // re-rendered.
                b.SetKey(id);
                b.AddAttribute(11, "type", "button");
                // The picture that is currently set gets a border in the primary colour; the
                // others get a transparent border of the same width so they do not shift.
                b.AddAttribute(12, "style",
                    "padding:2px; border-radius:6px; cursor:pointer; background:none; border:2px solid "
                    + (id == ImageId ? "var(--mud-palette-primary)" : "transparent") + ";");
                b.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickAsync(id)));
                b.OpenComponent<ThumbImage>(14);
                b.AddComponentParameter(15, "ImageId", id);
                b.AddComponentParameter(16, "Size", "48px");
                b.CloseComponent();
                b.CloseElement();
            }
            b.CloseElement();
        }
        b.CloseElement();
    }

    private static void Caption(RenderTreeBuilder b, int sequence, string text)
    {
        // The region gives the caption its own sequence numbers, so its 0–4 cannot clash with
        // RenderMenu's; each branch passes a different outer number.
        b.OpenRegion(sequence);
        b.OpenComponent<MudText>(0);
        b.AddComponentParameter(1, "Typo", Typo.caption);
        b.AddComponentParameter(2, "Class", "d-block mb-1");
        b.AddAttribute(3, "ChildContent", (RenderFragment)(t => t.AddContent(4, text)));
        b.CloseComponent();
        b.CloseRegion();
    }
}
