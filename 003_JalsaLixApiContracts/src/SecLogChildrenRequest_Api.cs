using System.Collections.Generic;

namespace JalsaLix.ApiContracts
{
    /// <summary>
    /// POST_BO_SecLogChildren.
    ///
    /// Returns the activity log rows that FOLLOW the given seclog_id. Empty when the given id was
    /// never superseded, or never existed.
    /// </summary>
    public class SecLogChildrenRequest_Api
    {
        /// <summary>
        /// An unknown or never superseded id gives an empty items list, not an error.
        /// </summary>
        public System.Guid seclog_id { get; set; }
    }

    /// <summary>One follower row.</summary>
    public class SecLogChild_Api
    {
        public System.Guid seclog_id { get; set; }
        /// <summary>Already in display format.</summary>
        public string created { get; set; }
        /// <summary>
        /// fnnr is the numeric form of function.
        /// </summary>
        public int fnnr { get; set; }
        public string function { get; set; }
        public string info { get; set; }
        public string user { get; set; }
        public string exe_user { get; set; }
        public string comment { get; set; }
    }

    public class SecLogChildrenResponse_Api : BaseApiResponse
    {
        /// <summary>
        /// Starts empty, so no rows serialises as an empty array.
        /// </summary>
        public List<SecLogChild_Api> items { get; set; } = new List<SecLogChild_Api>();
    }
}
