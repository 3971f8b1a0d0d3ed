// Stand-in for the venue POS service (see Program.cs). How the stand-in answers on the wire: replies, JSON and the operation registry.
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using JalsaLix.ApiContracts;

namespace VenueService;

/// <summary>
/// One answer to one call: the HTTP status and the JSON body. Refusals carry a
/// <see cref="BaseApiResponse"/> so the client's error text is the service's own message.
/// </summary>
public sealed record Reply(int Status, object? Body)
{
    public static Reply Ok(object? body) => new(200, body);

    /// <summary>A refusal with an HTTP status the caller tests (401, 403, 404, 409, 400).</summary>
    public static Reply Refuse(int status, string message)
        => new(status, new BaseApiResponse(message, status));

    /// <summary>
    /// A refusal told inside a 200 answer, the way the service reports a business rule: the body
    /// is <paramref name="body"/> with IsError set.
    /// </summary>
    public static Reply Error<T>(T body, string message, int code = 400) where T : BaseApiResponse
    {
        body.Message = message;
        body.IsError = true;
        body.ErrorCode = code;
        return new(200, body);
    }
}

/// <summary>How the wire reads and writes JSON: property names exactly as declared, reading ignores case.</summary>
public static class Wire
{
    public static readonly JsonSerializerOptions Json = new()
    {
        PropertyNameCaseInsensitive = true,
        // Messages and names go out as written (quotes, dashes, accents), not as \u escapes.
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };

    /// <summary>The request body as <typeparamref name="T"/>; an empty body or JSON null gives a fresh one.</summary>
    public static T Read<T>(string body) where T : new()
        => string.IsNullOrWhiteSpace(body) ? new T() : JsonSerializer.Deserialize<T>(body, Json) ?? new T();

    /// <summary>A deep copy, so rows handed out are never the rows the store keeps.</summary>
    public static T Copy<T>(T value) => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(value, Json), Json)!;

    public static object Copy(object value, Type type)
        => JsonSerializer.Deserialize(JsonSerializer.Serialize(value, type, Json), type, Json)!;

    public static JsonObject ToNode(object value, Type type)
        => JsonSerializer.SerializeToNode(value, type, Json)!.AsObject();

    public static long NowUnix => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
}

/// <summary>One call as a handler sees it: who made it and what it sent.</summary>
public sealed class OpCall(VenueStore store, Caller? caller, string body, HttpContext http)
{
    public VenueStore Store { get; } = store;
    /// <summary>The signed-in caller; null for the calls that need no sign-in.</summary>
    public Caller? Caller { get; } = caller;
    public HttpContext Http { get; } = http;
    public T Body<T>() where T : new() => Wire.Read<T>(body);
}

/// <summary>An operation: the rights it needs (all of them) and what it does.</summary>
public sealed record Op(string Name, string[] Rights, Func<OpCall, Reply> Run);

/// <summary>
/// Every operation the stand-in answers, by the name the client sends as the last path segment.
/// Each area adds its own (see the files under Ops/).
/// </summary>
public sealed class OpRegistry
{
    private readonly Dictionary<string, Op> _ops = new(StringComparer.Ordinal);

    public IReadOnlyDictionary<string, Op> All => _ops;

    /// <summary>Adds <paramref name="name"/>; <paramref name="rights"/> empty means any signed-in caller.</summary>
    public void Add(string name, Func<OpCall, Reply> run, params string[] rights)
    {
        if (!_ops.TryAdd(name, new Op(name, rights, run)))
            throw new InvalidOperationException($"Operation {name} is registered twice.");
    }

    /// <summary>Adds an operation anyone may call without signing in.</summary>
    public void AddOpen(string name, Func<OpCall, Reply> run) => Add(name, run, Rights.Open);

    public bool TryGet(string name, out Op op) => _ops.TryGetValue(name, out op!);
}
