/*
 * Support gate results; Ready is zero, the value an unset field holds.
 */
namespace JalsaLix.Waiter.Shared.Services;

public enum SupportGateKind { Ready, LocalMode, SignIn, NotOpen, NotAvailable, Unreachable }
