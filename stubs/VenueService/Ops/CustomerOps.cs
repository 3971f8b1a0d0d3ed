// Stand-in for the venue POS service (see Program.cs). Customers at the till, their balances, Zapper codes and stock counts.
using System.Globalization;
using JalsaLix.ApiContracts;
using R = VenueService.Rights;

namespace VenueService;

/// <summary>Customers as the order screens pick and edit them, and their account balances.</summary>
public static class CustomerOps
{
    public static void Map(OpRegistry ops)
    {
        ops.Add("GetCustomers", c =>
        {
            var f = c.Body<CustomerListRequest_Api>();
            var page = EntityTables.List<Customer_Api>(c, f, where: x => Filtered(x, f));
            if (!f.IncludeAddress) page.Items.ForEach(x => x.customer_addresses = null);
            return Reply.Ok(page);
        });
        ops.Add("GetOrderCustomers", Customers);
        ops.Add("GetOrderCustomerAddresses", Addresses);
        ops.Add("SaveOrderCustomer", SaveOrderCustomer);
        ops.Add("AdjustCustomerBalance", AdjustBalance, R.Customers, R.Write);
        ops.Add("AdjustCustomerBalances", AdjustBalances, R.Customers, R.Write);
        ops.Add("GetZapperPayQr", ZapperQr);
    }

    public static string AddressLine(CustomerAddress_Api a)
        => string.Join(", ", new[] { a.address_line1, a.address_line2, a.address_city, a.address_zip }.Where(s => !string.IsNullOrWhiteSpace(s)));

    /// <summary>
    /// The active customers whose name holds the search text ('#nnnn' one customer number, '*' or
    /// nothing all of them), by name. Editing is offered to all: a save without the customers right
    /// asks for a manager's PIN (SaveOrderCustomer).
    /// </summary>
    private static Reply Customers(OpCall call)
    {
        var search = call.Body<OrderCustomerSearchRequest_Api>().search?.Trim() ?? "";
        int? nr = search.StartsWith('#') ? int.TryParse(search[1..], out var n) ? n : -1 : null;
        var matched = call.Store.Table<Customer_Api>().Of<Customer_Api>().Where(c => c.customer_is_active
            && (nr is { } want ? c.customer_nr == want
                : search is "" or "*" || c.customer_name?.Contains(search, StringComparison.OrdinalIgnoreCase) == true));
        return Reply.Ok(new OrderCustomersResponse_Api
        {
            customers = matched.OrderBy(c => c.customer_name).Select(c => new OrderCustomer_Api
            {
                customer_id = c.customer_id, customer_name = c.customer_name, customer_phone = c.customer_tel, customer_nr = c.customer_nr,
                customer_address_count = c.customer_addresses?.Count ?? 0,
            }).ToList(),
            customers_editable = true,
        });
    }

    private static Reply Addresses(OpCall call)
    {
        var c = call.Store.Customer(call.Body<OrderCustomerAddressesRequest_Api>().customer_id);
        if (c is null) return Reply.Error(new OrderCustomerAddressesResponse_Api(), "There is no such customer.", 404);
        var list = (c.customer_addresses ?? []).OrderBy(a => a.address_display_weight).ToList();
        return Reply.Ok(new OrderCustomerAddressesResponse_Api
        {
            customer_id = c.customer_id, customer_name = c.customer_name,
            addresses = list.Select((a, i) => new OrderCustomerAddressPick_Api
            {
                address_id = a.address_id, address_name = a.address_name, address_text = AddressLine(a), address_is_default = i == 0,
            }).ToList(),
        });
    }

    /// <summary>Creates (empty id) or updates a customer from the till; without the customers right a manager's PIN is needed.</summary>
    private static Reply SaveOrderCustomer(OpCall call)
    {
        var req = call.Body<SaveOrderCustomerRequest_Api>();
        var store = call.Store;
        if (req.op_id != Guid.Empty && store.Replies.TryGetValue(req.op_id, out var done) && done is OrderCustomerDetailResponse_Api again)
        {
            again.replayed = true;
            return Reply.Ok(again);
        }
        if (ApprovalOps.CheckPin(call, new Need(R.Customers, "save customers"), req.override_pin, out _) is { } refused)
            return Reply.Error(new OrderCustomerDetailResponse_Api { code = refused.Code }, refused.Message, 403);
        var d = req.customer;
        if (string.IsNullOrWhiteSpace(d?.customer_name)) return Reply.Error(new OrderCustomerDetailResponse_Api { code = "VALIDATION" }, "The customer needs a name.");
        var table = store.Table<Customer_Api>();
        var c = d.customer_id == Guid.Empty ? null : table.Find(d.customer_id) as Customer_Api;
        if (d.customer_id != Guid.Empty && c is null) return Reply.Error(new OrderCustomerDetailResponse_Api { code = "NOT_FOUND" }, "There is no such customer.", 404);
        c ??= new Customer_Api
        {
            customer_id = Guid.NewGuid(), customer_nr = d.customer_nr ?? EntityOps.NextCustomerNr(store), customer_is_active = true,
            customer_balance = 0, customer_created = VenueStore.Now,
        };
        c.customer_name = d.customer_name.Trim();
        c.customer_modified = VenueStore.Now;
        c.customer_addresses = (d.addresses ?? []).Where(a => a.address_is_active || a.address_id == Guid.Empty).Select((a, i) => new CustomerAddress_Api
        {
            address_id = a.address_id == Guid.Empty ? Guid.NewGuid() : a.address_id, address_name = a.address_name,
            address_line1 = a.address_line1, address_line2 = a.address_line2, address_city = a.address_city, address_zip = a.address_zip,
            address_state = a.address_state, address_tel_areacode = a.address_tel_areacode, address_tel = a.address_tel,
            address_email = a.address_email, address_special_request = a.address_special_request,
            address_display_weight = a.address_is_default ? -1 : i,
        }).OrderBy(a => a.address_display_weight).ToList();
        for (var i = 0; i < c.customer_addresses.Count; i++) c.customer_addresses[i].address_display_weight = i;
        if (c.customer_addresses.FirstOrDefault() is { } first)
            (c.customer_address1, c.customer_city, c.customer_tel) = (first.address_line1, first.address_city, first.address_tel ?? c.customer_tel);
        table.Put(c);
        store.Log(call.Caller, "Save customer", c.customer_name);
        var answer = new OrderCustomerDetailResponse_Api
        {
            customer = new OrderCustomerDetail_Api
            {
                customer_id = c.customer_id, customer_nr = c.customer_nr, customer_name = c.customer_name,
                addresses = c.customer_addresses.Select((a, i) => new OrderCustomerAddress_Api
                {
                    address_id = a.address_id, address_name = a.address_name, address_line1 = a.address_line1, address_line2 = a.address_line2,
                    address_city = a.address_city, address_zip = a.address_zip, address_state = a.address_state,
                    address_tel_areacode = a.address_tel_areacode, address_tel = a.address_tel, address_email = a.address_email,
                    address_special_request = a.address_special_request, address_is_active = true, address_is_default = i == 0,
                }).ToList(),
            },
            summary = new OrderCustomer_Api
            {
                customer_id = c.customer_id, customer_name = c.customer_name, customer_nr = c.customer_nr,
                customer_phone = c.customer_tel, customer_address_count = c.customer_addresses.Count,
            },
        };
        if (req.op_id != Guid.Empty) store.Replies[req.op_id] = answer;
        return Reply.Ok(answer);
    }

    private static Reply AdjustBalance(OpCall call)
    {
        var req = call.Body<AdjustCustomerBalanceRequest_Api>();
        if (call.Store.Customer(req.customer_id) is not { } c) return Reply.Error(new AdjustCustomerBalanceResponse_Api(), "There is no such customer.", 404);
        var old = c.customer_balance ?? 0;
        c.customer_balance = VenueStore.Money(req.new_balance);
        c.customer_modified = VenueStore.Now;
        call.Store.Log(call.Caller, "Adjust customer balance", c.customer_name, $"{VenueStore.Amount(old)} to {VenueStore.Amount(req.new_balance)}{(req.notes is { Length: > 0 } n ? ": " + n : "")}");
        return Reply.Ok(new AdjustCustomerBalanceResponse_Api
        {
            customer_id = c.customer_id, adjusted = old != c.customer_balance, old_balance = old, new_balance = c.customer_balance.Value,
            difference = c.customer_balance.Value - old,
        });
    }

    /// <summary>The customer filter's own fields (search and inactive rows are the list request's); the list and the balances read it alike.</summary>
    private static bool Filtered(Customer_Api c, CustomerListRequest_Api f)
        => (f.CompanyId is null || c.customer_company_id == f.CompanyId)
           && (string.IsNullOrEmpty(f.City) || c.customer_city?.Contains(f.City, StringComparison.OrdinalIgnoreCase) == true)
           && (string.IsNullOrEmpty(f.Tel) || c.customer_tel?.Contains(f.Tel) == true)
           && (f.BalanceFrom is null || (c.customer_balance ?? 0) >= f.BalanceFrom) && (f.BalanceTo is null || (c.customer_balance ?? 0) <= f.BalanceTo);

    /// <summary>Sets every customer the filter matches to one balance; a dry run only counts.</summary>
    private static Reply AdjustBalances(OpCall call)
    {
        var req = call.Body<AdjustCustomerBalancesRequest_Api>();
        var f = req.filter ?? new CustomerListRequest_Api();
        var term = f.Search?.Trim();
        var matched = call.Store.Table<Customer_Api>().Of<Customer_Api>().Where(c =>
            (f.IncludeInactive || c.customer_is_active)
            && (string.IsNullOrEmpty(term) || EntityMeta.Of(typeof(Customer_Api)).Matches(c, term))
            && Filtered(c, f)).ToList();
        var target = VenueStore.Money(req.new_balance);
        var change = matched.Sum(c => target - (c.customer_balance ?? 0));
        var answer = new AdjustCustomerBalancesResponse_Api { matched_count = matched.Count, total_change = change, max_count = matched.Count };
        answer.Message = $"{matched.Count} customer{(matched.Count == 1 ? "" : "s")} found; set to {VenueStore.Amount(target)} their balances change by {VenueStore.Amount(change)} in all.";
        if (req.dry_run) return Reply.Ok(answer);
        foreach (var c in matched)
        {
            if (c.customer_balance == target) { answer.skipped_count++; continue; }
            c.customer_balance = target;
            c.customer_modified = VenueStore.Now;
            answer.adjusted_count++;
        }
        call.Store.Log(call.Caller, "Adjust customer balances", $"{answer.adjusted_count} set to {VenueStore.Amount(target)}", req.notes);
        answer.Message = $"{answer.adjusted_count} balance{(answer.adjusted_count == 1 ? "" : "s")} set to {VenueStore.Amount(target)}.";
        return Reply.Ok(answer);
    }

    /// <summary>The code a customer scans to pay what is still due with Zapper; refused while Zapper is off.</summary>
    private static Reply ZapperQr(OpCall call)
    {
        var store = call.Store;
        if (store.Order(call.Body<ZapperPayQrRequest_Api>().order_id) is not { } o)
            return Reply.Error(new ZapperPayQrResponse_Api(), "There is no such order.", 404);
        if (SettingsOps.Value(store, "zapper", "zapper_enabled") != "1")
            return Reply.Error(new ZapperPayQrResponse_Api(), "Zapper payments are switched off in the support settings.");
        var rest = store.TotalsOf(o).Rest;
        if (rest <= 0) return Reply.Error(new ZapperPayQrResponse_Api(), "Nothing is due on this order.");
        var amount = rest.ToString("0.00", CultureInfo.InvariantCulture);
        var merchant = SettingsOps.Value(store, "zapper", "zapper_merchant_id");
        var site = SettingsOps.Value(store, "zapper", "zapper_site_id");
        return Reply.Ok(new ZapperPayQrResponse_Api
        {
            code = $"http://2.zap.pe?t=6&i={merchant}:{site}:7[34|{amount}|11,66|{o.Number}|10:5[39|ZAR,38|{store.Venue.company_name}",
            amount_brutto = rest,
            app_link = $"zapper://pay?merchant={merchant}&site={site}&ref={Uri.EscapeDataString(o.Number)}&amount={amount}",
        });
    }
}

/// <summary>Stock counts of articles: the quantity left, which sales take down and voids of unsent items put back.</summary>
public static class StockOps
{
    public static void Map(OpRegistry ops)
    {
        ops.Add("GetItemStockQty", c => c.Store.Article(c.Body<ItemStockQtyRequest_Api>().article_id) is { } a
            ? Reply.Ok(new ItemStockQtyResponse_Api { article_id = a.article_id, article_name = a.article_name, is_stock = a.article_is_stock, qty_left = a.article_is_stock ? a.article_stock_qty : null })
            : Reply.Error(new ItemStockQtyResponse_Api(), "There is no such item.", 404));
        ops.Add("SetItemStockQty", SetQty);
        ops.Add("ClearAllItemStockQty", ClearAll);
    }

    private static Reply SetQty(OpCall call)
    {
        var req = call.Body<SetItemStockQtyRequest_Api>();
        if (call.Store.Article(req.article_id) is not { } a) return Reply.Error(new SetItemStockQtyResponse_Api(), "There is no such item.", 404);
        if (req.qty is < 0) return Reply.Error(new SetItemStockQtyResponse_Api { code = "VALIDATION" }, "The quantity cannot be below zero.");
        if (ApprovalOps.CheckPin(call, new Need(R.Stock, "change stock counts"), req.override_pin, out var by) is { } refused)
            return Reply.Error(new SetItemStockQtyResponse_Api { code = refused.Code, article_name = a.article_name }, refused.Message, 403);
        a.article_is_stock = req.qty is not null;
        a.article_stock_qty = req.qty;
        a.article_stock_set_qty = req.qty;
        a.article_modified = VenueStore.Now;
        call.Store.Log(call.Caller, "Set stock", a.article_name, req.qty is { } q ? q.ToString("0.###", CultureInfo.InvariantCulture) + (by is null ? "" : $" (PIN {by.user_name})") : "off");
        return Reply.Ok(new SetItemStockQtyResponse_Api { article_name = a.article_name, is_stock = a.article_is_stock, qty_left = a.article_stock_qty });
    }

    private static Reply ClearAll(OpCall call)
    {
        var req = call.Body<ClearAllItemStockQtyRequest_Api>();
        if (!req.confirm) return Reply.Error(new ClearAllItemStockQtyResponse_Api { code = "CONFIRM" }, "Confirm clearing every stock count.");
        if (ApprovalOps.CheckPin(call, new Need(R.Stock, "clear stock counts"), req.override_pin, out _) is { } refused)
            return Reply.Error(new ClearAllItemStockQtyResponse_Api { code = refused.Code }, refused.Message, 403);
        var counted = call.Store.Table<Article_Api>().Of<Article_Api>().Where(a => a.article_is_stock).ToList();
        foreach (var a in counted)
        {
            a.article_is_stock = false;
            a.article_stock_qty = null;
        }
        call.Store.Log(call.Caller, "Clear stock counts", $"{counted.Count} items");
        return Reply.Ok(new ClearAllItemStockQtyResponse_Api { items_cleared = counted.Count });
    }
}
