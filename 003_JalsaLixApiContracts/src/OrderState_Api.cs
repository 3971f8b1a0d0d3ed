using System;

namespace JalsaLix.ApiContracts
{
    /// <summary>
    /// Data shape for an order state (the kitchen/ODS progress of an order). The value is what an
    /// order carries; the name may differ by order type (eat-in, takeaway, delivery).
    /// </summary>
    public class OrderState_Api
    {
        public Guid orderstate_id { get; set; }
        public int orderstate_value { get; set; }
        public string orderstate_name { get; set; }
        public string orderstate_name_eatin { get; set; }
        public string orderstate_name_takeaway { get; set; }
        public string orderstate_name_delivery { get; set; }
        public int? orderstate_backcolor { get; set; }
        public bool orderstate_is_active { get; set; }
        public int orderstate_display_weight { get; set; }

        public class SortFields { public const string orderstate_name = "orderstate_name"; public const string orderstate_value = "orderstate_value"; public const string orderstate_display_weight = "orderstate_display_weight"; }
    }
}
