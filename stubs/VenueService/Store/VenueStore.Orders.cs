// Stand-in for the venue POS service (see Program.cs). Orders: their lines, payments and totals.
using JalsaLix.ApiContracts;

namespace VenueService;

/// <summary>Receipt status and type numbers as the client labels them (PosEnumLabels).</summary>
public static class OrderCodes
{
    public const int Pending = 0, Voided = 16, Deleted = 17, Finished = 255;
    public const int Purchase = 0, Refund = 1;

    public static string StatusName(int status) => status switch
    {
        Pending => "Pending", Voided => "Voided", Deleted => "Deleted", Finished => "Finished", _ => status.ToString(),
    };
}

/// <summary>
/// One order (a receipt while it is open, and after): who owns it, where it is, its lines and
/// payments. Every amount is worked out from the lines and payments by <see cref="Totals"/>.
/// </summary>
public sealed class VenueOrder
{
    public Guid Id { get; set; }
    public int Nr { get; set; }
    public int EodNr { get; set; }
    public Guid EodId { get; set; }
    /// <summary>"EOD:number" as given when the order was opened; it stays when an open order moves on to the next day.</summary>
    public string Number { get; set; } = "";
    public int Status { get; set; }
    public bool IsRefund { get; set; }
    /// <summary>OpenOrderArgs_Api.receipt_type: how the order is served (device, takeaway, delivery).</summary>
    public int ServeType { get; set; }
    public int? TableNr { get; set; }
    /// <summary>The table the order stood on before its table was merged into another.</summary>
    public int? MergedFromTable { get; set; }
    public string? Tag { get; set; }
    public int Guests { get; set; }
    public Guid UserId { get; set; }
    public string UserName { get; set; } = "";
    public Guid? PriceLevelId { get; set; }
    public Guid? CustomerId { get; set; }
    public Guid? AddressId { get; set; }
    public string? DeliveryAddress { get; set; }
    public string? DeliveryInstructions { get; set; }
    public string? DeliveryMobile { get; set; }
    public string? DeliveryName { get; set; }
    public int? OrderState { get; set; }
    public ulong Created { get; set; }
    public ulong Modified { get; set; }
    public ulong? Finalized { get; set; }
    public ulong? KitchenSent { get; set; }
    public ulong? Printed { get; set; }
    public ulong? PaymentChanged { get; set; }
    public int PaymentChangeQty { get; set; }
    public int PrintQty { get; set; }
    public int CopiesQty { get; set; }
    public int? CreatedCrNr { get; set; }
    public int? ClosedCrNr { get; set; }
    public Guid? SessionId { get; set; }
    public Guid? ClockinId { get; set; }
    public Guid? DiscountId { get; set; }
    public decimal? DiscountValue { get; set; }
    public string? DiscountComment { get; set; }
    public string? DiscountBy { get; set; }
    public string? DiscountMgr { get; set; }
    public Guid? GratuityId { get; set; }
    public decimal? TipValue { get; set; }
    public decimal? ChargeValue { get; set; }
    public bool ChargeIsPercent { get; set; }
    public bool KitchenHold { get; set; }
    public Guid? SplitNr { get; set; }
    public int GuestNr { get; set; }
    public Guid? DeleteCodeId { get; set; }
    public string? VoidComment { get; set; }
    public string? VoidedBy { get; set; }
    public Guid? SourceReceiptId { get; set; }
    public long Stamp { get; set; } = 1;
    public long ContentStamp { get; set; } = 1;
    public Guid? ClaimSession { get; set; }
    public string? ClaimBy { get; set; }
    public long ClaimUnix { get; set; }
    public List<VenueLine> Lines { get; } = [];
    public List<VenuePayment> Payments { get; } = [];

    public bool IsOpen => Status == OrderCodes.Pending;
    public IEnumerable<VenueLine> Live => Lines.Where(l => !l.Voided);
    public IEnumerable<VenuePayment> LivePayments => Payments.Where(p => !p.Voided);

    /// <summary>A change to what the order holds (lines, payments, amounts): both stamps move.</summary>
    public void Touch(bool content = true)
    {
        Stamp++;
        if (content) ContentStamp++;
        Modified = (ulong)Wire.NowUnix;
    }
}

/// <summary>One line: an item, or a modifier under its parent item.</summary>
public sealed class VenueLine
{
    public Guid Id { get; set; }
    public Guid? ArticleId { get; set; }
    public string Name { get; set; } = "";
    public int Qty { get; set; }
    /// <summary>The weight of a scale line; otherwise the quantity.</summary>
    public decimal Measure { get; set; }
    public bool IsScale { get; set; }
    /// <summary>The price was typed in (or set by hand), so a price level change leaves it.</summary>
    public bool OpenPriced { get; set; }
    public decimal UnitBrutto { get; set; }
    public decimal TaxRate { get; set; }
    public Guid? GroupId { get; set; }
    public Guid? DepartmentId { get; set; }
    public Guid? PriceLevelId { get; set; }
    public bool IsModifier { get; set; }
    public Guid? ParentId { get; set; }
    public Guid? ModifTempId { get; set; }
    public Guid? ModifItemId { get; set; }
    public decimal? ModifierOpenQty { get; set; }
    public bool Voided { get; set; }
    public ulong? VoidedAt { get; set; }
    public string? VoidedBy { get; set; }
    public string? VoidedExeBy { get; set; }
    public Guid? DeleteCodeId { get; set; }
    public string? VoidComment { get; set; }
    public bool Sent { get; set; }
    public ulong? SentUnix { get; set; }
    public bool Held { get; set; }
    public bool Takeaway { get; set; }
    public int Seat { get; set; }
    public string? Tag { get; set; }
    public Guid? DiscountId { get; set; }
    public decimal? DiscountValue { get; set; }
    public string? DiscountComment { get; set; }
    public string? DiscountBy { get; set; }
    public int DisplayWeight { get; set; }
    public ulong Created { get; set; }
    public Guid RingUpUserId { get; set; }
    public string RingUpUserName { get; set; } = "";
}

/// <summary>One tender on an order: base amount, tip and cashback kept apart.</summary>
public sealed class VenuePayment
{
    public Guid Id { get; set; }
    public Guid PaymentId { get; set; }
    public string Name { get; set; } = "";
    public bool IsCash { get; set; }
    public decimal Base { get; set; }
    public decimal Tip { get; set; }
    public decimal Cashback { get; set; }
    /// <summary>Cash handed back because more was tendered than was due (not part of the payment).</summary>
    public decimal Change { get; set; }
    public bool Voided { get; set; }
    public ulong Created { get; set; }
    public Guid UserId { get; set; }
    public string UserName { get; set; } = "";
    public Guid? CustomerId { get; set; }
    /// <summary>Where the cash went: a drawer cash-up or a staff cash-up.</summary>
    public Guid? CashupId { get; set; }
    public Guid? UserCashupId { get; set; }
    public decimal Total => Base + Tip + Cashback;
}

/// <summary>
/// An order's amounts, worked out from its lines and payments. Line prices are gross; item
/// discounts come off each line, the check discount off what is left (shared over the lines in
/// proportion), then the service charge and the check tip go on top.
/// </summary>
public sealed record Totals(
    decimal Goods, decimal ItemDiscount, decimal CheckDiscount, decimal Charge, decimal Tip,
    decimal Paid, decimal PaymentTips, decimal Cashback, decimal Tax,
    IReadOnlyDictionary<Guid, decimal> LineNet)
{
    public decimal Discount => ItemDiscount + CheckDiscount;
    /// <summary>What was sold, after discounts: the revenue.</summary>
    public decimal Subtotal => Goods - Discount;
    public decimal Due => Subtotal + Charge + Tip;
    public decimal Rest => Due - Paid;
    public decimal Netto => Subtotal - Tax;
    public decimal Gratuity => Charge + Tip + PaymentTips;
}

public sealed partial class VenueStore
{
    public List<VenueOrder> Orders { get; } = [];

    public VenueOrder? Order(Guid id) => Orders.FirstOrDefault(o => o.Id == id);

    public static decimal Money(decimal v) => Math.Round(v, 2, MidpointRounding.AwayFromZero);

    /// <summary>A line's gross amount before discounts (negative on a refund).</summary>
    public static decimal Gross(VenueOrder o, VenueLine l) => Money(l.UnitBrutto * (l.IsScale ? l.Measure : l.Qty)) * (o.IsRefund ? -1 : 1);

    /// <summary>The discount a line's own discount takes off its gross amount.</summary>
    public decimal LineDiscount(VenueOrder o, VenueLine l)
    {
        if (l.DiscountId is not { } id || Table<Discount_Api>().Find(id) is not Discount_Api d) return 0;
        var gross = Gross(o, l);
        var value = l.DiscountValue ?? d.discount_value ?? 0;
        var off = d.discount_type == 1 ? Money(gross * value / 100m) : Math.Min(Math.Abs(gross), value) * Math.Sign(gross);
        return d.discount_maxvalue is { } max && Math.Abs(off) > max ? max * Math.Sign(gross) : off;
    }

    public Totals TotalsOf(VenueOrder o)
    {
        var lines = o.Live.ToList();
        var goods = lines.Sum(l => Gross(o, l));
        var afterItem = lines.ToDictionary(l => l.Id, l => Gross(o, l) - LineDiscount(o, l));
        var itemDiscount = goods - afterItem.Values.Sum();
        var discountBase = afterItem.Values.Sum();
        var checkDiscount = 0m;
        if (o.DiscountId is { } did && Table<Discount_Api>().Find(did) is Discount_Api d)
        {
            var value = o.DiscountValue ?? d.discount_value ?? 0;
            checkDiscount = d.discount_type == 1 ? Money(discountBase * value / 100m) : Math.Min(Math.Abs(discountBase), value) * Math.Sign(discountBase);
            if (d.discount_maxvalue is { } max && Math.Abs(checkDiscount) > max) checkDiscount = max * Math.Sign(discountBase);
        }
        // The check discount is shared over the lines in proportion, so each line's tax follows it.
        var net = new Dictionary<Guid, decimal>();
        var left = checkDiscount;
        for (var i = 0; i < lines.Count; i++)
        {
            var share = i == lines.Count - 1 ? left : discountBase == 0 ? 0 : Money(checkDiscount * afterItem[lines[i].Id] / discountBase);
            left -= share;
            net[lines[i].Id] = afterItem[lines[i].Id] - share;
        }
        var tax = lines.Sum(l => Money(net[l.Id] - net[l.Id] / (1 + l.TaxRate / 100m)));
        var subtotal = discountBase - checkDiscount;
        var charge = o.ChargeValue is { } c ? (o.ChargeIsPercent ? Money(subtotal * c / 100m) : c) : 0;
        var payments = o.LivePayments.ToList();
        return new Totals(goods, itemDiscount, checkDiscount, charge, o.TipValue ?? 0,
            payments.Sum(p => p.Base), payments.Sum(p => p.Tip), payments.Sum(p => p.Cashback), tax, net);
    }

    /// <summary>The next order number of an EOD.</summary>
    public int NextOrderNr(int eodNr) => Orders.Where(o => o.EodNr == eodNr).Select(o => o.Nr).DefaultIfEmpty(0).Max() + 1;

    public Desk_Api? Desk(int? tableNr) => tableNr is { } nr
        ? Table<Desk_Api>().Of<Desk_Api>().FirstOrDefault(d => d.desk_nr == nr) : null;

    /// <summary>"Table 4", or the tab's name, or "Tab".</summary>
    /// <summary>The table as the clients key it: its number, ":guest" added on a leg of a split table; null on a tab.</summary>
    public static string? DeskOf(VenueOrder o) => o.TableNr is { } t ? o.SplitNr is null ? $"{t}" : $"{t}:{o.GuestNr}" : null;

    public string PlaceOf(VenueOrder o) => Desk(o.TableNr)?.desk_descr ?? (o.TableNr is { } t ? $"Table {t}" : o.Tag is { Length: > 0 } tag ? tag : "Tab");

    public PriceLevel_Api? PriceLevel(Guid? id) => id is { } g ? Table<PriceLevel_Api>().Find(g) as PriceLevel_Api : null;

    public Customer_Api? Customer(Guid? id) => id is { } g ? Table<Customer_Api>().Find(g) as Customer_Api : null;

    public Article_Api? Article(Guid? id) => id is { } g ? Table<Article_Api>().Find(g) as Article_Api : null;

    /// <summary>The full order as the order screens read it.</summary>
    public OrderSnapshot_Api Snapshot(VenueOrder o, Caller? viewer)
    {
        var t = TotalsOf(o);
        var pl = PriceLevel(o.PriceLevelId);
        var customer = Customer(o.CustomerId);
        var state = Table<OrderState_Api>().Of<OrderState_Api>().FirstOrDefault(s => s.orderstate_value == o.OrderState);
        var currency = Table<Currency_Api>().Of<Currency_Api>().FirstOrDefault(c => c.currency_is_default);
        var busy = ClaimedByOther(o, viewer);
        var siblings = o.SplitNr is { } split ? Orders.Where(x => x.SplitNr == split && x.Id != o.Id && x.Status != OrderCodes.Deleted).ToList() : [];
        return new OrderSnapshot_Api
        {
            order_id = o.Id,
            order_number = o.Number,
            order_status = o.Status,
            order_status_name = OrderCodes.StatusName(o.Status),
            order_receipt_type = o.ServeType,
            order_origin_name = "POS",
            order_origin_type = 0,
            order_created = o.Created,
            order_desk = DeskOf(o),
            order_desk_id = Desk(o.TableNr)?.desk_id,
            order_guests = o.Guests,
            order_user_name = o.UserName,
            order_descr = o.Tag,
            order_pricelevel_id = o.PriceLevelId,
            order_pricelevel_name = pl?.pricelevel_name,
            order_pricelevel_backcolor = pl?.pricelevel_backcolor,
            order_pricelevel_type = pl?.pricelevel_type,
            order_nr = o.Nr,
            order_delivery_address = o.DeliveryAddress,
            order_delivery_mobile = o.DeliveryMobile,
            order_delivery_customer_name = o.DeliveryName,
            order_delivery_instructions = o.DeliveryInstructions,
            order_customer_id = o.CustomerId,
            order_customer_nr = customer?.customer_nr,
            order_customer_name = customer?.customer_name,
            order_customer_balance = customer?.customer_balance,
            order_customer_balance_daily = customer?.customer_balance_daily,
            order_address_id = o.AddressId,
            order_state_value = o.OrderState,
            order_state_name = state?.orderstate_name,
            order_is_busy = busy is not null,
            order_held_by_me = viewer is not null && o.ClaimSession == viewer.SessionId && ClaimFresh(o),
            order_busy_by = busy,
            order_guestqty_max = int.TryParse(SettingsOps.Value(this, "restaurant", "guestqty_max"), out var gmax) ? gmax : 0,
            order_has_held_items = o.Live.Any(l => l.Held && !l.Sent),
            order_is_printed = o.Printed is not null,
            order_is_kitchen_hold = o.KitchenHold,
            order_void_reason_always = SettingsOps.Value(this, "restaurant", "void_reason_always") == "1",
            order_zapper_active = SettingsOps.Value(this, "zapper", "zapper_enabled") == "1",
            stamp = o.Stamp,
            content_stamp = o.ContentStamp,
            order_total_due = t.Due,
            order_paid_brutto = t.Paid,
            order_rest_brutto = t.Rest,
            order_owed_to_settle_brutto = Math.Max(0, t.Rest),
            order_gratuity_brutto = t.Gratuity,
            order_discount_brutto = t.Discount,
            order_tip_brutto = t.Tip,
            order_tip_text = o.GratuityId is { } gid ? NameOf(gid) : null,
            order_charge_brutto = t.Charge,
            order_charge_text = o.ChargeValue is { } cv ? (o.ChargeIsPercent ? $"Service {cv:0.##}%" : "Service charge") : null,
            order_subtotal_brutto = t.Subtotal,
            order_tax_brutto = t.Tax,
            order_goods_brutto = t.Goods,
            order_currency_symbol = currency?.currency_symbol ?? Venue.locale_symbol,
            order_rp_changed_qty = o.PaymentChangeQty,
            order_is_splitted = o.SplitNr is not null,
            order_splitnr = o.SplitNr,
            order_guest_nr = o.GuestNr,
            order_split_siblings = siblings.Select(x => new OrderSplitSibling_Api
            {
                order_id = x.Id, guest_nr = x.GuestNr, order_nr = x.Nr, total_due = TotalsOf(x).Due,
                items_count = x.Live.Count(l => !l.IsModifier), is_busy = ClaimedByOther(x, viewer) is not null, stamp = x.Stamp,
            }).ToList(),
            order_items = Items(o),
            order_payments = o.Payments.Select(p => new OrderPayment_Api
            {
                rp_id = p.Id, payment_id = p.PaymentId, payment_name = p.Name, base_brutto = p.Base, tip_brutto = p.Tip,
                // What the row pays back, the change of cash included: the till's settle question shows it as the change due.
                cashback_brutto = p.Cashback + p.Change, total_brutto = p.Total, is_voided = p.Voided, created = p.Created,
                customer_name = Customer(p.CustomerId)?.customer_name,
                allow_cashback = (Table<Payment_Api>().Find(p.PaymentId) as Payment_Api)?.payment_allow_cashback,
                is_external = false,
            }).ToList(),
        };
    }

    public List<PendingOrderItem_Api> Items(VenueOrder o)
    {
        var t = TotalsOf(o);
        return o.Lines.OrderBy(l => l.DisplayWeight).Select(l => new PendingOrderItem_Api
        {
            item_id = l.Id,
            item_name = l.Name,
            item_qty = l.Qty,
            item_price = l.UnitBrutto,
            item_unit_brutto = l.UnitBrutto,
            item_total = l.Voided ? Gross(o, l) : Gross(o, l) - LineDiscount(o, l),
            item_is_modifier = l.IsModifier,
            item_is_voided = l.Voided,
            item_descr = l.Voided ? l.VoidComment : l.DiscountId is { } d ? NameOf(d) : l.Tag,
            item_row_type = l.IsModifier ? 1 : 0,
            item_is_sent = l.Sent,
            item_sent_unix = l.SentUnix,
            item_is_printed = l.Sent,
            item_is_kitchen_print = l.GroupId is { } g && (Table<Group_Api>().Find(g) as Group_Api)?.group_kitchen_print == true,
            item_is_kitchen_hold = l.Held,
            item_parent_id = l.ParentId,
            item_modiftemp_id = l.ModifTempId,
            item_modifitem_id = l.ModifItemId,
            item_modifier_open_qty = l.ModifierOpenQty,
            item_seat_nr = l.Seat,
            item_split_nr = o.SplitNr,
            item_measure = l.Measure,
            item_one_measure = l.IsScale ? l.Measure : 1,
            item_is_scale = l.IsScale,
            item_display_weight = l.DisplayWeight,
            item_pricelevel_name = PriceLevel(l.PriceLevelId)?.pricelevel_name,
        }).ToList();
    }

    /// <summary>How long a claim on an order holds without any activity by its holder.</summary>
    public const int ClaimSeconds = 300;

    public bool ClaimFresh(VenueOrder o) => o.ClaimSession is not null && Wire.NowUnix - o.ClaimUnix < ClaimSeconds
                                           && Tokens.Values.Any(t => t.SessionId == o.ClaimSession);

    /// <summary>Who holds the order open elsewhere ("Walt Waiter on POS #1"); null when free or held by <paramref name="viewer"/>.</summary>
    public string? ClaimedByOther(VenueOrder o, Caller? viewer)
        => ClaimFresh(o) && o.ClaimSession != viewer?.SessionId ? o.ClaimBy : null;

    /// <summary>The order as a row of the receipt lists.</summary>
    public Receipt_Api ReceiptRow(VenueOrder o)
    {
        var t = TotalsOf(o);
        var pl = PriceLevel(o.PriceLevelId);
        var customer = Customer(o.CustomerId);
        var cashup = o.Payments.Select(p => p.CashupId).FirstOrDefault(id => id is not null) is { } cid ? DrawerCashups.FirstOrDefault(c => c.Id == cid) : null;
        return new Receipt_Api
        {
            receipt_id = o.Id,
            receipt_nr = o.Nr,
            receipt_number = o.Number,
            receipt_finalized = o.Finalized,
            receipt_total = t.Due,
            receipt_type = o.IsRefund ? OrderCodes.Refund : OrderCodes.Purchase,
            receipt_type_name = o.IsRefund ? "Refund" : "Purchase",
            receipt_status = o.Status,
            receipt_status_name = OrderCodes.StatusName(o.Status),
            receipt_eod_nr = o.EodNr,
            receipt_user_name = o.UserName,
            receipt_employee_name = o.UserName,
            receipt_created_by = o.Lines.FirstOrDefault()?.RingUpUserName ?? o.UserName,
            receipt_price_level_name = pl?.pricelevel_name,
            receipt_price_level_backcolor = pl?.pricelevel_backcolor,
            receipt_desk = PlaceOf(o),
            receipt_orgin_id = 0,
            receipt_orgin_type_name = "POS",
            receipt_created = o.Created,
            receipt_created_pos = o.CreatedCrNr,
            receipt_closed_pos = o.ClosedCrNr,
            receipt_tag = o.Tag,
            receipt_guests = o.Guests,
            receipt_tip = t.Gratuity,
            receipt_all_discounts = t.Discount,
            receipt_discount = t.CheckDiscount,
            receipt_discount_pct = o.DiscountId is { } d && Table<Discount_Api>().Find(d) is Discount_Api { discount_type: 1 } dp ? o.DiscountValue ?? dp.discount_value ?? 0 : 0,
            receipt_discount_comment = o.DiscountComment,
            receipt_discount_name = o.DiscountId is { } dn ? NameOf(dn) : null,
            receipt_discount_by = o.DiscountBy,
            receipt_discount_mgr = o.DiscountMgr,
            receipt_printed = o.Printed,
            receipt_print_qty = o.PrintQty,
            receipt_copies_qty = o.CopiesQty,
            receipt_kitchen_sent = o.KitchenSent,
            receipt_modified = o.Modified,
            receipt_payment_changed = o.PaymentChanged,
            receipt_payment_change_qty = o.PaymentChangeQty,
            receipt_customer_name = customer?.customer_name ?? o.DeliveryName,
            receipt_customer_tel = customer?.customer_tel ?? o.DeliveryMobile,
            receipt_customer_nr = customer?.customer_nr,
            receipt_delivery_address = o.DeliveryAddress,
            receipt_delivery_instructions = o.DeliveryInstructions,
            receipt_cashup_name = cashup?.Label,
            receipt_cashup_nr = cashup?.Nr,
            receipt_cash_drawer = cashup?.Label,
            receipt_order_state = Table<OrderState_Api>().Of<OrderState_Api>().FirstOrDefault(s => s.orderstate_value == o.OrderState)?.orderstate_name,
            receipt_open_seconds = (int)((long)(o.Finalized ?? (ulong)Wire.NowUnix) - (long)o.Created),
            receipt_calculated = o.Modified,
        };
    }

    /// <summary>The order as a row of the pending-order lists, seen by <paramref name="viewer"/>.</summary>
    public PendingOrder_Api PendingRow(VenueOrder o, Caller viewer, bool withItems)
    {
        var pl = PriceLevel(o.PriceLevelId);
        var state = Table<OrderState_Api>().Of<OrderState_Api>().FirstOrDefault(s => s.orderstate_value == o.OrderState);
        var t = TotalsOf(o);
        return new PendingOrder_Api
        {
            order_id = o.Id,
            order_number = o.Number,
            order_status = o.Status,
            order_status_name = OrderCodes.StatusName(o.Status),
            order_origin_name = "POS",
            order_created = o.Created,
            order_desk = DeskOf(o),
            order_desk_id = Desk(o.TableNr)?.desk_id,
            order_guests = o.Guests,
            order_total_due = t.Due,
            order_user_name = o.UserName,
            order_user_id = o.UserId,
            order_is_mine = o.UserId == viewer.UserId,
            order_can_open = o.UserId == viewer.UserId || Granted(viewer, Rights.Authorize),
            order_descr = o.Tag,
            order_pricelevel_id = o.PriceLevelId,
            order_pricelevel_name = pl?.pricelevel_name,
            order_pricelevel_backcolor = pl?.pricelevel_backcolor,
            order_pricelevel_type = pl?.pricelevel_type,
            order_pricelevel_display_weight = pl?.pricelevel_display_weight,
            order_nr = o.Nr,
            order_delivery_address = o.DeliveryAddress,
            order_delivery_mobile = o.DeliveryMobile,
            order_delivery_customer_name = o.DeliveryName,
            order_is_new = o.KitchenSent is null,
            order_is_busy = ClaimedByOther(o, viewer) is not null,
            order_is_printed = o.Printed is not null,
            order_is_kitchen_hold = o.KitchenHold,
            order_is_refund = o.IsRefund,
            order_is_splitted = o.SplitNr is not null,
            // 0 nothing paid, 1 partly paid, 2 paid in full.
            order_paid_state = t.Paid == 0 ? 0 : t.Rest > 0 ? 1 : 2,
            order_orderstate_backcolor = state?.orderstate_backcolor,
            order_orderstate_name = state?.orderstate_name,
            order_items = withItems ? Items(o) : null,
        };
    }
}
