using System;

namespace JalsaLix.ApiContracts
{
    /// <summary>
    /// New start and end of one clock-in, as venue-local "yyyy-MM-dd HH:mm" text like the
    /// *_local fields of Clockin_Api. A null end leaves an open shift open. The reply is the
    /// changed row in an EntityResult_Api&lt;Clockin_Api&gt;.
    /// </summary>
    public class ClockinTimesUpdateRequest_Api
    {
        public Guid clockin_id { get; set; }
        public string clockin_started_local { get; set; }
        public string clockin_ended_local { get; set; }
    }
}
