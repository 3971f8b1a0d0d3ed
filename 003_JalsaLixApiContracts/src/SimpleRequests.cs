/*
 * Shared shapes: the admin navigation tree, a generic single-item result, id-based lookup and
 * delete requests, client log uploads, and a raw SQL request with its result.
 */
using System;
using System.Collections.Generic;
namespace JalsaLix.ApiContracts
{
    public class AdminNav_Api : BaseApiResponse
    {
        /// <summary>
        /// Categories nest buttons; each level has its own display weight and nullable backcolor.
        /// </summary>
        public List<AdminNavCategory_Api> Categories { get; set; }
    }

    public class AdminNavCategory_Api
    {
        public string category_name { get; set; }
        public int? category_backcolor { get; set; }
        public int category_display_weight { get; set; }
        public List<AdminNavButton_Api> category_buttons { get; set; }
    }

    public class AdminNavButton_Api
    {
        public int button_fnnr { get; set; }
        public string button_label { get; set; }
        public int? button_backcolor { get; set; }
        public int button_display_weight { get; set; }
    }

    /// <summary>
    /// Generic wrapper: Item carries one entity of type T next to whatever BaseApiResponse holds.
    /// </summary>
    public class EntityResult_Api<T> : BaseApiResponse
    {
        public T Item { get; set; }
    }

    public class EntityDeleteRequest_Api
    {
        public Guid Id { get; set; }
        /// <summary>
        /// A plain bool, so it is false unless the caller sets it.
        /// </summary>
        public bool Force { get; set; }
    }

    public class EntityByIdRequest_Api
    {
        public Guid Id { get; set; }
    }

    public class ClientLogRequest_Api
    {
        public List<ClientLogLine_Api> lines { get; set; }
        public string app_version { get; set; }
    }

    public class ClientLogLine_Api
    {
        public long at_unix_ms { get; set; }
        /// <summary>
        /// level is a free string, so any value is accepted by this type.
        /// </summary>
        public string level { get; set; }
        public string text { get; set; }
    }

    public class SqlRequest_Api
    {
        public string Sql { get; set; }
        public bool Commit { get; set; }
        public bool Force { get; set; }
    }

    public class SqlResult_Api
    {
        /// <summary>
        /// Rows arrive as one string in RowsJson rather than as typed objects; RowCount and
        /// AffectedRows are separate counts.
        /// </summary>
        public bool IsSelect { get; set; }
        public bool Committed { get; set; }
        public int AffectedRows { get; set; }
        public int RowCount { get; set; }
        public string RowsJson { get; set; }
    }
}
