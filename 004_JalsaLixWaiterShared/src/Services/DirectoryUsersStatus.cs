/*
 * Directory user listing outcomes; Ok is zero and the default.
 */
namespace JalsaLix.Waiter.Shared.Services;

public enum DirectoryUsersStatus { Ok, NotSignedIn, Forbidden, Unreachable }
