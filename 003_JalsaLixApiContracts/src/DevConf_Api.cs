/*
 * Describes a device configuration entry: its id and name, several optional cr fields, the
 * printed_by text and a can_test flag. SortFields offers devconf_name as its only sort key.
 */
using System;

namespace JalsaLix.ApiContracts
{
    public class DevConf_Api
    {
        public class SortFields
        {
            public const string devconf_name = "devconf_name";
        }

        public Guid devconf_id { get; set; }
        public string devconf_name { get; set; }
        public int? devconf_cr_nr { get; set; }
        public int? devconf_cr_type { get; set; }
        public string devconf_cr_type_name { get; set; }
        public string devconf_cr_descr { get; set; }
        public Guid? devconf_cr_id { get; set; }
        public string devconf_printed_by { get; set; }
        public bool devconf_can_test { get; set; }
    }
}
