namespace JalsaLix.Waiter.Shared.Models;

/// <summary>A report launch button: a saved report + its filter bindings, or a caption divider when <see cref="Caption"/> is set.</summary>
public class ReportButton
{
    /// <summary>
    /// Label and Route default to empty, not null, so a new button always has both.
    /// </summary>
    public string Label         { get; set; } = "";
    public string Route         { get; set; } = "";
    public string? Phrase       { get; set; }
    public Guid? ReportId       { get; set; }
    public string? ReportName   { get; set; }
    public int?  ReportType     { get; set; }
    public string? Period       { get; set; }
    public List<Guid>? EmployeeIds   { get; set; }
    public List<Guid>? GroupIds      { get; set; }
    public List<Guid>? DepartmentIds { get; set; }
    public string? Customer { get; set; }
    public string? OnAccount { get; set; }
    public string? Item { get; set; }
    public bool LockFilters { get; set; }

    /// <summary>When set, this button is a plain caption divider (no report).</summary>
    public string? Caption { get; set; }
    /// <summary>Background colour of a caption divider.</summary>
    public string? Color { get; set; }

    public ReportButton Clone()
    {
        // MemberwiseClone copies the references, so the clone would share the three ID lists with
        // this button; they are copied below.
        var c = (ReportButton)MemberwiseClone();
        // Each list is copied only when set; a null list stays null in the clone, and Guid values
        // need no deeper copy.
        c.EmployeeIds   = EmployeeIds?.ToList();
        c.GroupIds      = GroupIds?.ToList();
        c.DepartmentIds = DepartmentIds?.ToList();
        return c;
    }
}
