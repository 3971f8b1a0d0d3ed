using System;

namespace JalsaLix.ApiContracts
{
    /// <summary>
    /// Data shape for a banknote or coin denomination, counted at cash-up. The rate is the face value
    /// of one piece; the count of pieces times the rate is the amount declared for it.
    /// </summary>
    public class Banknote_Api
    {
        public Guid banknote_id { get; set; }
        public string banknote_name { get; set; }
        public decimal banknote_rate { get; set; }
        public bool banknote_is_coin { get; set; }
        public bool banknote_is_active { get; set; }

        public class SortFields { public const string banknote_name = "banknote_name"; public const string banknote_rate = "banknote_rate"; }
    }
}
