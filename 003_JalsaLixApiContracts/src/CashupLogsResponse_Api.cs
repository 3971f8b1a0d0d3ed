/*
 * Defines one row per eod_cashup_logs entry with its amount, comment, employee, drawer and cashup
 * number. It also defines a reply that names the EOD shown, says whether that EOD is still open,
 * and gives the neighbouring EOD numbers for stepping through them.
 */
using System;
namespace JalsaLix.ApiContracts
{
    /// <summary>log_type = eod_cashup_logs.log_type.</summary>
    public class CashupLogRow_Api
    {
        public System.Guid cashuplog_id { get; set; }
        public int nr { get; set; }
        public int log_type { get; set; }
        public string type_name { get; set; }
        public decimal amount { get; set; }
        public string comment { get; set; }
        /// <summary>eod_cashup_logs.created (epoch-ms UTC).</summary>
        public System.Nullable<ulong> created { get; set; }
        public string employee { get; set; }
        public string drawer_label { get; set; }
        public int cashup_nr { get; set; }
    }

    public class CashupLogsResponse_Api : BaseApiResponse
    {
        public string code { get; set; }
        public int eod_nr { get; set; }

        public bool eod_open { get; set; }

        /// <summary>
        /// Both neighbours are nullable, so the client must handle either one being absent.
        /// </summary>
        public System.Nullable<int> prev_eod_nr { get; set; }
        public System.Nullable<int> next_eod_nr { get; set; }

        public CashupLogRow_Api[] logs { get; set; }
    }
}
