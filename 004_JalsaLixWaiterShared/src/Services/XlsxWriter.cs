/*
 * Turns an ExportSheet into the bytes of a one-sheet .xlsx package, built by hand from
 * SpreadsheetML strings. Write walks the sheet from top to bottom, numbering rows with one running
 * counter and appending row XML as it goes. Along the way it records the widest text in each
 * column and asks one Styles instance for a style index per cell. Styles collects each distinct
 * combination of format, font, alignment and wrapping in first-use order, so it can only be
 * serialised after every cell is written. Finally the six package parts are zipped into memory,
 * each as UTF-8 without a byte-order mark.
 */
using System.Globalization;
using System.IO.Compression;
using System.Text;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Writes an <see cref="ExportSheet"/> as a one-sheet Excel workbook (.xlsx): the sheet's lines
/// at the top, then each block with its title, header row and rows. Numbers, dates and
/// durations stay numbers under their <see cref="ExcelFormats"/> code, so the file sums and
/// sorts in Excel. Only what the format needs is written: no shared strings, no theme.
/// </summary>
public static class XlsxWriter
{
    // Fonts, by index in styles.xml.
    const int Regular = 0, Bold = 1, Italic = 2, Heading = 3;

    /// <summary>The workbook's bytes.</summary>
    public static byte[] Write(ExportSheet sheet)
    {
        // Shared by every cell written below; its index list grows as new combinations appear and
        // becomes styles.xml at the end.
        var styles = new Styles();
        var rows = new StringBuilder();
        // Maps a column index to the length in characters of the longest shown text in it, taken
        // from headers and multi-cell rows.
        var widths = new Dictionary<int, int>();
        // The last row number used; rows are 1-based, so the first ++r writes row 1.
        var r = 0;

        // Writes a one-cell row in column A with no number format; with the Regular font it
        // resolves to style 0, the default.
        void Text(string text, int font) =>
            rows.Append($"<row r=\"{++r}\">").Append(Cell(0, r, text, null, styles.Of(null, font, false, false))).Append("</row>");

        if (!string.IsNullOrWhiteSpace(sheet.Title)) Text(sheet.Title!, Heading);
        foreach (var line in sheet.Lines) Text(line, Regular);
        foreach (var block in sheet.Blocks)
        {
            // Bumping r without writing a row leaves a blank row number between blocks. It is
            // skipped when nothing is above, so a sheet with no title or lines starts its first
            // block at row 1.
            if (r > 0) r++; // one empty row before each block
            if (!string.IsNullOrWhiteSpace(block.Title)) Text(block.Title!, Bold);
            if (!string.IsNullOrWhiteSpace(block.Caption)) Text(block.Caption!, Italic);
            // Columns past the end of RightAlign stay left-aligned, so that list may be shorter
            // than the row.
            bool Right(int col) => col < block.RightAlign.Count && block.RightAlign[col];
            if (block.Headers.Count > 0)
            {
                rows.Append($"<row r=\"{++r}\">");
                for (var c = 0; c < block.Headers.Count; c++)
                {
                    rows.Append(Cell(c, r, block.Headers[c], null, styles.Of(null, Bold, Right(c), false)));
                    Widen(widths, c, block.Headers[c].Length);
                }
                rows.Append("</row>");
            }
            foreach (var row in block.Rows)
            {
                // Data rows are regular, notes are italic, and every other kind is bold.
                var font = row.Kind switch
                {
                    ExportRowKind.Data => Regular,
                    ExportRowKind.Note => Italic,
                    _ => Bold,
                };
                rows.Append($"<row r=\"{++r}\">");
                for (var c = 0; c < row.Cells.Count; c++)
                {
                    var cell = row.Cells[c];
                    // A null cell writes nothing, but c still advances, so later cells keep their
                    // own columns: a row of null, 5 fills only B.
                    if (cell.Value is null) continue;
                    rows.Append(Cell(c, r, cell.Value, cell.Format, styles.Of(cell.Format, font, Right(c), cell.Wrap)));
                    // A note or group row's one cell runs across the columns, so it doesn't size the first.
                    if (row.Cells.Count > 1) Widen(widths, c, Shown(cell.Value).Length);
                }
                rows.Append("</row>");
            }
        }

        var cols = new StringBuilder();
        // Columns are sorted so the col elements come out in ascending order. Each width gets two
        // characters of padding and is held between 8 and 60, so a 3-letter header gives 8 and a
        // 100-character cell gives 60.
        foreach (var (c, w) in widths.OrderBy(x => x.Key))
            cols.Append($"<col min=\"{c + 1}\" max=\"{c + 1}\" width=\"{Math.Clamp(w + 2, 8, 60)}\" customWidth=\"1\"/>");

        // The cols element must come before sheetData, and it is left out when no column was
        // measured.
        var worksheet = Head + $"<worksheet xmlns=\"{Main}\" xmlns:r=\"{Rel}\">"
            + (cols.Length > 0 ? "<cols>" + cols + "</cols>" : "")
            + "<sheetData>" + rows + "</sheetData></worksheet>";

        using var ms = new MemoryStream();
        // leaveOpen keeps the MemoryStream usable after the archive is disposed. The archive
        // writes its central directory only on dispose, so ToArray must run after this block ends.
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, leaveOpen: true))
        {
            // Parts with a specific content type are listed as overrides; the two defaults cover
            // the .rels files and any other .xml part.
            Add(zip, "[Content_Types].xml", Head + "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">"
                + "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>"
                + "<Default Extension=\"xml\" ContentType=\"application/xml\"/>"
                + "<Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/>"
                + "<Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/>"
                + "<Override PartName=\"/xl/styles.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.styles+xml\"/>"
                + "</Types>");
            Add(zip, "_rels/.rels", Head + $"<Relationships xmlns=\"{PackageRel}\">"
                + $"<Relationship Id=\"rId1\" Type=\"{Rel}/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>");
            // r:id rId1 points into xl/_rels/workbook.xml.rels, not the package .rels; each rels
            // file numbers its own ids.
            Add(zip, "xl/workbook.xml", Head + $"<workbook xmlns=\"{Main}\" xmlns:r=\"{Rel}\"><sheets>"
                + $"<sheet name=\"{Esc(SheetName(sheet.Name))}\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>");
            Add(zip, "xl/_rels/workbook.xml.rels", Head + $"<Relationships xmlns=\"{PackageRel}\">"
                + $"<Relationship Id=\"rId1\" Type=\"{Rel}/worksheet\" Target=\"worksheets/sheet1.xml\"/>"
                + $"<Relationship Id=\"rId2\" Type=\"{Rel}/styles\" Target=\"styles.xml\"/></Relationships>");
            Add(zip, "xl/worksheets/sheet1.xml", worksheet);
            // Written last, because styles holds every index only once all cells are built.
            Add(zip, "xl/styles.xml", styles.Xml());
        }
        return ms.ToArray();
    }

    const string Head = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>";
    const string Main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
    const string Rel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
    const string PackageRel = "http://schemas.openxmlformats.org/package/2006/relationships";

    static void Add(ZipArchive zip, string name, string xml)
    {
        // The entry stream is disposed before the next CreateEntry, since in Create mode the
        // archive allows only one entry stream open at a time.
        using var s = zip.CreateEntry(name, CompressionLevel.Optimal).Open();
        // No byte-order mark, matching the UTF-8 declaration in Head.
        var bytes = new UTF8Encoding(false).GetBytes(xml);
        s.Write(bytes, 0, bytes.Length);
    }

    /// <summary>One cell: a number (dates and durations as Excel serial numbers) or inline text.</summary>
    static string Cell(int col, int row, object value, string? format, int style)
    {
        // An A1-style reference: col 2, row 5 gives C5.
        var at = $"{Column(col)}{row}";
        // Numbers are written in invariant culture with round-trip precision, so a comma decimal
        // separator never reaches the XML. Dates become OLE Automation day numbers and durations
        // become fractions of a day: 1 h 30 min gives 0.0625, which the hh:mm format then shows as
        // 01:30. Any type not listed, such as string, becomes inline text.
        string? number = value switch
        {
            double d => d.ToString("R", CultureInfo.InvariantCulture),
            float f => ((double)f).ToString("R", CultureInfo.InvariantCulture),
            decimal m => m.ToString(CultureInfo.InvariantCulture),
            int or long or short or byte or uint or ulong or ushort or sbyte => Convert.ToString(value, CultureInfo.InvariantCulture),
            DateTime dt => dt.ToOADate().ToString("R", CultureInfo.InvariantCulture),
            TimeSpan ts => ts.TotalDays.ToString("R", CultureInfo.InvariantCulture),
            _ => null,
        };
        // Text is stored inline rather than in a shared string table, and xml:space="preserve"
        // keeps leading and trailing spaces.
        return number is not null
            ? $"<c r=\"{at}\" s=\"{style}\"><v>{number}</v></c>"
            : $"<c r=\"{at}\" s=\"{style}\" t=\"inlineStr\"><is><t xml:space=\"preserve\">{Esc(Shown(value))}</t></is></c>";
    }

    /// <summary>Roughly what a cell shows, to size its column.</summary>
    static string Shown(object value) => value switch
    {
        DateTime dt => dt.ToString(dt.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
        TimeSpan ts => $"{(int)ts.TotalHours}:{ts.Minutes:00}",
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => value.ToString() ?? "",
    };

    /// <summary>
    /// Keeps the longest length seen for the column; a missing entry counts as 0.
    /// </summary>
    static void Widen(Dictionary<int, int> widths, int col, int length)
        => widths[col] = Math.Max(widths.GetValueOrDefault(col), length);

    /// <summary>A, B, … Z, AA, AB, …</summary>
    static string Column(int index)
    {
        var s = "";
        // Bijective base 26 with n 1-based: index 0 gives A, 25 gives Z, 26 gives AA and 27 gives
        // AB.
        for (var n = index + 1; n > 0; n = (n - 1) / 26) s = (char)('A' + (n - 1) % 26) + s;
        return s;
    }

    /// <summary>Excel refuses a sheet name longer than 31 characters or holding <c>[]:*?/\</c>.</summary>
    static string SheetName(string? name)
    {
        // Drops the listed forbidden characters and all control characters, then trims spaces and
        // apostrophes from both ends. An empty result falls back to "Report", and a longer one is
        // cut to its first 31 characters.
        var clean = new string((name ?? "").Where(c => "[]:*?/\\".IndexOf(c) < 0 && !char.IsControl(c)).ToArray()).Trim().Trim('\'');
        return clean.Length == 0 ? "Report" : clean.Length > 31 ? clean[..31] : clean;
    }

    /// <summary>XML text, without the control characters XML can't hold.</summary>
    static string Esc(string s)
    {
        // Escapes the four markup characters; apostrophes pass through unchanged, since every
        // attribute in this writer is double-quoted.
        var sb = new StringBuilder(s.Length);
        foreach (var c in s)
        {
            switch (c)
            {
                case '&': sb.Append("&amp;"); break;
                case '<': sb.Append("&lt;"); break;
                case '>': sb.Append("&gt;"); break;
                case '"': sb.Append("&quot;"); break;
                case '\t' or '\n' or '\r': sb.Append(c); break;
                // Other characters below a space and the two noncharacters U+FFFE and U+FFFF are
                // dropped, since XML 1.0 can't contain them.
                default: if (c >= ' ' && c != '\uFFFE' && c != '\uFFFF') sb.Append(c); break;
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// The cell styles the sheet uses, each a number format, a font, right alignment and
    /// wrapping; index 0 is the plain default.
    /// </summary>
    sealed class Styles
    {
        /// <summary>
        /// The list index is the style id written in each cell's s attribute, so entries are only
        /// ever appended, never reordered.
        /// </summary>
        readonly List<(int Fmt, int Font, bool Right, bool Wrap)> _xfs = [(0, Regular, false, false)];
        /// <summary>
        /// Maps each format code to its custom numFmt id.
        /// </summary>
        readonly Dictionary<string, int> _formats = [];

        public int Of(string? format, int font, bool right, bool wrap)
        {
            var key = (FormatId(format), font, right, wrap);
            // The lookup compares the whole tuple by value, so the same combination always maps
            // back to one id.
            var at = _xfs.IndexOf(key);
            if (at >= 0) return at;
            _xfs.Add(key);
            return _xfs.Count - 1;
        }

        /// <summary>The semantic date codes become real Excel codes; custom ids start at 164.</summary>
        int FormatId(string? format)
        {
            // Date, DateTime and Time map to fixed codes, and any other non-empty string is used
            // as a literal format code. General, null or empty means built-in format 0.
            var code = format switch
            {
                null or "" or ExcelFormats.General => null,
                ExcelFormats.Date => "yyyy-mm-dd",
                ExcelFormats.DateTime => "yyyy-mm-dd hh:mm",
                ExcelFormats.Time => "hh:mm",
                _ => format,
            };
            if (code is null) return 0;
            // Ids below 164 are reserved for built-in formats, so new codes take 164, 165 and so
            // on in first-use order.
            if (!_formats.TryGetValue(code, out var id)) _formats[code] = id = 164 + _formats.Count;
            return id;
        }

        public string Xml()
        {
            var sb = new StringBuilder(Head).Append($"<styleSheet xmlns=\"{Main}\">");
            if (_formats.Count > 0)
            {
                sb.Append($"<numFmts count=\"{_formats.Count}\">");
                foreach (var (code, id) in _formats) sb.Append($"<numFmt numFmtId=\"{id}\" formatCode=\"{Esc(code)}\"/>");
                sb.Append("</numFmts>");
            }
            // The font order must match the Regular, Bold, Italic and Heading constants, since
            // cells refer to fonts by position.
            sb.Append("<fonts count=\"4\">")
              .Append("<font><sz val=\"11\"/><name val=\"Calibri\"/></font>")
              .Append("<font><b/><sz val=\"11\"/><name val=\"Calibri\"/></font>")
              .Append("<font><i/><sz val=\"11\"/><name val=\"Calibri\"/></font>")
              .Append("<font><b/><sz val=\"14\"/><name val=\"Calibri\"/></font></fonts>")
              .Append("<fills count=\"2\"><fill><patternFill patternType=\"none\"/></fill><fill><patternFill patternType=\"gray125\"/></fill></fills>")
              .Append("<borders count=\"1\"><border><left/><right/><top/><bottom/><diagonal/></border></borders>")
              .Append("<cellStyleXfs count=\"1\"><xf numFmtId=\"0\" fontId=\"0\" fillId=\"0\" borderId=\"0\"/></cellStyleXfs>")
              .Append($"<cellXfs count=\"{_xfs.Count}\">");
            // xf elements are written in list order, so each position matches the index Of
            // returned. The apply flags make a reader use the non-default number format, font or
            // alignment.
            foreach (var (fmt, font, right, wrap) in _xfs)
            {
                sb.Append($"<xf numFmtId=\"{fmt}\" fontId=\"{font}\" fillId=\"0\" borderId=\"0\" xfId=\"0\"")
                  .Append(fmt != 0 ? " applyNumberFormat=\"1\"" : "").Append(font != 0 ? " applyFont=\"1\"" : "");
                if (right || wrap)
                    sb.Append(" applyAlignment=\"1\"><alignment").Append(right ? " horizontal=\"right\"" : "")
                      .Append(wrap ? " wrapText=\"1\"" : "").Append("/></xf>");
                else sb.Append("/>");
            }
            // The single Normal cell style and the single cellStyleXfs entry form the base that
            // every xf refers to through xfId 0.
            return sb.Append("</cellXfs><cellStyles count=\"1\"><cellStyle name=\"Normal\" xfId=\"0\" builtinId=\"0\"/></cellStyles></styleSheet>").ToString();
        }
    }
}
