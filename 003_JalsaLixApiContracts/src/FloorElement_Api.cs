using System;

namespace JalsaLix.ApiContracts
{
    /// <summary>
    /// One element drawn on a floor layout (a table, a wall, a label), placed in canvas units.
    /// </summary>
    public class FloorElement_Api
    {
        public Guid el_id { get; set; }
        public int el_type { get; set; }
        public int? table_nr { get; set; }
        public string el_text { get; set; }
        public int el_x { get; set; }
        public int el_y { get; set; }
        public int el_w { get; set; }
        public int el_h { get; set; }
        public int? el_backcolor { get; set; }
    }
}
