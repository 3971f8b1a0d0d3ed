/*
 * Adds user filters for security profile and job, nullable IsApi and IsDirectory states, and three
 * plain-bool options that start false, to the inherited list request fields.
 */
using System;

namespace JalsaLix.ApiContracts
{
    public class UserListRequest_Api : EntityListRequest_Api
    {
        public Guid? SecProfileId { get; set; }
        public Guid? UserJobId { get; set; }
        public bool? IsApi { get; set; }
        public bool? IsDirectory { get; set; }
        public bool IncludeJobs { get; set; }
        public bool LookupOnly { get; set; }
        public bool IncludeClockState { get; set; }
    }
}
