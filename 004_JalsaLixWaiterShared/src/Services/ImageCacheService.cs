using JalsaLix.Waiter.Shared.Components;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// The pictures of the POS menu buttons: where the selected service serves each, and which ones
/// failed to load there, so a button whose picture is missing is drawn without it from then on
/// instead of asking the service again on every draw.
/// </summary>
public sealed class ImageCacheService
{
    private readonly JalsaLixApi _api;
    private readonly HashSet<string> _missing = new();

    public ImageCacheService(JalsaLixApi api) => _api = api;

    /// <summary>The picture's address, or null with no picture, no service or one that failed.</summary>
    public string? UrlOf(Guid? imageId)
    {
        if (imageId is not { } id || ThumbImage.Url(_api.EffectiveBaseUrl, id) is not { } url) return null;
        lock (_missing) return _missing.Contains(url) ? null : url;
    }

    /// <summary>The picture could not be shown: it is not asked for again.</summary>
    public void Failed(Guid imageId)
    {
        if (ThumbImage.Url(_api.EffectiveBaseUrl, imageId) is { } url)
            lock (_missing) _missing.Add(url);
    }
}
