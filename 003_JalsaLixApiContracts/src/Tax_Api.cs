using System;

namespace JalsaLix.ApiContracts
{
    /// <summary>
    /// Data shape for a tax rate. One tax may be the default that new articles take.
    /// </summary>
    public class Tax_Api
    {
        public Guid tax_id { get; set; }
        public string tax_name { get; set; }
        public string tax_descr { get; set; }
        public decimal tax_rate { get; set; }
        public bool tax_is_default { get; set; }

        public class SortFields { public const string tax_name = "tax_name"; public const string tax_rate = "tax_rate"; }
    }
}
