namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// The friendly one-line reading of a failed call (an <see cref="ApiResult{T}"/>'s Error and
/// HttpStatus). Transport failures and HTTP statuses get plain words; a message the POS wrote
/// itself is already meant for people and is passed on as it is. The raw text stays the support
/// reference: <see cref="HasDetail"/> says when it is worth showing under the friendly line.
/// </summary>
public static class ApiErrorText
{
    /// <summary>
    /// The friendly text. <paramref name="context"/> names what was being loaded ("the report")
    /// and leads the sentence when given.
    /// </summary>
    public static string Friendly(string? error, string? context = null, int? httpStatus = null)
    {
        var said = Translate(error, httpStatus)
            ?? (string.IsNullOrWhiteSpace(error) ? "Something went wrong - try again." : error.Trim());
        return string.IsNullOrWhiteSpace(context) ? said : $"Couldn't load {context.Trim()}. {said}";
    }

    /// <summary>True when the raw error says more than the friendly line: there is a raw text
    /// and the friendly line replaced it rather than repeating it.</summary>
    public static bool HasDetail(string? error, int? httpStatus)
        => !string.IsNullOrWhiteSpace(error) && Translate(error, httpStatus) is not null;

    /// <summary>Plain words for a failure the raw text does not explain to a person; null when
    /// the raw text is the POS's own message.</summary>
    private static string? Translate(string? error, int? status)
    {
        var e = error ?? "";
        // A call that never got an answer: timed out, or no connection at all.
        if (Has(e, "timed out", "timeout", "did not answer in time"))
            return "The POS service did not answer in time - try again.";
        if (status is null && Has(e, "connection refused", "actively refused", "no such host",
                "name or service not known", "network", "unreachable", "error occurred while sending",
                "failed to fetch", "ssl connection"))
            return "Can't reach the POS service - check the connection and try again.";
        // A refusal (403) or a conflict (409) usually comes with the POS's own reason, which says
        // more than the status; the other statuses' bodies are not written for people.
        var reason = !string.IsNullOrWhiteSpace(e) && !e.TrimStart().StartsWith("HTTP", StringComparison.OrdinalIgnoreCase);
        return status switch
        {
            401 => "Your sign-in has ended - sign in again.",
            403 when !reason => "You don't have permission for this.",
            404 => "This POS doesn't offer this yet - it needs an update.",
            408 => "The POS service did not answer in time - try again.",
            409 when !reason => "This changed on the POS in the meantime - reload and try again.",
            429 => "The POS service is busy - wait a moment and try again.",
            >= 500 => "The POS service ran into a problem - try again.",
            _ => null,
        };
    }

    private static bool Has(string text, params string[] parts)
        => parts.Any(p => text.Contains(p, StringComparison.OrdinalIgnoreCase));
}
