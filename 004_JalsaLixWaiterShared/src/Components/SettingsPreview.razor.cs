using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components.Pos;
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Icons = MudBlazor.Icons.Material.Filled;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>A picture-of-it for the settings rail: button shapes, a sale bill, a receipt. Reads a
/// live-edited copy of the settings (<see cref="Get"/>), so the preview changes as the
/// settings are edited.</summary>
public class SettingsPreview : ComponentBase
{
    /// <summary>The settings group being edited.</summary>
    [Parameter] public string Group { get; set; } = "";

    /// <summary>Reads the current value of a setting by its key.</summary>
    [Parameter] public Func<string, string> Get { get; set; } = _ => "";

    /// <summary>The groups that have a picture.</summary>
    public static bool Has(string group) => group is "restaurant" or "settlement"
        or "guestcheck" or "orderscreen" or "kitchenslip" or "linedisplay" or "salesreceipt";

    /// <summary>
    /// Currency prefix used by Money and handed to the order card; amounts are written with it and
    /// no space, e.g. R123.47.
    /// </summary>
    const string Cur = "R";

    /// <summary>
    /// Fits text to a two-line, 20-column display. Carriage returns are dropped and line feeds
    /// become spaces, then the text is cut or right-padded to exactly 40 characters and split in
    /// half. "Hello" gives "Hello" plus 15 spaces and then a line of 20 spaces, and a 50-character
    /// text loses its last 10. A null text gives two blank lines.
    /// </summary>
    static IEnumerable<string> Lcd(string text)
    {
        var t = (text ?? "").Replace("\r", "").Replace("\n", " ");
        t = t.Length > 40 ? t[..40] : t.PadRight(40);
        yield return t[..20];
        yield return t[20..];
    }

    /// <summary>
    /// Caption row text; the default arm covers salesreceipt and any group the switch below does
    /// not handle.
    /// </summary>
    string Caption => Group switch
    {
        "restaurant" => "Button Examples - as the tab / table buttons draw them",
        "orderscreen" => "Menu item buttons - as the order screen draws them",
        "settlement" => "A sample bill at settlement",
        "kitchenslip" => "A sample kitchen slip",
        "guestcheck" => "A sample guest check",
        "linedisplay" => "The customer line display (2 x 20)",
        _ => "A sample sales receipt",
    };

    bool B(string name) => Get(name) == "true";
    int? I(string name) => int.TryParse(Get(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : null;
    decimal? D(string name) => decimal.TryParse(Get(name), NumberStyles.Number, CultureInfo.InvariantCulture, out var v) ? v : null;

    /// <summary>
    /// Sequence numbers are fixed per source position, as the render-tree diff expects, and each
    /// switch arm has its own number for its body.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "sp");
        builder.AddAttribute(2, "aria-label", "Preview");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "sp-cap");
        builder.OpenComponent<MudIcon>(5);
        builder.AddComponentParameter(6, "Icon", Icons.Visibility);
        builder.AddComponentParameter(7, "Size", Size.Small);
        builder.CloseComponent();
        builder.OpenElement(8, "span");
        builder.AddContent(9, Caption);
        builder.CloseElement();
        builder.CloseElement();
        // guestcheck, kitchenslip and salesreceipt all go to Slip, which reads Group itself to
        // choose its setting keys and which parts to show.
        switch (Group)
        {
            case "restaurant":
                builder.AddContent(10, Restaurant());
                break;
            case "orderscreen":
                builder.AddContent(11, OrderScreen());
                break;
            case "settlement":
                builder.AddContent(12, Settlement());
                break;
            case "guestcheck":
            case "kitchenslip":
            case "salesreceipt":
                builder.AddContent(13, Slip());
                break;
            case "linedisplay":
                builder.AddContent(14, LineDisplay());
                break;
        }
        builder.CloseElement();
    }

    // ---- Restaurant: the tab / table button ------------------------------------------------

    /// <summary>One made-up open order shaped like the real pending-orders row, so
    /// <see cref="PosOrderCard"/> can draw it.</summary>
    private sealed record Sample(string? Desk, int Nr, int Minutes, int Guests, decimal Total, string User,
        string? Customer, bool New, bool Printed);

    /// <summary>
    /// Customer display preview with an idle panel from the welcome text and a fixed sale panel. A
    /// third panel appears only when blinking is on.
    /// </summary>
    RenderFragment LineDisplay() => builder =>
    {
        var welcome = Get("linedisplay_welcometext");
        // An unset or empty welcome text falls back to a default, and {CN} is replaced with a
        // sample company name in either case.
        var idle = (welcome is { Length: > 0 } ? welcome : "Welcome to {CN}").Replace("{CN}", "The Company");
        var blink = B("linedisplay_blinktext_enabled");
        // An unset or non-numeric interval shows 3 seconds; the value is only printed in the panel
        // caption.
        var blinkSec = I("linedisplay_blinktext_seconds") ?? 3;
        // Each sale line is built to exactly 20 characters: "TOTAL:" left-aligned in 10 with
        // "123.50" right-aligned in 10, and "1x Burger" in 12 with "45.00" in 8. These lines skip
        // Lcd, so each string is one display line.
        var sale = new[] { $"{"TOTAL:", -10}{"123.50", 10}", $"{"1x Burger", -12}{"45.00", 8}" };

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "sp-lcds");
        builder.AddContent(2, LcdPanel("Idle", Lcd(idle)));
        builder.AddContent(3, LcdPanel("During a sale", sale));
        if (blink)
        {
            // The blink text also goes through Lcd, so it is cut at 40 characters like the idle
            // text.
            builder.AddContent(4, LcdPanel($"Blink text - every {blinkSec} s, in turn with the sale", Lcd(Get("linedisplay_blinktext"))));
        }
        builder.CloseElement();
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "sp-note");
        builder.AddContent(7, "The display shows 2 lines of 20 characters: longer text is cut at 40.");
        // The {CN} hint is added only when the idle text holds the sample name: after {CN} was
        // replaced, or when the text already contained those words.
        builder.AddContent(8, idle.Contains("The Company") ? " {CN} prints the company name." : "");
        builder.CloseElement();
    };

    /// <summary>
    /// Draws one captioned panel with one div per line. Spaces become non-breaking spaces so HTML
    /// does not collapse the padding that keeps the 20-column layout.
    /// </summary>
    static RenderFragment LcdPanel(string caption, IEnumerable<string> lines) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "sp-lcd-wrap");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "sp-lcd-cap");
        builder.AddContent(4, caption);
        builder.CloseElement();
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "sp-lcd");
        foreach (var l in lines)
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "sp-lcd-line");
            builder.AddContent(9, l.Replace(' ', '\u00A0'));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>
    /// Tab/table button preview: four sample orders, drawn either by PosOrderCard when rich buttons
    /// are on or as plain coloured caption buttons, all sized from the width and height settings.
    /// </summary>
    RenderFragment Restaurant() => builder =>
    {
        // Sizes are clamped so any value still draws. An unset width gives 160, 500 becomes 400
        // and 30 becomes 60. Height works the same way within 40 to 300, defaulting to 100.
        var w = Math.Clamp(I("tabtable_btn_width") ?? 160, 60, 400);
        var h = Math.Clamp(I("tabtable_btn_height") ?? 100, 40, 300);
        var rich = B("rich_tabtable_btn");
        var warn = B("restaurant_warn_colors_enabled");
        // Tiers are kept in fixed order: first, second, third. A tier whose minutes fail to parse
        // has null minutes and is ignored by WarnColorFor and WarnNote.
        var rules = new[] { (I("restaurant_warn_minutes_first"), Get("restaurant_warn_color_first")),
            (I("restaurant_warn_minutes_second"), Get("restaurant_warn_color_second")),
            (I("restaurant_warn_minutes_third"), Get("restaurant_warn_color_third")) };

        // Four open orders; with the colour rule on, each of the last three crosses its own warn tier.
        var shown = new List<Sample>
        {
            new("5", 48, 2, 2, 360, "Pawel D.", null, true, false), // brand new
        };
        // Per-sample data for the three older orders; a null desk makes that sample a tab rather
        // than a table.
        var desks = new[] { "12", null, "3" };
        var customers = new[] { "Thandi M.", "Sipho (collect)", null };
        for (var i = 0; i < 3; i++)
        {
            // With colours on and that tier's minutes set, the sample sits one minute past the
            // tier, e.g. a first tier of 10 gives 11 minutes; otherwise the ages are 4, 8 and 12.
            // WarnColorFor lets later tiers win, so when tiers are not in rising order a sample
            // can show another tier's colour.
            var minutes = warn && rules[i].Item1 is { } s ? s + 1 : 4 + 4 * i;
            // Order numbers are 49 to 51, guests 2 to 4 and totals 185.50, 282.75 and 380.00. Only
            // the first of the three is marked printed, and the middle one has a different user.
            shown.Add(new Sample(desks[i], 49 + i, minutes, 2 + i, 185.50m + 97.25m * i,
                i == 1 ? "Lindiwe M." : "Pawel D.", customers[i], false, i == 0));
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "till-familiar");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tb-tiles sp-tiles");
        builder.AddAttribute(4, "style", $"--tb-w:{w}px; --tb-h:{h}px;");
        foreach (var o in shown)
        {
            // Colour is null when the rule is off or no tier is reached; the caption button then
            // falls back to blue and the card gets no warn colour.
            var colour = warn ? WarnColorFor(o.Minutes, rules) : null;
            if (rich)
            {
                builder.OpenComponent<PosOrderCard>(5);
                // ToOrder converts the colour with Argb, which makes "#RRGGBB" an opaque ARGB int,
                // e.g. "#FF0000" becomes 0xFFFF0000. Anything that is not seven characters
                // starting with '#' becomes null.
                builder.AddComponentParameter(6, "Order", ToOrder(o, colour));
                builder.AddComponentParameter(7, "Familiar", true);
                builder.AddComponentParameter(8, "ShowOrderNr", B("show_order_no_on_tabtable_btn"));
                builder.AddComponentParameter(9, "CurrencySymbol", Cur);
                builder.CloseComponent();
                continue;
            }

            // The caption button: who, and whose; a strip of its own only when a total or a
            // customer is asked for.
            var label = (B("show_order_no_on_tabtable_btn") ? $"#{o.Nr} " : "") + (o.Desk is null ? $"Tab #{o.Nr}" : $"T{o.Desk}") + " " + o.User;
            // The strip joins total and customer with two spaces and skips whichever is off or
            // empty. With both flags on, the third sample shows only its total; with neither on,
            // no span is drawn.
            var strip = string.Join("  ", new[] { B("show_order_total_on_tabtable_btn") ? Money(o.Total) : null,
                B("show_customer_name_on_tabtable_btn") ? o.Customer : null }.Where(x => !string.IsNullOrEmpty(x)));

            // With order numbers on, the label reads "#49 T12 " then the user for a table, and
            // "#50 Tab #50 " then the user for a tab.
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "sp-capbtn");
            builder.AddAttribute(12, "style", $"width:{w}px; height:{h}px; background:{colour ?? "#0000ff"};");
            builder.OpenElement(13, "b");
            builder.AddContent(14, label);
            builder.CloseElement();
            if (strip.Length > 0)
            {
                builder.OpenElement(15, "span");
                builder.AddContent(16, strip);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "sp-note");
        // The note sums up the clamped size, the button style and the tiers, e.g. "160 × 100 px ·
        // caption buttons · order colours off".
        builder.AddContent(19, $"{w} × {h} px");
        builder.AddContent(20, rich ? " · rich buttons" : " · caption buttons");
        builder.AddContent(21, warn ? WarnNote(rules) : " · order colours off");
        builder.CloseElement();
    };

    /// <summary>The view-model the order card reads, built from a sample.</summary>
    static PendingOrder_Api ToOrder(Sample s, string? warnColor) => new()
    {
        order_desk = s.Desk,
        order_nr = s.Nr,
        order_created = (ulong)DateTimeOffset.UtcNow.AddMinutes(-s.Minutes).ToUnixTimeSeconds(),
        order_guests = s.Guests,
        order_total_due = s.Total,
        order_user_name = s.User,
        order_delivery_customer_name = s.Customer,
        order_pricelevel_name = s.Desk is null ? "Takeaway" : "Eat In",
        order_pricelevel_backcolor = s.Desk is null ? unchecked((int)0xFF2E7D32) : unchecked((int)0xFF1565C0),
        order_warn_backcolor = Argb(warnColor),
        order_is_new = s.New,
        order_is_printed = s.Printed,
    };

    /// <summary>A "#RRGGBB" colour as an opaque ARGB value, or null when it is not one.</summary>
    static int? Argb(string? hex)
        => hex is { Length: 7 } && hex[0] == '#' && int.TryParse(hex.AsSpan(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v)
            ? unchecked((int)0xFF000000) | v : null;

    /// <summary>Which colour a ticket takes at that many minutes: the last tier reached wins.</summary>
    static string? WarnColorFor(int minutes, (int? Minutes, string? Color)[] tiers)
    {
        // Tiers are scanned in array order, and every reached tier with a colour overwrites fill,
        // so the last qualifying tier wins, not the highest threshold. Take tiers of 10 red, 20
        // with no colour and 30 blue: 25 minutes gives red, 31 gives blue, 5 gives null.
        string? fill = null;
        foreach (var (d, color) in tiers)
            if (d is { } m && minutes >= m && !string.IsNullOrEmpty(color)) fill = color;
        return fill;
    }

    /// <summary>
    /// Lists every tier whose minutes are set, whatever its colour, e.g. 10 and 30 give " · colours
    /// after 10 min / 30 min".
    /// </summary>
    static string WarnNote((int? Minutes, string? Color)[] tiers)
        => tiers.Where(t => t.Minutes is not null).Select(t => $"{t.Minutes} min").ToList() is { Count: > 0 } shown
            ? $" · colours after {string.Join(" / ", shown)}"
            : " · order colours on, no tier set";

    /// <summary>
    /// Invariant N2 after the prefix, so 1234.5 becomes "R1,234.50".
    /// </summary>
    static string Money(decimal v) => Cur + v.ToString("N2", CultureInfo.InvariantCulture);

    // ---- Order screen: menu item buttons ---------------------------------------------------

    RenderFragment OrderScreen() => builder =>
    {
        // Menu button preview: four fixed items drawn according to the price and stock flags, then
        // a note on the quantity and price prompts and the idle log-out.
        var price = B("menuitem_button_display_price");
        var stock = B("menuitem_button_display_qty");
        var max = D("max_multiplication"); // a line at this quantity or more asks first
        var floor = D("max_itemprice");
        var idle = I("logoutidle_order_timeout_sec") ?? 0;

        // Each tuple holds name, price, stock count and colour. A null count draws no bracket even
        // with stock shown, while 0 turns the button grey with "(0)".
        var samples = new[]
        {
            ("Cappuccino", 32m, 12, "#6d4c41"), ("Flat White", 34m, 0, "#6d4c41"),
            ("Croissant", 28m, (int?)null, "#ef6c00"), ("Eggs Benedict", 89.90m, (int?)null, "#2e7d32"),
        };
        var en = CultureInfo.InvariantCulture;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "sp-row");
        foreach (var (name, each, qty, color) in samples)
        {
            // A button with none left in stock is drawn grey.
            var empty = stock && qty == 0;
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "sp-menubtn " + (empty ? "sp-menubtn--empty" : null));
            builder.AddAttribute(4, "style", "background:" + (empty ? "#9e9e9e" : color) + ";");
            builder.OpenElement(5, "b");
            builder.AddContent(6, name);
            builder.AddContent(7, stock && qty is { } n ? $" ({n})" : "");
            builder.CloseElement();
            if (price)
            {
                builder.OpenElement(8, "span");
                builder.AddContent(9, Money(each));
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "sp-note");
        // "0.##" drops trailing zeros, so a limit of 2.50 reads "2.5" and 10 reads "10".
        builder.AddContent(12, max is { } mx ? $"A quantity of {mx.ToString("0.##", en)} or more asks \"Are you sure?\"" : "Any quantity, no question");
        builder.AddContent(13, " · ");
        builder.AddContent(14, floor is { } fl ? $"a price from {Money(fl)} asks first" : "any price, no question");
        builder.AddContent(15, " · ");
        // Zero, negative and unparsable timeouts all read as no idle log-out.
        builder.AddContent(16, idle > 0 ? $"logs out after {idle} s idle" : "no idle log-out");
        builder.AddContent(17, stock ? " · stock in brackets, grey at 0" : "");
        builder.CloseElement();
    };

    // ---- Settlement: the tender screen ------------------------------------------------------

    RenderFragment Settlement() => builder =>
    {
        // Settlement preview on a fixed bill of 123.47, where the cash due is the bill rounded to
        // a multiple of roundvalue.
        var round = D("roundvalue") ?? 0;
        var roundDown = B("roundvalue_down");
        var bill = 123.47m;
        // Divides by the step, rounds, then multiplies back. With a step of 0.10, 1234.7 rounds to
        // 1235 for a due of 123.50, while rounding down floors to 1234 for 123.40. A zero,
        // negative or unparsable step leaves the bill unchanged.
        var due = round <= 0 ? bill : (roundDown ? Math.Floor(bill / round) : Math.Round(bill / round, MidpointRounding.AwayFromZero)) * round;
        var minAmt = D("payments_min_amount");
        var maxAmt = D("payments_max_amount");

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "sp-row sp-bill");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "sp-billcell");
        builder.AddMarkupContent(4, "<span class=\"sp-k\">Bill</span>");
        builder.OpenElement(5, "b");
        builder.AddContent(6, Money(bill));
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenComponent<MudIcon>(7);
        builder.AddComponentParameter(8, "Icon", Icons.ArrowForward);
        builder.AddComponentParameter(9, "Size", Size.Small);
        builder.AddComponentParameter(10, "Class", "sp-arrow");
        builder.CloseComponent();
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "sp-billcell sp-billcell--due");
        builder.AddMarkupContent(13, "<span class=\"sp-k\">Due (cash)</span>");
        builder.OpenElement(14, "b");
        builder.AddContent(15, Money(due));
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "sp-note sp-note--inline");
        // Only a non-negative difference gets an explicit plus sign; a negative one carries its
        // own minus from ToString, e.g. "+0.03" or "-0.07".
        builder.AddContent(18, round > 0 ? $"Rounded {(roundDown ? "down" : "to the nearest")} {Money(round)}: {(due - bill >= 0 ? "+" : "")}{(due - bill).ToString("0.00", CultureInfo.InvariantCulture)}, on the payment types that round" : "No rounding");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "sp-note");
        // Either limit alone or both are described, joined by " or " only when both are set, e.g.
        // "A payment line below R10.00 or above R5,000.00 needs a manager".
        builder.AddContent(21, minAmt is not null || maxAmt is not null
            ? $"A payment line {(minAmt is { } mn ? "below " + Money(mn) : "")}{(minAmt is not null && maxAmt is not null ? " or " : "")}{(maxAmt is { } mx ? "above " + Money(mx) : "")} needs a manager"
            : "Any payment amount");
        builder.AddContent(22, " · ");
        builder.AddContent(23, B("display_confirmation_before_settle") ? "a confirmation before finalizing" : "finalizes without a confirmation");
        builder.AddContent(24, " · ");
        // The print-prompt flag is read only when receipt printing is enabled.
        builder.AddContent(25, B("salesreceipt_printenabled") ? (B("salesreceipt_printprompt") ? "asks to print the receipt" : "prints the receipt") : "no receipt");
        builder.CloseElement();
    };

    // ---- The 40-column slip shared by three groups ------------------------------------------

    /// <summary>A 40-character mono slip. The three screens that print one differ by which flags
    /// they show, not by geometry - so the group's own rule is read off <see cref="Get"/>.</summary>
    RenderFragment Slip() => builder =>
    {
        var rule = Group == "kitchenslip" ? "kitchenreceipt" : Group; // KitchenSlip's rules live on the kitchenreceipt block
        var kitchen = Group == "kitchenslip";
        // The kitchen slip never shows a logo. Other keys are built from rule plus a suffix, e.g.
        // "guestcheck_printlogotype1".
        var logo = !kitchen && B($"{rule}_printlogotype1");
        var consolidate = B($"{rule}_consolidate");
        var groupby = B($"{rule}_groupby");
        var modQty = B($"{rule}_modifierqty");
        var space = kitchen && B("kitchenreceipt_itemspace");
        // Counts extra copies on top of the first: a copiesqty of 2 gives 3 copies, and an unset
        // or negative value gives 1. The kitchen slip always counts 1 and never prints the copies
        // note.
        var copies = kitchen ? 1 : 1 + Math.Max(0, I($"{rule}_copiesqty") ?? 0);

        // Each line holds its text, a right-hand amount, and whether it is a heading or a modifier
        // row; those two flags pick the CSS class below.
        var lines = new List<(string Text, string Amt, bool Head, bool Mod)>();
        // Headings appear only with group-by on; the item rows are the same either way.
        if (groupby) lines.Add(("-- Hot Drinks --", "", true, false));
        if (consolidate) AddItem(2, "Cappuccino", 32m, "Oat milk"); // two rung up separately, sent as one
        else { AddItem(1, "Cappuccino", 32m, "Oat milk"); AddItem(1, "Cappuccino", 32m, "Oat milk"); }
        if (groupby) lines.Add(("-- Breakfast --", "", true, false));
        AddItem(1, "Eggs Benedict", 89.90m, "Salt");

        var total = consolidate ? 153.90m : 153.90m; // a figure for the slip, not new data

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "sp-row");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "sp-slip");
        if (logo)
        {
            builder.AddMarkupContent(4, "<div class=\"sp-logo\">[ printer logo ]</div>");
        }
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "sp-slip-head");
        // Kitchen slips carry a fixed order header, and the other slips a sample venue name.
        builder.AddContent(7, kitchen ? "KITCHEN  T5  #48  Pawel D." : "The Jacaranda Kitchen");
        builder.CloseElement();
        foreach (var l in lines)
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", l.Head ? "sp-l sp-l--head" : l.Mod ? "sp-l sp-l--mod" : "sp-l");
            builder.OpenElement(10, "span");
            // Empty text, as added for item spacing, is written as a single space so the span has
            // content.
            builder.AddContent(11, l.Text.Length == 0 ? " " : l.Text);
            builder.CloseElement();
            builder.OpenElement(12, "span");
            builder.AddContent(13, l.Amt);
            builder.CloseElement();
            builder.CloseElement();
        }
        // Only non-kitchen slips carry amounts and a TOTAL row, since kitchen item lines get an
        // empty amount.
        if (!kitchen)
        {
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "sp-l sp-l--total");
            builder.AddMarkupContent(16, "<span>TOTAL</span>");
            builder.OpenElement(17, "span");
            builder.AddContent(18, Money(total));
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "sp-note sp-note--side");
        builder.AddContent(21, consolidate ? "Identical lines merged" : "Every line as rung up");
        builder.AddMarkupContent(22, "<br>");
        builder.AddContent(23, groupby ? "Group headings (when All Receipts > Group by mode is set)" : "No group headings");
        builder.AddMarkupContent(24, "<br>");
        builder.AddContent(25, modQty ? "Modifier quantity printed (\"2 * Oat milk\")" : "Modifier names only");
        if (!kitchen)
        {
            builder.AddMarkupContent(26, "<br>");
            builder.AddContent(27, logo ? "The printer's logo at the top" : "No logo");
            builder.AddMarkupContent(28, "<br>");
            builder.AddContent(29, copies == 1 ? "One copy" : $"{copies} copies");
        }
        if (kitchen)
        {
            builder.AddMarkupContent(30, "<br>");
            builder.AddContent(31, space ? "A blank line between items" : "Items one under the other");
        }
        builder.CloseElement();
        builder.CloseElement();

        // Adds an item row, then its modifier row indented three spaces when a modifier is given,
        // then a blank row when kitchen spacing is on. For q 2 at 32.00 this gives "2 x
        // Cappuccino" with "64.00", then "   2 * Oat milk" or just "   Oat milk". It reads lines,
        // kitchen, modQty and space from the enclosing builder, all assigned before the first
        // call.
        void AddItem(int q, string name, decimal each, string? mod = null)
        {
            lines.Add(($"{q} x {name}", kitchen ? "" : (q * each).ToString("0.00", CultureInfo.InvariantCulture), false, false));
            if (mod is not null) lines.Add((modQty ? $"   {q} * " + mod : "   " + mod, "", false, true));
            if (space) lines.Add(("", "", false, false));
        }
    };
}
