namespace JalsaLix.Waiter.Shared.Services;

/// <summary>Who a shared report link opens for.</summary>
public static class ReportShareAccess
{
    /// <summary>Whoever signs in can read it, no password needed.</summary>
    public const string SignIn = "signin";

    /// <summary>Anyone holding the link who has the password.</summary>
    public const string Password = "password";
}
