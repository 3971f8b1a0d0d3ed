using System;
using System.Text.Json.Serialization;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// What has to survive a restart once a tablet has paired: the identity it presents, the address
/// it opens, and the service it belongs to. One record on every platform — only the storage that
/// persists it differs.
/// </summary>
public sealed class TabletConfig
{
    /// <summary>
    /// Written with the rest of the record on save and expected back unchanged on load.
    /// </summary>
    public Guid CrId { get; set; }
    /// <summary>The number the service assigned at pairing.</summary>
    public int CrNr { get; set; }
    /// <summary>
    /// Nullable: a saved pairing may lack a site name.
    /// </summary>
    public string? SiteName { get; set; }
    /// <summary>The address the device reaches the service over.</summary>
    public string ServiceBase { get; set; } = "";
    /// <summary>
    /// Nullable, like the two properties below it; null means no value was stored.
    /// </summary>
    public string? ServiceMachine { get; set; }
    /// <summary>
    /// Three states: true, false, or null when nothing was recorded.
    /// </summary>
    public bool? LanConfirmed { get; set; }
    /// <summary>The relay address when the device reaches the service over the internet; otherwise null.</summary>
    public string? RelayBaseUrl { get; set; }
    /// <summary>The secret the tablet presents on requests the service must authenticate.</summary>
    public string Secret { get; set; } = "";
}
