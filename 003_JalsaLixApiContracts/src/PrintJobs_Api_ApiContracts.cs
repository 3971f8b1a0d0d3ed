/*
 * Shapes for print-job views. They cover the jobs of one order, a filtered list of jobs, a job's
 * printed text, queue status counts since a stamp, and per-POS device status, plus a bulk retry or
 * discard action. PrintJob_Api is the shared row that several responses return. It sends status
 * and doctype as an int paired with a display name, and it sends times as strings.
 */
using System;
using System.Collections.Generic;

namespace JalsaLix.ApiContracts
{
    public class PrintJobsRequest_Api
    {
        public Guid order_id { get; set; }
        /// <summary>
        /// Nullable, so the lookup can be limited to one operation or left to the whole order.
        /// </summary>
        public Guid? op_id { get; set; }
    }

    /// <summary>
    /// A job row shared by the order, list and queue status responses. Codes come as int plus name,
    /// and times come as strings in whatever format the sender used.
    /// </summary>
    public class PrintJob_Api
    {
        public Guid job_id { get; set; }
        public int doctype { get; set; }
        public string doctype_name { get; set; }
        public int status { get; set; }
        public string status_name { get; set; }
        public string title { get; set; }
        public int copies { get; set; }
        public int attempts { get; set; }
        public string last_error { get; set; }
        public string devgroup_name { get; set; }
        public bool is_virtual { get; set; }
        public string created { get; set; }
        public string target_cr_title { get; set; }

        public int order_nr { get; set; }

        public string last_attempt { get; set; }

        public string area_cr_title { get; set; }

        public string printer_name { get; set; }

        public Guid order_id { get; set; }

        public string order_number { get; set; }

        /// <summary>
        /// Nullable, so a job can report no answer on whether text exists. That is different from
        /// false.
        /// </summary>
        public bool? has_text { get; set; }
    }

    /// <summary>
    /// All filters except max_rows and the two bools are nullable. A null cr_ids list and an empty
    /// one are separate values for a reader to handle.
    /// </summary>
    public class PrintJobsListRequest_Api
    {
        public DateTime? from { get; set; }
        public DateTime? to { get; set; }
        public int? status { get; set; }
        public int max_rows { get; set; }
        public bool hide_drawer_kicks { get; set; }
        public bool problems_only { get; set; }
        public List<Guid> cr_ids { get; set; }
    }

    public class PrintJobsResponse_Api : BaseApiResponse
    {
        /// <summary>
        /// Returned with the list, so a client can show that printing is off even when jobs is
        /// empty.
        /// </summary>
        public bool printing_enabled { get; set; }

        public List<PrintJob_Api> jobs { get; set; }

        public string waiting_at { get; set; }
    }

    public class PrintJobTextRequest_Api
    {
        public Guid job_id { get; set; }
    }

    public class PrintJobTextResponse_Api : BaseApiResponse
    {
        public string title { get; set; }
        public string printer_name { get; set; }
        public string created { get; set; }
        public string text { get; set; }
    }

    public class PrintQueueStatusRequest_Api
    {
        /// <summary>
        /// Unsigned stamp marking the start of the window. The reply reports whether the window was
        /// cut via window_capped.
        /// </summary>
        public ulong since_unix { get; set; }

        public int max_rows { get; set; }
    }

    /// <summary>
    /// Aggregate counts plus oldest and last times, all as strings, followed by the jobs list.
    /// </summary>
    public class PrintQueueStatusResponse_Api : BaseApiResponse
    {
        public bool printing_enabled { get; set; }

        public bool till_queue_enabled { get; set; }

        public string server_now { get; set; }

        public int waiting { get; set; }
        public int failing { get; set; }
        public string oldest_waiting { get; set; }
        public string oldest_waiting_host { get; set; }
        public int abandoned { get; set; }
        public int done { get; set; }

        public int previewed { get; set; }
        public string last_printed { get; set; }

        /// <summary>
        /// Tells the client the job window was cut, so the counts and jobs may not cover the full
        /// window from since_unix.
        /// </summary>
        public bool window_capped { get; set; }

        public List<PrintJob_Api> jobs { get; set; }
    }

    public class PosPrintStatusRequest_Api
    {
        /// <summary>
        /// Nullable, so the request can name one area or none.
        /// </summary>
        public Guid? area_cr_id { get; set; }
    }

    /// <summary>
    /// Status for one device. It gives the host, whether the device belongs to another POS, and
    /// counts by state, with since and last_error as strings.
    /// </summary>
    public class PosPrintDevice_Api
    {
        public string name { get; set; }

        public string host { get; set; }

        public string host_title { get; set; }

        public bool on_other_pos { get; set; }

        public int waiting { get; set; }
        public int failing { get; set; }

        public int abandoned { get; set; }

        /// <summary>
        /// A separate count from waiting and failing. The response repeats these four counts as
        /// totals.
        /// </summary>
        public int not_picked_up { get; set; }

        public string since { get; set; }
        public string last_error { get; set; }
    }

    /// <summary>
    /// Scope comes first (the POS title, the area ids and whether it is a till), then permission
    /// and switch flags, totals, device rows, back-office area details and drawer failure details.
    /// </summary>
    public class PosPrintStatusResponse_Api : BaseApiResponse
    {
        public string pos_title { get; set; }

        public List<Guid> scope_cr_ids { get; set; }
        public bool is_till { get; set; }

        public bool can_act { get; set; }
        public bool printing_enabled { get; set; }
        public string server_now { get; set; }

        public int waiting { get; set; }
        public int failing { get; set; }
        public int abandoned { get; set; }
        public int not_picked_up { get; set; }

        public List<PosPrintDevice_Api> devices { get; set; }

        public Guid? bo_area_cr_id { get; set; }
        public string bo_area_title { get; set; }
        public bool bo_area_usable { get; set; }

        public string prints_at { get; set; }

        public string drawer_failed { get; set; }

        /// <summary>
        /// Nullable beside the drawer_failed string, so the id may be absent even when text is
        /// present.
        /// </summary>
        public Guid? drawer_failed_id { get; set; }
    }

    public class PosPrintJobsActionRequest_Api
    {
        /// <summary>
        /// Constants for the action property below. They are static, so they are not serialized as
        /// members of the request.
        /// </summary>
        public const string Retry = "retry";
        public const string Discard = "discard";

        /// <summary>
        /// A free string. Only the two constants above are defined for it on this class.
        /// </summary>
        public string action { get; set; }
        public List<Guid> job_ids { get; set; }
    }

    public class PosPrintJobsActionResponse_Api : BaseApiResponse
    {
        /// <summary>
        /// A count of completed jobs, with notes as free-text lines about the rest.
        /// </summary>
        public int done { get; set; }

        public List<string> notes { get; set; }
    }
}
