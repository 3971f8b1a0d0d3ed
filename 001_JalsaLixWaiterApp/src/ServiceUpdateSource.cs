using System.IO;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Velopack;
using Velopack.Locators;
using Velopack.Logging;
using Velopack.Sources;

namespace JalsaLix.Waiter.App;

/// <summary>
/// The till's self-update feed over the venue WiFi: the feed is the SERVICE (GetTillUpdate
/// describes the package the service serves for the till), and the file downloads from the service too.
/// Velopack checks the downloaded package against the sha256 the service handed in the feed. A till
/// working over the internet relay waits for the venue network.
/// </summary>
internal sealed class ServiceUpdateSource : IUpdateSource
{
    private readonly JalsaLixApi _api;
    private readonly Func<string> _appVersion;
    private readonly Func<bool> _viaInternet;
    private readonly Func<bool> _followsRollback;
    private string? _state;

    /// <remarks>Default: follows a service rollback.</remarks>
    public ServiceUpdateSource(JalsaLixApi api, Func<string> appVersion, Func<bool> viaInternet, Func<bool>? followsRollback = null)
    {
        _api = api;
        _appVersion = appVersion;
        _viaInternet = viaInternet;
        // A null followsRollback means follow; a caller that never follows a rollback must pass a
        // delegate returning false.
        _followsRollback = followsRollback ?? (() => true);
    }

    public async Task<VelopackAssetFeed> GetReleaseFeed(IVelopackLogger logger, string appId, string channel, Guid? stagingId = null, VelopackAsset? latestLocalRelease = null)
    {
        var none = new VelopackAssetFeed { Assets = [] };
        var response = await _api.GetTillUpdateAsync(_appVersion());
        if (!response.Success || response.Value == null)
        {
            // Each failure returns an empty feed, which leaves the till on its version; no error
            // reaches Velopack.
            State(response.HttpStatus switch
            {
                // A service that predates the route: a deliberate absence, not an error.
                // Every other refusal names its cause rather than pretending the service is too old.
                404 => "The service is older than till updates (no GetTillUpdate): this till stays on its version",
                401 or 403 => $"The service refuses this till's update check ({response.HttpStatus}): {response.Error}",
                _ => "Cannot reach the service for updates: " + response.Error,
            });
            return none;
        }

        var update = response.Value;
        if (update.IsError)
        {
            State("The service could not answer the update check: " + update.Message);
            return none;
        }

        if (!SemanticVersion.TryParse(update.service_version, out var version) || version == null)
        {
            State("The service's version '" + update.service_version + "' is not a version: no update");
            return none;
        }

        // An older service keeps this copy on its version unless both the service and this client follow a rollback.
        var follows = _followsRollback();
        // An older service is skipped unless both sides follow a rollback; an unparsable own
        // version lets the check through.
        if (!(update.follow_rollback && follows) && SemanticVersion.TryParse(_appVersion(), out var own) && own != null && version < own)
        {
            State(follows
                ? $"The service runs {update.service_version}, older than this till's {own}: this till keeps its version"
                : $"The service runs {update.service_version}, older than this tablet's {own}: a tablet keeps its version (it never follows a rollback)");
            return none;
        }

        // Every field the asset needs must be present; size <= 0 would leave progress undefined.
        if (!update.ready || string.IsNullOrEmpty(update.file_name) || string.IsNullOrEmpty(update.sha256) || update.size <= 0)
        {
            State("The service runs " + update.service_version + "; its till package is not ready: " + update.reason);
            return none;
        }

        // size >> 20 is whole MiB, rounded down: a 52 428 800-byte package reads 50 MB.
        State($"The service runs {update.service_version}; its till package is ready ({update.size >> 20} MB)");
        return new VelopackAssetFeed
        {
            Assets = [new VelopackAsset
            {
                // PackageId is fixed for every package the service hands out.
                PackageId = "JalsaLix.Till",
                Version = version,
                Type = VelopackAssetType.Full,
                FileName = update.file_name,
                SHA256 = update.sha256.ToUpperInvariant(),
                Size = update.size,
            }],
        };
    }

    public async Task DownloadReleaseEntry(IVelopackLogger logger, VelopackAsset releaseEntry, string localFile, Action<int>? progress, CancellationToken cancelToken = default)
    {
        // Over the internet relay the venue network this source serves is out of reach: refuse before any
        // file is created, so no partial download is left behind.
        if (_viaInternet())
        {
            throw new IOException(releaseEntry.FileName + ": the till update waits for the venue network (this till works over the internet relay now)");
        }

        // A service that stops mid-file must not hang the install: a stall and a hard cap both break the
        // download.
        using var cap = CancellationTokenSource.CreateLinkedTokenSource(cancelToken);
        // The cap cancels even a download that keeps moving; Stall covers a service that goes
        // silent.
        cap.CancelAfter(DownloadCap);
        var total = releaseEntry.Size;
        var lastPercent = -1;
        await using var file = new FileStream(localFile, FileMode.Create, FileAccess.Write, FileShare.None, 81920, useAsync: true);
        var res = await _api.DownloadTillUpdateFileAsync(releaseEntry.FileName, file, bytes =>
        {
            // A size of 0 keeps reporting 0 rather than dividing by zero; a repeated percent is
            // not reported again.
            var percent = total > 0 ? (int)Math.Min(100, bytes * 100 / total) : 0;
            if (percent == lastPercent)
            {
                return;
            }

            lastPercent = percent;
            progress?.Invoke(percent);
        }, Stall, cap.Token);
        if (!res.Success)
        {
            throw new IOException("Downloading " + releaseEntry.FileName + " from the service failed: " + res.Error);
        }
    }

    private void State(string state)
    {
        // The update check repeats; logging only changes keeps one line per new state.
        if (state == _state)
        {
            return;
        }

        _state = state;
        TillHost.Log(state);
    }

    private static readonly TimeSpan Stall = TimeSpan.FromSeconds(60);
    private static readonly TimeSpan DownloadCap = TimeSpan.FromMinutes(30);
}
