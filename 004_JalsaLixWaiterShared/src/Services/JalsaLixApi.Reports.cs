using System.Diagnostics;
using System.Net.Http.Headers;
using System.Text.Json;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Models;
using static JalsaLix.ApiContracts.MobileReports;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// The report calls: a CustomReportRequest built for the screen, sent as one operation, and the
/// report job it may turn into followed until the report is there. Kept apart from the other
/// operations because the report models (Models/CustomReport.cs) come into the build later.
/// </summary>
public partial class JalsaLixApi
{
    /// <summary>
    /// The CustomReportFilter.Type numbers this client sends.
    /// </summary>
    private static class ReportFilterTypes
    {
        public const int Eod = 1;
        public const int Date = 2;
        public const int Receipt = 3;
        public const int Cashup = 4;
    }

    private const int SalesSummaryReportType = 20;

    /// <summary>
    /// How often a queued or running report job is asked about.
    /// </summary>
    private static readonly TimeSpan ReportPollDelay = TimeSpan.FromSeconds(1);

    /// <summary>
    /// The sections named of the current EOD's Sales Summary, the tax section when none is (the
    /// dashboard's tax and breakdown panels).
    /// </summary>
    public Task<ApiResult<CustomReportResponse>> GetCurrentEodSalesSummaryAsync(CancellationToken ct = default, params string[] sections)
        => GetCurrentEodReportAsync("Sales Summary", SalesSummaryReportType, sections is [] ? ["TaxSums"] : sections, ct);

    /// <summary>
    /// The clock-in section of the current EOD's Employee Attendance (the dashboard's labour
    /// panel). That report is asked for by name.
    /// </summary>
    public Task<ApiResult<CustomReportResponse>> GetCurrentEodAttendanceAsync(CancellationToken ct = default)
        => GetCurrentEodReportAsync("Employee Attendance", 0, ["LogSums"], ct);

    private async Task<ApiResult<CustomReportResponse>> GetCurrentEodReportAsync(
        string reportName, int reportType, string[] sections, CancellationToken ct)
    {
        var eod = await GetCurrentEodAsync(ct);
        if (!eod.Success || eod.Value is not { } current)
            return ApiResult<CustomReportResponse>.Fail(eod.Error ?? NoCurrentEodError, eod.HttpStatus);
        return await GetEodRangeReportAsync(reportName, reportType, current, current, ct,
            includeSections: [.. sections]);
    }

    /// <summary>
    /// A report over the EODs from oldest to newest. The optional values after ct are the
    /// CustomReportRequest fields of the same names; the job options see a long report's progress.
    /// </summary>
    public Task<ApiResult<CustomReportResponse>> GetEodRangeReportAsync(
        string reportName,
        int reportType,
        Eods_Api oldest,
        Eods_Api newest,
        CancellationToken ct = default,
        Guid? reportId = null,
        int? receiptOutputLType = null,
        bool fullOutput = false,
        List<string>? includeSections = null,
        List<CustomReportSection>? importSections = null,
        ReportJobOptions? job = null)
        => RunReportAsync("GetCustomReport", new CustomReportRequest
        {
            ReportId = reportId,
            ReportName = reportName,
            ReportType = reportType,
            ReceiptOutputLType = receiptOutputLType,
            FullOutput = fullOutput,
            IncludeSections = includeSections,
            ImportSections = importSections,
            Filters =
            {
                new CustomReportFilter
                {
                    Type = ReportFilterTypes.Eod,
                    FilterValues = { new CustomReportFilterValue { FromEod = EodRefOf(oldest), ToEod = EodRefOf(newest) } }
                }
            }
        }, job, false, ct);

    /// <summary>
    /// The Sales Summary between two venue dates. With sameDayAsDates the times of from and to
    /// bound one continuous span; without it whole days from..to are counted. returnTimes adds
    /// the wait (and queue time) to the answer's Timing.
    /// </summary>
    public Task<ApiResult<CustomReportResponse>> GetSalesSummaryRangeAsync(
        DateTime from,
        DateTime to,
        bool returnTimes = false,
        bool sameDayAsDates = false,
        ReportJobOptions? job = null,
        CancellationToken ct = default)
        => RunReportAsync("GetCustomReport", new CustomReportRequest
        {
            ReportName = "Sales Summary",
            ReportType = SalesSummaryReportType,
            FullOutput = true,
            Filters =
            {
                new CustomReportFilter
                {
                    Type = ReportFilterTypes.Date,
                    FilterValues =
                    {
                        new CustomReportFilterValue
                        {
                            FromDate = sameDayAsDates ? from : from.Date,
                            ToDate = sameDayAsDates ? to : to.Date
                        }
                    }
                }
            }
        }, job, returnTimes, ct);

    /// <summary>
    /// A report by name (or by id, for a report a venue set up) over one or more spans of venue
    /// time, each sent as given: a comparison report reads its spans in order. The answer carries
    /// the wait in its Timing and the output links.
    /// </summary>
    public Task<ApiResult<CustomReportResponse>> GetDateRangeReportAsync(
        string reportName,
        int reportType,
        IEnumerable<(DateTime From, DateTime To)> spans,
        Guid? reportId = null,
        ReportJobOptions? job = null,
        CancellationToken ct = default)
        => RunReportAsync("GetCustomReport", new CustomReportRequest
        {
            ReportId = reportId,
            ReportName = reportName,
            ReportType = reportType,
            FullOutput = true,
            Filters =
            {
                new CustomReportFilter
                {
                    Type = ReportFilterTypes.Date,
                    FilterValues = spans.Select(s => new CustomReportFilterValue { FromDate = s.From, ToDate = s.To }).ToList()
                }
            }
        }, job, true, ct);

    /// <summary>
    /// A report over the sales of one cash-up (the drawer's session rather than a span of time).
    /// </summary>
    public Task<ApiResult<CustomReportResponse>> GetCashupReportAsync(
        string reportName, int reportType, Guid cashupId, ReportJobOptions? job = null, CancellationToken ct = default)
        => RunReportAsync("GetCustomReport", new CustomReportRequest
        {
            ReportName = reportName,
            ReportType = reportType,
            FullOutput = true,
            Filters =
            {
                new CustomReportFilter
                {
                    Type = ReportFilterTypes.Cashup,
                    FilterValues = { new CustomReportFilterValue { Cashup = new CashupRef { Id = cashupId } } }
                }
            }
        }, job, true, ct);

    /// <summary>
    /// The invoice of one receipt, with the printable text and the output links.
    /// </summary>
    public Task<ApiResult<CustomReportResponse>> GetInvoiceReportAsync(
        Guid receiptId, string? receiptNumber, ReportJobOptions? jobOptions = null, CancellationToken ct = default)
        => RunReportAsync("GetCustomReport", new CustomReportRequest
        {
            ReportName = "Invoice",
            FullOutput = true,
            Filters =
            {
                new CustomReportFilter
                {
                    Type = ReportFilterTypes.Receipt,
                    FilterValues = { new CustomReportFilterValue { Receipt = new ReceiptRef { Id = receiptId }, Descr = receiptNumber } }
                }
            }
        }, jobOptions, false, ct);

    /// <summary>
    /// Prints a report on the receipt printer of this till's print area. shownDescription is the
    /// heading on the slip. An older POS answers 404.
    /// </summary>
    public Task<ApiResult<CustomReportResponse>> PrintReportSlipAsync(
        CustomReportRequest request,
        string? shownDescription,
        ReportJobOptions? jobOptions = null,
        CancellationToken ct = default)
        => RunReportAsync("PrintReportSlip", new PrintReportSlipRequest
        {
            ReportId = request.ReportId,
            ReportName = request.ReportName,
            ReportType = request.ReportType,
            ReceiptOutputLType = request.ReceiptOutputLType,
            FullOutput = request.FullOutput,
            IncludeSections = request.IncludeSections,
            ImportSections = request.ImportSections,
            Filters = request.Filters,
            ShownDescription = shownDescription,
            ActingCrId = ActingCrIdProvider?.Invoke()
        }, jobOptions, false, ct);

    /// <summary>
    /// A report answer that may instead be a job ticket: when the report takes long the service
    /// answers with job_id and state, and the report itself is fetched once the job is done.
    /// </summary>
    private sealed class ReportReply : CustomReportResponse
    {
        public string? job_id { get; set; }
        public string? state { get; set; }
        public int queue_position { get; set; }
        public string? phase { get; set; }
        public int? percent { get; set; }
        public int? queued_seconds { get; set; }
    }

    /// <summary>
    /// Sends a report request and, when the service answers with a job, polls
    /// GET "/report-jobs/{id}" (404 gone, 409 not ready: its body is the job status, 200 the
    /// report) until the report is there, telling the job options each state.
    /// </summary>
    private async Task<ApiResult<CustomReportResponse>> RunReportAsync<TReq>(
        string op, TReq request, ReportJobOptions? job, bool returnTimes, CancellationToken ct)
        where TReq : CustomReportRequest
    {
        var clock = Stopwatch.StartNew();
        var sent = await PostOrderOpsAsync<TReq, ReportReply>(op, request, ct);
        if (!sent.Success || sent.Value is not { } reply)
            return ApiResult<CustomReportResponse>.Fail(sent.Error ?? "The report could not be made.", sent.HttpStatus);

        int? queued = null;
        var first = true;
        // Without a job_id the answer is the report itself.
        while (!string.IsNullOrEmpty(reply.job_id))
        {
            // A job that failed, was cancelled or refused ends here with the service's reason.
            if (reply.state is not (ReportJobStates.Queued or ReportJobStates.Running or ReportJobStates.Done))
                return ApiResult<CustomReportResponse>.Fail(reply.Message ?? $"The report was not made ({reply.state}).");
            if (reply.state != ReportJobStates.Done)
            {
                queued = reply.queued_seconds ?? queued;
                job?.OnProgress?.Invoke(new ReportJobProgress(reply.state, ProgressText(reply)));
            }
            // A job already done when it was handed out is fetched at once.
            if (!first || reply.state != ReportJobStates.Done) await Task.Delay(ReportPollDelay, ct);
            first = false;
            var (jobId, state) = (reply.job_id, reply.state);
            var (status, next) = await GetReportJobAsync(jobId, ct);
            if (status == ReportJobResultCodes.NotReady)
            {
                // Not finished: the body, when it can be read, is the job's status.
                reply = next ?? new ReportReply();
                reply.job_id = jobId;
                reply.state ??= state;
                continue;
            }
            if (status != 200 || next is null)
                return ApiResult<CustomReportResponse>.Fail(status switch
                {
                    null => "No answer from the POS while the report was being made.",
                    ReportJobResultCodes.NotFound => "The report is no longer there - run it again.",
                    _ => next?.Message ?? $"The report could not be fetched (HTTP {status})."
                }, status);
            reply = next;
            break;
        }

        reply.RequestedSections = request.IncludeSections;
        reply.Request = request;
        if (returnTimes)
            reply.Timing = new ReportTiming { WaitMs = clock.ElapsedMilliseconds, QueuedSeconds = queued };
        return ApiResult<CustomReportResponse>.Ok(reply);
    }

    private static string ProgressText(ReportReply r)
        => r.state == ReportJobStates.Queued
            ? (r.queue_position > 0 ? $"Queued, {r.queue_position} ahead…" : "Queued…")
            : $"{(string.IsNullOrWhiteSpace(r.phase) ? "Running" : r.phase)}…{(r.percent is int p ? $" {p}%" : "")}";

    private static EodRef EodRefOf(Eods_Api e) => new()
    {
        Id = e.eod_id,
        Nr = e.eod_nr,
        Started = DateTime.UnixEpoch.AddSeconds(e.eod_started),
        Ended = e.eod_ended is { } ended ? DateTime.UnixEpoch.AddSeconds(ended) : null
    };

    /// <summary>
    /// GET "/report-jobs/{id}" at the selected service. Its 409 body is the job's status, which the
    /// common call path would drop, so this one reads the body whatever the status; the status is
    /// null when no answer came.
    /// </summary>
    private async Task<(int? Status, ReportReply? Reply)> GetReportJobAsync(string jobId, CancellationToken ct)
    {
        if (EffectiveBaseUrl is not { } at) return (null, null);
        using var request = new HttpRequestMessage(HttpMethod.Get, $"{at.TrimEnd('/')}/report-jobs/{Uri.EscapeDataString(jobId)}");
        if (!string.IsNullOrEmpty(BearerToken))
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", BearerToken);
        try
        {
            using var response = await _http.SendAsync(request, ct);
            var text = await response.Content.ReadAsStringAsync(ct);
            ReportReply? reply = null;
            try { reply = JsonSerializer.Deserialize<ReportReply>(text, JsonOptions); }
            catch (JsonException) { }
            return ((int)response.StatusCode, reply);
        }
        catch (Exception ex) when (ex is HttpRequestException || (ex is OperationCanceledException && !ct.IsCancellationRequested))
        {
            return (null, null);
        }
    }
}
