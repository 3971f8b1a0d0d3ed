using System;

namespace JalsaLix.ApiContracts
{
    /// <summary>BO-side cash logs — activity scoped to one cashup.
    /// Empty result is valid.</summary>
    public class BackOfficeCashupLogsRequest_Api
    {
        /// <summary>
        /// An empty log list is a valid success.
        /// </summary>
        public System.Guid cashup_id { get; set; }
    }
}
