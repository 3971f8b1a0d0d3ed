/*
 * Token request outcomes; Ok is the zero member and default value.
 */
namespace JalsaLix.Waiter.Shared.Services;

public enum PosTokenStatus { Ok, NotSignedIn, NotAllowed, Unreachable }
