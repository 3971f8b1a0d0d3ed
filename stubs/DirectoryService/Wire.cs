// Stand-in for the cloud sign-in Directory (see Program.cs). How it answers on the wire: JSON, refusals, the caller.
using System.Text.Encodings.Web;
using System.Text.Json;

namespace DirectoryService;

public static class Json
{
    /// <summary>camelCase names, as the client's DirectorySitesService reads and writes them.</summary>
    public static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web)
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };

    public static IResult Ok(object? body) => Results.Json(body, Options);

    /// <summary>A refusal the client shows as it stands: <c>{error}</c> with the status it tests.</summary>
    public static IResult Refuse(int status, string error) => Results.Json(new { error }, Options, statusCode: status);

    /// <summary>The request body as <typeparamref name="T"/>, or null when it can't be read.</summary>
    public static async Task<T?> BodyAsync<T>(HttpContext http) where T : class
    {
        try { return await http.Request.ReadFromJsonAsync<T>(Options); }
        catch (Exception e) when (e is JsonException or InvalidOperationException) { return null; }
    }

    public static string? Bearer(HttpContext http)
    {
        var header = http.Request.Headers.Authorization.ToString();
        return header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header[7..].Trim() : null;
    }

    public static readonly IResult SignInFirst = Refuse(401, "Sign in to the Directory first.");
}
