using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components.Dashboard;

/// <summary>
/// The latest closed orders, newest first, from the receipts list Order History reads; a row
/// opens the receipt as Order History opens it.
/// </summary>
public class RecentReceiptsPanel : ListPanelBase
{
    [Inject] private IDialogService Dialog { get; set; } = default!;

    protected override string Noun => "recent receipts";
    protected override string EmptyText => "No receipts yet.";
    protected override string[] Headings => ["Order #", "Closed", "Employee", "Total"];

    /// <summary>The panel has no figures, so its compact view still lists the newest receipt.</summary>
    protected override int Shown => Math.Max(Rows, 1);

    protected override object ReloadKey => Shown;

    protected override async Task LoadAsync(CancellationToken ct)
    {
        var page = await FetchAsync(Api.GetReceiptsAsync(new ReceiptListRequest_Api
        {
            SortBy = Receipt_Api.SortFields.receipt_finalized, SortDesc = true, PageIndex = 0, PageSize = Shown, FinishedOnly = true,
        }, ct));
        if (page is null) return;
        Items = [.. (page.Items ?? []).Select(r => new ListRow([r.receipt_number ?? "—", VenueTime.Fmt(r.receipt_finalized, "g", "—"),
            r.receipt_user_name ?? "", r.receipt_total.ToString("N2")], () => OpenAsync(r)))];
        Ok();
    }

    private Task OpenAsync(Receipt_Api r) => Dialog.ShowAsync<ReceiptDialog>($"Receipt #{r.receipt_number}",
        new DialogParameters<ReceiptDialog> { { x => x.ReceiptId, r.receipt_id }, { x => x.ReceiptNumber, r.receipt_number } },
        new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.ExtraLarge, FullWidth = true });
}
