/*
 * Report link outcomes; Ok is zero, so default(ReportLinkStatus) means Ok.
 */
namespace JalsaLix.Waiter.Shared.Services;

public enum ReportLinkStatus { Ok, Gone, WrongPassword, Locked, PassRefused, NoPassword, TooMany, Unreachable }
