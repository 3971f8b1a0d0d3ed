namespace JalsaLix.Waiter.Shared.Components.Dashboard;

/// <summary>
/// How a report panel’s title link opens its report: the end-of-day report,
/// the period the panel shows, or a choice made by the person.
/// </summary>
public enum PanelLinkKind { Eod, Period, Choose }
