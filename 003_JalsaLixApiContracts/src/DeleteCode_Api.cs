using System;

namespace JalsaLix.ApiContracts
{
    /// <summary>
    /// Data shape for a delete (void) reason. When deletecode_comment is set the user is asked for a
    /// comment before the void goes through.
    /// </summary>
    public class DeleteCode_Api
    {
        public Guid deletecode_id { get; set; }
        public string deletecode_name { get; set; }
        public string deletecode_descr { get; set; }
        public bool deletecode_comment { get; set; }
        public bool deletecode_print_comment { get; set; }
        public bool deletecode_consumed { get; set; }
        public bool deletecode_kitchen_print { get; set; }
        public bool deletecode_is_active { get; set; }
        public int? deletecode_backcolor { get; set; }
        public int deletecode_display_weight { get; set; }

        public class SortFields { public const string deletecode_name = "deletecode_name"; public const string deletecode_display_weight = "deletecode_display_weight"; }
    }
}
