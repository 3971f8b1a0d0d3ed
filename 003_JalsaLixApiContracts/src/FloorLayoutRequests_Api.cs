/*
 * Request and result shapes for floor layouts: loading a floor's layout, saving its drawn elements
 * with the canvas size and colour, importing a floor from XML text, and merging or unmerging
 * tables. The result types add no fields to BaseApiResponse.
 */
using System;
using System.Collections.Generic;

namespace JalsaLix.ApiContracts
{
    public class FloorLayoutRequest_Api
    {
        public Guid? floor_id { get; set; }
        public bool include_inactive { get; set; }
        public bool include_stock_images { get; set; }
    }

    public class FloorLayoutSaveRequest_Api
    {
        public Guid floor_id { get; set; }
        /// <summary>
        /// The elements saved here are FloorElement_Api rows placed in canvas units.
        /// </summary>
        public List<FloorElement_Api> floor_elements { get; set; }
        public int? canvas_width { get; set; }
        public int? canvas_height { get; set; }
        public int? canvas_backcolor { get; set; }
    }

    public class FloorLayoutResult_Api : BaseApiResponse
    {
    }

    public class FloorXmlResult_Api : BaseApiResponse
    {
    }

    public class FloorXmlImportRequest_Api
    {
        public string floor_name { get; set; }
        public string floor_xml { get; set; }
    }

    /// <summary>
    /// Merges table_nr into master_table_nr; an unmerge sends only table_nr. The override PIN is a
    /// manager's, for tables the user may not touch.
    /// </summary>
    public class MergeTableRequest_Api
    {
        public int table_nr { get; set; }
        /// <summary>
        /// This is a plain int, so an unmerge that sends only table_nr leaves it at its default of
        /// 0.
        /// </summary>
        public int master_table_nr { get; set; }
        public string override_pin { get; set; }
    }

    public class MergeTableResult_Api : BaseApiResponse
    {
    }
}
