/*
 * Back Office clock-state list. Each employee row carries an id, name, number, clock state, start
 * times for the clock-in and any break, the current job name and a job list. The reply adds
 * whether the caller may clock others, a clock-out summary offer with its timeclock id, user name
 * and code, and shared job_choices.
 */
using System;
using System.Collections.Generic;

namespace JalsaLix.ApiContracts
{
    /// <summary>Back Office users list row.</summary>
    public class EmployeeClockState_Api
    {
        public System.Guid user_id { get; set; }
        public string name { get; set; }
        public System.Nullable<int> nr { get; set; }
        public string clock_state { get; set; }
        public System.Nullable<ulong> clockin_started { get; set; }
        public System.Nullable<ulong> break_started { get; set; }
        public string userjob_name { get; set; }

        public List<UserJobLookup_Api> jobs { get; set; } = new List<UserJobLookup_Api>();
    }

    public class EmployeesClockStateResponse_Api : BaseApiResponse
    {
        public System.Nullable<bool> can_clock_others { get; set; }

        public bool clockout_summary_offer { get; set; }
        public System.Nullable<System.Guid> clockout_clockin_id { get; set; }
        public string clockout_user_name { get; set; }
        public string code { get; set; }

        /// <summary>
        /// Unlike the lists beside it, this one has no initialiser, so it stays null unless filled.
        /// </summary>
        public List<UserJobLookup_Api> job_choices { get; set; }

        public List<EmployeeClockState_Api> employees { get; set; } = new List<EmployeeClockState_Api>();
    }
}
