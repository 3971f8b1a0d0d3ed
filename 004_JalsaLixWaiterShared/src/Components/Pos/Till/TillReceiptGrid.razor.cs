using JalsaLix.ApiContracts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components.Pos.Till;

/// <summary>The "FIND RECEIPT" stage of the classic POS Till Operations — a filterable, paged grid of
/// finished sales. Everything (filtering + the 12-row pages) is local over the rows it is given.</summary>
public partial class TillReceiptGrid : ComponentBase
{
    /// <summary>What the body shows while there are no rows at all.</summary>
    [Parameter] public string EmptyText { get; set; } = "No finished sales yet.";
}
