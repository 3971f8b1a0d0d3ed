using System;

namespace JalsaLix.ApiContracts
{
    /// <summary>
    /// Plain data carrier with only auto-properties and no logic; the surcharge type, value,
    /// minimum and maximum are nullable, so consumers must handle them being absent.
    /// </summary>
    public class ArticleUsageSurcharge_Api
    {
        public Guid    payment_id               { get; set; }
        public string  payment_name             { get; set; }
        public bool    payment_is_active        { get; set; }
        public bool    is_surcharge             { get; set; }
        public string? surcharge_type           { get; set; }
        public decimal? surcharge_value         { get; set; }
        public decimal? surcharge_value_min     { get; set; }
        public decimal? surcharge_value_max     { get; set; }
        /// <summary>
        /// Unlike the other surcharge fields this is a non-nullable decimal, so it reads as zero
        /// when never set.
        /// </summary>
        public decimal  surcharge_trigger_amount { get; set; }
    }
}
