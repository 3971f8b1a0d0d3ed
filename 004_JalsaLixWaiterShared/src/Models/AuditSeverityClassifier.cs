namespace JalsaLix.Waiter.Shared.Models;

public static class AuditSeverityClassifier
{
    /// <summary>Uses the row's own severity when it names one; otherwise classifies by the function name, risky terms first, then caution terms, else routine.</summary>
    public static AuditSeverity Classify(AuditSumDto A)
    {
        // Case-insensitive parsing. TryParse also accepts numeric strings, so "2" maps to
        // whichever member holds that value.
        if (Enum.TryParse<AuditSeverity>(A.Severity, true, out var S))
            return S;
        return ClassifyByName(A);
    }

    private static AuditSeverity ClassifyByName(AuditSumDto A)
    {
        // A missing or blank function name counts as routine.
        if (string.IsNullOrWhiteSpace(A.Function))
            return AuditSeverity.Routine;
        var Name = A.Function.ToLowerInvariant();
        // The risky list is checked first, so a name containing both kinds of term, such as "void
        // payment", ends up risky.
        foreach (var K in RiskyKeywords)
            if (Name.Contains(K))
                return AuditSeverity.Risky;
        // Matching is by substring, so "price" also matches "price override" and any longer word
        // containing it.
        foreach (var K in CautionKeywords)
            if (Name.Contains(K))
                return AuditSeverity.Caution;
        return AuditSeverity.Routine;
    }

    /// <summary>
    /// Routine and any other severity get no class.
    /// </summary>
    public static string CssClass(AuditSumDto A) => Classify(A) switch
    {
        AuditSeverity.Caution => "sev-caution",
        AuditSeverity.Risky => "sev-risky",
        _ => "",
    };

    private static readonly string[] RiskyKeywords =
    {
        "void", "refund", "delet", "cancel", "reverse",
    };
    private static readonly string[] CautionKeywords =
    {
        "price", "discount", "surcharge", "transfer", "payment", "gratuity", "reopen", "override", "no sale",
    };
}
