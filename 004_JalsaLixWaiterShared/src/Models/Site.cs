/*
 * Describes a site and the groups it belongs to; a new instance gets a fresh 32-hex-digit id with
 * no hyphens.
 */
namespace JalsaLix.Waiter.Shared.Models;

public class Site
{
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public string Name { get; set; } = "";
    public List<SiteGroupRef> Groups { get; set; } = new();
    public string? ReportsBaseUrl { get; set; }
}

public class SiteGroupRef
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
}
