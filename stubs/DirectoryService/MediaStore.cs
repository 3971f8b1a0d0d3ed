// Stand-in for the cloud sign-in Directory (see Program.cs). The blob storage support media goes to: upload addresses on the stand-in itself.
namespace DirectoryService;

/// <summary>
/// Where a ticket's photos, voice notes and videos go: each gets an expiring upload address
/// (<c>PUT /media/{key}</c>), the bytes stay in memory and are served back at the same address.
/// </summary>
public sealed class MediaStore
{
    /// <summary>How long an upload address takes bytes.</summary>
    public static readonly TimeSpan UploadLife = TimeSpan.FromMinutes(30);

    readonly Dictionary<string, Blob> _blobs = new(StringComparer.Ordinal);

    /// <summary>A new upload address's key for at most <paramref name="maxBytes"/>.</summary>
    public string Reserve(long maxBytes)
    {
        var key = Secrets.NewKey();
        _blobs[key] = new Blob { MaxBytes = maxBytes, Until = DateTimeOffset.UtcNow + UploadLife };
        return key;
    }

    public Blob? Get(string? key) => key is not null && _blobs.TryGetValue(key, out var b) ? b : null;

    public void Drop(string? key)
    {
        if (key is not null) _blobs.Remove(key);
    }

    public static void Map(WebApplication app, DirectoryStore store)
    {
        app.MapPut("/media/{key}", async (string key, HttpContext http) =>
        {
            Blob? blob;
            lock (store.Gate) blob = store.Media.Get(key);
            if (blob is null) return Json.Refuse(404, "There is no such upload address.");
            if (blob.Until <= DateTimeOffset.UtcNow) return Json.Refuse(403, "This upload address has expired.");
            if (http.Request.ContentLength > blob.MaxBytes) return Json.Refuse(413, "The file is larger than allowed.");
            using var buffer = new MemoryStream();
            await http.Request.Body.CopyToAsync(buffer);
            if (buffer.Length > blob.MaxBytes) return Json.Refuse(413, "The file is larger than allowed.");
            lock (store.Gate)
            {
                blob.Bytes = buffer.ToArray();
                blob.ContentType = http.Request.ContentType;
            }
            return Results.Created();
        });

        app.MapGet("/media/{key}", (string key) =>
        {
            lock (store.Gate)
                return store.Media.Get(key) is { Bytes: { } bytes } b
                    ? Results.Bytes(bytes, b.ContentType ?? "application/octet-stream")
                    : Results.NotFound();
        });
    }
}

public sealed class Blob
{
    public required long MaxBytes { get; init; }
    public required DateTimeOffset Until { get; init; }
    public byte[]? Bytes { get; set; }
    public string? ContentType { get; set; }
}
