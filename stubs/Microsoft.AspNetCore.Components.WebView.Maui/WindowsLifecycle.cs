// Stand-in for the Windows lifecycle events of .NET MAUI (AddWindows, OnWindowCreated), which exist
// only in MAUI's Windows target. The host raises OnWindowCreated itself once it has a window:
//   services.GetRequiredService<ILifecycleEventService>().InvokeEvents<WindowsLifecycle.OnWindowCreated>(
//       nameof(WindowsLifecycle.OnWindowCreated), del => del(window));
namespace Microsoft.Maui.LifecycleEvents;

public interface IWindowsLifecycleBuilder : ILifecycleBuilder
{
}

public static class WindowsLifecycle
{
    /// <summary>The native window was created, before it is shown.</summary>
    public delegate void OnWindowCreated(Microsoft.UI.Xaml.Window window);
}

public static class WindowsLifecycleExtensions
{
    public static ILifecycleBuilder AddWindows(this ILifecycleBuilder builder, Action<IWindowsLifecycleBuilder> configureDelegate)
    {
        configureDelegate(new LifecycleBuilder(builder));
        return builder;
    }

    public static IWindowsLifecycleBuilder OnWindowCreated(this IWindowsLifecycleBuilder lifecycle, WindowsLifecycle.OnWindowCreated del)
    {
        lifecycle.AddEvent(nameof(WindowsLifecycle.OnWindowCreated), del);
        return lifecycle;
    }

    /// <summary>Passes the Windows events on to the app's own lifecycle builder.</summary>
    private sealed class LifecycleBuilder(ILifecycleBuilder inner) : IWindowsLifecycleBuilder
    {
        public void AddEvent<TDelegate>(string eventName, TDelegate action) where TDelegate : Delegate
            => inner.AddEvent(eventName, action);
    }
}
