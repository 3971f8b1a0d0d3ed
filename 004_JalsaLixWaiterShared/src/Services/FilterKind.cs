namespace JalsaLix.Waiter.Shared.Services;

/// <summary>What a report filter picks from.</summary>
public enum FilterKind { Employee, Customer, OnAccount, Department, ReportGroup, Item }
