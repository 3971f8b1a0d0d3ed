using System;

namespace JalsaLix.ApiContracts
{
    public class SessionAuditLogsRequest_Api
    {
        public System.Guid session_id { get; set; }
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
    }

    // POST_BO_SessionAuditLogs — exactly what the log rows expose, nothing else.
    public class SessionAuditLog_Api
    {
        // Identity
        public long idx { get; set; }
        /// <summary>
        /// type and function classify the row; the fields below are null where the row has no such
        /// entity.
        /// </summary>
        public string type { get; set; }
        public string function { get; set; }
        // When
        public ulong created { get; set; }      // epoch-ms UTC
        // Where / who (NULL where the row has no such entity)
        public System.Nullable<int> pos { get; set; }       // register nr
        public string employee { get; set; }
        public string manager { get; set; }
        public System.Nullable<int> eod_nr { get; set; }
        // References (NULL where it doesn't apply)
        public System.Nullable<System.Guid> receipt_id { get; set; }
        public string order_number { get; set; }
        public string table { get; set; }
        public string item { get; set; }
        public string payment { get; set; }
        // Type-specific detail
        public string info_a { get; set; }
        public string info_b { get; set; }
        public string info_t { get; set; }
        public string comment { get; set; }
    }
}
