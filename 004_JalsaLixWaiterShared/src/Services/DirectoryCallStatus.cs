/*
 * Directory call outcomes; Ok is zero, so default(DirectoryCallStatus) reads Ok.
 */
namespace JalsaLix.Waiter.Shared.Services;

public enum DirectoryCallStatus { Ok, NotSignedIn, Gone, Forbidden, Refused, Unreachable }
