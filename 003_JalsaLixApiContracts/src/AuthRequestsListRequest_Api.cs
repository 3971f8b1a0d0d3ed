using System;
using System.Collections.Generic;

namespace JalsaLix.ApiContracts
{
    /// <summary>
    /// All filters are optional; a null from, to or status leaves that filter unset.
    /// </summary>
    public class AuthRequestsListRequest_Api
    {
        public System.DateTime? from { get; set; }
        public System.DateTime? to { get; set; }
        public int? status { get; set; }
        /// <summary>
        /// Caps the number of rows returned.
        /// </summary>
        public int max_rows { get; set; }
    }

    /// <summary>
    /// POST_BO_AuthRequestsList. A LIST, not a per-row menu — the BO Authorization Requests panel
    /// renders AuthRequestDto rows.
    /// </summary>
    public class AuthRequestsListResponse_Api : BaseApiResponse
    {
        /// <summary>
        /// Each row has the same shape as the pending and recent lists.
        /// </summary>
        public List<AuthRequestDto_Api> Items { get; set; }
    }
}
