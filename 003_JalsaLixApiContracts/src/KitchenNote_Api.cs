/*
 * Plain data contract for a kitchen note: settable properties with no logic, plus constants naming
 * the fields it can be sorted on.
 */
using System;
using System.Collections.Generic;

namespace JalsaLix.ApiContracts
{
    public class KitchenNote_Api
    {
        public int kitchennote_display_weight { get; set; }
        public Guid kitchennote_id { get; set; }
        public string kitchennote_name { get; set; }
        public bool kitchennote_is_open_name { get; set; }
        public string kitchennote_receiptname { get; set; }
        public bool kitchennote_is_active { get; set; }
        public List<Guid> kitchennote_printer_group_ids { get; set; }
        /// <summary>
        /// Held separately from kitchennote_printer_group_ids, and nothing here keeps the two in
        /// agreement.
        /// </summary>
        public string kitchennote_printer_groups_display { get; set; }

        public class SortFields { public const string kitchennote_name = "kitchennote_name"; public const string kitchennote_display_weight = "kitchennote_display_weight"; }
    }
}
