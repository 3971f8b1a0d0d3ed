using Microsoft.AspNetCore.Components;
using MudBlazor;
using JalsaLix.Waiter.Shared.Services;

namespace JalsaLix.Waiter.Shared.Components
{
    // Code-behind for EodRunBar.razor.
    public partial class EodRunBar
    {
        /// <summary>The run whose label and caption are shown; required.</summary>
        [Parameter, EditorRequired]
        public EodRun Run { get; set; } = default!;

        /// <summary>When true, both buttons are disabled (e.g. while a generate is in-flight).</summary>
        [Parameter] public bool Busy { get; set; }

        /// <summary>Raised when "Change dates" is clicked.</summary>
        [Parameter] public EventCallback OnChangeDates { get; set; }

        /// <summary>Raised when "Generate" is clicked.</summary>
        [Parameter] public EventCallback OnGenerate { get; set; }
    }
}
