using JalsaLix.ApiContracts;

namespace JalsaLix.Waiter.Shared.Components;

public static class MenuEditorShared
{
    // Function numbers of the built-ins the buttons need.
    public const int Fn_NotSet = 0;
    /// <summary>
    /// Paired with Fn_NotSet as the "no function" values of a button.
    /// </summary>
    public const int Fn_NotSetNonFocus = 1;
    public const int Fn_Item = 501;
    public const int Fn_SurchargeAmount = 552;
    public const int Fn_SurchargePercent = 553;
    public const int Fn_KitchenNote = 728;
    public const int Fn_Label = 742;
    public const int Fn_FreeModif = 775;

    public const int MenuType_ItemsMiddle = 0;

    // Display bucket of a button: the surcharge, kitchen-note and label built-ins have
    // their own; everything else goes by button_kind, defaulting to "Item".
    public static string KindOf(MenuButton_Api b) => b.button_fnnr switch
    {
        Fn_SurchargeAmount or Fn_SurchargePercent => "Surcharge",
        Fn_KitchenNote => "KitchenNote",
        Fn_Label => "Label",
        _ => b.button_kind switch
        {
            "Link" => "Link",
            "Function" => "Function",
            "Text" => "Text",
            _ => "Item",
        },
    };

    // How many cells the button spans, clipped to the grid's right edge.
    public static int ColSpan(MenuButton_Api b, int columns)
        => Math.Max(1, Math.Min(b.button_colspan, Math.Max(1, columns - b.button_posx)));

    /// <summary>
    /// Same clipping as ColSpan, against the bottom edge: a rowspan of 5 at posy 3 on a 4-row grid
    /// spans 1 row.
    /// </summary>
    public static int RowSpan(MenuButton_Api b, int rows)
        => Math.Max(1, Math.Min(b.button_rowspan, Math.Max(1, rows - b.button_posy)));

    /// <summary>
    /// Spans are clipped first, so a button hanging past the edge only covers cells inside the
    /// grid.
    /// </summary>
    public static bool Covers(MenuButton_Api b, int columns, int rows, int x, int y)
        => x >= b.button_posx && x < b.button_posx + ColSpan(b, columns) &&
           y >= b.button_posy && y < b.button_posy + RowSpan(b, rows);

    // Which in-grid button on the given page covers a cell, not counting a button
    // anchored at that very cell.
    public static MenuButton_Api? CoveredBy(MenuCategoryEdit_Api cat, int page, int x, int y)
        => (cat.category_buttons ?? []).FirstOrDefault(b => b.button_page == page
            && (b.button_posx != x || b.button_posy != y)
            && InGrid(cat, b) && Covers(b, cat.category_columns, cat.category_rows, x, y));

    /// <summary>
    /// Buttons with negative or out-of-range page or position count as off-grid and are skipped by
    /// the layout checks.
    /// </summary>
    public static bool InGrid(MenuCategoryEdit_Api cat, MenuButton_Api b)
        => b.button_page < cat.category_pages && b.button_posx < cat.category_columns && b.button_posy < cat.category_rows
           && b.button_page >= 0 && b.button_posx >= 0 && b.button_posy >= 0;

    // Would a colspan x rowspan button at this cell fit on the grid and not cover
    // anything that isn't in `ignore` (the button being moved: it isn't moved yet).
    public static bool Fits(MenuCategoryEdit_Api cat, int page, int x, int y, int colspan, int rowspan, params MenuButton_Api[] ignore)
    {
        // Zero or negative spans and negative anchors never fit.
        if (colspan < 1 || rowspan < 1 || x < 0 || y < 0) return false;
        if (x + colspan > cat.category_columns || y + rowspan > cat.category_rows) return false;
        foreach (var o in cat.category_buttons ?? [])
        {
            // Ignore is matched by reference, so an equal but distinct button instance still
            // blocks.
            if (o.button_page != page || ignore.Any(i => ReferenceEquals(i, o))) continue;
            if (!InGrid(cat, o)) continue;
            int ox = o.button_posx, oy = o.button_posy;
            int cs = ColSpan(o, cat.category_columns), rs = RowSpan(o, cat.category_rows);
            // Rectangles overlap unless one ends at or before the other's start on some axis;
            // edges that touch are allowed.
            bool noOverlap = x >= ox + cs || ox >= x + colspan || y >= oy + rs || oy >= y + rowspan;
            if (!noOverlap) return false;
        }
        return true;
    }

    // In-grid buttons whose anchor cell is covered by another in-grid button on the same
    // page. Of buttons sharing one anchor, every one but the first in the list is listed.
    public static List<MenuButton_Api> Overlapping(MenuCategoryEdit_Api cat)
    {
        var all = cat.category_buttons ?? [];
        var stuck = new List<MenuButton_Api>();
        for (int i = 0; i < all.Count; i++)
        {
            var b = all[i];
            // A button anchored on the same cell counts only if it comes earlier in the list, so
            // the first of a stacked pair stays unlisted.
            bool overlapped = InGrid(cat, b) && all.Where((o, j) => j != i && o.button_page == b.button_page
                && InGrid(cat, o) && Covers(o, cat.category_columns, cat.category_rows, b.button_posx, b.button_posy))
                .Any(o => o.button_posx != b.button_posx || o.button_posy != b.button_posy || all.IndexOf(o) < i);
            if (overlapped) stuck.Add(b);
        }
        return stuck;
    }

    // Invariant-culture money with two decimals.
    public static string Money(decimal v) => v.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);

    // One modifier line: a quantity factor unless it is 1, and the price only when it
    // is billed, printed and not zero.
    public static string ModifierReceiptLine(string name, decimal? qty, bool addCost, decimal? price, bool printAddCost)
    {
        // Quantity prints with up to three decimals, with trailing zeros dropped: 2.500 gives "2.5
        // x ".
        string factor = qty is not null && qty != 1m ? $"{qty.Value.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture)} x " : "";
        // The price goes only on billed, printed, non-zero modifiers, so a free add-on shows no
        // "0.00".
        string cost = addCost && printAddCost && price is not null && price != 0m ? $"  {Money(price.Value)}" : "";
        return $"+ {factor}{name}{cost}";
    }

    /// <summary>
    /// A JSON round trip, so only members the serializer writes are carried into the copy.
    /// </summary>
    static T DeepClone<T>(T x)
        => System.Text.Json.JsonSerializer.Deserialize<T>(System.Text.Json.JsonSerializer.Serialize(x))!;

    public static string CopyName(string? name) => string.IsNullOrWhiteSpace(name) ? "(copy)" : name.Trim() + " (copy)";

    // A deep copy with every category and button id fresh. Links to categories of the
    // copy follow to their new ids; links to anything else are cleared.
    public static Menu_Api CopyOfMenu(Menu_Api src)
    {
        // An empty id and no default flag let the copy be saved as a new menu that doesn't take
        // over the default.
        var c = DeepClone(src);
        c.menu_id = Guid.Empty;
        c.menu_name = CopyName(src.menu_name);
        c.menu_is_default = false;
        c.menu_set_display_weight = null;
        var map = new Dictionary<Guid, Guid>();
        foreach (var cat in c.menu_categories ?? [])
        {
            var fresh = Guid.NewGuid();
            // Empty source ids aren't mapped, so a link to the empty id is cleared and not sent to
            // a random category.
            if (cat.category_id != Guid.Empty) map[cat.category_id] = fresh;
            cat.category_id = fresh;
        }
        foreach (var cat in c.menu_categories ?? [])
            foreach (var b in cat.category_buttons ?? [])
            {
                b.button_id = Guid.NewGuid();
                // Links leaving the copied menu are cleared, not kept pointing into the source.
                if (b.button_linkmenucat_id is { } t) b.button_linkmenucat_id = map.TryGetValue(t, out var n) ? n : null;
            }
        return c;
    }

    // A deep copy of a modifier template: ids go, copies are new work.
    public static ModifierTemplate_Api CopyOfTemplate(ModifierTemplate_Api src)
    {
        var c = DeepClone(src);
        // Empty ids here, unlike the fresh Guids in CopyOfMenu, leave id assignment to whoever
        // saves the copy.
        c.modifier_template_id = Guid.Empty;
        c.modifier_template_name = CopyName(src.modifier_template_name);
        foreach (var step in c.modifier_template_steps ?? [])
        {
            step.step_id = Guid.Empty;
            foreach (var b in step.step_buttons ?? [])
                b.button_id = Guid.Empty;
        }
        return c;
    }

    // "Use article name" means the article's name wins; without it the button's own
    // name wins. The first non-blank name is used, so the key is never empty by accident.
    public static string SortName(MenuButton_Api b)
        => ((b.button_use_entity_name
            ? FirstText(b.button_article_name, b.button_linkmenucat_name, b.button_name)
            : FirstText(b.button_name, b.button_article_name, b.button_linkmenucat_name))) ?? "";

    public static string SortName(ModifierButton_Api b)
        => ((b.button_use_article_name
            ? FirstText(b.button_article_name, b.button_name)
            : FirstText(b.button_name, b.button_article_name))) ?? "";

    static string? FirstText(params string?[] s) => s.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x))?.Trim();

    static IEnumerable<T> ByName<T>(IEnumerable<T> items, Func<T, string> name, bool asc)
        => asc ? items.OrderBy(name, StringComparer.CurrentCultureIgnoreCase) : items.OrderByDescending(name, StringComparer.CurrentCultureIgnoreCase);

    public static void SortByName<T>(List<T> list, Func<T, string?> name, bool asc)
    {
        // A null name sorts as empty, which puts it first when ascending.
        var sorted = ByName(list, x => name(x) ?? "", asc).ToList();
        // Sorted in place, so callers holding this list see the new order.
        list.Clear(); list.AddRange(sorted);
    }

    // Sorts the buttons of one page (or of all pages when page is null) by name and
    // re-places them in reading order, each on the first free anchor around the buttons
    // left in place. With no page given, overflow goes to further pages and the page
    // count grows. Returns how many had to shrink to a single cell to fit.
    public static int SortButtons(MenuCategoryEdit_Api cat, bool asc, int? page)
    {
        cat.category_buttons ??= [];
        int cols = Math.Max(1, cat.category_columns), rows = Math.Max(1, cat.category_rows);
        // A null page picks every button, including off-grid ones, which then get placed on the
        // grid.
        var picked = (cat.category_buttons.Where(b => page is null || b.button_page == page)).ToList();
        var list = ByName(picked, SortName, asc).ToList();
        // Buttons not being sorted keep their cells.
        var others = cat.category_buttons.Where(b => !picked.Contains(b)).ToList();
        var taken = new HashSet<(int, int, int)>(); // page, x, y
        // Only in-grid kept buttons block cells; off-grid ones take no space.
        foreach (var o in others.Where(o => InGrid(cat, o)))
            for (int dx = 0; dx < ColSpan(o, cols); dx++)
                for (int dy = 0; dy < RowSpan(o, rows); dy++)
                    taken.Add((o.button_page, o.button_posx + dx, o.button_posy + dy));
        int unplaced = 0;
        // With a page given, placement never leaves that page; otherwise it may run onto new
        // pages.
        int maxPage = page ?? int.MaxValue;
        // The search resumes from the last placed anchor, so buttons keep their sorted reading
        // order.
        var from = (page ?? 0, 0, 0);
        foreach (var b in list)
        {
            // Spans are clamped to 1..grid size first: colspan 6 on a 4-column grid tries width 4.
            int w = Math.Min(Math.Max(1, b.button_colspan), cols), h = Math.Min(Math.Max(1, b.button_rowspan), rows);
            var spot = NextFree(taken, from, w, h, cols, rows, maxPage);
            // A button that can't fit its span is shrunk to one cell and counted in the result.
            if (spot is null && (w > 1 || h > 1)) // span didn't fit: single cell, anywhere
            {
                w = 1; h = 1;
                spot = NextFree(taken, from, 1, 1, cols, rows, maxPage);
                unplaced++;
            }
            // A button with no free cell on its bounded page keeps its old position and spans.
            if (spot is null) continue;
            var (pg, x, y) = spot.Value;
            // Spans are only written when they changed, so a stored 0 span stays as it is.
            if (w != Math.Max(1, b.button_colspan) || h != Math.Max(1, b.button_rowspan)) { b.button_colspan = w; b.button_rowspan = h; }
            b.button_page = pg; b.button_posx = x; b.button_posy = y;
            for (int dx = 0; dx < w; dx++)
                for (int dy = 0; dy < h; dy++)
                    taken.Add((pg, x + dx, y + dy));
            from = (pg, x, y);
            // Grow the page count to cover a button placed past the last page.
            if (page is null && pg + 1 > cat.category_pages) cat.category_pages = pg + 1;
        }
        return unplaced;
    }

    static (int, int, int)? NextFree(HashSet<(int, int, int)> taken, (int, int, int) from, int w, int h, int cols, int rows, int lastPage)
    {
        // The 1000-page cap stops the search even when lastPage is int.MaxValue.
        for (int pg = from.Item1; pg <= lastPage && pg < from.Item1 + 1000; pg++)
            for (int y = pg == from.Item1 ? from.Item3 : 0; y < rows; y++)
                for (int x = pg == from.Item1 && y == from.Item3 ? from.Item2 : 0; x < cols; x++)
                {
                    // Anchors whose span would cross the right or bottom edge are skipped, not
                    // clipped.
                    if (x + w > cols || y + h > rows) continue;
                    bool fits = true;
                    for (int dx = 0; dx < w && fits; dx++)
                        for (int dy = 0; dy < h && fits; dy++)
                            fits = !taken.Contains((pg, x + dx, y + dy));
                    if (fits) return (pg, x, y);
                }
        return null;
    }

    // The modifiers grid isn't paged: buttons go in reading order over its one grid, and
    // the rows grow to fit but never shrink.
    public static void SortStepButtons(ModifierStep_Api step, bool asc)
    {
        step.step_buttons ??= [];
        int cols = Math.Max(1, step.step_columns);
        int n = 0;
        foreach (var b in ByName(step.step_buttons, SortName, asc).ToList())
        {
            // Reading order: with 3 columns, the fifth button (n = 4) goes to x 1, y 1.
            b.button_posx = n % cols;
            b.button_posy = n / cols;
            n++;
        }
        // Ceiling division: 7 buttons over 3 columns need 3 rows.
        int rows = (step.step_buttons.Count + cols - 1) / cols;
        if (rows > step.step_rows) step.step_rows = rows;
    }

    // The step header: "name - Choose up to N". Min 0 is optional, max 0 is unlimited.
    public static string StepHeader(string? name, int min, int max)
    {
        // Cases are tried in order, so (0, 1) is caught before the general "up to" case.
        string range = (min, max) switch
        {
            (0, 0) => "Choose any",
            (0, 1) => "Choose up to 1",
            (0, int m) => $"Choose up to {m}",
            (int, 0) => $"Choose at least {min}",
            _ when min == max => $"Choose {min}",
            _ => $"Choose {min}-{max}",
        };
        return string.IsNullOrWhiteSpace(name) ? range : $"{name.Trim()} - {range}";
    }
}
