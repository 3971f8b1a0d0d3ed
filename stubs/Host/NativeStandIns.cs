// Points the app's user32.dll imports (MauiProgram, TillScreen) at the stand-in libuser32.so the
// host's build puts beside it (stubs/user32), so a second copy's "raise the running window" and an
// error message box print instead of throwing DllNotFoundException. Other Windows imports (kernel32
// pipe listing, winmm sound) stay unresolved: their callers catch the failure and log it.
using System.Reflection;
using System.Runtime.InteropServices;

namespace JalsaLix.Host;

internal static class NativeStandIns
{
    public static void Install(Assembly app)
    {
        if (OperatingSystem.IsWindows())
        {
            return;
        }
        NativeLibrary.SetDllImportResolver(app, (name, _, _) =>
            string.Equals(name, "user32.dll", StringComparison.OrdinalIgnoreCase)
                ? NativeLibrary.Load(Path.Combine(AppContext.BaseDirectory, "libuser32.so"))
                : IntPtr.Zero);
    }
}
