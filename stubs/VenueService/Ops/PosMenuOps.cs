// Stand-in for the venue POS service (see Program.cs). The menus the POS screens draw: the order area, basket panels and navigation strips.
using System.Text.Json;
using JalsaLix.ApiContracts;

namespace VenueService;

/// <summary>
/// A POS screen's menu as the signed-in person sees it: the menu set up for the screen (its
/// control mode, or one for every screen) and panel type, its buttons resolved at the price
/// level asked for (price, modifier template, image, stock), what is hidden from this person,
/// and the modifier templates and prices the buttons need. Each part carries the time it last
/// changed; a caller holding both is told not_modified.
/// </summary>
public static class PosMenuOps
{
    /// <summary>A menu's control mode that shows on every screen.</summary>
    public const int AnyScreen = 0;

    public static void Map(OpRegistry ops) => ops.Add("GetPosMenu", GetPosMenu);

    private static Reply GetPosMenu(OpCall call)
    {
        var req = call.Body<PosMenuRequest_Api>();
        var store = call.Store;
        var user = store.UserOf(call.Caller!);
        bool Visible(Guid? profile) => profile is null || user is not null && store.Rank(user.secprofile_id) <= store.Rank(profile);
        var menu = store.Table<Menu_Api>().Of<Menu_Api>()
            .Where(m => m.menu_is_active && Visible(m.menu_secprofile_id)
                        && (req.menu_type is null || m.menu_type == req.menu_type)
                        && (req.ctrlmode is null || m.menu_ctrlmode == req.ctrlmode || m.menu_ctrlmode == AnyScreen))
            .OrderBy(m => m.menu_ctrlmode == req.ctrlmode ? 0 : 1).ThenBy(m => m.menu_is_default ? 0 : 1).ThenBy(m => m.menu_display_weight)
            .FirstOrDefault();
        if (menu is null) return Reply.Error(new PosMenuResponse_Api(), "No menu is set up for this screen.", 404);
        if (req.pricelevel_id is { } asked && store.PriceLevel(asked) is null) return Reply.Error(new PosMenuResponse_Api(), "There is no such price level.", 404);
        var level = req.pricelevel_id ?? store.Table<PriceLevel_Api>().Of<PriceLevel_Api>().Where(p => p.pricelevel_is_active)
            .MinBy(p => p.pricelevel_display_weight)?.pricelevel_id;

        var shown = Wire.Copy(menu);
        var hiddenCategories = new List<Guid>();
        var hiddenButtons = new List<Guid>();
        var articles = new HashSet<Guid>();
        var templates = new HashSet<Guid>();
        foreach (var k in shown.menu_categories ?? [])
        {
            if (!k.category_is_active || !k.category_is_visible || !Visible(k.category_secprofile_id)) hiddenCategories.Add(k.category_id);
            foreach (var b in k.category_buttons ?? [])
            {
                var a = store.Article(b.button_article_id);
                if (a is not null)
                {
                    articles.Add(a.article_id);
                    if (b.button_use_entity_name) b.button_name = a.article_display_name ?? a.article_name;
                    b.button_is_out_of_stock = a.article_is_stock && (a.article_stock_qty ?? 0) <= 0;
                }
                b.button_resolved_brutto = b.button_price_brutto ?? (a is null ? null : store.PriceOf(a, b.button_pricelvl_id ?? level).Brutto);
                b.button_effective_modiftemp_id = b.button_is_modiftemp ? b.button_modiftemp_id : a?.article_modifier_template_id;
                b.button_effective_image_id = b.button_use_entity_image ? a?.article_image_id ?? b.button_image_id : b.button_image_id;
                if (b.button_effective_modiftemp_id is { } t) templates.Add(t);
                if (!b.button_is_active || a is { article_is_active: false }) hiddenButtons.Add(b.button_id);
            }
        }
        var modifierTemplates = store.Table<ModifierTemplate_Api>().Of<ModifierTemplate_Api>()
            .Where(t => t.modifier_template_is_active && templates.Contains(t.modifier_template_id)).Select(Wire.Copy).ToList();
        // A modifier costs what its button says, else its article's price, and nothing when it adds no cost.
        foreach (var b in modifierTemplates.SelectMany(t => t.modifier_template_steps ?? []).SelectMany(s => s.step_buttons ?? []))
        {
            var a = store.Article(b.button_article_id);
            if (a is not null)
            {
                articles.Add(a.article_id);
                if (b.button_use_article_name) b.button_name = a.article_display_name ?? a.article_name;
            }
            b.button_resolved_brutto = !b.button_add_cost ? 0 : b.button_brutto ?? (a is null ? null : store.PriceOf(a, level).Brutto);
            b.button_effective_image_id = b.button_use_article_image ? a?.article_image_id ?? b.button_image_id : b.button_image_id;
        }
        var prices = articles.Select(id => (Id: id, store.PriceOf(store.Article(id)!, level).Brutto)).Where(p => p.Brutto is not null)
            .Select(p => new PosMenuPrice_Api { id = p.Id, brutto = p.Brutto!.Value }).ToList();

        var who = user?.user_id ?? call.Caller!.UserId;
        var menuStamp = store.StampOf($"menu {menu.menu_id} {level} {who}", JsonSerializer.Serialize(new { shown, hiddenCategories, hiddenButtons }, Wire.Json));
        var baseStamp = store.StampOf($"base {menu.menu_id} {level}", JsonSerializer.Serialize(new { modifierTemplates, prices }, Wire.Json));
        if (req.prev_menu_modified_unix == menuStamp && req.prev_base_modified_unix == baseStamp)
            return Reply.Ok(new PosMenuResponse_Api { menu_id = menu.menu_id, menu_modified_unix = menuStamp, base_modified_unix = baseStamp, not_modified = true });
        return Reply.Ok(new PosMenuResponse_Api
        {
            menu_id = menu.menu_id, menu_modified_unix = menuStamp, menu = shown,
            modifier_templates = modifierTemplates, base_modified_unix = baseStamp, prices = prices,
            hidden_category_ids = hiddenCategories, hidden_button_ids = hiddenButtons,
        });
    }
}

public sealed partial class VenueStore
{
    private readonly Dictionary<string, (string Content, ulong At)> _stamps = new();

    /// <summary>
    /// When what <paramref name="key"/> names last changed: the time its content was first seen as
    /// it is now. A later change always gets a later stamp, even within the same second.
    /// </summary>
    public ulong StampOf(string key, string content)
    {
        if (_stamps.TryGetValue(key, out var seen) && seen.Content == content) return seen.At;
        var at = Math.Max(Now, seen.At + 1);
        _stamps[key] = (content, at);
        return at;
    }
}
