using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using static JalsaLix.ApiContracts.Drupal;

namespace JalsaLix.Waiter.Shared.Services;

// Fetches the Drupal nodes of store type and exposes the list of venues.
// Credentials are read from the app storage.
public class DrupalSitesService
{
    private readonly HttpClient _http;
    private readonly IAppStorage _storage;

    private const string SitesUrl =
        "https://api.store-directory.example/api/v1/entity_node.json" +
        "?parameters[type]=store" +
        "&fields=title,nid,field_url,field_ping,field_pingexpire" +
        "&sort=title&direction=ASC&pagesize=999";

    public const string UsernameKey = "drupal.username";
    public const string PasswordKey = "drupal.password";

    public DrupalSitesService(HttpClient http, IAppStorage storage)
    {
        _http = http;
        _storage = storage;
    }

    public async Task<ApiResult<List<NodeSite>>> GetSitesAsync(CancellationToken ct = default)
    {
        var user = _storage.GetString(UsernameKey);
        var pass = _storage.GetString(PasswordKey);
        if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(pass))
            return ApiResult<List<NodeSite>>.Fail("Drupal credentials are not configured.");

        try
        {
            var token = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{user}:{pass}"));
            using var req = new HttpRequestMessage(HttpMethod.Get, SitesUrl);
            req.Headers.Authorization = new AuthenticationHeaderValue("Basic", token);
            using var resp = await _http.SendAsync(req, ct);
            var json = await resp.Content.ReadAsStringAsync(ct);
            if (!resp.IsSuccessStatusCode)
                return ApiResult<List<NodeSite>>.Fail($"HTTP {(int)resp.StatusCode} {resp.ReasonPhrase}: {json}");

            var list = JsonSerializer.Deserialize<List<NodeSite>>(json, JsonOptions);
            return list is null
                ? ApiResult<List<NodeSite>>.Fail("Empty response from Drupal sites endpoint")
                : ApiResult<List<NodeSite>>.Ok(list);
        }
        catch (Exception ex)
        {
            return ApiResult<List<NodeSite>>.Fail(ex.Message);
        }
    }

    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        PropertyNameCaseInsensitive = true,
        NumberHandling = JsonNumberHandling.AllowReadingFromString
    };
}
