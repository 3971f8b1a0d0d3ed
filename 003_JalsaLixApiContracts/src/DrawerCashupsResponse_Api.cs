/*
 * Cashup list reply. allowed gates the whole list and this_register_nr identifies the caller's
 * register. Each row carries its status code and name, label, drawer register number, EOD number,
 * and created and checked-out stamps with who did them.
 */
using System;

namespace JalsaLix.ApiContracts
{
    public class DrawerCashupRow_Api
    {
        public System.Guid cashup_id { get; set; }
        /// <summary>-1 when the drawer register no longer exists.</summary>
        public int cashup_nr { get; set; }
        public int status { get; set; }
        public string status_name { get; set; }
        public string label { get; set; }
        /// <summary>
        /// Nullable, so a row may have no drawer register number, separate from the -1 cashup_nr
        /// case.
        /// </summary>
        public System.Nullable<int> drawer_cr_nr { get; set; }
        public bool is_this_register { get; set; }
        public System.Nullable<int> eod_nr { get; set; }
        public System.Nullable<ulong> created { get; set; }
        public string created_by { get; set; }
        public System.Nullable<ulong> checked_out { get; set; }
        public string checked_out_by { get; set; }
    }

    public class DrawerCashupsResponse_Api : BaseApiResponse
    {
        public bool allowed { get; set; }
        /// <summary>Set when allowed=false (empty list is a valid success).</summary>
        public string denied_reason { get; set; }
        /// <summary>
        /// Nullable, so the reply may carry no register number for the caller.
        /// </summary>
        public System.Nullable<int> this_register_nr { get; set; }
        public DrawerCashupRow_Api[] cashups { get; set; }
    }
}
