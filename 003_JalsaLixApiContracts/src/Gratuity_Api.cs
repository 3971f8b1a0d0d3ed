using System;

namespace JalsaLix.ApiContracts
{
    /// <summary>
    /// Data shape for a gratuity (tip) type that a check can carry; listed for settlement and
    /// ordered by its display weight.
    /// </summary>
    public class Gratuity_Api
    {
        public Guid gratuity_id { get; set; }
        public string gratuity_name { get; set; }
        public int gratuity_display_weight { get; set; }
        public bool gratuity_is_active { get; set; }

        public class SortFields { public const string gratuity_name = "gratuity_name"; public const string gratuity_display_weight = "gratuity_display_weight"; }
    }
}
