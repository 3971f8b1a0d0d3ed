namespace JalsaLix.Waiter.Shared.Services;

/// <summary>The two ways the TILL can be closed: Exit ends the session; Minimize leaves the session running.</summary>
public enum TillExitKind { Exit, Minimize }
