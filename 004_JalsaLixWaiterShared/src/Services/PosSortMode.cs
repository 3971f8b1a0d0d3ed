namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// What the orders dashboard sorts by: Open Time, Table Number, Employee or
/// Price Level.
/// </summary>
public enum PosSortMode { OpenTime, TableNumber, Employee, PriceLevel }
