/*
 * Lightweight menu category row with its id, its name and the name of its menu, sortable only by
 * menucategory_name.
 */
using System;

namespace JalsaLix.ApiContracts
{
    public class MenuCategory_Api
    {
        public class SortFields
        {
            public const string menucategory_name = "menucategory_name";
        }

        public Guid menucategory_id { get; set; }
        public string menucategory_name { get; set; }
        public string menucategory_menu_name { get; set; }
    }
}
