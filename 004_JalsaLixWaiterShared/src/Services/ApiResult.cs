namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// The outcome of one call to the venue service. <see cref="Success"/> only says the call got a
/// readable answer with a 2xx status: a refusal the server reports inside its body
/// (<c>BaseApiResponse.IsError</c>) still arrives as a success, so callers check both.
/// </summary>
public sealed class ApiResult<T>
{
    public bool Success { get; private set; }
    public T? Value { get; private set; }
    public string? Error { get; private set; }
    /// <summary>
    /// The HTTP status the service answered with; null when nothing came back. Callers branch on it
    /// (401 signed out, 403 not allowed, 404 unknown operation, 409 conflict).
    /// </summary>
    public int? HttpStatus { get; private set; }
    /// <summary>
    /// No reply was received (network failure or timeout), so a write may or may not have happened.
    /// </summary>
    public bool NoAnswer { get; private set; }

    public static ApiResult<T> Ok(T value) => new() { Success = true, Value = value };

    public static ApiResult<T> Fail(string error, int? httpStatus = null)
        => new() { Error = error, HttpStatus = httpStatus };

    internal static ApiResult<T> Answered(T? value, int status)
        => new() { Success = true, Value = value, HttpStatus = status };

    internal static ApiResult<T> Unanswered(string error, int? httpStatus = null)
        => new() { Error = error, HttpStatus = httpStatus, NoAnswer = true };

    /// <summary>
    /// Takes over a later answer to the same request, so a caller holding this result sees the
    /// verdict that replaced it (a remote approval resends an order op while the caller waits).
    /// </summary>
    internal void Adopt(ApiResult<T> later)
    {
        Success = later.Success;
        Value = later.Value;
        Error = later.Error;
        HttpStatus = later.HttpStatus;
        NoAnswer = later.NoAnswer;
    }
}
