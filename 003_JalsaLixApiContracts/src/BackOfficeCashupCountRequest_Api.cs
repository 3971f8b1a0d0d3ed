using System;

namespace JalsaLix.ApiContracts
{
    public class BackOfficeCashupCountRequest_Api
    {
        /// <summary>
        /// false reopens the current count; true starts a new one.
        /// </summary>
        public System.Guid cashup_id { get; set; }
        /// <summary>true = start a NEW count.</summary>
        public bool again { get; set; }
    }
}
