namespace JalsaLix.Waiter.Shared.Services;

/// <summary>The back office capabilities a role can hold.</summary>
public enum BackOfficeCap
{
    /// <summary>
    /// None comes first so an unset capability reads as None.
    /// </summary>
    None,
    Pii,
    Debug,
    StoreSettings,
    SupportSettings,
    Customers,
    AuditTrail,
    Reports,
    Items,
    FloorDesigner,
    Payments,
    Gratuity,
    Taxes,
    Images,
    ReportsEdit,
    Users,
    Employees,
    PosTerminals,
}
