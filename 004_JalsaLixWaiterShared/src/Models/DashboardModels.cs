using System.Text.Json.Serialization;

namespace JalsaLix.Waiter.Shared.Models;

/// <summary>
/// One configured dashboard panel.
/// </summary>
public class DashboardPanel
{
    /// <summary>
    /// The Type decides which of the per-panel option groups below actually apply.
    /// </summary>
    public DashboardPanelType Type { get; set; }

    public bool Visible { get; set; } = true;

    public PanelSize Size { get; set; } = PanelSize.Normal;

    /// <summary>Own heading; blank = the catalogue default.</summary>
    public string? Title { get; set; }
    public string? Subtitle { get; set; }

    /// <summary>
    /// Own blocking-alert rules (<see cref="PanelAlert"/>); blank = none.
    /// </summary>
    public List<PanelAlert>? Alerts { get; set; }

    /// <summary>Per-panel alarm off switch — alerts can be configured but silenced.</summary>
    public bool? AlertsOff { get; set; }

    // ---- Functions panel ----
    public List<int>? FunctionNrs { get; set; }
    /// <summary>Show Routine cards; on by default.</summary>
    public bool ShowRoutine { get; set; } = true;
    public bool? ShowChart { get; set; }
    public int? RowCount { get; set; }
    public int? TrendDays { get; set; }
    public bool? TrendFigures { get; set; }
    public bool ShowCaution { get; set; } = true;
    public bool ShowRisky { get; set; } = true;

    // ---- Filters panel ----
    public int AuditDaysBack { get; set; }
    /// <summary>Filters grouping for the panel; blank = the page's grouping.</summary>
    public bool? ShowReportSets { get; set; }
    public List<Guid>? ReportSetIds { get; set; }
    public List<string>? ReportSetNames { get; set; }
    public bool? ReportSetsGrouped { get; set; }
    public bool? HideRecentReports { get; set; }
    /// <summary>Filters buttons as regular buttons (no per-row action menu).</summary>
    public bool? ButtonsAsList { get; set; }
    public PanelSize ButtonSize { get; set; } = PanelSize.Normal;

    // ---- Board panel ----
    public string? SiteGroupId { get; set; }
    public List<string>? SiteIds { get; set; }

    /// <summary>
    /// Deep copy for the settings editor — draft mutations must never leak
    /// into the main layout (or worse, the base defaults) before Save.
    /// </summary>
    public DashboardPanel Clone()
    {
        // MemberwiseClone copies value and string fields; every list below is rebuilt so the draft
        // shares no mutable collection with the source.
        var copy = (DashboardPanel)MemberwiseClone();
        copy.FunctionNrs = FunctionNrs?.ToList();
        // Buttons and Alerts are deep-copied element by element, so editing one button or rule
        // never changes the saved layout.
        copy.Buttons = Buttons?.Select(b => b.Clone()).ToList();
        copy.ReportSetIds = ReportSetIds?.ToList();
        copy.ReportSetNames = ReportSetNames?.ToList();
        copy.SiteIds = SiteIds?.ToList();
        copy.Alerts = Alerts?.Select(a => a.Clone()).ToList();
        return copy;
    }

    /// <summary>
    /// The panel's blocking-alarm rules are live — configured, not switched
    /// off.
    /// </summary>
    public bool AlertsActive() =>
        !AlertsOff.GetValueOrDefault() && Alerts is { Count: > 0 };

    // ---- Accounting board actions (Summary panel; all optional) ----
    public List<ReportButton>? Buttons { get; set; }
}

/// <summary>One blocking-alarm rule — also a data report's "Alert over" parameter value.</summary>
public class PanelAlert
{
    public AlertOp Op { get; set; }
    public decimal Threshold { get; set; }
    /// <summary>
    /// Defaults to an empty string rather than null, so a new rule can be written without a null
    /// metric.
    /// </summary>
    public string Metric { get; set; } = "";

    /// <summary>SQL datetime string.</summary>
    public string? After { get; set; }

    /// <summary>Value COPY for the editor's Alerts (Rules) Cancel restore — never a shared reference.</summary>
    public PanelAlert Clone() => (PanelAlert)MemberwiseClone();
}
