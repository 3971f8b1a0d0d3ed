using Microsoft.AspNetCore.Components;
using MudBlazor;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;

namespace JalsaLix.Waiter.Shared.Components
{
    /// <summary>
    /// Standard banner shown when a report is opened from a shared link rather
    /// than generated fresh: it states which snapshot the page is showing, who
    /// shared it and until when — a copy, not live data.
    /// </summary>
    public partial class SharedReportBanner
    {
        [Inject] NavigationManager Nav { get; set; } = null!;

        [Parameter, EditorRequired] public ReportSnapshot Snapshot { get; set; } = null!;
        [Parameter] public string? SharedBy { get; set; }
        [Parameter] public DateTimeOffset? ExpiresUtc { get; set; }

        // When the banner sits inside an authorized external view, the close
        // control is hidden here.
        [CascadingParameter] public ExternalReportView? External { get; set; }

        string Details
        {
            get
            {
                var parts = new List<string>();
                // An unparseable or empty GeneratedAt is skipped, so the caption then starts with
                // the sharer or the expiry, or is empty.
                if (DateTimeOffset.TryParse(Snapshot.GeneratedAt,
                        System.Globalization.CultureInfo.InvariantCulture,
                        System.Globalization.DateTimeStyles.None, out var generated))
                    parts.Add($"Generated {generated.DateTime:g} (UTC{generated:zzz})");
                if (!string.IsNullOrWhiteSpace(SharedBy)) parts.Add($"shared by {SharedBy}");
                // Expiry, unlike generation, is shown as a date in the viewer's local zone.
                if (ExpiresUtc is { } expires) parts.Add($"the link expires {expires.ToLocalTime():d}");
                return string.Join(" · ", parts);
            }
        }
    }
}
