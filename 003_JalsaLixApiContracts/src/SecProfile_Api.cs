using System;

namespace JalsaLix.ApiContracts
{
    /// <summary>
    /// Data shape for a security profile (the rights a user is given). The user count is filled by
    /// list calls only.
    /// </summary>
    public class SecProfile_Api
    {
        public Guid secprofile_id { get; set; }
        public string secprofile_name { get; set; }
        public string secprofile_descr { get; set; }
        public int secprofile_display_weight { get; set; }
        public int? secprofile_user_count { get; set; }

        public class SortFields { public const string secprofile_name = "secprofile_name"; public const string secprofile_display_weight = "secprofile_display_weight"; }
    }
}
