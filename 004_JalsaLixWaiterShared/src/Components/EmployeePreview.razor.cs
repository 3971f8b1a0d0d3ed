using System;
using Microsoft.AspNetCore.Components;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>Live preview of how an employee shows on the Waiter's sign-in tile, on the receipt and in reports.
/// A set image shows through the shared <see cref="ThumbImage"/>; otherwise the initials show.</summary>
public partial class EmployeePreview
{
    /// <summary>The person's name, shown on the tile and on the receipt.</summary>
    [Parameter] public string Name { get; set; }
    /// <summary>The name used in reports; blank shows the person's name.</summary>
    [Parameter] public string ReportName { get; set; }
    /// <summary>Photo; blank or unset shows the initials.</summary>
    [Parameter] public Guid? ImageId { get; set; }
    /// <summary>Where the Waiter opens; blank opens on the tab last used.</summary>
    [Parameter] public string StartupTab { get; set; }
    /// <summary>How the employee signs in; blank hides the line.</summary>
    [Parameter] public string SignIn { get; set; }

    /// <summary>Tile switch: off marks their tile as inactive and not offered.</summary>
    [Parameter] public bool IsActive { get; set; } = true;

    /// <summary>What is reported for them: blank Report-name shows their Name.</summary>
    public static string ReportNameOf(string name, string reportName)
        => string.IsNullOrWhiteSpace(reportName) ? name?.Trim() : reportName.Trim();

    /// <summary>Two letters on the tile; one name shows its first two.</summary>
    internal static string Initials(string name)
    {
        // Splitting on single spaces and dropping empty entries leaves only real words, so "  Ana
        // Lee " gives "AL". Tabs are not separators.
        string[] p = (name ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Several words use the first letters of the first and last word. One word keeps up to two
        // letters, so "Jo" gives "JO" and "J" gives "J".
        return p.Length switch
        {
            0 => "?",
            1 => p[0][..Math.Min(2, p[0].Length)].ToUpperInvariant(),
            _ => $"{char.ToUpperInvariant(p[0][0])}{char.ToUpperInvariant(p[^1][0])}",
        };
    }

    /// <summary>
    /// Blank or whitespace-only text shows "(no name yet)" instead of an empty line, so the tile,
    /// the receipt and the reports line always show something.
    /// </summary>
    private static string Shown(string s) => string.IsNullOrWhiteSpace(s) ? "(no name yet)" : s.Trim();
}
