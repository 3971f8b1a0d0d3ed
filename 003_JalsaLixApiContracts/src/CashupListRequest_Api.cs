using System;
using System.Collections.Generic;

namespace JalsaLix.ApiContracts
{
    /// <summary>
    /// POST_BO_CashupList.
    ///
    /// Extends the shared paging/sorting/filtering request rather than restating it.
    /// </summary>
    public class CashupListRequest_Api : EntityListRequest_Api
    {
        /// <summary>cashup.status filter; empty = all.</summary>
        public List<int> Statuses { get; set; }
        /// <summary>Cashup operator (closing clerk).</summary>
        public Guid? UserId { get; set; }
        /// <summary>EOD closure grouping key.</summary>
        public Guid? EodId { get; set; }
    }
}
