using JalsaLix.Waiter.Shared.Services;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// The run strip of a report. Folded, it shows the report's title, a line of filter chips and a status
/// line beneath. Open, it shows the status inline. Both ways it ends with the Reset, Edit filters and
/// Generate actions.
///
/// The bar never decides whether Generate is allowed. A report that cannot run says so via
/// <see cref="CanGenerate"/>.
/// </summary>
public partial class ReportRunBar
{
    /// <summary>The report being run, for example "5 Best Selling Items".</summary>
    [Parameter] public string? Title { get; set; }

    /// <summary>The report's icon, shown beside the title.</summary>
    [Parameter] public string? Icon { get; set; }

    /// <summary>
    /// Whether the Title is a button that switches report. Defaults off; the host turns it on.
    /// </summary>
    [Parameter] public bool CanChangeReport { get; set; }

    /// <summary>Whether the strip is folded, showing the Title, the chips and Edit filters.</summary>
    [Parameter] public bool Folded { get; set; }

    /// <summary>Whether the chips are fixed: shown as plain text with a lock note, not as buttons.</summary>
    [Parameter] public bool ChipsLocked { get; set; }

    /// <summary>The chips to show, with the text and key each one edits.</summary>
    [Parameter] public IReadOnlyList<ReportFilterSummary.Chip> Chips { get; set; } = Array.Empty<ReportFilterSummary.Chip>();

    /// <summary>The chip whose value is the on-screen period. Carries the chevrons.</summary>
    [Parameter] public string? StepKey { get; set; }

    /// <summary>True when the period before can be run.</summary>
    [Parameter] public bool CanStepBack { get; set; }

    /// <summary>True when the period after can be run.</summary>
    [Parameter] public bool CanStepForward { get; set; }

    /// <summary>Fires with -1 or +1.</summary>
    [Parameter] public EventCallback<int> OnStep { get; set; }

    /// <summary>Whether there is anything to go back to (the report's defaults vs the last run).</summary>
    [Parameter] public bool ShowReset { get; set; }

    /// <summary>
    /// Whether, with no status to show, the status slot says the filters come from the last run of
    /// this report.
    /// </summary>
    [Parameter] public bool RememberedHint { get; set; }

    /// <summary>
    /// The one-line verdict after a run: "12 rows · generated 14:02", or a warning. Null before the
    /// first run. Plain text — the page's inline status line is just this string.
    /// </summary>
    [Parameter] public string? Status { get; set; }

    /// <summary>True when <see cref="Status"/> is a refusal or failure, and should read as a warning.</summary>
    [Parameter] public bool StatusIsWarning { get; set; }

    /// <summary>Whether the folded strip offers "Edit filters".</summary>
    [Parameter] public bool CanEdit { get; set; } = true;

    /// <summary>
    /// Whether the Generate button can actually run the report right now. False greys it out — the same
    /// gate the report page applies in code, shown here so the button visibly cannot be pressed.
    /// </summary>
    [Parameter] public bool CanGenerate { get; set; }

    /// <summary>True while a run is in progress. Disables Generate and the period chevrons.</summary>
    [Parameter] public bool Running { get; set; }

    /// <summary>Fires when Generate is pressed.</summary>
    [Parameter] public EventCallback OnGenerate { get; set; }

    /// <summary>
    /// Fires when the Title is pressed, on a page that can switch report. Unused while
    /// <see cref="CanChangeReport"/> is false.
    /// </summary>
    [Parameter] public EventCallback OnChangeReport { get; set; }

    /// <summary>Fires when "Edit filters" is pressed on a folded strip.</summary>
    [Parameter] public EventCallback OnEditFilters { get; set; }

    /// <summary>Fires with the chip's key when the chip is clicked — the host opens that filter for editing.</summary>
    [Parameter] public EventCallback<string> OnChip { get; set; }

    /// <summary>Fires when "Reset filters" is pressed.</summary>
    [Parameter] public EventCallback OnReset { get; set; }
}
