using Microsoft.AspNetCore.Components;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>The headline figures of a report, already formatted by the view that owns them.</summary>
public partial class ReportTiles : ComponentBase
{
    [Parameter, EditorRequired] public IEnumerable<(string Label, string Value)> Items { get; set; } = [];
}
