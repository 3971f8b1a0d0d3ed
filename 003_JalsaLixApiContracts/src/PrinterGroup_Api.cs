/*
 * Describes a printer group with its name, print quantity, active flag and display weight. The
 * devices it targets are given as two Guid lists plus a display string and a list of device names.
 * Both sort keys equal property names.
 */
using System;
using System.Collections.Generic;

namespace JalsaLix.ApiContracts
{
    public class PrinterGroup_Api
    {
        public class SortFields
        {
            public const string printer_group_name = "printer_group_name";
            public const string printer_group_display_weight = "printer_group_display_weight";
        }

        public Guid printer_group_id { get; set; }
        public string printer_group_name { get; set; }
        public string printer_group_descr { get; set; }
        public int printer_group_print_qty { get; set; }
        public bool printer_group_is_active { get; set; }
        public int printer_group_display_weight { get; set; }
        /// <summary>
        /// printer_devconf_ids and kds_cashregister_ids are separate lists, and either can be null
        /// until assigned.
        /// </summary>
        public List<Guid> printer_devconf_ids { get; set; }
        public List<Guid> kds_cashregister_ids { get; set; }
        public string printer_devices_display { get; set; }
        /// <summary>
        /// printer_devices and printer_devices_display are not kept in step with the id lists by
        /// this class.
        /// </summary>
        public List<String> printer_devices { get; set; }
    }
}
