namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Routes the OS «back» key to the handler installed by the host. A page or
/// dialog may install its own handler, which is exposed through <see cref="Page"/>.
/// </summary>
public static class HardwareBack
{
    /// <summary>
    /// Holds a single process-wide slot per role; the most recent Set call replaces the earlier
    /// one.
    /// </summary>
    static System.Func<System.Threading.Tasks.Task>? _host;
    static object? _pageOwner;
    static System.Func<System.Threading.Tasks.Task>? _page;

    /// <summary>Feed the OS back key to the host handler.</summary>
    public static void Press() => _host?.Invoke();

    public static void SetHost(System.Func<System.Threading.Tasks.Task>? host)
        => _host = host;

    /// <summary>Clear only while <c>host</c> is still the installed one.</summary>
    public static void ClearHost(System.Func<System.Threading.Tasks.Task> host)
    {
        // Reference comparison keeps a host that is being torn down from removing a newer host's
        // handler.
        if (ReferenceEquals(_host, host)) _host = null;
    }

    public static void SetPage(object? owner, System.Func<System.Threading.Tasks.Task>? handler)
    {
        // The owner and the handler are stored together, so ClearPage from a previous owner leaves
        // the current handler in place.
        _pageOwner = owner;
        _page = handler;
    }

    /// <summary>Clear only while <c>owner</c> still owns the page handler.</summary>
    public static void ClearPage(object? owner)
    {
        // An owner that was replaced by a later SetPage cannot clear the newer handler.
        if (_pageOwner != owner) return;
        _pageOwner = null;
        _page = null;
    }

    /// <summary>A dialog/page handler owns the back key right now.</summary>
    public static System.Func<System.Threading.Tasks.Task>? Page => _page;
}
