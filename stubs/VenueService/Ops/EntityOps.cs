// Stand-in for the venue POS service (see Program.cs). The back-office table operations.
using JalsaLix.ApiContracts;
using R = VenueService.Rights;

namespace VenueService;

/// <summary>
/// The back-office tables: each one registered to the generic handler with the operations the
/// client sends, plus the reads and writes that are more than a table (articles, menus, moving
/// items out of a department, customers' next number, employees, functions).
/// </summary>
public static class EntityOps
{
    public static void Map(OpRegistry ops)
    {
        EntityTables.Register<Discount_Api>(ops, "Discounts", "Discount", "LCUDR", R.Gratuity, new EntityHooks<Discount_Api>
        {
            Prepare = (_, d, _) => d.discount_type_name = d.discount_type == 1 ? "Percent" : "Amount",
        });
        EntityTables.Register<Gratuity_Api>(ops, "Gratuities", "Gratuity", "LCUDR", R.Gratuity);
        EntityTables.Register<DeleteCode_Api>(ops, "DeleteCodes", "DeleteCode", "LCUDR", R.Gratuity);
        EntityTables.Register<RevenueCenter_Api>(ops, "RevenueCenters", "RevenueCenter", "LCUD", R.StoreSettings);
        EntityTables.Register<Payment_Api>(ops, "Payments", "Payment", "LCUDR", R.Payments, new EntityHooks<Payment_Api>
        {
            // The type's name, as the seeded rows of that type carry it.
            Prepare = (c, p, _) => p.payment_type_name = c.Store.Table<Payment_Api>().Of<Payment_Api>()
                .FirstOrDefault(o => o.payment_type == p.payment_type && !string.IsNullOrEmpty(o.payment_type_name))?.payment_type_name ?? p.payment_type.ToString(),
        });
        EntityTables.Register<Currency_Api>(ops, "Currencies", "Currency", "LCUD", R.Payments);
        EntityTables.Register<Banknote_Api>(ops, "Banknotes", "Banknote", "LCUD", R.Payments);
        EntityTables.Register<Company_Api>(ops, "Companies", "Company", "LCUD", R.Customers);
        EntityTables.Register<Tax_Api>(ops, "Taxes", "Tax", "LCUD", R.Taxes, new EntityHooks<Tax_Api>
        {
            // One tax at most is the default new articles take.
            Prepare = (c, t, _) =>
            {
                if (t.tax_is_default)
                    foreach (var other in c.Store.Table<Tax_Api>().Of<Tax_Api>().Where(o => o.tax_id != t.tax_id)) other.tax_is_default = false;
            },
        });
        EntityTables.Register<SecProfile_Api>(ops, "SecProfiles", "SecProfile", "LCUD", R.StoreSettings, new EntityHooks<SecProfile_Api>
        {
            Fill = (c, p) => p.secprofile_user_count = c.Store.Users.Count(u => u.secprofile_id == p.secprofile_id),
        });
        EntityTables.Register<OrderState_Api>(ops, "OrderStates", "OrderState", "LCUDR", R.FloorDesigner);
        EntityTables.Register<PriceLevel_Api>(ops, "PriceLevels", "PriceLevel", "LCUR", R.FloorDesigner, PriceLevelHooks);
        EntityTables.Register<KitchenNote_Api>(ops, "KitchenNotes", "KitchenNote", "LCUDR", R.FloorDesigner, new EntityHooks<KitchenNote_Api>
        {
            Fill = (c, n) => n.kitchennote_printer_groups_display = string.Join(", ", (n.kitchennote_printer_group_ids ?? []).Select(c.Store.NameOf)),
        });
        EntityTables.Register<LabelGroup_Api>(ops, "LabelGroups", "LabelGroup", "LCUDR", R.FloorDesigner);
        EntityTables.Register<Floor_Api>(ops, "Floors", "Floor", "LCUDR", R.FloorDesigner);
        EntityTables.Register<Desk_Api>(ops, "Desks", "Desk", "CUD", R.FloorDesigner, new EntityHooks<Desk_Api>
        {
            Check = (c, d) => d.desk_nr <= 0 ? (200, "A table needs a number above 0.")
                : c.Store.Table<Desk_Api>().Of<Desk_Api>().Any(o => o.desk_nr == d.desk_nr && o.desk_id != d.desk_id)
                    ? (409, $"Table {d.desk_nr} already exists.") : null,
        });
        EntityTables.Register<PrinterGroup_Api>(ops, "PrinterGroups", "PrinterGroup", "LCUDR", R.Items);
        EntityTables.Register<Label_Api>(ops, "Labels", "Label", "LCUD", R.Items, new EntityHooks<Label_Api>
        {
            Fill = (c, l) => l.label_printer_groups_display = string.Join("; ", (l.label_printer_group_ids ?? []).Select(c.Store.NameOf)),
        });
        EntityTables.Register<Recipe_Api>(ops, "Recipes", "Recipe", "LCUD", R.Items);
        EntityTables.Register<UserJob_Api>(ops, "UserJobs", "UserJob", "CUD", R.StoreSettings);
        EntityTables.Register<ApiAuth_Api>(ops, "ApiAuths", "ApiAuth", "LGCUD", R.SupportSettings);
        EntityTables.Register<Department_Api>(ops, "Departments", "Department", "LCU", R.Items, new EntityHooks<Department_Api>
        {
            Fill = (c, d) => d.department_item_count = c.Store.Table<Article_Api>().Of<Article_Api>().Count(a => a.article_department_id == d.department_id),
        });
        EntityTables.Register<Group_Api>(ops, "Groups", "Group", "L", R.Items, new EntityHooks<Group_Api>
        {
            Fill = (c, g) => g.group_item_count = c.Store.Table<Article_Api>().Of<Article_Api>().Count(a => a.article_group_id == g.group_id),
        });
        EntityTables.Register<ModifierTemplate_Api>(ops, "ModifierTemplates", "ModifierTemplate", "LGCUD", R.Items, new EntityHooks<ModifierTemplate_Api>
        {
            // A new step or button (a copy's, an editor's) gets its id from the service.
            Prepare = (_, t, _) =>
            {
                foreach (var step in t.modifier_template_steps ?? [])
                {
                    if (step.step_id == Guid.Empty) step.step_id = Guid.NewGuid();
                    foreach (var b in (step.step_buttons ?? []).Where(b => b.button_id == Guid.Empty)) b.button_id = Guid.NewGuid();
                }
            },
            Fill = (_, t) =>
            {
                t.modifier_template_step_count = t.modifier_template_steps?.Count ?? 0;
                t.modifier_template_steps_display = string.Join(", ", t.modifier_template_steps?.Select(s => s.step_name) ?? []);
            },
        });
        EntityTables.Register<Menu_Api>(ops, "Menus", "Menu", "CD", R.Items, MenuHooks);
        EntityTables.Register<Customer_Api>(ops, "Customers", "Customer", "GCU", R.Customers, new EntityHooks<Customer_Api>
        {
            Check = (c, x) => x.customer_nr is { } nr && c.Store.Table<Customer_Api>().Of<Customer_Api>().Any(o => o.customer_nr == nr && o.customer_id != x.customer_id)
                ? (409, $"Customer number {nr} is taken.") : null,
            Prepare = (c, x, old) =>
            {
                x.customer_nr ??= NextCustomerNr(c.Store);
                x.customer_created = old?.customer_created ?? (ulong)Wire.NowUnix;
                x.customer_modified = (ulong)Wire.NowUnix;
                x.customer_balance = old?.customer_balance ?? 0;
                // What the client sends as null it leaves as stored; no company comes as an empty id.
                x.customer_addresses ??= old?.customer_addresses;
                x.customer_company_id = (x.customer_company_id ?? old?.customer_company_id) is { } co && co != Guid.Empty ? co : null;
                x.customer_birthday ??= old?.customer_birthday;
                x.customer_charge_article_ids ??= old?.customer_charge_article_ids;
                foreach (var a in x.customer_addresses ?? []) if (a.address_id == Guid.Empty) a.address_id = Guid.NewGuid();
                // The customer's own address columns follow the default (first) address, as a till's save sets them.
                (x.customer_address1, x.customer_city, x.customer_tel) = x.customer_addresses?.FirstOrDefault() is { } first
                    ? (first.address_line1, first.address_city, first.address_tel ?? old?.customer_tel)
                    : (old?.customer_address1, old?.customer_city, old?.customer_tel);
            },
            // The detail as a current POS sends it: a birthday ("" for none), the delivery-fee items by name, the company's limits.
            Fill = (c, x) =>
            {
                x.customer_birthday ??= "";
                x.customer_charge_articles = (x.customer_charge_article_ids ?? []).Select(id => c.Store.Article(id)).OfType<Article_Api>()
                    .Select(a => new CustomerChargeArticle_Api { article_id = a.article_id, article_name = a.article_name, article_is_active = a.article_is_active }).ToList();
                var company = x.customer_company_id is { } co ? c.Store.Table<Company_Api>().Find(co) as Company_Api : null;
                (x.customer_company_creditmax, x.customer_company_creditmax_daily) = (company?.company_creditmax, company?.company_creditmax_daily);
            },
        });
        EntityTables.Register<Terminal_Api>(ops, "Terminals", "Terminal", "LCUD", R.Terminals, TerminalHooks);
        // The set's form sends no reports: an edit keeps the set's own.
        EntityTables.Register<ReportSet_Api>(ops, "ReportSets", "ReportSet", "CU", R.ReportsEdit, new()
        {
            Prepare = (_, x, old) => x.reportset_reports ??= old?.reportset_reports ?? [],
        });

        EntityTables.Register<Article_Api>(ops, "Articles", "Article", "GCU", R.Items, ArticleHooks);
        ops.Add("GetArticles", GetArticles);
        ops.Add("GetItemDefaults", GetItemDefaults);
        ops.Add("GetModifierTemplateUsage", GetModifierTemplateUsage);
        ops.Add("BulkEditArticles", BulkEditArticles, R.Items, R.Write);
        ops.Add("SendArticlesToMenu", SendArticlesToMenu, R.Items, R.Write);
        ops.Add("GetMenus", c =>
        {
            var req = c.Body<MenuListRequest_Api>();
            var page = EntityTables.List(c, req, MenuHooks, m => (req.menu_ctrlmode_filter is null || m.menu_ctrlmode == req.menu_ctrlmode_filter)
                                                             && (req.menu_type_filter is null || m.menu_type == req.menu_type_filter));
            if (req.menu_basic_only) page.Items.ForEach(m => m.menu_categories = null);
            return Reply.Ok(page);
        });
        ops.Add("GetMenuDetail", c => EntityTables.Get(c, c.Body<EntityByIdRequest_Api>().Id, MenuHooks));
        ops.Add("SetDefaultMenu", SetDefaultMenu, R.Items, R.Write);
        ops.Add("GetMenuCategories", c => Reply.Ok(Listing.Page(
            c.Store.Table<Menu_Api>().Of<Menu_Api>().SelectMany(m => (m.menu_categories ?? []).Select(k => new MenuCategory_Api
            {
                menucategory_id = k.category_id, menucategory_name = k.category_name, menucategory_menu_name = m.menu_name,
            })), c.Body<EntityListRequest_Api>())));
        ops.Add("UpdateMenuCategory", UpdateMenuCategory, R.Items, R.Write);
        ops.Add("GetMenuEditorDefaults", c => Reply.Ok(new EntityResult_Api<MenuEditorDefaults_Api> { Item = Wire.Copy(c.Store.MenuEditorDefaults) }));
        ops.Add("SetMenuEditorDefaults", SetMenuEditorDefaults, R.Items, R.Write);
        ops.Add("DeleteDepartmentMoveItems", c =>
        {
            var req = c.Body<DepartmentDeleteRequest_Api>();
            return DeleteMoving<Department_Api, Article_Api>(c, req.Id, req.move_to_id, nameof(Article_Api.article_department_id));
        }, R.Items, R.Write);
        ops.Add("DeleteGroupMoveItems", c =>
        {
            var req = c.Body<GroupDeleteRequest_Api>();
            return DeleteMoving<Group_Api, Article_Api>(c, req.Id, req.move_to_id, nameof(Article_Api.article_group_id));
        }, R.Items, R.Write);
        ops.Add("DeleteSecProfileMoveUsers", DeleteSecProfileMoveUsers, R.StoreSettings, R.Write);
        ops.Add("GetCustomerNextNr", c => Reply.Ok(new EntityResult_Api<Customer_Api> { Item = new Customer_Api { customer_nr = NextCustomerNr(c.Store), customer_is_active = true } }));
        ops.Add("GetReportSets", c =>
        {
            var page = EntityTables.List<ReportSet_Api>(c, c.Body<EntityListRequest_Api>());
            return Reply.Ok(new ReportSetsResult_Api { Items = page.Items, report_types = c.Store.ReportTypes, filter_types = c.Store.ReportFilterTypes });
        }, R.Reports);
        ops.Add("GetEmployees", c => Reply.Ok(Listing.Page(c.Store.Users.Where(u => u.is_active)
            .Select(u => new EmployeeLookup_Api { employee_id = u.user_id, employee_name = u.user_name, employee_nr = u.user_nr }),
            c.Body<EntityListRequest_Api>())));
        ops.Add("GetFunctions", c => Reply.Ok(Listing.Page(c.Store.Functions.Select(Wire.Copy), c.Body<EntityListRequest_Api>())));
    }

    private static readonly EntityHooks<Menu_Api> MenuHooks = new()
    {
        Fill = (_, m) =>
        {
            m.menu_category_count = m.menu_categories?.Count ?? 0;
            m.menu_categories_summary = string.Join(", ", m.menu_categories?.Select(k => k.category_name) ?? []);
            m.menu_ctrlmode_name = ScreenNames.GetValueOrDefault(m.menu_ctrlmode, m.menu_ctrlmode.ToString());
            m.menu_type_name = MenuTypeNames.GetValueOrDefault(m.menu_type, m.menu_type.ToString());
        },
    };

    /// <summary>The service's names of a menu's screen (0: any screen) and of its type.</summary>
    private static readonly Dictionary<int, string> ScreenNames = new()
        { [0] = "Any screen", [1] = "Order", [2] = "Restaurant", [3] = "Settlement", [10] = "Admin", [20] = "KDS", [50] = "Online" };
    private static readonly Dictionary<int, string> MenuTypeNames = new()
    {
        [0] = "Items Middle", [1] = "Items Bottom", [2] = "Items Top", [3] = "Items Right", [4] = "Items Left",
        [5] = "Basket Bottom", [6] = "Basket Top", [7] = "Basket Right", [8] = "Basket Left",
        [10] = "Navigation Bottom", [11] = "Navigation Top", [12] = "Navigation Right", [13] = "Navigation Left", [20] = "Miscellaneous",
    };

    private static readonly EntityHooks<Terminal_Api> TerminalHooks = new()
    {
        Check = (c, t) => t.terminal_nr <= 0 ? (200, "A terminal needs a number above 0.")
            : c.Store.Table<Terminal_Api>().Of<Terminal_Api>().Any(o => o.terminal_nr == t.terminal_nr && o.terminal_id != t.terminal_id && !o.terminal_is_service)
                ? (409, $"Number {t.terminal_nr} is already used by another terminal.") : null,
        // Health, pairing and licence columns are the service's own and never taken from a write.
        Prepare = (_, t, old) =>
        {
            t.terminal_type_name = VenueStore.TerminalTitle(t).Split(' ')[0];
            t.terminal_till_paired = old?.terminal_till_paired ?? false;
            t.terminal_hostname = old?.terminal_hostname;
            t.terminal_hostip = old?.terminal_hostip;
            t.terminal_appver = old?.terminal_appver;
            t.terminal_last_login = old?.terminal_last_login;
            t.terminal_till_platform = old?.terminal_till_platform;
            t.terminal_is_service = old?.terminal_is_service ?? false;
        },
        Fill = (c, t) =>
        {
            t.terminal_is_current = c.Caller?.CrId == t.terminal_id || (c.Caller?.Kind == CallerKind.Terminal && c.Caller.UserId == t.terminal_id);
            t.terminal_seen_ago_sec = t.terminal_last_login is { } seen ? Wire.NowUnix - (long)seen : null;
            var licence = VenueStore.RefusedLicence(VenueStore.TerminalTitle(t));
            t.terminal_license_valid = false;
            t.terminal_licence_needed = true;
            t.terminal_licence_state = licence.state;
            t.terminal_licence_text = licence.text;
            t.terminal_licence_grace_until = "";
            t.terminal_nr_clash = false;
        },
        Deleted = (c, t) =>
        {
            c.Store.TerminalSecrets.Remove(t.terminal_id);
            c.Store.PairingCodes.RemoveAll(p => p.CrId == t.terminal_id);
            c.Store.SignOutTerminal(t.terminal_id);
        },
    };

    /// <summary>A level is never its own parent, directly or further up; renaming one renames it on the article prices.</summary>
    private static readonly EntityHooks<PriceLevel_Api> PriceLevelHooks = new()
    {
        Check = (c, p) =>
        {
            var levels = c.Store.Table<PriceLevel_Api>();
            var up = p.pricelevel_parent_id;
            for (var hops = 0; up is { } id && hops <= levels.Count; hops++)
            {
                if (id == p.pricelevel_id) return (200, "A price level cannot be under itself.");
                if (levels.Find(id) is not PriceLevel_Api parent) return (404, "The parent level does not exist.");
                up = parent.pricelevel_parent_id;
            }
            return null;
        },
        // The type and the system flag are the service's; a new level's type reads like the others of its type.
        Prepare = (c, p, old) =>
        {
            p.pricelevel_is_system = old?.pricelevel_is_system ?? false;
            p.pricelevel_type_name = old is not null && old.pricelevel_type == p.pricelevel_type ? old.pricelevel_type_name
                : c.Store.Table<PriceLevel_Api>().Of<PriceLevel_Api>().FirstOrDefault(o => o.pricelevel_type == p.pricelevel_type)?.pricelevel_type_name;
            if (old is null || old.pricelevel_name == p.pricelevel_name) return;
            foreach (var price in c.Store.Table<Article_Api>().Of<Article_Api>().SelectMany(a => (a.article_prices ?? []).Concat(a.article_other_prices ?? [])))
                if (price.pricelevel_id == p.pricelevel_id) price.pricelevel_name = p.pricelevel_name;
        },
    };

    /// <summary>
    /// An article with its prices, printer groups and stock. Prices or printer groups sent as null
    /// stay as stored; each price takes its level's name and order and its tax's rate, and is kept
    /// gross with the net part worked out. A stock quantity sent to set becomes the stock left.
    /// An update with article_apply_extended off (a cell saved in place) carries only the item's
    /// own fields: the extended ones stay as stored and its prices set only the levels they name.
    /// The switch says what one save carries; the item keeps none.
    /// </summary>
    private static readonly EntityHooks<Article_Api> ArticleHooks = new()
    {
        Check = (c, a) =>
        {
            var store = c.Store;
            if (store.Table<Group_Api>().Find(a.article_group_id) is null) return (200, "Pick the item's group.");
            if (store.Table<Department_Api>().Find(a.article_department_id) is null) return (200, "Pick the item's department.");
            if ((a.article_prices ?? []).FirstOrDefault(p => store.PriceLevel(p.pricelevel_id) is null) is not null) return (404, "A price is for a price level that does not exist.");
            if ((a.article_prices ?? []).GroupBy(p => p.pricelevel_id).Any(g => g.Count() > 1)) return (200, "A price level has two prices.");
            if (a.article_plu is { } plu && store.Table<Article_Api>().Of<Article_Api>().FirstOrDefault(o => o.article_plu == plu && o.article_id != a.article_id) is { } other)
                return (409, $"PLU {plu} is already {other.article_name}.");
            return null;
        },
        Prepare = (c, a, old) =>
        {
            var store = c.Store;
            a.article_created = old?.article_created ?? VenueStore.Now;
            a.article_modified = VenueStore.Now;
            var partial = old is not null && !a.article_apply_extended;
            if (partial) KeepExtended(a, old!);
            if (partial && a.article_prices is { } named)
                a.article_prices = (old!.article_prices ?? []).Where(p => named.All(n => n.pricelevel_id != p.pricelevel_id)).Concat(named).ToList();
            a.article_apply_extended = false;
            a.article_prices = a.article_prices is null ? old?.article_prices ?? [] : a.article_prices.Select(p =>
            {
                var level = store.PriceLevel(p.pricelevel_id)!;
                var rate = p.tax_id is { } t ? (store.Table<Tax_Api>().Find(t) as Tax_Api)?.tax_rate : null;
                var netto = p.brutto is { } gross ? VenueStore.Money(gross / (1 + (rate ?? 0) / 100m)) : (decimal?)null;
                return new ArticlePrice_Api
                {
                    pricelevel_id = level.pricelevel_id, pricelevel_name = level.pricelevel_name, pricelevel_display_weight = level.pricelevel_display_weight,
                    brutto = p.brutto, netto = netto, taxamount = p.brutto - netto, tax_id = p.tax_id, tax_rate = rate, is_open_price = p.is_open_price,
                };
            }).OrderBy(p => p.pricelevel_display_weight).ToList();
            a.article_other_prices ??= old?.article_other_prices;
            a.article_dev_group_ids ??= old?.article_dev_group_ids ?? [];
            a.article_dev_groups_display = string.Join(", ", a.article_dev_group_ids.Select(id => store.NameOf(id)).Where(n => n is not null));
            a.article_stock_qty = !a.article_is_stock ? null : a.article_stock_set_qty ?? old?.article_stock_qty ?? 0;
        },
    };

    /// <summary>The fields beyond the item's name, codes, group, department and prices.</summary>
    private static void KeepExtended(Article_Api a, Article_Api old)
    {
        (a.article_receipt_name, a.article_type, a.article_image_id, a.article_open_text, a.article_is_scale) =
            (old.article_receipt_name, old.article_type, old.article_image_id, old.article_open_text, old.article_is_scale);
        (a.article_online_code, a.article_loyalty_code, a.article_recommended_price, a.article_is_master, a.article_display_descr) =
            (old.article_online_code, old.article_loyalty_code, old.article_recommended_price, old.article_is_master, old.article_display_descr);
        (a.article_tag, a.article_tag_print, a.article_tag_kitchen_print, a.article_kitchen_name) =
            (old.article_tag, old.article_tag_print, old.article_tag_kitchen_print, old.article_kitchen_name);
        (a.article_modifier_template_id, a.article_free_modifier_max_qty, a.article_dev_group_ids) =
            (old.article_modifier_template_id, old.article_free_modifier_max_qty, old.article_dev_group_ids);
        (a.article_consolidate, a.article_print, a.article_kitchen_print, a.article_display_print, a.article_alcohol, a.article_block_discount) =
            (old.article_consolidate, old.article_print, old.article_kitchen_print, old.article_display_print, old.article_alcohol, old.article_block_discount);
        (a.article_comm_enabled, a.article_comm_priority, a.article_comm_override, a.article_comm_is_fixed, a.article_comm_value) =
            (old.article_comm_enabled, old.article_comm_priority, old.article_comm_override, old.article_comm_is_fixed, old.article_comm_value);
        (a.article_restricted_order_type, a.article_recipe_id) = (old.article_restricted_order_type, old.article_recipe_id);
    }

    /// <summary>How new items and groups are numbered: one after another when the restaurant settings say so.</summary>
    private static Reply GetItemDefaults(OpCall call)
    {
        var store = call.Store;
        var plus = SettingsOps.Value(store, "restaurant", "plu_incremental") == "1";
        var groupNrs = SettingsOps.Value(store, "restaurant", "group_nr_incremental") == "1";
        var groups = store.Table<Group_Api>().Of<Group_Api>().ToList();
        return Reply.Ok(new EntityResult_Api<ItemDefaults_Api>
        {
            Item = new ItemDefaults_Api
            {
                plu_incremental = plus,
                next_plu = plus ? store.Table<Article_Api>().Of<Article_Api>().Select(a => a.article_plu ?? 0).DefaultIfEmpty(0).Max() + 1 : null,
                group_nr_incremental = groupNrs,
                next_group_nr = groupNrs ? groups.Select(g => g.group_nr ?? 0).DefaultIfEmpty(0).Max() + 1 : null,
                next_group_display_weight = groups.Select(g => g.group_display_weight).DefaultIfEmpty(-1).Max() + 1,
            },
        });
    }

    /// <summary>How many rows each list of a usage answer holds at most.</summary>
    public const int UsageRowCap = 200;

    /// <summary>
    /// Where a modifier template is used: the articles that carry it, and the menu buttons that set
    /// it themselves (the setting applies where the button's own template switch is on).
    /// </summary>
    private static Reply GetModifierTemplateUsage(OpCall call)
    {
        var store = call.Store;
        if (store.Table<ModifierTemplate_Api>().Find(call.Body<EntityByIdRequest_Api>().Id) is not ModifierTemplate_Api t)
            return Reply.Error(new ModifierTemplateUsageResponse_Api(), "There is no such modifier template.", 404);
        var items = store.Table<Article_Api>().Of<Article_Api>().Where(a => a.article_modifier_template_id == t.modifier_template_id)
            .OrderBy(a => a.article_name).Select(a => new ModifierTemplateUsageItem_Api
            {
                article_id = a.article_id, article_name = a.article_name, article_plu = a.article_plu, article_is_active = a.article_is_active,
                group_name = a.article_group_name, department_name = a.article_department_name,
            }).ToList();
        var buttons = store.Table<Menu_Api>().Of<Menu_Api>().SelectMany(m => (m.menu_categories ?? []).SelectMany(k => (k.category_buttons ?? [])
            .Where(b => b.button_modiftemp_id == t.modifier_template_id).Select(b => new ModifierTemplateUsageButton_Api
            {
                menu_id = m.menu_id, menu_name = m.menu_name, menu_screen = m.menu_ctrlmode_name, menu_type = m.menu_type_name,
                category_id = k.category_id, category_name = k.category_name, category_is_active = k.category_is_active,
                button_id = b.button_id, button_name = b.button_name, button_article_name = b.button_article_name, button_page = b.button_page,
                button_posx = b.button_posx, button_posy = b.button_posy, button_is_active = b.button_is_active,
                button_override_applies = b.button_is_modiftemp,
            }))).ToList();
        return Reply.Ok(new ModifierTemplateUsageResponse_Api
        {
            modifier_template_id = t.modifier_template_id, modifier_template_name = t.modifier_template_name,
            modifier_template_is_active = t.modifier_template_is_active, modifier_template_is_defaults_only = t.modifier_template_is_defaults_only,
            modifier_template_step_count = t.modifier_template_steps?.Count ?? 0,
            items = items.Take(UsageRowCap).ToList(), items_total = items.Count,
            buttons = buttons.Take(UsageRowCap).ToList(), buttons_total = buttons.Count, buttons_applied_total = buttons.Count(b => b.button_override_applies),
            row_cap = UsageRowCap,
        });
    }

    public static int NextCustomerNr(VenueStore store)
        => store.Table<Customer_Api>().Of<Customer_Api>().Select(c => c.customer_nr ?? 0).DefaultIfEmpty(0).Max() + 1;

    /// <summary>Deletes a row of <typeparamref name="T"/> after moving what names it to <paramref name="to"/>.</summary>
    private static Reply DeleteMoving<T, TItem>(OpCall call, Guid id, Guid? to, string property) where T : class
    {
        var table = call.Store.Table<T>();
        if (table.Find(id) is not T row) return EntityTables.NotFound<T>();
        var label = EntityTables.Label<T>();
        if (to == id) return Reply.Error(new EntityResult_Api<T>(), $"Pick another {label} to move the items to.");
        if (to is { } target && table.Find(target) is null) return Reply.Error(new EntityResult_Api<T>(), $"The {label} to move the items to does not exist.", 404);
        var moved = to is { } t ? call.Store.Move<TItem>(property, id, t) : 0;
        if (call.Store.Uses(id) is { Count: > 0 } uses)
            return Reply.Refuse(409, $"{table.Meta.NameOf(row)} is still used by {string.Join(", ", uses)}: pick a {label} to move them to.");
        table.Remove(id);
        call.Store.Log(call.Caller, "Delete " + label, table.Meta.NameOf(row), moved > 0 ? $"{moved} moved to {call.Store.NameOf(to!.Value)}" : null);
        return Reply.Ok(new EntityResult_Api<T> { Item = row, Message = moved > 0 ? $"{moved} items moved." : null });
    }

    private static Reply DeleteSecProfileMoveUsers(OpCall call)
    {
        var req = call.Body<SecProfileDeleteRequest_Api>();
        var store = call.Store;
        if (store.ProfileOf(req.Id) is not { } profile) return EntityTables.NotFound<SecProfile_Api>();
        if (req.move_to_id is { } to)
        {
            if (to == req.Id || store.ProfileOf(to) is null)
                return Reply.Error(new EntityResult_Api<SecProfile_Api>(), "Pick another existing profile to move the users to.");
            foreach (var u in store.Users.Where(u => u.secprofile_id == req.Id)) u.secprofile_id = to;
            foreach (var p in store.Permissions.Where(p => p.secprofile_id == req.Id)) p.secprofile_id = to;
            store.Move<Discount_Api>(nameof(Discount_Api.discount_secprofile_id), req.Id, to);
            store.Move<Payment_Api>(nameof(Payment_Api.payment_secprofile_id), req.Id, to);
            store.Move<Menu_Api>(nameof(Menu_Api.menu_secprofile_id), req.Id, to);
            store.Move<PriceLevel_Api>(nameof(PriceLevel_Api.pricelevel_secprofile_id), req.Id, to);
            store.Move<ReportSet_Api>(nameof(ReportSet_Api.reportset_secprofile_id), req.Id, to);
        }
        if (store.Uses(req.Id) is { Count: > 0 } uses)
            return Reply.Refuse(409, $"{profile.secprofile_name} is still used by {string.Join(", ", uses)}: pick a profile to move them to.");
        store.Table<SecProfile_Api>().Remove(req.Id);
        store.Log(call.Caller, "Delete sec profile", profile.secprofile_name);
        return Reply.Ok(new EntityResult_Api<SecProfile_Api> { Item = profile });
    }

    private static Reply SetDefaultMenu(OpCall call)
    {
        var req = call.Body<MenuSetDefaultRequest_Api>();
        var menus = call.Store.Table<Menu_Api>();
        if (menus.Find(req.Id) is not Menu_Api menu) return EntityTables.NotFound<Menu_Api>();
        // One default at most: setting one clears the others; unsetting clears only this one.
        foreach (var m in menus.Of<Menu_Api>()) m.menu_is_default = m.menu_id == req.Id ? !req.unset : req.unset && m.menu_is_default;
        call.Store.Log(call.Caller, req.unset ? "Clear default menu" : "Set default menu", menu.menu_name);
        return Reply.Ok(new EntityResult_Api<Menu_Api> { Item = Wire.Copy(menu) });
    }

    /// <summary>
    /// One category of a menu, settings and buttons, written where it stands in its menu; the
    /// names its buttons show (item, linked tab, price level, template) are the service's.
    /// </summary>
    private static Reply UpdateMenuCategory(OpCall call)
    {
        var k = call.Body<MenuCategoryEdit_Api>();
        var store = call.Store;
        var categories = store.Table<Menu_Api>().Of<Menu_Api>().SelectMany(m => m.menu_categories ?? []).ToList();
        var menu = store.Table<Menu_Api>().Of<Menu_Api>().FirstOrDefault(m => m.menu_categories?.Any(c => c.category_id == k.category_id) == true);
        if (menu is null) return Reply.Error(new EntityResult_Api<MenuCategoryEdit_Api>(), "There is no such menu category.", 404);
        if (string.IsNullOrWhiteSpace(k.category_name)) return Reply.Error(new EntityResult_Api<MenuCategoryEdit_Api>(), "The menu category needs a name.");
        k.category_name = k.category_name.Trim();
        foreach (var b in k.category_buttons ?? [])
            EntityMeta.Of(typeof(MenuButton_Api)).FillReferenceNames(b, id => store.NameOf(id) ?? categories.FirstOrDefault(c => c.category_id == id)?.category_name);
        menu.menu_categories![menu.menu_categories.FindIndex(c => c.category_id == k.category_id)] = Wire.Copy(k);
        store.Log(call.Caller, "Update menu category", k.category_name);
        return Reply.Ok(new EntityResult_Api<MenuCategoryEdit_Api> { Item = k });
    }

    /// <summary>
    /// The menu editor's grid and font defaults: a value sets its key, null takes it back to the
    /// service's own default; fonts change only when their flag says so.
    /// </summary>
    private static Reply SetMenuEditorDefaults(OpCall call)
    {
        var req = call.Body<MenuEditorDefaultsSet_Api>();
        var d = call.Store.MenuEditorDefaults;
        var builtIn = VenueStore.BuiltInMenuEditorDefaults();
        d.menucat_columns = req.menucat_columns ?? builtIn.menucat_columns;
        d.menucat_rows = req.menucat_rows ?? builtIn.menucat_rows;
        d.modifcat_columns = req.modifcat_columns ?? builtIn.modifcat_columns;
        d.modifcat_rows = req.modifcat_rows ?? builtIn.modifcat_rows;
        if (req.set_menuitem_fonts) (d.menuitem_font_size, d.menuitem_extra_font_size) = (req.menuitem_font_size, req.menuitem_extra_font_size);
        if (req.set_modifitem_fonts) (d.modifitem_font_size, d.modifitem_extra_font_size) = (req.modifitem_font_size, req.modifitem_extra_font_size);
        call.Store.Log(call.Caller, "Menu editor defaults", $"{d.menucat_columns} x {d.menucat_rows}, modifiers {d.modifcat_columns} x {d.modifcat_rows}");
        return Reply.Ok(new EntityResult_Api<MenuEditorDefaults_Api> { Item = Wire.Copy(d) });
    }

    private static Reply GetArticles(OpCall call)
    {
        var q = call.Body<ArticleListRequest_Api>();
        bool Priced(Article_Api a) => q.PriceFrom is null && q.PriceTo is null && q.TaxId is null
            || (a.article_prices ?? []).Any(p => (q.PriceLevelId is null || p.pricelevel_id == q.PriceLevelId)
                                                && (q.TaxId is null || p.tax_id == q.TaxId)
                                                && (q.PriceFrom is null || p.brutto >= q.PriceFrom)
                                                && (q.PriceTo is null || p.brutto <= q.PriceTo));
        var page = EntityTables.List<Article_Api>(call, q, where: a =>
            (q.GroupId is null || a.article_group_id == q.GroupId)
            && (q.DepartmentId is null || a.article_department_id == q.DepartmentId)
            && (q.ModifierTemplateId is null || a.article_modifier_template_id == q.ModifierTemplateId)
            && (q.PrinterGroupId is null || (a.article_dev_group_ids ?? []).Contains(q.PrinterGroupId.Value))
            && (q.Plu is null || a.article_plu == q.Plu)
            && (q.Barcode is null || a.article_barcode == q.Barcode)
            && (q.IsStock is null || a.article_is_stock == q.IsStock)
            && (q.IsScale is null || a.article_is_scale == q.IsScale)
            && (q.IsOpenPrice is null || (a.article_prices ?? []).Any(p => p.is_open_price) == q.IsOpenPrice)
            && Priced(a));
        if (!q.IncludePrices) page.Items.ForEach(a => { a.article_prices = null; a.article_other_prices = null; });
        return Reply.Ok(page);
    }

    /// <summary>
    /// One change to many articles. Eat-in and takeaway taxes go on the prices of price levels of
    /// type 0 (eat in) and 1 (takeaway) respectively.
    /// </summary>
    private static Reply BulkEditArticles(OpCall call)
    {
        var req = call.Body<ArticleBulkEditRequest_Api>();
        var store = call.Store;
        Guid? target = req.action switch
        {
            ArticleBulkEditRequest_Api.Actions.Department => req.department_id,
            ArticleBulkEditRequest_Api.Actions.Group => req.group_id,
            ArticleBulkEditRequest_Api.Actions.ModifierTemplate => req.modifier_template_id,
            ArticleBulkEditRequest_Api.Actions.EatInTax or ArticleBulkEditRequest_Api.Actions.TakeawayTax => req.tax_id,
            ArticleBulkEditRequest_Api.Actions.PrinterGroupSlot => req.dev_group_id,
            _ => null,
        };
        Func<Article_Api, bool>? apply = req.action switch
        {
            ArticleBulkEditRequest_Api.Actions.Department when target is { } d => a => Set(a.article_department_id != d, () => a.article_department_id = d),
            ArticleBulkEditRequest_Api.Actions.Group when target is { } g => a => Set(a.article_group_id != g, () => a.article_group_id = g),
            ArticleBulkEditRequest_Api.Actions.ModifierTemplate => a => Set(a.article_modifier_template_id != target, () => a.article_modifier_template_id = target),
            ArticleBulkEditRequest_Api.Actions.Scale when req.is_scale is { } s => a => Set(a.article_is_scale != s, () => a.article_is_scale = s),
            ArticleBulkEditRequest_Api.Actions.PrinterGroups => a => Set(!(a.article_dev_group_ids ?? []).SequenceEqual(req.dev_group_ids ?? []),
                () => a.article_dev_group_ids = [.. req.dev_group_ids ?? []]),
            ArticleBulkEditRequest_Api.Actions.PrinterGroupSlot when req.slot is >= 0 => a =>
            {
                var ids = a.article_dev_group_ids ??= [];
                var slot = req.slot!.Value;
                if (target is null) return Set(slot < ids.Count, () => ids.RemoveAt(slot));
                if (slot < ids.Count) return Set(ids[slot] != target, () => ids[slot] = target.Value);
                ids.Add(target.Value);
                return true;
            },
            ArticleBulkEditRequest_Api.Actions.EatInTax or ArticleBulkEditRequest_Api.Actions.TakeawayTax when target is { } tax => a =>
            {
                var type = req.action == ArticleBulkEditRequest_Api.Actions.EatInTax ? 0 : 1;
                var rate = (store.Table<Tax_Api>().Find(tax) as Tax_Api)?.tax_rate;
                var prices = (a.article_prices ?? []).Where(p => (store.Table<PriceLevel_Api>().Find(p.pricelevel_id) as PriceLevel_Api)?.pricelevel_type == type && p.tax_id != tax).ToList();
                foreach (var p in prices)
                {
                    p.tax_id = tax;
                    p.tax_rate = rate;
                    // Prices are kept gross; the net part and the tax in it follow the new rate.
                    p.netto = p.brutto is { } gross ? Math.Round(gross / (1 + (rate ?? 0) / 100m), 2) : null;
                    p.taxamount = p.brutto - p.netto;
                }
                return prices.Count > 0;
            },
            _ => null,
        };
        if (apply is null) return Reply.Error(new EntityResult_Api<ArticleBulkResult_Api>(), $"The change \"{req.action}\" is unknown or misses its value.");
        if (target is { } named && store.NameOf(named) is null) return Reply.Error(new EntityResult_Api<ArticleBulkResult_Api>(), "The chosen target does not exist.", 404);
        var result = new ArticleBulkResult_Api { failed = [], target_name = target is { } tn ? store.NameOf(tn) : null };
        var articles = store.Table<Article_Api>();
        foreach (var id in req.article_ids ?? [])
        {
            // The kitchen-notes page sends its notes here for their printer groups.
            if (store.Table<KitchenNote_Api>().Find(id) is KitchenNote_Api note && req.action.StartsWith("printer_group"))
            {
                var carrier = new Article_Api { article_dev_group_ids = note.kitchennote_printer_group_ids ?? [] };
                if (apply(carrier)) { note.kitchennote_printer_group_ids = carrier.article_dev_group_ids; result.changed++; } else result.skipped++;
                continue;
            }
            if (articles.Find(id) is not Article_Api a) { result.failed.Add($"{id}: no such article"); continue; }
            if (apply(a)) { articles.Meta.FillReferenceNames(a, store.NameOf); a.article_modified = (ulong)Wire.NowUnix; result.changed++; }
            else result.skipped++;
        }
        store.Log(call.Caller, "Bulk edit articles", req.action, $"{result.changed} changed");
        return Reply.Ok(new EntityResult_Api<ArticleBulkResult_Api> { Item = result });

        static bool Set(bool differs, Action set) { if (differs) set(); return differs; }
    }

    /// <summary>Puts articles on a menu category (as item buttons) or a modifier step (as free modifiers).</summary>
    private static Reply SendArticlesToMenu(OpCall call)
    {
        var req = call.Body<ArticleSendToMenuRequest_Api>();
        var store = call.Store;
        var articles = (req.article_ids ?? []).Select(id => store.Table<Article_Api>().Find(id) as Article_Api).ToList();
        var result = new ArticleBulkResult_Api { failed = [] };
        if (req.as_free_modifier || req.modifier_step_id is not null)
        {
            var step = store.Table<ModifierTemplate_Api>().Of<ModifierTemplate_Api>()
                .SelectMany(t => t.modifier_template_steps ?? []).FirstOrDefault(s => s.step_id == req.modifier_step_id);
            if (step is null) return Reply.Error(new EntityResult_Api<ArticleBulkResult_Api>(), "There is no such modifier step.", 404);
            var buttons = step.step_buttons ??= [];
            result.target_name = step.step_name;
            foreach (var (a, i) in articles.Select((a, i) => (a, i)))
            {
                if (a is null) { result.failed.Add($"{req.article_ids![i]}: no such article"); continue; }
                if (buttons.Any(b => b.button_article_id == a.article_id)) { result.skipped++; continue; }
                var at = buttons.Count;
                buttons.Add(new ModifierButton_Api
                {
                    button_id = Guid.NewGuid(), button_article_id = a.article_id, button_article_name = a.article_name,
                    button_name = a.article_name, button_use_article_name = true, button_is_active = true,
                    button_posx = at % Math.Max(1, step.step_columns), button_posy = at / Math.Max(1, step.step_columns),
                });
                result.changed++;
            }
        }
        else
        {
            var category = store.Table<Menu_Api>().Of<Menu_Api>().SelectMany(m => m.menu_categories ?? [])
                .FirstOrDefault(k => k.category_id == req.menu_category_id);
            if (category is null) return Reply.Error(new EntityResult_Api<ArticleBulkResult_Api>(), "There is no such menu category.", 404);
            var buttons = category.category_buttons ??= [];
            var perPage = Math.Max(1, category.category_columns * category.category_rows);
            result.target_name = category.category_name;
            foreach (var (a, i) in articles.Select((a, i) => (a, i)))
            {
                if (a is null) { result.failed.Add($"{req.article_ids![i]}: no such article"); continue; }
                if (buttons.Any(b => b.button_article_id == a.article_id)) { result.skipped++; continue; }
                var at = buttons.Count;
                buttons.Add(new MenuButton_Api
                {
                    button_id = Guid.NewGuid(), button_kind = "article", button_article_id = a.article_id,
                    button_article_name = a.article_name, button_name = a.article_name, button_use_entity_name = true,
                    button_is_active = true, button_rowspan = 1, button_colspan = 1,
                    button_page = at / perPage, button_posx = at % perPage % Math.Max(1, category.category_columns),
                    button_posy = at % perPage / Math.Max(1, category.category_columns),
                });
                result.changed++;
            }
            category.category_pages = Math.Max(category.category_pages, (buttons.Count + perPage - 1) / perPage);
        }
        store.Log(call.Caller, "Send articles", result.target_name, $"{result.changed} added");
        return Reply.Ok(new EntityResult_Api<ArticleBulkResult_Api> { Item = result });
    }
}

public sealed partial class VenueStore
{
    /// <summary>The menu editor's defaults for new categories and modifier steps.</summary>
    public MenuEditorDefaults_Api MenuEditorDefaults { get; } = BuiltInMenuEditorDefaults();

    /// <summary>The service's own defaults: a grid of 4 x 4, fonts as the till draws them.</summary>
    public static MenuEditorDefaults_Api BuiltInMenuEditorDefaults()
        => new() { menucat_columns = 4, menucat_rows = 4, modifcat_columns = 4, modifcat_rows = 4 };
}
