using System.Collections.Generic;

namespace JalsaLix.ApiContracts
{
    // One opening/closing window inside a day. times are day-relative "HH:mm".
    public class UberEatsPeriod_Api
    {
        /// <summary>
        /// Day-relative "HH:mm" start of the window; end_time uses the same form.
        /// </summary>
        public string start_time { get; set; }
        public string end_time   { get; set; }
    }

    /// <summary>
    /// One weekday with any number of windows; an empty list means no windows that day.
    /// </summary>
    public class UberEatsDay_Api
    {
        // MONDAY..SUNDAY (wire-accepted whole names, never the 3-letter form)
        public string day_of_week { get; set; }
        // Localized day name; "" / absent = the form names the day in English.
        public string day_label  { get; set; }
        /// <summary>
        /// Windows within the day, each given in "HH:mm".
        /// </summary>
        public List<UberEatsPeriod_Api> periods { get; set; }
    }

    /// <summary>
    /// Weekly hours; the list is positional, Monday first.
    /// </summary>
    public class UberEatsHours_Api
    {
        // all seven days, in order: Monday, Tuesday, Wednesday, Thursday,
        // Friday, Saturday, Sunday
        public List<UberEatsDay_Api> days { get; set; }
    }
}
