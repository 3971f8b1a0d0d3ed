using System.Collections.Generic;

namespace JalsaLix.ApiContracts
{
    // One {SP80DBAPIAT_} audit flag. fnnr identifies the command (+80), label
    // is the human-readable "+80  command name" from the wire rows that now
    // ride the post-wait; the server stores bits ONLY as
    // AUDIT_TRAIL_BITMASK_COMMANDS.
    public class AuditTrailItem_Api
    {
        /// <summary>
        /// Number of the audited command.
        /// </summary>
        public int    audit_fnnr    { get; set; }
        public string audit_label   { get; set; }
        /// <summary>
        /// The server stores only the bitmask, so this is rebuilt from it on read.
        /// </summary>
        public bool   audit_enabled { get; set; }
    }

    // All client display/compose/search logic comes from the global kind
    // catalog (admin3 TILL_AUDIT_TRAIL_HEADINGS + Excel) — device-independent.
    public class AuditTrailGroup_Api
    {
        /// <summary>
        /// Initialised empty so the list is never null when serialised.
        /// </summary>
        public List<AuditTrailItem_Api> items { get; set; } = new List<AuditTrailItem_Api>();
    }

    /// <summary>
    /// Empty body: the flag set is global, not scoped to one device.
    /// </summary>
    public class AuditTrailRequest_Api
    {
    }

    // Empty list clears all flags.
    public class AuditTrailUpdateRequest_Api
    {
        /// <summary>
        /// Only flags listed as enabled stay set, and an empty list clears every flag.
        /// </summary>
        public List<AuditTrailItem_Api> items { get; set; }
    }
}
