namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// The one place a <see cref="BackOfficeCap"/> is checked against the signed-in operator's
/// rights, so the nav, the hubs and the site switch all gate a page the same way.
/// </summary>
public static class BackOfficeCaps
{
    public static bool Can(WaiterSession session, BackOfficeCap cap) => cap switch
    {
        BackOfficeCap.None => true,
        BackOfficeCap.Pii => session.CanReadPii,
        BackOfficeCap.Debug => session.CanReadDebug,
        BackOfficeCap.StoreSettings => session.CanAccessStoreSettings,
        BackOfficeCap.SupportSettings => session.CanAccessSupportSettings,
        BackOfficeCap.Customers => session.CanAccessCustomers,
        BackOfficeCap.AuditTrail => session.CanAccessAuditTrail,
        BackOfficeCap.Reports => session.CanViewReports,
        BackOfficeCap.Items => session.CanAccessItems,
        // Images are the items' pictures.
        BackOfficeCap.Images => session.CanAccessItems,
        BackOfficeCap.FloorDesigner => session.CanAccessFloorDesigner,
        BackOfficeCap.Payments => session.CanAccessPayments,
        BackOfficeCap.Gratuity => session.CanAccessGratuity,
        BackOfficeCap.Taxes => session.CanAccessTaxes,
        // Editing report sets is reading reports plus the right to change data.
        BackOfficeCap.ReportsEdit => session.CanViewReports && session.CanWrite,
        // Staff records have no right of their own: they are the store's administration.
        BackOfficeCap.Users or BackOfficeCap.Employees => session.CanAccessStoreSettings,
        BackOfficeCap.PosTerminals => session.CanAccessPosTerminals,
        // A capability added later stays closed until it is mapped here.
        _ => false,
    };
}
