/*
 * Assigns an audit row a severity. A severity string on the row wins when it parses; otherwise
 * keyword matches on the lowercased function name decide. CssClass turns the result into a style
 * class name.
 */
namespace JalsaLix.Waiter.Shared.Models;

public static class AuditSeverityClassifier
{
    /// <summary>Uses the row's own severity when it names one; otherwise classifies by the function name, risky terms first, then caution terms, else routine.</summary>
    public static AuditSeverity Classify(AuditSumDto row)
    {
        // Text that is null or unrecognised fails this case-insensitive parse and falls through to
        // name matching. Enum.TryParse also accepts numeric text.
        if (Enum.TryParse<AuditSeverity>(row.Severity, true, out var severity))
            return severity;
        return ClassifyByName(row);
    }

    private static AuditSeverity ClassifyByName(AuditSumDto row)
    {
        if (string.IsNullOrWhiteSpace(row.Function))
            return AuditSeverity.Routine;
        var name = row.Function.ToLowerInvariant();
        // Risky terms are checked before caution terms, so "void payment" is classed Risky.
        foreach (var term in RiskyKeywords)
            if (name.Contains(term))
                return AuditSeverity.Risky;
        foreach (var term in CautionKeywords)
            if (name.Contains(term))
                return AuditSeverity.Caution;
        return AuditSeverity.Routine;
    }

    /// <summary>
    /// Routine maps to an empty class name.
    /// </summary>
    public static string CssClass(AuditSumDto row) => Classify(row) switch
    {
        AuditSeverity.Caution => "sev-caution",
        AuditSeverity.Risky => "sev-risky",
        _ => "",
    };

    /// <summary>
    /// These are substring tests, so "delet" matches both "delete" and "deleted".
    /// </summary>
    private static readonly string[] RiskyKeywords =
    {
        "void", "refund", "delet", "cancel", "reverse",
    };
    private static readonly string[] CautionKeywords =
    {
        "price", "discount", "surcharge", "transfer", "payment", "gratuity", "reopen", "override", "no sale",
    };
}
