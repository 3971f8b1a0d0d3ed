using JalsaLix.ApiContracts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace JalsaLix.Waiter.Shared.Components.Pos;

/// <summary>
/// A POS navigation strip (the bottom row or the right-hand column of a screen): the active
/// buttons of the menu's first page, in the order the menu places them, coloured as the menu says.
/// A tap hands the button to <see cref="OnTap"/>; what it does is the screen's business.
/// </summary>
public class PosNavBar : ComponentBase
{
    [Parameter] public Menu_Api? Menu { get; set; }
    /// <summary>A column instead of a row.</summary>
    [Parameter] public bool Vertical { get; set; }
    /// <summary>The buttons share the whole length of the strip instead of keeping their size.</summary>
    [Parameter] public bool Fill { get; set; }
    [Parameter] public EventCallback<MenuButton_Api> OnTap { get; set; }

    private List<MenuButton_Api> Buttons()
    {
        // A strip is one category; the first visible one is the strip.
        var cat = Menu?.menu_categories?.FirstOrDefault(c => c.category_is_active && c.category_is_visible);
        var all = (cat?.category_buttons ?? []).Where(b => b.button_is_active && b.button_page == 0);
        return (Vertical
            ? all.OrderBy(b => b.button_posy).ThenBy(b => b.button_posx)
            : all.OrderBy(b => b.button_posx).ThenBy(b => b.button_posy)).ToList();
    }

    private static string Label(MenuButton_Api b) =>
        !string.IsNullOrWhiteSpace(b.button_name) ? b.button_name : b.button_fnnr_name ?? "";

    private static string Style(MenuButton_Api b)
    {
        var back = MenuGridShared.CssColor(b.button_backcolor) ?? "#1565c0";
        var fore = MenuGridShared.CssColor(b.button_fontcolor)
            ?? (b.button_backcolor is { } argb && MenuGridShared.ContrastText(argb) is var c && c != "inherit" ? c : "#fff");
        return $"background:{back}; color:{fore}; min-height:56px; min-width:96px; border:none; border-radius:4px; padding:4px 8px; font-weight:600; cursor:pointer;";
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var buttons = Buttons();
        if (buttons.Count == 0) return;
        builder.OpenElement(0, "nav");
        builder.AddAttribute(1, "class", $"pos-nav {(Vertical ? "pos-nav--v" : "pos-nav--h")}{(Fill ? " pos-nav--fill" : "")}");
        builder.AddAttribute(2, "style",
            $"display:flex; flex-direction:{(Vertical ? "column" : "row")}; gap:4px; flex-wrap:{(Vertical ? "nowrap" : "wrap")};");
        foreach (var b in buttons)
        {
            builder.OpenElement(3, "button");
            builder.SetKey(b.button_id);
            builder.AddAttribute(4, "type", "button");
            builder.AddAttribute(5, "class", "pos-nav-btn");
            builder.AddAttribute(6, "style", Style(b) + (Fill ? " flex:1 1 0;" : ""));
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnTap.InvokeAsync(b)));
            builder.AddContent(8, Label(b));
            if (!string.IsNullOrWhiteSpace(b.button_extraname))
            {
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "pos-nav-extra");
                builder.AddAttribute(11, "style", "font-size:.75em; font-weight:400;");
                builder.AddContent(12, b.button_extraname);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
