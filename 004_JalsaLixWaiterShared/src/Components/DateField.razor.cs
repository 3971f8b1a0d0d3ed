using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// The date box of the report filters and the clock-in editor: a date without a time, bound
/// with <c>@bind-Value</c>; the time, where one is needed, has its own picker beside it.
/// </summary>
public partial class DateField
{
    [Parameter] public DateTime? Value { get; set; }

    [Parameter] public EventCallback<DateTime?> ValueChanged { get; set; }

    [Parameter] public string? Label { get; set; }

    [Parameter] public bool Clearable { get; set; }

    [Parameter] public Margin Margin { get; set; }

    [Parameter] public string? Class { get; set; }

    [Parameter] public string? Style { get; set; }

    private Task OnChangedAsync(DateTime? date)
    {
        // Only the date part is kept, so a picked day never carries a stray time into the filter.
        Value = date?.Date;
        return ValueChanged.InvokeAsync(Value);
    }
}
