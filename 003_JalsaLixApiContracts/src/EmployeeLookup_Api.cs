/*
 * Minimal employee entry for lookups, holding an id, a name and an optional number, with
 * employee_name as its single sort key.
 */
using System;

namespace JalsaLix.ApiContracts
{
    public class EmployeeLookup_Api
    {
        public class SortFields
        {
            public const string employee_name = "employee_name";
        }

        public Guid employee_id { get; set; }
        public string employee_name { get; set; }
        public int? employee_nr { get; set; }
    }
}
