using System.Collections.Generic;

namespace JalsaLix.ApiContracts
{
    // One printed line of a fixed receipt. line_text uses [[Display]] color
    // markup and resolved P1..P10 placeholders (the client substitutes from
    // the placeholders dictionary on the data source each time).
    // line_align: 0 = left, 1 = centre, 2 = right (the terminal codes).
    public class ReceiptLine_Api
    {
        /// <summary>
        /// Placeholders are substituted by the client from the group's dictionary each time.
        /// </summary>
        public string line_text  { get; set; }
        /// <summary>
        /// Terminal codes: 0 left, 1 centre, 2 right.
        /// </summary>
        public int    line_align { get; set; }
        // Same list as the terminal Type Assignment: 0 = Column 1 … 9 = Column 10, 10 = red column 1,
        // 11 = red column 2.
        public int    line_style { get; set; }
        public bool   line_bold { get; set; }
        public bool   line_italic { get; set; }
        public bool   line_underline { get; set; }
        public bool   line_red      { get; set; }
        /// <summary>
        /// Hidden lines keep their place in the list.
        /// </summary>
        public bool   line_visible  { get; set; }
        // Name shown on its own row above -text (server strips "#name" + CR/LF
        // from the real stream, so the adapter pair is invisible on the printer).
        public string line_label    { get; set; }
        /// <summary>
        /// Locked lines keep their alignment; line_style_locked does the same for the style.
        /// </summary>
        public bool   line_align_locked { get; set; }
        public bool   line_style_locked { get; set; }
    }

    public class ReceiptLinesGroup_Api
    {
        /// <summary>
        /// Kind and section together identify one group of lines.
        /// </summary>
        public string receipt_kind      { get; set; }   // record_receipt_output | ppsreport_receipt_output | usr
        public string receipt_section   { get; set; }   // header | footer
        public string receipt_title     { get; set; }
        /// <summary>
        /// Marks a fixed receipt, whose lines follow the layout described above.
        /// </summary>
        public bool   is_fixed          { get; set; }
        public bool   has_red_column    { get; set; }
        /// <summary>
        /// Initialised empty so serialised output always has a list.
        /// </summary>
        public List<ReceiptLine_Api> items { get; set; } = new List<ReceiptLine_Api>();
        // Authoritative placeholder dictionary for THIS kind (the group token
        // set, e.g. laybuy's [<username> <user_firstname> <user_type>], or the
        // static P1..P10 set) — a client with a cold cache is not forced to
        // guess or to keep two copies of the table.
        public List<ReceiptPlaceholder_Api> placeholders { get; set; } = new List<ReceiptPlaceholder_Api>();
    }

    public class ReceiptPlaceholder_Api
    {
        /// <summary>
        /// The literal written in line text; label is only for display.
        /// </summary>
        public string token { get; set; }    // wire token: <username>
        public string label { get; set; }    // human name e.g. first_user_name
        /// <summary>
        /// Sample only; sensitive tokens come back masked.
        /// </summary>
        public string value { get; set; }    // sample value (masked for sensitive tokens)
    }

    /// <summary>
    /// Kind and section select one line group, using the same values as ReceiptLinesGroup_Api.
    /// </summary>
    public class ReceiptLinesRequest_Api
    {
        public string receipt_kind    { get; set; }
        public string receipt_section { get; set; }
    }

    public class ReceiptLinesUpdateRequest_Api
    {
        public string receipt_kind    { get; set; }
        public string receipt_section { get; set; }
        /// <summary>
        /// Replaces the whole group; the list order is the printed order.
        /// </summary>
        public List<ReceiptLine_Api> items { get; set; }
    }
}
