/*
 * Builds the sales-summary report by hand on a Blazor RenderTreeBuilder rather than in Razor
 * markup, reading report state that the rest of the partial class prepares (`Report`, `_totals`,
 * the row lists, column sets, charts and click handlers). The flow is a header, then either an
 * info alert or a `ReportFrame` whose child content lays out the tiles, the lead, the sections and
 * the closing key-value blocks in a fixed order. Each section is a generic `SectionTable<T>` that
 * gets its title, rows, columns and options as named component parameters. Rendering only reads
 * state, so the lists and `_totals` must already be filled before a render runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalsaLix.Waiter.Shared.Models;
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>The sales-summary report's web view: the report header, the totals tiles and one section
/// per non-empty aggregate (pending sales, payments, departments, groups, price levels, taxes, hours,
/// customers, labels, on-account, tenders, employees, discounts, voids, refunds, transfers, splits and
/// cash-ups). Empty sections render nothing; with no totals and no section it says
/// <c>No report data.</c>.</summary>
public partial class SalesSummaryWebView : ComponentBase
{
    /// <summary>
    /// Sequence numbers are hard-coded literals from 0 to 245, each used once and rising in source
    /// order. Blazor's diff matches frames by these numbers, so a new frame needs a new unused
    /// literal rather than a computed or reused one; renumbering existing frames makes the diff
    /// treat unchanged content as new.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // With no report loaded, nothing is emitted at all, not even the header, so the component
        // stays blank until `Report` is set.
        if (Report is null)
            return;

        // The header is emitted before the emptiness check, so an empty report still shows its
        // title and site above the alert.
        builder.OpenComponent<ReportHeader>(0);
        builder.AddComponentParameter(1, "Report", Report);
        builder.AddComponentParameter(2, "Site", Site);
        builder.CloseComponent();

        // The alert shows only when both conditions hold: no totals object and no non-empty
        // section. Totals alone are enough to render the frame, because the tiles and the Revenue
        // and Totals blocks depend only on `_totals`.
        if (_totals == null && !HasAnySection)
        {
            // The outlined info alert with the `mt-3` margin class stands in for the whole frame
            // in the empty case.
            builder.OpenComponent<MudAlert>(3);
            builder.AddComponentParameter(4, "Severity", Severity.Info);
            builder.AddComponentParameter(5, "Variant", Variant.Outlined);
            builder.AddComponentParameter(6, "Class", "mt-3");
            // `ChildContent` is passed through `AddAttribute` as an explicit `RenderFragment` so
            // the lambda has a concrete delegate type. The inner builder numbers its frames with
            // its own sequence (8).
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(alert => alert.AddContent(8, "No report data.")));
            builder.CloseComponent();
            // Returning here skips `ReportFrame`, so the alert and the frame never appear
            // together.
            return;
        }

        // Every section below is emitted inside this frame's child content, so they all share the
        // frame's layout and the `Report` passed to it.
        builder.OpenComponent<ReportFrame>(9);
        builder.AddComponentParameter(10, "Report", Report);
        // This lambda runs when `ReportFrame` renders its child content, not at this point. It
        // reads the fields at that time, so it shows whatever state they hold during that render
        // pass.
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(content =>
        {
            // The tiles come first and need totals. `Tiles(_totals)` builds the tile items from
            // the same totals object used by the Revenue and Totals blocks further down.
            if (_totals != null)
            {
                content.OpenComponent<ReportTiles>(12);
                content.AddComponentParameter(13, "Items", Tiles(_totals));
                content.CloseComponent();
            }
            // `Lead` is written after the tiles and before any table, whether or not totals exist.
            content.AddContent(14, Lead);

            // Each section follows the same pattern: an empty list emits nothing, and a non-empty
            // one opens a `SectionTable` of the row type. Parameter names are plain strings, so a
            // misspelt or renamed parameter on `SectionTable` is not caught at compile time and
            // shows up only when Blazor sets the parameters at runtime.
            if (_pending.Count > 0)
            {
                content.OpenComponent<SectionTable<PendingSumDto>>(15);
                content.AddComponentParameter(16, "Title", "Pending Sales");
                content.AddComponentParameter(17, "Items", _pending);
                content.AddComponentParameter(18, "Columns", _pendingCols);
                content.AddComponentParameter(19, "Virtualize", true);
                content.AddComponentParameter(20, "Caption", LinkCaption);
                // The row-click callback is created with `this` as receiver, so Blazor re-renders
                // this component after the handler completes. The lambda hands the row's receipt
                // id and receipt text to `OpenOrderAsync` by way of `Link`.
                content.AddComponentParameter(21, "RowClick", EventCallback.Factory.Create<PendingSumDto>(this, Link<PendingSumDto>(x => OpenOrderAsync(x.ReceiptId, x.Receipt))));
                content.CloseComponent();
            }

            if (_payments.Count > 0)
            {
                content.OpenComponent<SectionTable<PaymentSumDto>>(22);
                content.AddComponentParameter(23, "Title", "Payments");
                content.AddComponentParameter(24, "Items", _payments);
                content.AddComponentParameter(25, "Columns", _paymentCols);
                // `Above` places a bar chart over the table. A null title, as used here and for
                // hours, gives the chart no caption, while other sections pass a caption such as
                // "Top 5: Net Sales".
                content.AddComponentParameter(26, "Above", BarChart(_payChart, null));
                // `IndexBy` supplies the label under which each row appears in the table's index;
                // for payments it is the tender name.
                content.AddComponentParameter(27, "IndexBy", new Func<PaymentSumDto, string>(x => x.Name));
                content.CloseComponent();
            }

            // The Revenue block sits between Payments and Cash Due and combines two line sets,
            // revenue lines and tax lines, built from the same totals. It is skipped entirely
            // without totals.
            if (_totals != null)
                content.AddContent(28, KeyValues("Revenue", new IEnumerable<KvLine>[] { RevenueLines(_totals), TaxLines(_totals) }));

            if (_cashDue.Count > 0)
            {
                content.OpenComponent<SectionTable<CashdueSumDto>>(29);
                content.AddComponentParameter(30, "Title", "Cash Due");
                content.AddComponentParameter(31, "Items", _cashDue);
                content.AddComponentParameter(32, "Columns", _cashDueCols);
                content.CloseComponent();
            }

            // Departments and Groups both use `SalesSplitSumDto` rows and the same chart caption;
            // they differ only in their lists, column sets and charts.
            if (_depts.Count > 0)
            {
                content.OpenComponent<SectionTable<SalesSplitSumDto>>(33);
                content.AddComponentParameter(34, "Title", "Departments");
                content.AddComponentParameter(35, "Items", _depts);
                content.AddComponentParameter(36, "Columns", _deptCols);
                content.AddComponentParameter(37, "Above", BarChart(_deptChart, "Top 5: Net Sales"));
                content.AddComponentParameter(38, "IndexBy", new Func<SalesSplitSumDto, string>(x => x.Label));
                content.CloseComponent();
            }

            if (_groups.Count > 0)
            {
                content.OpenComponent<SectionTable<SalesSplitSumDto>>(39);
                content.AddComponentParameter(40, "Title", "Groups");
                content.AddComponentParameter(41, "Items", _groups);
                content.AddComponentParameter(42, "Columns", _groupCols);
                content.AddComponentParameter(43, "Above", BarChart(_groupChart, "Top 5: Net Sales"));
                content.AddComponentParameter(44, "IndexBy", new Func<SalesSplitSumDto, string>(x => x.Label));
                content.CloseComponent();
            }

            // Price levels chart the top five by total rather than by net sales.
            if (_priceLevels.Count > 0)
            {
                content.OpenComponent<SectionTable<PriceLevelSumDto>>(45);
                content.AddComponentParameter(46, "Title", "Price Levels");
                content.AddComponentParameter(47, "Items", _priceLevels);
                content.AddComponentParameter(48, "Columns", _priceLevelCols);
                content.AddComponentParameter(49, "Above", BarChart(_priceLevelChart, "Top 5: Total"));
                content.AddComponentParameter(50, "IndexBy", new Func<PriceLevelSumDto, string>(x => x.Name));
                content.CloseComponent();
            }

            if (_taxes.Count > 0)
            {
                content.OpenComponent<SectionTable<TaxSumDto>>(51);
                content.AddComponentParameter(52, "Title", "Taxes");
                content.AddComponentParameter(53, "Items", _taxes);
                content.AddComponentParameter(54, "Columns", _taxCols);
                // The custom format `0.###%` multiplies by 100 and keeps up to three decimals with
                // no trailing zeros. For example, a rate of 0.15 gives "15%", 0.075 gives "7.5%"
                // and 0.12345 gives "12.345%".
                content.AddComponentParameter(55, "IndexBy", new Func<TaxSumDto, string>(x => x.Rate.ToString("0.###%")));
                content.CloseComponent();
            }

            if (_hours.Count > 0)
            {
                content.OpenComponent<SectionTable<HourSumDto>>(56);
                content.AddComponentParameter(57, "Title", "Sales by Hour");
                content.AddComponentParameter(58, "Items", _hours);
                content.AddComponentParameter(59, "Columns", _hourCols);
                content.AddComponentParameter(60, "Above", BarChart(_hourChart, null));
                // `Hour` is zero-padded to two digits, so 7 becomes "07:00" and 14 becomes
                // "14:00".
                content.AddComponentParameter(61, "IndexBy", new Func<HourSumDto, string>(x => $"{x.Hour:00}:00"));
                content.CloseComponent();
            }

            // Long lists such as customers, labels, employees and the payment details set
            // `Virtualize` so the table can render only the visible rows.
            if (_customers.Count > 0)
            {
                content.OpenComponent<SectionTable<CustomerSumDto>>(62);
                content.AddComponentParameter(63, "Title", "Customers");
                content.AddComponentParameter(64, "Items", _customers);
                content.AddComponentParameter(65, "Columns", _customerCols);
                content.AddComponentParameter(66, "Virtualize", true);
                content.AddComponentParameter(67, "Above", BarChart(_customerChart, "Top 5: Net Sales"));
                content.AddComponentParameter(68, "IndexBy", new Func<CustomerSumDto, string>(x => x.Name));
                content.CloseComponent();
            }

            if (_labels.Count > 0)
            {
                content.OpenComponent<SectionTable<LabelSumDto>>(69);
                content.AddComponentParameter(70, "Title", "Labels");
                content.AddComponentParameter(71, "Items", _labels);
                content.AddComponentParameter(72, "Columns", _labelCols);
                content.AddComponentParameter(73, "Virtualize", true);
                content.AddComponentParameter(74, "Above", BarChart(_labelChart, "Top 5: Net Sales"));
                content.AddComponentParameter(75, "IndexBy", new Func<LabelSumDto, string>(x => x.GroupName));
                // Labels are indexed by group name first and then by label name within each group.
                content.AddComponentParameter(76, "IndexThenBy", new Func<LabelSumDto, string>(x => x.Name));
                content.CloseComponent();
            }

            // The on-account balances table is indexed by customer name and, unlike the payment
            // lists below, keeps the table's default expansion.
            if (_onAcct.Count > 0)
            {
                content.OpenComponent<SectionTable<OnAccountSumDto>>(77);
                content.AddComponentParameter(78, "Title", "On Account Customers");
                content.AddComponentParameter(79, "Items", _onAcct);
                content.AddComponentParameter(80, "Columns", _onAcctCols);
                content.AddComponentParameter(81, "Virtualize", true);
                content.AddComponentParameter(82, "IndexBy", new Func<OnAccountSumDto, string>(x => x.Name));
                content.CloseComponent();
            }

            if (_onAcctPay.Count > 0)
            {
                content.OpenComponent<SectionTable<CustomerPaymentDto>>(83);
                // `ListTitle` gets the row count and the summed `Amount` of the list, so the title
                // reflects every row in the list, not just those on screen.
                content.AddComponentParameter(84, "Title", ListTitle("On Account Payments", _onAcctPay.Count, _onAcctPay.Sum(x => x.Amount)));
                content.AddComponentParameter(85, "IndexLabel", "On Account Payments");
                content.AddComponentParameter(86, "Caption", LinkCaption);
                content.AddComponentParameter(87, "Items", _onAcctPay);
                content.AddComponentParameter(88, "Columns", _custPayCols);
                content.AddComponentParameter(89, "Virtualize", true);
                // The detail lists start collapsed; summaries and balances above them leave
                // `InitiallyExpanded` unset.
                content.AddComponentParameter(90, "InitiallyExpanded", false);
                content.AddComponentParameter(91, "RowClick", EventCallback.Factory.Create<CustomerPaymentDto>(this, Link<CustomerPaymentDto>(x => OpenOrderAsync(x.ReceiptId, x.Receipt))));
                content.CloseComponent();
            }

            if (_balancePay.Count > 0)
            {
                content.OpenComponent<SectionTable<CustomerPaymentDto>>(92);
                content.AddComponentParameter(93, "Title", ListTitle("Balance Payments", _balancePay.Count, _balancePay.Sum(x => x.Amount)));
                content.AddComponentParameter(94, "IndexLabel", "Balance Payments");
                content.AddComponentParameter(95, "Caption", LinkCaption);
                content.AddComponentParameter(96, "Items", _balancePay);
                content.AddComponentParameter(97, "Columns", _custPayCols);
                content.AddComponentParameter(98, "Virtualize", true);
                content.AddComponentParameter(99, "InitiallyExpanded", false);
                content.AddComponentParameter(100, "RowClick", EventCallback.Factory.Create<CustomerPaymentDto>(this, Link<CustomerPaymentDto>(x => OpenOrderAsync(x.ReceiptId, x.Receipt))));
                content.CloseComponent();
            }

            // Cash, card and third-party payments share the `TenderPaymentDto` row type, the
            // `_tenderCols` columns, the caption and the open-order click; only the list and the
            // title text differ.
            if (_cashPay.Count > 0)
            {
                content.OpenComponent<SectionTable<TenderPaymentDto>>(101);
                content.AddComponentParameter(102, "Title", ListTitle("Cash Payments", _cashPay.Count, _cashPay.Sum(x => x.Amount)));
                content.AddComponentParameter(103, "IndexLabel", "Cash Payments");
                content.AddComponentParameter(104, "Caption", LinkCaption);
                content.AddComponentParameter(105, "Items", _cashPay);
                content.AddComponentParameter(106, "Columns", _tenderCols);
                content.AddComponentParameter(107, "Virtualize", true);
                content.AddComponentParameter(108, "InitiallyExpanded", false);
                content.AddComponentParameter(109, "RowClick", EventCallback.Factory.Create<TenderPaymentDto>(this, Link<TenderPaymentDto>(x => OpenOrderAsync(x.ReceiptId, x.Receipt))));
                content.CloseComponent();
            }

            if (_cardPay.Count > 0)
            {
                content.OpenComponent<SectionTable<TenderPaymentDto>>(110);
                content.AddComponentParameter(111, "Title", ListTitle("Credit Card Payments", _cardPay.Count, _cardPay.Sum(x => x.Amount)));
                content.AddComponentParameter(112, "IndexLabel", "Credit Card Payments");
                content.AddComponentParameter(113, "Caption", LinkCaption);
                content.AddComponentParameter(114, "Items", _cardPay);
                content.AddComponentParameter(115, "Columns", _tenderCols);
                content.AddComponentParameter(116, "Virtualize", true);
                content.AddComponentParameter(117, "InitiallyExpanded", false);
                content.AddComponentParameter(118, "RowClick", EventCallback.Factory.Create<TenderPaymentDto>(this, Link<TenderPaymentDto>(x => OpenOrderAsync(x.ReceiptId, x.Receipt))));
                content.CloseComponent();
            }

            if (_zapperPay.Count > 0)
            {
                content.OpenComponent<SectionTable<TenderPaymentDto>>(119);
                content.AddComponentParameter(120, "Title", ListTitle("Zapper Payments", _zapperPay.Count, _zapperPay.Sum(x => x.Amount)));
                content.AddComponentParameter(121, "IndexLabel", "Zapper Payments");
                content.AddComponentParameter(122, "Caption", LinkCaption);
                content.AddComponentParameter(123, "Items", _zapperPay);
                content.AddComponentParameter(124, "Columns", _tenderCols);
                content.AddComponentParameter(125, "Virtualize", true);
                content.AddComponentParameter(126, "InitiallyExpanded", false);
                content.AddComponentParameter(127, "RowClick", EventCallback.Factory.Create<TenderPaymentDto>(this, Link<TenderPaymentDto>(x => OpenOrderAsync(x.ReceiptId, x.Receipt))));
                content.CloseComponent();
            }

            // HMS payments are the one tender list that is grouped. Rows are split into groups by
            // `ByRoom`, and each group gets a heading from `RoomTitle`.
            if (_roomPay.Count > 0)
            {
                content.OpenComponent<SectionTable<HmsPaymentSumDto>>(128);
                content.AddComponentParameter(129, "Title", ListTitle("HMS Payments", _roomPay.Count, _roomPay.Sum(x => x.Amount)));
                content.AddComponentParameter(130, "IndexLabel", "HMS Payments");
                // Room payments are indexed by room, which matches the grouping key used just
                // below.
                content.AddComponentParameter(131, "IndexBy", new Func<HmsPaymentSumDto, string>(x => x.Room));
                content.AddComponentParameter(132, "Caption", LinkCaption);
                content.AddComponentParameter(133, "Items", _roomPay);
                content.AddComponentParameter(134, "Columns", _roomCols);
                content.AddComponentParameter(135, "InitiallyExpanded", false);
                content.AddComponentParameter(136, "GroupBy", ByRoom);
                // `RoomTitle` is a method group, so it is cast to an explicit `Func` delegate
                // type; without the cast it could not be passed as an object parameter.
                content.AddComponentParameter(137, "GroupTitle", (Func<IReadOnlyList<HmsPaymentSumDto>, string>)RoomTitle);
                content.AddComponentParameter(138, "RowClick", EventCallback.Factory.Create<HmsPaymentSumDto>(this, Link<HmsPaymentSumDto>(x => OpenOrderAsync(x.ReceiptId, x.Receipt))));
                content.CloseComponent();
            }

            // Employees get a top-five chart by net sales, and clock-ins follow as a separate list
            // indexed by user.
            if (_users.Count > 0)
            {
                content.OpenComponent<SectionTable<UserSumDto>>(139);
                content.AddComponentParameter(140, "Title", "Employees");
                content.AddComponentParameter(141, "Items", _users);
                content.AddComponentParameter(142, "Columns", _userCols);
                content.AddComponentParameter(143, "Virtualize", true);
                content.AddComponentParameter(144, "Above", BarChart(_userChart, "Top 5: Net Sales"));
                content.AddComponentParameter(145, "IndexBy", new Func<UserSumDto, string>(x => x.Name));
                content.CloseComponent();
            }

            if (_clockins.Count > 0)
            {
                content.OpenComponent<SectionTable<ClockinSumDto>>(146);
                content.AddComponentParameter(147, "Title", "Clock In/Out");
                content.AddComponentParameter(148, "Items", _clockins);
                content.AddComponentParameter(149, "Columns", _clockinCols);
                content.AddComponentParameter(150, "Virtualize", true);
                content.AddComponentParameter(151, "IndexBy", new Func<ClockinSumDto, string>(x => x.User));
                content.CloseComponent();
            }

            // The section is gated on the detail list `_itemDiscounts`, but it emits two tables: a
            // per-discount totals table fed by `_itemDiscTotals`, then the detail table. Both
            // share the index key "item-discounts", which joins them under one index entry.
            if (_itemDiscounts.Count > 0)
            {
                content.OpenComponent<SectionTable<DiscountTotal>>(152);
                content.AddComponentParameter(153, "Title", "Item Discounts");
                content.AddComponentParameter(154, "Items", _itemDiscTotals);
                content.AddComponentParameter(155, "Columns", _discTotalCols);
                content.AddComponentParameter(156, "IndexKey", "item-discounts");
                content.AddComponentParameter(157, "IndexBy", new Func<DiscountTotal, string>(x => x.Discount));
                content.CloseComponent();
                // This literal markup frame only puts whitespace between the two tables. It still
                // takes its own sequence number, like any other frame.
                content.AddMarkupContent(158, "\r\n                ");
                content.OpenComponent<SectionTable<DiscountItemSumDto>>(159);
                content.AddComponentParameter(160, "Title", ListTitle("Item Discounts — detail", _itemDiscounts.Count, _itemDiscounts.Sum(x => x.Amount)));
                content.AddComponentParameter(161, "IndexKey", "item-discounts");
                content.AddComponentParameter(162, "IndexLabel", "Item Discounts");
                content.AddComponentParameter(163, "Caption", LinkCaption);
                // Detail rows are indexed by the short date of `Finalized` in the current culture.
                // A row with no `Finalized` value gets a null index label.
                content.AddComponentParameter(164, "IndexBy", new Func<DiscountItemSumDto, string>(x => x.Finalized?.DateTime.ToString("d")));
                // The sort key is the date part of `Finalized`. A missing value falls back to
                // `DateTime.MinValue`, so undated rows sort together at the low end of any
                // ascending order.
                content.AddComponentParameter(165, "IndexSort", new Func<DiscountItemSumDto, object>(x => x.Finalized?.Date ?? DateTime.MinValue));
                content.AddComponentParameter(166, "Items", _itemDiscounts);
                content.AddComponentParameter(167, "Columns", _itemDiscCols);
                content.AddComponentParameter(168, "Virtualize", true);
                content.AddComponentParameter(169, "InitiallyExpanded", false);
                // Discount detail rows open their order by `OrderId`, unlike payment rows, which
                // use `ReceiptId`.
                content.AddComponentParameter(170, "RowClick", EventCallback.Factory.Create<DiscountItemSumDto>(this, Link<DiscountItemSumDto>(x => OpenOrderAsync(x.OrderId, x.Receipt))));
                content.CloseComponent();
            }

            // Check discounts mirror the item-discount pair exactly, with their own totals list,
            // detail list, columns and the "check-discounts" index key.
            if (_checkDiscounts.Count > 0)
            {
                content.OpenComponent<SectionTable<DiscountTotal>>(171);
                content.AddComponentParameter(172, "Title", "Check Discounts");
                content.AddComponentParameter(173, "Items", _checkDiscTotals);
                content.AddComponentParameter(174, "Columns", _discTotalCols);
                content.AddComponentParameter(175, "IndexKey", "check-discounts");
                content.AddComponentParameter(176, "IndexBy", new Func<DiscountTotal, string>(x => x.Discount));
                content.CloseComponent();
                content.AddMarkupContent(177, "\r\n                ");
                content.OpenComponent<SectionTable<DiscountCheckSumDto>>(178);
                content.AddComponentParameter(179, "Title", ListTitle("Check Discounts — detail", _checkDiscounts.Count, _checkDiscounts.Sum(x => x.Amount)));
                content.AddComponentParameter(180, "IndexKey", "check-discounts");
                content.AddComponentParameter(181, "IndexLabel", "Check Discounts");
                content.AddComponentParameter(182, "Caption", LinkCaption);
                content.AddComponentParameter(183, "IndexBy", new Func<DiscountCheckSumDto, string>(x => x.Finalized?.DateTime.ToString("d")));
                content.AddComponentParameter(184, "IndexSort", new Func<DiscountCheckSumDto, object>(x => x.Finalized?.Date ?? DateTime.MinValue));
                content.AddComponentParameter(185, "Items", _checkDiscounts);
                content.AddComponentParameter(186, "Columns", _checkDiscCols);
                content.AddComponentParameter(187, "Virtualize", true);
                content.AddComponentParameter(188, "InitiallyExpanded", false);
                content.AddComponentParameter(189, "RowClick", EventCallback.Factory.Create<DiscountCheckSumDto>(this, Link<DiscountCheckSumDto>(x => OpenOrderAsync(x.OrderId, x.Receipt))));
                content.CloseComponent();
            }

            // The section is shown when `_voidRows` has rows, but the title's quantity and amount
            // are summed over `_voids`, so the two lists are read side by side here.
            if (_voidRows.Count > 0)
            {
                content.OpenComponent<SectionTable<VoidRow>>(190);
                // `N0` and `N2` format with group separators in the current culture. For example,
                // a quantity sum of 1234 and an amount sum of 5678.5 give "Qty 1,234 · 5,678.50"
                // in an English culture.
                content.AddComponentParameter(191, "Title", $"Voided Items · Qty {_voids.Sum(x => x.Qty):N0} · {_voids.Sum(x => x.Amount):N2}");
                // The caption is a legend for the bracketed flag letters that appear in void rows.
                content.AddComponentParameter(192, "Caption", "[P] printed; kitchen [S] sent & [V] void; [r] reorder");
                content.AddComponentParameter(193, "IndexLabel", "Voided Items");
                content.AddComponentParameter(194, "IndexBy", new Func<VoidRow, string>(x => x.Employee));
                content.AddComponentParameter(195, "Items", _voidRows);
                content.AddComponentParameter(196, "Columns", _voidCols);
                content.AddComponentParameter(197, "Virtualize", true);
                content.AddComponentParameter(198, "InitiallyExpanded", false);
                content.CloseComponent();
            }

            // Refunds are indexed by the user who made them and have no click action.
            if (_refunds.Count > 0)
            {
                content.OpenComponent<SectionTable<RefundSumDto>>(199);
                content.AddComponentParameter(200, "Title", "Refunds");
                content.AddComponentParameter(201, "Items", _refunds);
                content.AddComponentParameter(202, "Columns", _refundCols);
                content.AddComponentParameter(203, "Virtualize", true);
                content.AddComponentParameter(204, "IndexBy", new Func<RefundSumDto, string>(x => x.User));
                content.CloseComponent();
            }

            // Transfers and splits are both security-log rows. They share `_secLogCols`,
            // `MovedCaption` and the `OpenMovedAsync` click handler, and their titles show only
            // the row count.
            if (_transfers.Count > 0)
            {
                content.OpenComponent<SectionTable<SecLogSumDto>>(205);
                content.AddComponentParameter(206, "Title", $"Item Transfer ({_transfers.Count})");
                content.AddComponentParameter(207, "IndexLabel", "Item Transfer");
                content.AddComponentParameter(208, "Caption", MovedCaption);
                content.AddComponentParameter(209, "Items", _transfers);
                content.AddComponentParameter(210, "Columns", _secLogCols);
                content.AddComponentParameter(211, "Virtualize", true);
                content.AddComponentParameter(212, "InitiallyExpanded", false);
                // `OpenMovedAsync` is passed as a method group to `Link`, whereas the other
                // sections build a lambda over the row's receipt fields.
                content.AddComponentParameter(213, "RowClick", EventCallback.Factory.Create<SecLogSumDto>(this, Link<SecLogSumDto>(OpenMovedAsync)));
                content.CloseComponent();
            }

            if (_splits.Count > 0)
            {
                content.OpenComponent<SectionTable<SecLogSumDto>>(214);
                content.AddComponentParameter(215, "Title", $"Split Check ({_splits.Count})");
                content.AddComponentParameter(216, "IndexLabel", "Split Check");
                content.AddComponentParameter(217, "Caption", MovedCaption);
                content.AddComponentParameter(218, "Items", _splits);
                content.AddComponentParameter(219, "Columns", _secLogCols);
                content.AddComponentParameter(220, "Virtualize", true);
                content.AddComponentParameter(221, "InitiallyExpanded", false);
                content.AddComponentParameter(222, "RowClick", EventCallback.Factory.Create<SecLogSumDto>(this, Link<SecLogSumDto>(OpenMovedAsync)));
                content.CloseComponent();
            }

            // The paid-in and paid-out history is a flat list with no index, chart or grouping.
            if (_cashupLogs.Count > 0)
            {
                content.OpenComponent<SectionTable<CashupLogSumDto>>(223);
                content.AddComponentParameter(224, "Title", "Paid In / Out History");
                content.AddComponentParameter(225, "Items", _cashupLogs);
                content.AddComponentParameter(226, "Columns", _cashupLogCols);
                content.AddComponentParameter(227, "Virtualize", true);
                content.CloseComponent();
            }

            // Cash-ups are grouped by `ByCashup` with headings from `CashupTitle`. `GroupTotals`
            // asks the table to add totals for each group.
            if (_cashups.Count > 0)
            {
                content.OpenComponent<SectionTable<CashupSumDto>>(228);
                content.AddComponentParameter(229, "Title", "Cashups Summary");
                content.AddComponentParameter(230, "Items", _cashups);
                content.AddComponentParameter(231, "Columns", _cashupCols);
                content.AddComponentParameter(232, "GroupBy", ByCashup);
                content.AddComponentParameter(233, "GroupTitle", (Func<IReadOnlyList<CashupSumDto>, string>)CashupTitle);
                content.AddComponentParameter(234, "GroupTotals", true);
                // The index label joins the drawer with the cash-up number, so drawer "Till 1"
                // with number 3 reads "Till 1 (#3)".
                content.AddComponentParameter(235, "IndexBy", new Func<CashupSumDto, string>(x => $"{x.Drawer} (#{x.CashupNr})"));
                content.CloseComponent();
            }

            // Staff cash-ups group by user with their own group totals and use the same user name
            // for the index label.
            if (_staffBags.Count > 0)
            {
                content.OpenComponent<SectionTable<UserCashupSumDto>>(236);
                content.AddComponentParameter(237, "Title", "Staff Cash-ups");
                content.AddComponentParameter(238, "Items", _staffBags);
                content.AddComponentParameter(239, "Columns", _staffBagCols);
                content.AddComponentParameter(240, "Virtualize", true);
                content.AddComponentParameter(241, "GroupBy", ByStaffUser);
                content.AddComponentParameter(242, "GroupTitle", (Func<IReadOnlyList<UserCashupSumDto>, string>)StaffUserTitle);
                content.AddComponentParameter(243, "GroupTotals", true);
                content.AddComponentParameter(244, "IndexBy", new Func<UserCashupSumDto, string>(x => x.User));
                content.CloseComponent();
            }

            // The closing Totals block combines purchase lines and change lines. Like the tiles
            // and the Revenue block, it appears only when totals exist, so it is the last thing
            // inside the frame.
            if (_totals != null)
                content.AddContent(245, KeyValues("Totals", new IEnumerable<KvLine>[] { PurchaseLines(_totals), ChangeLines(_totals) }));
        }));
        // Closing the frame component pairs with the `OpenComponent` above; the child content
        // lambda was only attached, not run, at this point.
        builder.CloseComponent();
    }
}
