using System;

namespace JalsaLix.ApiContracts
{
    /// <summary>
    /// One clock-in of a user. Times are unix seconds; the _local strings carry the venue's own
    /// wall-clock text when the service sends it. clockin_ended stays null while still clocked in.
    /// </summary>
    public class Clockin_Api
    {
        public Guid clockin_id { get; set; }
        public Guid? clockin_user_id { get; set; }
        public string clockin_user_name { get; set; }
        public string clockin_type_name { get; set; }
        public string clockin_job_name { get; set; }
        public ulong? clockin_started { get; set; }
        public ulong? clockin_ended { get; set; }
        public string clockin_started_local { get; set; }
        public string clockin_ended_local { get; set; }
    }

    public class ClockinListRequest_Api
    {
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
    }
}
