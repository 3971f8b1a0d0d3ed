using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Xunit;

namespace JalsaLix.Tests;

[Collection(VenueCollection.Name)]
public sealed class PosJobsTests(VenueFixture venue)
{
    [Fact]
    public async Task Hello()
    {
        var hello = await venue.NewApi().GetHelloAtAsync(venue.BaseUrl);
        Assert.Equal("Harbour Grill", hello!.company_name);
    }
}
