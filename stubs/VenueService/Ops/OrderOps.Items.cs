// Stand-in for the venue POS service (see Program.cs). Order ops on items: adding, voiding, modifiers, prices, the kitchen.
using System.Text;
using JalsaLix.ApiContracts;
using E = JalsaLix.ApiContracts.OrderOpErrors;

namespace VenueService;

public static partial class OrderOps
{
    /// <summary>
    /// The article a menu button, a modifier button, an article id, a PLU or a typed code (PLU or
    /// barcode) stands for, with the price the button sets, if any.
    /// </summary>
    private static (Article_Api Article, decimal? ButtonPrice, Guid? ModifTemp) Resolve(VenueStore store, Guid? buttonId, Guid? articleId, int? plu, string? code)
    {
        Article_Api? a = null;
        decimal? price = null;
        Guid? template = null;
        if (buttonId is { } b)
        {
            var menuButton = store.Table<Menu_Api>().Of<Menu_Api>().SelectMany(m => m.menu_categories ?? [])
                .SelectMany(c => c.category_buttons ?? []).FirstOrDefault(x => x.button_id == b);
            if (menuButton is not null) a = store.Article(menuButton.button_article_id);
            foreach (var t in store.Table<ModifierTemplate_Api>().Of<ModifierTemplate_Api>())
                if ((t.modifier_template_steps ?? []).SelectMany(s => s.step_buttons ?? []).FirstOrDefault(x => x.button_id == b) is { } mb)
                {
                    a = store.Article(mb.button_article_id);
                    price = mb.button_add_cost ? mb.button_brutto : 0;
                    template = t.modifier_template_id;
                }
            a ??= store.Article(b);
        }
        a ??= store.Article(articleId);
        var arts = store.Table<Article_Api>().Of<Article_Api>().Where(x => x.article_is_active).ToList();
        if (a is null && plu is { } p) a = arts.FirstOrDefault(x => x.article_plu == p);
        if (a is null && Text(code) is { } c)
            a = arts.FirstOrDefault(x => x.article_plu?.ToString() == c || x.article_barcode?.ToString() == c || x.article_online_code == c);
        if (a is null && buttonId is null && articleId is null && Text(code) is { } typed) throw OrderCtx.Fail($"No item has the PLU or barcode {typed}.");
        if (a is null) throw OrderCtx.Fail("That item is not on the menu: reload the menu.");
        if (!a.article_is_active) throw OrderCtx.Fail($"{a.article_name} is not for sale.");
        return (a, price, template);
    }

    /// <summary>Takes stock of counted articles; OUT_OF_STOCK unless the cashier accepted the warning.</summary>
    private static void TakeStock(OrderCtx ctx, IEnumerable<(Article_Api Article, decimal Qty)> wanted, bool allow)
    {
        var need = wanted.Where(w => w.Article.article_is_stock && w.Article.article_stock_qty is not null)
            .GroupBy(w => w.Article).Select(g => (Article: g.Key, Qty: g.Sum(x => x.Qty))).ToList();
        if (!allow && need.FirstOrDefault(n => n.Qty > n.Article.article_stock_qty) is { Article: { } short_ } n)
            throw new OpRefusal(E.OUT_OF_STOCK, $"{short_.article_name}: only {short_.article_stock_qty:0.##} left.");
        foreach (var x in need) x.Article.article_stock_qty -= x.Qty;
    }

    private static void ReturnStock(OrderCtx ctx, IEnumerable<VenueLine> lines)
    {
        foreach (var l in lines.Where(l => !l.Sent).ToList())
            if (ctx.Store.Article(l.ArticleId) is { article_is_stock: true, article_stock_qty: not null } a) a.article_stock_qty += l.IsScale ? l.Measure : l.Qty;
    }

    private static VenueLine ModifierLine(OrderCtx ctx, VenueOrder o, VenueLine parent, Article_Api a, decimal? buttonPrice, Guid? template,
        decimal? openQty, decimal? openPrice, string? name)
    {
        var line = ctx.Store.NewLine(o, a, parent.Qty, null, name, null, ctx.Actor.user_id, ctx.Actor.user_name);
        var unit = openPrice ?? buttonPrice ?? line.UnitBrutto;
        line.UnitBrutto = VenueStore.Money(unit * (openQty ?? 1));
        line.OpenPriced = openPrice is not null;
        line.IsModifier = true;
        line.ParentId = parent.Id;
        line.ModifTempId = template;
        line.ModifItemId = a.article_id;
        line.ModifierOpenQty = openQty;
        line.Seat = parent.Seat;
        return line;
    }

    /// <summary>Puts modifier lines right after their parent in the display order.</summary>
    private static void Renumber(VenueOrder o)
    {
        var order = o.Lines.Where(l => !l.IsModifier).OrderBy(l => l.DisplayWeight)
            .SelectMany(p => new[] { p }.Concat(o.Lines.Where(m => m.ParentId == p.Id).OrderBy(m => m.DisplayWeight))).ToList();
        for (var i = 0; i < order.Count; i++) order[i].DisplayWeight = i;
    }

    private static void AddItems(OrderCtx ctx, OrderOpCommand_Api cmd)
    {
        var a = cmd.AddItems ?? new AddItemsArgs_Api();
        var o = ctx.Need;
        var store = ctx.Store;
        if (a.lines is not { Count: > 0 }) throw OrderCtx.Fail("There are no items to add.");
        var planned = new List<(AddItemLine_Api Line, Article_Api Article, decimal? Price, List<(Article_Api A, decimal? P, Guid? T, AddItemModifier_Api M)> Mods)>();
        for (var i = 0; i < a.lines.Count; i++)
        {
            var line = a.lines[i];
            var (art, buttonPrice, _) = Resolve(store, line.menuitem_id, line.article_id, line.plu, line.code);
            var (price, _, open) = store.PriceOf(art, o.PriceLevelId);
            var needsPrice = (open || price is null) && line.open_price_brutto is null;
            var needsWeight = art.article_is_scale && line.weight is null;
            var needsName = art.article_open_text && Text(line.open_name) is null;
            if (needsPrice || needsWeight || a.ask_open_input && needsName)
                throw new OpRefusal(E.OPEN_INPUT_REQUIRED, $"{art.article_name}: enter the {(needsPrice ? "price" : needsWeight ? "weight" : "name")}.",
                    new OpenInput_Api
                    {
                        line_index = i, article_name = art.article_name, needs_price = needsPrice, needs_weight = needsWeight,
                        needs_name = needsName, default_name = art.article_name, is_scale = art.article_is_scale,
                    });
            if (line.open_price_brutto is < 0) throw OrderCtx.Fail("A price cannot be below zero.");
            var mods = (line.modifiers ?? []).Select(m =>
            {
                var (ma, mp, mt) = Resolve(store, m.modifitem_id, null, null, null);
                return (ma, mp, mt, m);
            }).ToList();
            planned.Add((line, art, line.open_price_brutto ?? buttonPrice, mods));
        }
        TakeStock(ctx, planned.SelectMany(p => new[] { (p.Article, p.Article.article_is_scale ? p.Line.weight ?? 0 : Qty(p.Line)) }
            .Concat(p.Mods.Select(m => (m.A, Qty(p.Line) * (m.M.open_qty ?? 1))))), a.allow_out_of_stock);
        foreach (var p in planned)
        {
            var line = store.NewLine(o, p.Article, p.Article.article_is_scale ? 1 : Qty(p.Line), p.Price, p.Line.open_name, p.Line.weight, ctx.Actor.user_id, ctx.Actor.user_name);
            line.OpenPriced = p.Line.open_price_brutto is not null;
            o.Lines.Add(line);
            foreach (var m in p.Mods) o.Lines.Add(ModifierLine(ctx, o, line, m.A, m.P, m.T, m.M.open_qty, null, null));
        }
        Renumber(o);
        o.Touch();
        static int Qty(AddItemLine_Api l) => l.qty <= 0 ? 1 : (int)Math.Ceiling(l.qty);
    }

    private static void CheckReason(OrderCtx ctx, Guid? codeId, string? comment)
    {
        var store = ctx.Store;
        if (codeId is { } id)
        {
            var code = store.Table<DeleteCode_Api>().Find(id) as DeleteCode_Api ?? throw OrderCtx.Fail("There is no such void reason.");
            if (code.deletecode_comment && Text(comment) is null) throw OrderCtx.Fail($"\"{code.deletecode_name}\" needs a comment.");
        }
        else if (SettingsOps.Value(store, "restaurant", "void_reason_always") == "1") throw OrderCtx.Fail("Pick a reason for the void.");
    }

    /// <summary>Marks a sent line (and its modifiers) voided with the reason; an unsent one just leaves the order.</summary>
    private static void VoidLine(OrderCtx ctx, VenueOrder o, VenueLine l, Guid? codeId, string? comment)
    {
        var family = o.Lines.Where(x => x.Id == l.Id || x.ParentId == l.Id).ToList();
        if (!l.Sent)
        {
            ReturnStock(ctx, family);
            o.Lines.RemoveAll(family.Contains);
            return;
        }
        foreach (var x in family.Where(x => !x.Voided))
        {
            x.Voided = true;
            x.VoidedAt = VenueStore.Now;
            x.VoidedBy = ctx.Actor.user_name;
            x.VoidedExeBy = ctx.Approver?.user_name;
            x.DeleteCodeId = codeId;
            x.VoidComment = Text(comment) ?? (codeId is { } c ? ctx.Store.NameOf(c) : null);
        }
    }

    private static void VoidItems(OrderCtx ctx, OrderOpCommand_Api cmd)
    {
        var a = cmd.VoidItems ?? new VoidItemsArgs_Api();
        var o = ctx.Need;
        var lines = Lines(o, a.item_ids);
        if (lines.Any(l => l.Sent)) CheckReason(ctx, a.delete_code_id, a.comment);
        if (a.qty_to_void is { } n && (n < 1 || lines.Any(l => n > l.Qty))) throw OrderCtx.Fail("Void at least one and no more than the quantity.");
        var voided = new List<VenueLine>();
        foreach (var l in lines)
        {
            if (a.qty_to_void is { } q && q < l.Qty)
            {
                // A part of the line is voided: the part goes on a line of its own.
                var part = CopyOf(l, q);
                part.Sent = l.Sent;
                part.SentUnix = l.SentUnix;
                foreach (var m in o.Lines.Where(m => m.ParentId == l.Id).ToList()) m.Qty -= q;
                l.Qty -= q;
                l.Measure = l.IsScale ? l.Measure : l.Qty;
                o.Lines.Add(part);
                VoidLine(ctx, o, part, a.delete_code_id, a.comment);
                if (part.Sent) voided.Add(part);
                if (!part.Sent) ReturnStock(ctx, [part]);
            }
            else
            {
                if (l.Sent) voided.Add(l);
                VoidLine(ctx, o, l, a.delete_code_id, a.comment);
            }
        }
        if (voided.Count > 0) Ticket(ctx, o, voided, "void");
        Renumber(o);
        o.Touch();
    }

    private static VenueLine CopyOf(VenueLine l, int qty) => new()
    {
        Id = Guid.NewGuid(), ArticleId = l.ArticleId, Name = l.Name, Qty = qty, Measure = l.IsScale ? l.Measure : qty, IsScale = l.IsScale,
        OpenPriced = l.OpenPriced, UnitBrutto = l.UnitBrutto, TaxRate = l.TaxRate, GroupId = l.GroupId, DepartmentId = l.DepartmentId,
        PriceLevelId = l.PriceLevelId, IsModifier = l.IsModifier, ParentId = l.ParentId, ModifTempId = l.ModifTempId,
        ModifItemId = l.ModifItemId, ModifierOpenQty = l.ModifierOpenQty, Takeaway = l.Takeaway, Seat = l.Seat, Tag = l.Tag,
        DiscountId = l.DiscountId, DiscountValue = l.DiscountValue, DiscountComment = l.DiscountComment, DiscountBy = l.DiscountBy,
        DisplayWeight = l.DisplayWeight, Created = l.Created, RingUpUserId = l.RingUpUserId, RingUpUserName = l.RingUpUserName,
    };

    private static void ChangeItemQty(OrderCtx ctx, OrderOpCommand_Api cmd)
    {
        var a = cmd.ChangeItemQty ?? new ChangeItemQtyArgs_Api();
        var o = ctx.Need;
        var lines = Lines(o, a.item_ids);
        if (lines.Any(l => l.Sent)) throw OrderCtx.Fail("Items already sent to the kitchen are voided, not changed.");
        if (lines.Any(l => l.IsScale)) throw OrderCtx.Fail("A weighed item's quantity is its weight: void it and weigh again.");
        if (lines.Any(l => l.Qty + a.delta < 1)) throw OrderCtx.Fail("The quantity cannot go below one: void the item instead.");
        if (a.delta > 0)
            TakeStock(ctx, lines.SelectMany(l => o.Lines.Where(x => x.Id == l.Id || x.ParentId == l.Id))
                .Select(x => (ctx.Store.Article(x.ArticleId)!, (decimal)a.delta)).Where(x => x.Item1 is not null), false);
        else ReturnStock(ctx, lines.Select(l => CopyOf(l, -a.delta)));
        foreach (var l in lines)
            foreach (var x in o.Lines.Where(x => x.Id == l.Id || x.ParentId == l.Id))
            {
                x.Qty += a.delta;
                x.Measure = x.Qty;
            }
        o.Touch();
    }

    /// <summary>Kitchen tickets for lines, one per printer group that prints in the kitchen.</summary>
    private static void Ticket(OrderCtx ctx, VenueOrder o, List<VenueLine> lines, string kind)
    {
        var store = ctx.Store;
        var groups = lines.Where(l => !l.IsModifier).GroupBy(l =>
        {
            var a = store.Article(l.ArticleId);
            var group = l.GroupId is { } g ? store.Table<Group_Api>().Find(g) as Group_Api : null;
            if (a?.article_kitchen_print == false || group is { group_kitchen_print: false } && a?.article_kitchen_print != true) return null;
            return (a?.article_dev_group_ids ?? []).Select(id => store.NameOf(id)).FirstOrDefault() ?? "Kitchen";
        }).Where(g => g.Key is not null);
        foreach (var g in groups)
        {
            var items = g.Select(l => new KdsItem_Api
            {
                item_id = l.Id, name = l.Name, qty = l.Qty, seat = l.Seat, status = kind, is_void = kind == "void", is_voided = l.Voided,
                kind = kind, lines = [], status_symbol = kind == "void" ? "X" : "",
                modifiers = o.Lines.Where(m => m.ParentId == l.Id && m.Voided == l.Voided).Select(m => m.Name).ToList(),
            }).ToList();
            var text = new StringBuilder();
            text.AppendLine($"{(kind == "void" ? "VOID" : kind == "resend" ? "REPRINT" : "KITCHEN")}  {g.Key}");
            text.AppendLine($"Order {o.Number}  {store.PlaceOf(o)}  {o.UserName}");
            foreach (var i in items)
            {
                text.AppendLine($"{i.qty} x {i.name}" + (i.seat > 0 ? $"  (seat {i.seat})" : ""));
                foreach (var m in i.modifiers) text.AppendLine("   + " + m);
            }
            var ticket = new KitchenTicket
            {
                Id = Guid.NewGuid(), Nr = store.KitchenTickets.Count + 1, OrderId = o.Id, Sent = VenueStore.Now, CrNr = ctx.CrNr,
                DevGroup = g.Key, Kind = kind, Items = items, Text = text.ToString(),
            };
            store.KitchenTickets.Add(ticket);
            store.Print(PrintJob.Kitchen, $"{g.Key} {o.Number}", ticket.Text, ctx.Caller, ctx.Req.ActingCrId, o, ctx.OpId, g.Key);
        }
    }

    private static void SendToKitchen(OrderCtx ctx, bool again)
    {
        var o = ctx.Need;
        var lines = again ? o.Live.Where(l => l.Sent).ToList() : o.Live.Where(l => !l.Sent && !l.Held && !o.KitchenHold).ToList();
        if (lines.Count == 0)
        {
            ctx.Notices.Add(again ? "Nothing has been sent yet." : "There is nothing new to send.");
            return;
        }
        foreach (var l in lines.Where(l => !l.Sent))
        {
            l.Sent = true;
            l.SentUnix = VenueStore.Now;
        }
        Ticket(ctx, o, lines, again ? "resend" : "new");
        o.KitchenSent = VenueStore.Now;
        o.Touch();
    }

    private static void SetHold(OrderCtx ctx, OrderOpCommand_Api cmd)
    {
        var a = cmd.SetHold ?? new SetHoldArgs_Api();
        var o = ctx.Need;
        if (a.item_ids is not { Count: > 0 }) o.KitchenHold = a.hold;
        else
        {
            var lines = Lines(o, a.item_ids);
            if (lines.Any(l => l.Sent)) throw OrderCtx.Fail("Items already sent cannot be held.");
            foreach (var l in lines) l.Held = a.hold;
        }
        o.Touch();
    }

    // ---------- Modifiers, notes, labels ----------

    private static VenueLine Unsent(VenueOrder o, Guid id)
    {
        var l = o.Lines.FirstOrDefault(x => x.Id == id && !x.Voided && !x.IsModifier) ?? throw OrderCtx.Fail("That item is no longer on the order.");
        return l.Sent ? throw OrderCtx.Fail($"{l.Name} was already sent to the kitchen: add a new item instead.") : l;
    }

    private static void AddFreeModifier(OrderCtx ctx, OrderOpCommand_Api cmd)
    {
        var a = cmd.AddFreeModifier ?? new AddFreeModifierArgs_Api();
        var o = ctx.Need;
        var parents = (a.item_ids ?? []).Select(id => Unsent(o, id)).ToList();
        if (parents.Count == 0) throw OrderCtx.Fail("Pick the items first.");
        var (art, price, template) = Resolve(ctx.Store, a.menuitem_id, null, null, null);
        var (_, _, open) = ctx.Store.PriceOf(art, o.PriceLevelId);
        if ((open || a.ask_open_input) && a.open_price_brutto is null)
            throw new OpRefusal(E.OPEN_INPUT_REQUIRED, $"{art.article_name}: enter the price.",
                new OpenInput_Api { article_name = art.article_name, needs_price = true, needs_name = art.article_open_text, default_name = art.article_name });
        TakeStock(ctx, parents.Select(p => (art, p.Qty * (a.qty ?? 1))), false);
        foreach (var p in parents) o.Lines.Add(ModifierLine(ctx, o, p, art, price, template, a.qty, a.open_price_brutto, a.open_name));
        Renumber(o);
        o.Touch();
    }

    private static void RemoveFreeModifiers(OrderCtx ctx, OrderOpCommand_Api cmd)
    {
        var a = cmd.RemoveFreeModifiers ?? new RemoveFreeModifiersArgs_Api();
        var o = ctx.Need;
        var mods = (a.free_modifier_ids ?? []).Select(id => o.Lines.FirstOrDefault(l => l.Id == id && l.ParentId == a.item_id && !l.Voided)
                                                           ?? throw OrderCtx.Fail("That modifier is no longer on the item.")).ToList();
        if (mods.Any(m => m.Sent)) CheckReason(ctx, a.delete_code_id, a.comment);
        foreach (var m in mods) VoidLine(ctx, o, m, a.delete_code_id, a.comment);
        o.Touch();
    }

    private static void EditItemModifiers(OrderCtx ctx, OrderOpCommand_Api cmd)
    {
        var a = cmd.EditItemModifiers ?? new EditItemModifiersArgs_Api();
        var o = ctx.Need;
        var parent = Unsent(o, a.item_id);
        var wanted = (a.modifiers ?? []).Select(m => (R: Resolve(ctx.Store, m.modifitem_id, null, null, null), M: m)).ToList();
        var old = o.Lines.Where(l => l.ParentId == parent.Id).ToList();
        ReturnStock(ctx, old);
        o.Lines.RemoveAll(old.Contains);
        TakeStock(ctx, wanted.Select(w => (w.R.Article, parent.Qty * (w.M.open_qty ?? 1))), a.allow_out_of_stock);
        foreach (var w in wanted) o.Lines.Add(ModifierLine(ctx, o, parent, w.R.Article, w.R.ButtonPrice, w.R.ModifTemp, w.M.open_qty, null, null));
        Renumber(o);
        o.Touch();
    }

    /// <summary>A note for the kitchen, as a line without a price under the newest unsent item of that article.</summary>
    private static void AddKitchenNote(OrderCtx ctx, OrderOpCommand_Api cmd)
    {
        var a = cmd.AddKitchenNote ?? new AddKitchenNoteArgs_Api();
        var o = ctx.Need;
        if (Text(a.note_name) is not { } note) throw OrderCtx.Fail("The note is empty.");
        var parent = o.Live.Where(l => !l.IsModifier && !l.Sent && l.ArticleId == a.article_id).MaxBy(l => l.DisplayWeight)
                     ?? throw OrderCtx.Fail("Add the item first: a note goes with an item not yet sent.");
        o.Lines.Add(new VenueLine
        {
            Id = Guid.NewGuid(), Name = note, Qty = parent.Qty, Measure = parent.Qty, IsModifier = true, ParentId = parent.Id,
            TaxRate = parent.TaxRate, GroupId = parent.GroupId, DepartmentId = parent.DepartmentId, OpenPriced = true,
            Created = VenueStore.Now, RingUpUserId = ctx.Actor.user_id, RingUpUserName = ctx.Actor.user_name, Seat = parent.Seat,
        });
        Renumber(o);
        o.Touch();
    }

    private static void AddLabels(OrderCtx ctx, OrderOpCommand_Api cmd)
    {
        var o = ctx.Need;
        var labels = cmd.AddLabels?.labels ?? [];
        if (labels.Count == 0) throw OrderCtx.Fail("There are no labels to add.");
        var arts = labels.Select(l => (Art: ctx.Store.Article(l.article_id) ?? throw OrderCtx.Fail("That item is not on the menu."), Label: l)).ToList();
        TakeStock(ctx, arts.Select(x => (x.Art, 1m)), false);
        foreach (var x in arts) o.Lines.Add(ctx.Store.NewLine(o, x.Art, 1, null, x.Label.label_name, null, ctx.Actor.user_id, ctx.Actor.user_name));
        Renumber(o);
        o.Touch();
    }

    private static void ReorderItems(OrderCtx ctx, OrderOpCommand_Api cmd)
    {
        var o = ctx.Need;
        var ids = cmd.ReorderItems?.item_ids ?? [];
        var pos = 0;
        foreach (var l in ids.Select(id => o.Lines.FirstOrDefault(l => l.Id == id)).OfType<VenueLine>()
                     .Concat(o.Lines.Where(l => !ids.Contains(l.Id)).OrderBy(l => l.DisplayWeight)).ToList())
            l.DisplayWeight = pos++;
        if (ids.Count > 0 && o.Lines.Any(l => l.IsModifier)) Renumber(o);
        o.Touch();
    }

    // ---------- Prices and discounts ----------

    private static void Reprice(OrderCtx ctx, VenueOrder o, VenueLine l, Guid? priceLevel)
    {
        l.PriceLevelId = priceLevel;
        if (l.OpenPriced || ctx.Store.Article(l.ArticleId) is not { } a) return;
        var (brutto, rate, _) = ctx.Store.PriceOf(a, priceLevel);
        if (brutto is null) return;
        l.UnitBrutto = l.IsModifier ? VenueStore.Money(brutto.Value * (l.ModifierOpenQty ?? 1)) : brutto.Value;
        l.TaxRate = rate;
    }

    private static void SetOrderPriceLevel(OrderCtx ctx, OrderOpCommand_Api cmd)
    {
        var a = cmd.SetOrderPriceLevel ?? new SetOrderPriceLevelArgs_Api();
        var o = ctx.Need;
        var levels = ctx.Store.Table<PriceLevel_Api>().Of<PriceLevel_Api>().Where(p => p.pricelevel_is_active).ToList();
        var pl = Text(a.vipcard) is { } card
            ? levels.FirstOrDefault(p => p.pricelevel_vipcard == card) ?? throw OrderCtx.Fail("That card is not known.")
            : a.pricelevel_id is { } id ? levels.FirstOrDefault(p => p.pricelevel_id == id) ?? throw OrderCtx.Fail("There is no such price level.")
            : levels.MinBy(p => p.pricelevel_display_weight)!;
        var old = o.PriceLevelId;
        o.PriceLevelId = pl.pricelevel_id;
        foreach (var l in o.Live.Where(l => l.PriceLevelId == old)) Reprice(ctx, o, l, pl.pricelevel_id);
        o.Touch();
    }

    private static void SetItemPriceLevel(OrderCtx ctx, OrderOpCommand_Api cmd)
    {
        var a = cmd.SetItemPriceLevel ?? new SetItemPriceLevelArgs_Api();
        var o = ctx.Need;
        var pl = a.pricelevel_id ?? o.PriceLevelId;
        if (ctx.Store.PriceLevel(pl) is null) throw OrderCtx.Fail("There is no such price level.");
        foreach (var l in Lines(o, a.item_ids))
            foreach (var x in o.Live.Where(x => x.Id == l.Id || x.ParentId == l.Id)) Reprice(ctx, o, x, pl);
        o.Touch();
    }

    private static void EditItemPrice(OrderCtx ctx, OrderOpCommand_Api cmd)
    {
        var a = cmd.EditItemPrice ?? new EditItemPriceArgs_Api();
        if (a.one_brutto < 0) throw OrderCtx.Fail("A price cannot be below zero.");
        var o = ctx.Need;
        var l = Lines(o, [a.item_id])[0];
        l.UnitBrutto = VenueStore.Money(a.one_brutto);
        l.OpenPriced = true;
        o.Touch();
    }

    private static Discount_Api? Discount(OrderCtx ctx, Guid id, bool check, string? comment)
    {
        if (id == Guid.Empty) return null;
        var d = ctx.Store.Table<Discount_Api>().Find(id) as Discount_Api;
        if (d is not { discount_is_active: true }) throw OrderCtx.Fail("There is no such discount.");
        if (check ? !d.discount_is_receipt : !d.discount_is_items) throw OrderCtx.Fail($"{d.discount_name} is not for {(check ? "a whole order" : "items")}.");
        if (d.discount_is_comment && Text(comment) is null) throw OrderCtx.Fail($"{d.discount_name} needs a comment.");
        return d;
    }

    private static void SetCheckDiscount(OrderCtx ctx, OrderOpCommand_Api cmd)
    {
        var a = cmd.SetCheckDiscount ?? new SetCheckDiscountArgs_Api();
        var o = ctx.Need;
        var d = Discount(ctx, a.discount_id, true, a.comment);
        if (a.value is < 0) throw OrderCtx.Fail("A discount cannot be below zero.");
        o.DiscountId = d?.discount_id;
        o.DiscountValue = d is null ? null : a.value;
        o.DiscountComment = d is null ? null : Text(a.comment);
        o.DiscountBy = d is null ? null : ctx.Actor.user_name;
        o.DiscountMgr = d is null ? null : ctx.Approver?.user_name;
        o.Touch();
    }

    private static void SetItemDiscount(OrderCtx ctx, OrderOpCommand_Api cmd)
    {
        var a = cmd.SetItemDiscount ?? new SetItemDiscountArgs_Api();
        var d = Discount(ctx, a.discount_id, false, a.comment);
        if (a.value is < 0) throw OrderCtx.Fail("A discount cannot be below zero.");
        EachItem(ctx, a.item_ids, l =>
        {
            l.DiscountId = d?.discount_id;
            l.DiscountValue = d is null ? null : a.value;
            l.DiscountComment = d is null ? null : Text(a.comment);
            l.DiscountBy = d is null ? null : ctx.Actor.user_name;
        });
    }

    private static void SetCheckTip(OrderCtx ctx, OrderOpCommand_Api cmd)
    {
        var a = cmd.SetCheckTip ?? new SetCheckTipArgs_Api();
        var o = ctx.Need;
        if (a.gratuity_id == Guid.Empty || a.value is null)
        {
            o.GratuityId = null;
            o.TipValue = null;
        }
        else
        {
            if (ctx.Store.Table<Gratuity_Api>().Find(a.gratuity_id) is not Gratuity_Api { gratuity_is_active: true })
                throw OrderCtx.Fail("There is no such gratuity.");
            if (a.value < 0) throw OrderCtx.Fail("A gratuity cannot be below zero.");
            o.GratuityId = a.gratuity_id;
            o.TipValue = VenueStore.Money(a.value.Value);
        }
        o.Touch();
    }

    private static void SetServiceCharge(OrderCtx ctx, OrderOpCommand_Api cmd)
    {
        var a = cmd.SetServiceCharge ?? new SetServiceChargeArgs_Api();
        if (a.value is < 0 || a.is_percentage && a.value > 100) throw OrderCtx.Fail("The service charge is out of range.");
        var o = ctx.Need;
        o.ChargeValue = a.value;
        o.ChargeIsPercent = a.is_percentage;
        o.Touch();
    }

    private static void SetOrderRefund(OrderCtx ctx, OrderOpCommand_Api cmd)
    {
        var o = ctx.Need;
        if (o.LivePayments.Any()) throw OrderCtx.Fail("Payments were taken: void them before turning the order into a refund.");
        o.IsRefund = cmd.SetOrderRefund?.refund == true;
        o.Touch();
    }
}
