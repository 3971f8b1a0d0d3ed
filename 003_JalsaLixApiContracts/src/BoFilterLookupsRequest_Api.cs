/*
 * Request with no fields and a reply holding register and table lists, each entry an id, a number
 * and a name.
 */
using System;
using System.Collections.Generic;

namespace JalsaLix.ApiContracts
{
    public class BoFilterLookupsRequest_Api
    {
    }

    /// <summary>POST_BO_FilterLookups — populate the History-tab register + table dropdowns.</summary>
    public class BoFilterLookups_Api : BaseApiResponse
    {
        /// <summary>
        /// Initialised so that an unfilled reply still holds an empty list, not null.
        /// </summary>
        public List<BoLookupItem_Api> registers { get; set; } = new List<BoLookupItem_Api>();
        public List<BoLookupItem_Api> tables { get; set; } = new List<BoLookupItem_Api>();
    }

    /// <summary>One dropdown entry.</summary>
    public class BoLookupItem_Api
    {
        public System.Guid id { get; set; }
        public int nr { get; set; }
        public string name { get; set; }
    }
}
