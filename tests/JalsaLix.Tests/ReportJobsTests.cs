using Bunit;
using JalsaLix.Waiter.Shared.Pages.Reports;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace JalsaLix.Tests;

/// <summary>The report jobs (jobs.md §5) that need no person sign-in in the session.</summary>
[Collection(VenueCollection.Name)]
public sealed class ReportJobsTests(VenueFixture venue)
{
    [Theory]
    [InlineData("reports/eods/{0}/groups/{1}?x=1&NR=3&started=5", "reports/eods/{0}?NR=3&started=5&view=items")]
    [InlineData("reports/eods/{0}/users", "reports/eods/{0}?view=employees")]
    [InlineData("reports/cashups/{0}/payments?nr=7&started=5", "reports/cashups/{0}?nr=7")]
    public async Task Old_report_urls_land_on_the_report_they_were_folded_into(string old, string now)
    {
        var id = Guid.NewGuid();
        await using var ui = new Ui(venue);
        var nav = ui.Get<NavigationManager>();
        nav.NavigateTo(string.Format(old, id, Guid.NewGuid()));
        ui.Ctx.Render<LegacyReportRedirect>(p => p.Add(x => x.Id, id));
        Assert.Equal(nav.BaseUri + string.Format(now, id), nav.Uri);
    }

    [Fact]
    public async Task Current_eod_is_the_first_of_the_pair_the_venue_sends()
    {
        var api = await venue.SignedInAsync();
        var pair = await api.GetCurrentEodPairAsync();
        var current = await api.GetCurrentEodAsync();
        Assert.True(current.Success, current.Error);
        Assert.Equal(pair.Value![0].eod_id, current.Value!.eod_id);
        // Signed out, the venue's refusal comes through instead.
        var refused = await venue.NewApi().GetCurrentEodAsync();
        Assert.False(refused.Success);
        Assert.Equal(401, refused.HttpStatus);
    }
}
