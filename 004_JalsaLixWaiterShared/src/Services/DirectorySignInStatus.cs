/*
 * Sign-in outcomes; an unassigned DirectorySignInStatus equals Ok, its zero value.
 */
namespace JalsaLix.Waiter.Shared.Services;

public enum DirectorySignInStatus { Ok, InvalidCredentials, TwoFactorRequired, Unreachable }
