namespace JalsaLix.Waiter.Shared.Services;

/// <summary>The TILL's exit codes, wire-identical to the WPF POS, so the
/// monitor batch runs the same clean-up and relaunch it runs for the WPF POS.</summary>
public static class TillExitCodes
{
    /// <summary>A normal exit.</summary>
    public const int Ok = 0;

    /// <summary>CS002: no relaunch.</summary>
    public const int NoRestart = 3;

    /// <summary>CS004: closing was refused — some POS process is still running.</summary>
    public const int StillRunning = 4;

    /// <summary>CS005: the in-till web view could not start.</summary>
    public const int WebViewFailed = 5;
}
