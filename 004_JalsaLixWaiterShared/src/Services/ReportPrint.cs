namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Whether a report page is shown being printed.
/// </summary>
public sealed class ReportPrint
{
    public bool Active { get; private set; }

    /// <summary>A table that changes with print mode registers here.</summary>
    public interface IPrintable
    {
        Task PrintModeChangedAsync();
    }

    public void Register(IPrintable table) => _tables.Add(table);
    public void Unregister(IPrintable table) => _tables.Remove(table);

    /// <summary>Whether printing is available on this platform.</summary>
    public bool CanPrint { get; init; } =
        OperatingSystem.IsBrowser() || OperatingSystem.IsWindows();

    /// <summary>Begin being printed, then wait until every table has switched.</summary>
    public async Task<bool> BeginAsync()
    {
        // A second begin while printing returns false, so only the caller that got true should
        // end.
        if (Active)
            return false;

        // Set before notifying so each table sees the new mode when asked to switch.
        Active = true;
        await ChangedAsync();
        return true;
    }

    /// <summary>Be shown on screen again.</summary>
    public async Task EndAsync()
    {
        if (!Active)
            return;

        Active = false;
        await ChangedAsync();
    }

    /// <summary>
    /// Waits until every table has finished switching mode — or a minute, whichever comes first.
    /// </summary>
    private Task ChangedAsync() =>
        Task.WhenAny(
            Task.WhenAll(_tables.ToList().Select(t => t.PrintModeChangedAsync())),
            Task.Delay(TimeSpan.FromMinutes(1)));

    private readonly List<IPrintable> _tables = [];
}
