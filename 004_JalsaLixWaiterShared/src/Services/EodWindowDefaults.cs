namespace JalsaLix.Waiter.Shared.Services;

// Default values for the date + time-of-day fields used by the reports.
public static class EodWindowDefaults
{
    // Returns the current EOD's own start (venue-local date + time) or null
    // when no EOD is open or the state cannot be loaded.
    public static async Task<(DateTime Date, TimeSpan Time)?> CurrentEodStartAsync(JalsaLixApi api)
    {
        try
        {
            var stateResult = await api.GetEodStateAsync();
            var state = stateResult.Success ? stateResult.Value : null;
            if (state is null || !state.has_open_eod || state.eod_started is null) return null;
            var local = VenueTime.FromUtc(DateTime.UnixEpoch.AddSeconds(state.eod_started.Value));
            return (local.Date, new TimeSpan(local.Hour, local.Minute, 0));
        }
        catch
        {
            return null;
        }
    }
}
