using JalsaLix.ApiContracts;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// How a secprofile reads wherever the waiter is asked to pick one.
/// </summary>
public static class SecProfileLabel
{
    /// <summary>
    /// For example, "Manager (level 3)".
    /// </summary>
    public static string For(SecProfile_Api p)
        => $"{p.secprofile_name} (level {p.secprofile_display_weight})";

    /// <summary>
    /// Orders by level, ties resolved by name.
    /// </summary>
    public static List<SecProfile_Api> ByLevel(IEnumerable<SecProfile_Api> items)
        => items.OrderBy(p => p.secprofile_display_weight)
                .ThenBy(p => p.secprofile_name, StringComparer.OrdinalIgnoreCase)
                .ToList();
}
