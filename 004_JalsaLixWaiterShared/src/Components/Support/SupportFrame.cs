/*
 * Wraps a page's content in a centred column, 720px wide or 1100px when Wide is set, and writes a
 * style block ahead of it. The style block defines the classes for centring, lists, request rows
 * and their parts, unsent text and action bars. Because a style element applies to the whole
 * document, those rules reach any element carrying these classes, not only the ones inside this
 * frame.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace JalsaLix.Waiter.Shared.Components.Support;

/// <summary>
/// The frame of the Get help pages: a centred column, phone-width for a request and wider for the
/// staff inbox, with the look of the request rows the pages list.
/// </summary>
public class SupportFrame : ComponentBase
{
    /// <summary>
    /// Rendered inside the column; when it is null the frame is an empty padded div.
    /// </summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>The inbox's wider column, for its filters and longer rows.</summary>
    [Parameter] public bool Wide { get; set; }

    /// <summary>
    /// A raw string literal, so the CSS goes out as written. It is emitted again on every render of
    /// every frame instance.
    /// </summary>
    private const string Styles = """
        <style>
            .support-center { display:flex; justify-content:center; padding:32px 0; }
            .support-list { overflow:hidden; }
            .support-row { display:flex; align-items:center; gap:8px; padding:10px 14px; color:inherit; text-decoration:none;
                           border-bottom:1px solid var(--mud-palette-lines-default); }
            .support-row:last-child { border-bottom:0; }
            .support-row:hover { background:var(--mud-palette-action-default-hover); }
            .support-row__main { flex:1; min-width:0; }
            .support-row__summary { font-weight:600; overflow:hidden; text-overflow:ellipsis; white-space:nowrap; }
            .support-row__inshort { font-size:.85rem; opacity:.8; overflow:hidden; text-overflow:ellipsis; white-space:nowrap; }
            .support-row__meta, .support-row__parts { font-size:.75rem; opacity:.7; display:flex; flex-wrap:wrap; gap:4px 10px; }
            .support-row__side { display:flex; align-items:center; gap:4px; flex-shrink:0; }
            .support-unsent__text { margin-top:6px; white-space:pre-wrap; font-size:.9rem; opacity:.85; max-height:4.5em; overflow:hidden; }
            .support-actions { display:flex; justify-content:flex-end; gap:8px; flex-wrap:wrap; }
        </style>
        """;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The style markup is a sibling placed before the div, not a child of it. The sequence
        // numbers 0 to 4 are fixed literals, so the renderer matches the same frames between
        // renders.
        builder.AddMarkupContent(0, Styles);
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "support-frame");
        // With Wide false this gives "max-width:720px; margin:0 auto; padding:16px;", and with
        // Wide true it gives 1100px. The auto margins centre the column.
        builder.AddAttribute(3, "style", $"max-width:{(Wide ? 1100 : 720)}px; margin:0 auto; padding:16px;");
        builder.AddContent(4, ChildContent);
        builder.CloseElement();
    }
}
