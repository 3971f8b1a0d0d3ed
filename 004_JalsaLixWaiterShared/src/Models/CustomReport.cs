using System.Text.Json;
using System.Text.Json.Serialization;
using JalsaLix.ApiContracts;

namespace JalsaLix.Waiter.Shared.Models;
    public class CustomReportRequest
    {
        public Guid? ReportId { get; set; }
        public string? ReportName { get; set; }       // or by name
        public int ReportType { get; set; }
        public int? ReceiptOutputLType { get; set; }  // ReceiptOutputLType enum int
        public bool FullOutput { get; set; }          // also fetch output urls
        public List<string> IncludeSections { get; set; }
        public List<CustomReportSection> ImportSections { get; set; }
        /// <summary>
        /// Initialised so filters can be added without a null check; IncludeSections and
        /// ImportSections have no initialiser.
        /// </summary>
        public List<CustomReportFilter> Filters { get; set; } = new();
    }

    public class PrintReportSlipRequest : CustomReportRequest
    {
        public string? ShownDescription { get; set; }
        public Guid? ActingCrId { get; set; }
    }

    public class CustomReportFilter
    {
        [JsonPropertyName("type")] public int Type { get; set; }   // CustomReportFilterType enum int
        public List<CustomReportFilterValue> FilterValues { get; set; } = new();
    }

    public class CustomReportFilterValue
    {
        public EodRef? FromEod { get; set; }
        public EodRef? ToEod { get; set; }
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
        public string? Descr { get; set; }
        public ReceiptRef? Receipt { get; set; }
        public UserRef? User { get; set; }
        public ClockinRef? Clockin { get; set; }
        public int? ReceiptStatus { get; set; }
        public DateTime? FromTime { get; set; }
        public DateTime? ToTime { get; set; }
        public List<int>? DayOfWeeks { get; set; }
        public DepartmentRef? Department { get; set; }
        public GroupRef? Group { get; set; }
        public PriceLevelRef? PriceLevel { get; set; }
        public CashRegisterRef? CashRegister { get; set; }
        public ArticleRef? Article { get; set; }
        public CustomerRef? Customer { get; set; }
        public RevCenterRef? RevCenter { get; set; }
        public PaymentRef? Payment { get; set; }
        public UserRef? OpenUser { get; set; }
        public UserRef? RingUpUser { get; set; }
        public CustomerRef? OnAccount { get; set; }
        public CompanyRef? CustomerCompany { get; set; }
        public CompanyRef? OnAccountCompany { get; set; }
        /// <summary>
        /// The explicit names keep these two properties at their exact casing whatever naming
        /// policy the serializer options use.
        /// </summary>
        [JsonPropertyName("FnNr")] public int? FnNr { get; set; }
        [JsonPropertyName("ClockinType")] public int? ClockinType { get; set; }
        public CashupRef? Cashup { get; set; }
    }

    public class EodRef
    {
        [JsonPropertyName("id")] public Guid Id { get; set; }
        [JsonPropertyName("nr")] public int Nr { get; set; }
        [JsonPropertyName("started")] public DateTime? Started { get; set; }
        [JsonPropertyName("ended")] public DateTime? Ended { get; set; }
    }

    public class ReceiptRef
    {
        [JsonPropertyName("id")] public Guid Id { get; set; }
    }

    public class ClockinRef
    {
        [JsonPropertyName("id")] public Guid Id { get; set; }
    }

    public class CashupRef
    {
        [JsonPropertyName("id")] public Guid Id { get; set; }
    }

    public class CustomReportResponse : BaseApiResponse
    {
        public string? ReceiptOutput { get; set; }     // the printable report text
        public OutputUrls? FullOutputUrl { get; set; }
        public string? Description { get; set; }
        public List<CustomReportSection>? DataSections { get; set; }
        public int? GenerateDurationSeconds { get; set; }

        public ReportTiming? Timing { get; set; }

        // Outcomes recorded by the section accessors. Thread-safe: reads take a
        // snapshot under the record lock.
        [JsonIgnore]
        public IReadOnlyCollection<SectionRead> SectionReads { get { lock (_readsLock) return _reads.Values.ToList(); } }

        // The section names this report was requested with, if known. When set,
        // a section that is absent but NOT in this list was never asked for and
        // is not counted as Missing. Null = unknown: then a missing section is
        // counted as Missing.
        [JsonIgnore]
        public IReadOnlyList<string>? RequestedSections { get; set; }

        // The request this report was made with, so the same report can be printed on the
        // receipt printer. Null for a report that was not fetched here (a shared copy).
        [JsonIgnore]
        public CustomReportRequest? Request { get; set; }

        // -- DataSections accessors ------------------------------------------------
        //
        // Each accessor decodes one section and records its outcome (State +
        // Error). A decode failure is isolated to that section instead of being
        // thrown to the caller.
        public IReadOnlyList<T> Section<T>(string name)
            => TrySection<T>(name, out var rows) ? rows : System.Array.Empty<T>();

        public bool TrySection<T>(string name, out IReadOnlyList<T> rows)
        {
            rows = System.Array.Empty<T>();
            var state = Raw(name, out var body, out var error);
            // When Raw yields no body, a null state (section never requested) records nothing and
            // returns true; Missing and NoData also return true with no rows, so only Unparseable
            // reports failure.
            if (body == null) { Record<T>(name, state, error); return state != SectionReadState.Unparseable; }

            try
            {
                // Tolerant read (case-insensitive, numbers-as-string).
                rows = (body.TrimStart().StartsWith('[')
                            ? JsonSerializer.Deserialize<List<T>>(body, SectionJson)
                            : JsonSerializer.Deserialize<Dictionary<string, T>>(body, SectionJson)?.Values.ToList()) ?? [];
                Record<T>(name, SectionReadState.Ok);
                return true;
            }
            catch (Exception ex)
            {
                // Reset because the out value must be defined on failure; callers get an empty
                // list, never a partly decoded one.
                rows = System.Array.Empty<T>();
                Record<T>(name, SectionReadState.Unparseable, FirstLine(ex));
                return false;
            }
        }

        /// <summary>
        /// True for any section carried under the name, even one with an empty body or a non-JSON
        /// format.
        /// </summary>
        public bool HasSection(string name) =>
            DataSections?.Any(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)) == true;

        // -- Recording -------------------------------------------------------------
        //
        // Every accessor above stores its outcome here, keyed (section, requested
        // row type). SectionReads snapshots them. A failure is recorded with the
        // first line of the exception message.

        private readonly Dictionary<(string Name, Type RowType), SectionRead> _reads = new();
        private readonly object _readsLock = new();
        private void Record<T>(string name, SectionReadState? state, string? error = null)
        {
            // A null state means the section was absent and never requested, so no outcome is
            // stored and it stays out of SectionCheck totals.
            if (state is not { } s) return;
            // The key is lower-cased so reads of "Sales" and "sales" as the same row type
            // overwrite one entry, while the stored SectionRead keeps the caller's spelling of the
            // name.
            lock (_readsLock) _reads[(name.ToLowerInvariant(), typeof(T))] = new SectionRead(name, typeof(T), s, error);
        }

        private static readonly JsonSerializerOptions SectionJson = new()
        {
            PropertyNameCaseInsensitive = true,
            NumberHandling = JsonNumberHandling.AllowReadingFromString,
        };

        // The section's raw body, or how it failed to be one. Located by name,
        // ignoring case.
        private SectionReadState? Raw(string name, out string? raw, out string? error)
        {
            raw = null; error = null;
            var b = DataSections?.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
            // A RequestedSections list that is set but empty makes every absent section count as
            // never requested, so none is Missing.
            if (b == null)
                return RequestedSections != null && !RequestedSections.Contains(name, StringComparer.OrdinalIgnoreCase)
                    ? null          // never requested: not missing
                    : SectionReadState.Missing;

            // An empty body is NoData and is checked before the format, so an empty section sent
            // in a non-JSON format is NoData, not Unparseable.
            if (string.IsNullOrEmpty(b.RawData)) return SectionReadState.NoData;

            // Only JSON bodies are read; a section sent in any other format is
            // refused as Unparseable.
            if (!string.IsNullOrEmpty(b.RawDataFormat) &&
                !string.Equals(b.RawDataFormat, "JSON", StringComparison.OrdinalIgnoreCase))
            {
                error = "sent as " + b.RawDataFormat + ", which this app can't read";
                return SectionReadState.Unparseable;
            }

            raw = b.RawData;
            return SectionReadState.Ok;
        }

        private static string FirstLine(Exception ex)
        {
            // Split with a limit of 2 keeps only the text before the first newline, e.g. "a\nb\nc"
            // gives "a".
            var msg = ex.Message.Split('\n', 2)[0];
            // Drop the position suffix from the message.
            var cut = msg.IndexOf(" | LineNumber:", StringComparison.Ordinal);
            return (cut > 0 ? msg[..cut] : msg).Trim();
        }

        // A section whose body is a single object.
        public T? SectionObject<T>(string name) where T : class
        {
            var state = Raw(name, out var body, out var error);
            if (body == null) { Record<T>(name, state, error); return null; }

            try
            {
                // A JSON null body returns null yet records Ok, so a null result alone does not
                // mean the read failed.
                var value = JsonSerializer.Deserialize<T>(body, SectionJson);
                Record<T>(name, SectionReadState.Ok);
                return value;
            }
            catch (Exception ex)
            {
                Record<T>(name, SectionReadState.Unparseable, FirstLine(ex));
                return null;
            }
        }

        // Nested dictionary (outer key -> inner key -> row), flattened in order.
        public IReadOnlyList<T> SectionNested<T>(string name)
        {
            var state = Raw(name, out var body, out var error);
            if (body == null) { Record<T>(name, state, error); return System.Array.Empty<T>(); }

            try
            {
                // Each outer entry's inner values are appended in turn, so rows stay grouped by
                // outer key. A JSON null body yields no rows but is still recorded as Ok.
                var value = JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, T>>>(body,
                    SectionJson) is { } outer
                       ? outer.Values.SelectMany(inner => inner.Values).ToList()
                       : [];
                Record<T>(name, SectionReadState.Ok);
                return value;
            }
            catch (Exception ex)
            {
                Record<T>(name, SectionReadState.Unparseable, FirstLine(ex));
                return System.Array.Empty<T>();
            }
        }

        public SectionCheck CheckSections() => SectionCheck.Of(SectionReads);
    }

    // One section's read outcome, for one requested row type.
public sealed record SectionRead(string Name, Type RowType, SectionReadState State, string? Error = null);

    // Summary of the section reads of one report.
public sealed record SectionCheck(
        int Total, int Ok,
        IReadOnlyList<string> Missing, IReadOnlyList<string> NoData, IReadOnlyList<SectionRead> Unparseable)
        {
            public static readonly SectionCheck None = new(0, 0, System.Array.Empty<string>(),
                System.Array.Empty<string>(), System.Array.Empty<SectionRead>());

            /// <summary>
            /// An empty check (Total 0, Ok 0) counts as AllOk.
            /// </summary>
            public bool AllOk => Ok == Total;

            // One bucket per name (not per (name, type)), keeping the highest
            // state seen for that name.
            public static SectionCheck Of(IEnumerable<SectionRead> reads)
            {
                // The enum order Missing < NoData < Ok < Unparseable makes the highest state win
                // per name: a section read as two row types, one Ok and one Unparseable, is
                // bucketed as Unparseable.
                var byName = reads.GroupBy(r => r.Name, StringComparer.OrdinalIgnoreCase)
                    .Select(g => g.OrderByDescending(r => r.State).First())
                    .OrderBy(r => r.Name, StringComparer.OrdinalIgnoreCase)
                    .ToList();
                // Missing and NoData carry names only, while Unparseable keeps the whole read so
                // its Error text can be shown.
                return new SectionCheck(
                    byName.Count,
                    byName.Count(r => r.State == SectionReadState.Ok),
                    [.. byName.Where(r => r.State == SectionReadState.Missing).Select(r => r.Name)],
                    [.. byName.Where(r => r.State == SectionReadState.NoData).Select(r => r.Name)],
                    [.. byName.Where(r => r.State == SectionReadState.Unparseable)]);
            }
        }

    public class OutputUrls
    {
        public string? Pdf { get; set; }
        public string? Xls { get; set; }
    }

    public class CustomReportSection
    {
        public string Name { get; set; }    // section name
        public string RawData { get; set; }    // data depending on RawDataFormat
        public string RawDataFormat { get; set; }  // e.g. "JSON"
    }
