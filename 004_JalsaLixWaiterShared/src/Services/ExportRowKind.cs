namespace JalsaLix.Waiter.Shared.Services;

/// <summary>How a row of an exported report is styled.</summary>
public enum ExportRowKind { Data, Strong, Group, Subtotal, Total, Note }
