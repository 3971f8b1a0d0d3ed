namespace JalsaLix.Waiter.Shared.Models;

/// <summary>
/// The instructional video on how to make a Dashboard tab.
/// </summary>
public static class DashboardHowTo
{
    /// <summary>The recording itself.</summary>
    public const string VideoUrl = "https://media.example/dashboard-tab-3.mp4";

    /// <summary>Shown until the video has loaded.</summary>
    public const string PosterUrl = "https://media.example/dashboard-tab-3.jpg";

    /// <summary>
    /// The running time in the label is typed by hand, so it has to be changed along with the
    /// video.
    /// </summary>
    public const string Label = "Watch how (1:08)";

    public const string Description = "How to make a Dashboard tab of your own";
}
