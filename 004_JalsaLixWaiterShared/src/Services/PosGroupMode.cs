namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// What a grouped tray does besides switching the current order: Price Level
/// builds the order at that level; Employee reassigns the current order to
/// that employee.
/// </summary>
public enum PosGroupMode { None, PriceLevel, Employee }
