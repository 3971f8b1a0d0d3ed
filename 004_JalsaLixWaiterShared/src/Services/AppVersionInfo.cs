using System.Linq;
using System.Reflection;

namespace JalsaLix.Waiter.Shared.Services
{
/** WHAT BUILD IS RUNNING - pos version plus the web build number, stamped at build time. */
    public static class AppVersionInfo
    {
        static readonly Assembly Asm = typeof(AppVersionInfo).Assembly;

        /// <summary>
        /// Returns null when the key was never stamped; with duplicate keys the first one wins.
        /// </summary>
        static string? Meta(string key) =>
            Asm.GetCustomAttributes<AssemblyMetadataAttribute>().FirstOrDefault(a => a.Key == key)?.Value;

        /** The assembly version, as major.minor.build. */
        public static readonly string PosVersion = Asm.GetName().Version?.ToString(3) ?? "?";
        /** Stamped into the assembly metadata at build time. */
        public static readonly string BuildNumber = Meta("BuildNumber");
        /// <summary>
        /// Null when not stamped. Label falls back to "local" for a missing build number, e.g.
        /// "1.4.2 (web local)".
        /// </summary>
        public static readonly string BuildDate = Meta("BuildDate");

        /** Version label shown in the UI. */
        public static string Label =>
            $"{PosVersion} (web {(string.IsNullOrWhiteSpace(BuildNumber) ? "local" : BuildNumber)})";
    }
}
