using System;

namespace JalsaLix.ApiContracts
{
    public class DrawerCashupActionResponse_Api : BaseApiResponse
    {
        public string code { get; set; }

        public System.Guid cashup_id { get; set; }
        public int cashup_nr { get; set; }
        public string label { get; set; }

        /// <summary>cashup.status — client refreshes the row from this.</summary>
        public int status { get; set; }

        /// <summary>
        /// Set when the declared totals differ from the expected ones.
        /// </summary>
        public bool amounts_mismatch { get; set; }

        public bool report_offer { get; set; }

        /// <summary>true = op_id replay (action already applied; show refreshed state, don't resend).</summary>
        public bool replayed { get; set; }
    }
}
