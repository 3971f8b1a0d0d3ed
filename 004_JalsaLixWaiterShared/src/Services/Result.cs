namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Whether a step the host plugs into an editor (save, stock or price change) worked, and if
/// not, the text to show. The editor only needs yes or no and why, not a wire status.
/// </summary>
public sealed record Result(bool Success, string? Error = null)
{
    public static Result Ok() => new(true);
    public static Result Fail(string? error = null) => new(false, error);
}

/// <summary>A <see cref="Result"/> that also brings back what the step loaded.</summary>
public sealed record Result<T>(bool Success, T? Value = default, string? Error = null)
{
    public static Result<T> Ok(T value) => new(true, value);
    public static Result<T> Fail(string? error = null) => new(false, default, error);
}
