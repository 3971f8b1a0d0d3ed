/*
 * Describes one article price at one price level. The level id, name and display weight are always
 * present, while brutto, netto, taxamount, tax_id and tax_rate are nullable and can each be left
 * unset.
 */
using System;

namespace JalsaLix.ApiContracts
{
    public class ArticlePrice_Api
    {
        public Guid pricelevel_id { get; set; }
        public string pricelevel_name { get; set; }
        public int pricelevel_display_weight { get; set; }
        public decimal? brutto { get; set; }
        public decimal? netto { get; set; }
        public decimal? taxamount { get; set; }
        public Guid? tax_id { get; set; }
        public decimal? tax_rate { get; set; }
        public bool is_open_price { get; set; }
    }
}
