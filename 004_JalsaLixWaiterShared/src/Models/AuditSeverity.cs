namespace JalsaLix.Waiter.Shared.Models;

/// <summary>How much looking-into a change needs.</summary>
public enum AuditSeverity { Routine, Caution, Risky }
