/*
 * Carries the filters and options for listing articles, added to the fields inherited from
 * EntityListRequest_Api. Every filter property is nullable, so a caller can leave any of them
 * unset. The three Include flags are plain bools that start false on a new instance.
 */
using System;

namespace JalsaLix.ApiContracts
{
    public class ArticleListRequest_Api : EntityListRequest_Api
    {
        public Guid? GroupId { get; set; }
        public Guid? DepartmentId { get; set; }
        public Guid? ModifierTemplateId { get; set; }
        public Guid? PrinterGroupId { get; set; }
        public Guid? TaxId { get; set; }
        public int? Plu { get; set; }
        public long? Barcode { get; set; }
        public bool? IsStock { get; set; }
        public bool? IsScale { get; set; }
        public bool? IsOpenPrice { get; set; }
        public decimal? PriceFrom { get; set; }
        public decimal? PriceTo { get; set; }
        public Guid? PriceLevelId { get; set; }

        public bool IncludePrices { get; set; }
        public bool IncludeModifierAndPrinterGroups { get; set; }
        public bool IncludeWideColumns { get; set; }

        public bool? RelevanceOrder { get; set; }

        /// <summary>
        /// SortPriceLevelId is a separate property from the PriceLevelId filter, so sorting and
        /// filtering can name different price levels.
        /// </summary>
        public Guid? SortPriceLevelId { get; set; }
    }
}
