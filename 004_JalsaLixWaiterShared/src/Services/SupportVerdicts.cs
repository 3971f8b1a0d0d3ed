namespace JalsaLix.Waiter.Shared.Services;

/// <summary>The answers to a support advice prompt.</summary>
public static class SupportVerdicts
{
    /// <summary>The advice applies.</summary>
    public const string Right = "right";

    /// <summary>The advice only half-applies.</summary>
    public const string Partly = "partly";

    /// <summary>The advice does not apply to this device.</summary>
    public const string Wrong = "wrong";
}
