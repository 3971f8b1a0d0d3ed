/*
 * Lists customers in a sortable grid built on EntityListPage, fetching each page through
 * GetCustomersAsync. Each fetch also stores the search text and inactive flag, without sort or
 * paging, in _listed. That lets the header's Adjust balances dialog act on every customer the
 * current filter finds, across all pages. Row actions and New open CustomerEditDialog or
 * CustomerBalanceAdjustDialog, and the base's ShowAsync and AfterAsync receive the success text
 * for each outcome.
 */
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Layout;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

/// <summary>
/// Back-office list of customers (the Back Office screen's CUSTOMERS, 95204), read through the
/// customer filter. New and a row open <see cref="CustomerEditDialog"/>; a row's Adjust balance and
/// the header's Adjust balances (every customer the list's filter finds, all pages) open
/// <see cref="CustomerBalanceAdjustDialog"/>. Customers are not deleted here: the venue keeps them.
/// </summary>
[Layout(typeof(LoginLayout))]
[Route("/backoffice/customers")]
public sealed class Customers : EntityListPage<Customer_Api>
{
    /// <summary>The filter of the rows on screen, without paging: what Adjust balances sets.</summary>
    private CustomerListRequest_Api _listed = new();

    protected override string Title => "Customers";
    protected override List<BreadcrumbItem> Trail => Crumbs.Customers();
    protected override string Noun => "customer";
    protected override string GridId => "customers";
    protected override GridSort DefaultSort => new("customer_name");
    protected override bool CanView => Session.CanAccessCustomers;

    /// <summary>
    /// _listed is replaced before the request is sent, so it follows the latest filter even if that
    /// request fails. Each fetch assigns a new object, so a dialog that already holds the previous
    /// filter keeps it unchanged. The list request itself copies the sort and paging as well.
    /// </summary>
    protected override Task<ApiResult<PagedResult_Api<Customer_Api>>> FetchAsync(EntityListRequest_Api request)
    {
        _listed = new CustomerListRequest_Api { Search = request.Search, IncludeInactive = request.IncludeInactive };
        return Api.GetCustomersAsync(new CustomerListRequest_Api
        {
            Search = request.Search, IncludeInactive = request.IncludeInactive,
            SortBy = request.SortBy, SortDesc = request.SortDesc, PageIndex = request.PageIndex, PageSize = request.PageSize,
        });
    }

    /// <summary>
    /// Only No. and Name name a sort field, and Name cannot be hidden. A blank or whitespace name
    /// shows as "—" so the row still has something to click.
    /// </summary>
    protected override List<EntityColumn<Customer_Api>> AllColumns() =>
    [
        EntityColumn<Customer_Api>.Int("nr", "No.", c => c.customer_nr, sortField: "customer_nr"),
        EntityColumn<Customer_Api>.Custom("name", "Name", c => b => b.AddContent(0, string.IsNullOrWhiteSpace(c.customer_name) ? "—" : c.customer_name),
            sortField: "customer_name", hideable: false),
        EntityColumn<Customer_Api>.Text("company", "Company", c => c.customer_company_name),
        EntityColumn<Customer_Api>.Text("city", "City", c => c.customer_city),
        EntityColumn<Customer_Api>.Text("tel", "Telephone", c => c.customer_tel),
        EntityColumn<Customer_Api>.Num("balance", "Balance", c => c.customer_balance),
        EntityColumn<Customer_Api>.Num("creditmax", "Credit limit", c => c.customer_creditmax),
        EntityColumn<Customer_Api>.Bool("active", "Active", c => c.customer_is_active),
    ];

    protected override void RenderMoreButtons(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Outlined);
        builder.AddComponentParameter(2, "Color", Color.Primary);
        builder.AddComponentParameter(3, "Size", Size.Small);
        builder.AddComponentParameter(4, "StartIcon", Icons.Material.Filled.AccountBalanceWallet);
        builder.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            ShowAsync("Adjust balances", new DialogParameters<CustomerBalanceAdjustDialog> { { x => x.Filter, _listed } }, "Balances adjusted.")));
        // The button is off while a load runs because FetchAsync has already switched _listed to
        // the new filter before its rows arrive. Adjusting at that moment would act on customers
        // not yet shown.
        builder.AddComponentParameter(6, "Disabled", Loading);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(b => b.AddContent(8, "Adjust balances")));
        builder.CloseComponent();
    }

    protected override void RenderRowActions(RenderTreeBuilder builder, Customer_Api customer)
    {
        RowButton(builder, 0, Icons.Material.Filled.Edit, Color.Primary, "Edit", () => OpenEdit(customer));
        // The single-row adjustment passes the customer itself rather than a filter, so it affects
        // only that row.
        RowButton(builder, 1, Icons.Material.Filled.AccountBalanceWallet, Color.Default, "Adjust balance", () =>
            ShowAsync("Adjust balance", new DialogParameters<CustomerBalanceAdjustDialog> { { x => x.Customer, customer } }, "Balance adjusted."));
    }

    /// <summary>
    /// A new customer opens the same edit dialog with no customer given. The dialog's result and
    /// the success text then go to AfterAsync.
    /// </summary>
    protected override async Task OpenCreate() => await AfterAsync(await CustomerEditDialog.ShowAsync(Dialog, "New customer"), "Customer created.");

    protected override async Task OpenEdit(Customer_Api customer)
        => await AfterAsync(await CustomerEditDialog.ShowAsync(Dialog, "Edit customer", customer), "Customer saved.");
}
