using System.Globalization;
using System.Linq;

namespace time.track.logic {
    /// <summary>
    /// Settings of the calculation. The defaults stand here.
    /// </summary>
    public class Parameters {
        /// <summary>
        /// Closes a day with an odd number of clockings by adding an automatic exit.
        /// </summary>
        public bool AutomaticOutOnDayEnd { get; set; } = false;

        /// <summary>
        /// Cancels a whole-day vacation on a day the employee worked.
        /// </summary>
        public bool DiscountVacationsIfWork { get; set; } = false;

        /// <summary>
        /// Sundays have no expected hours, so all their work is extra.
        /// </summary>
        public bool ExtraHoursSundayFullTime { get; set; } = false;

        public bool HolidayAsNormalDayIfEmployeeHasSchedule { get; set; } = false;

        /// <summary>
        /// Minutes taken off the work of a day without schedule when it passes
        /// MinWorkTimeOnDayWithoutScheduleToRemoveTime minutes.
        /// </summary>
        public int TimeToRemoveOnDayWithoutSchedule { get; set; } = 0;

        public int MinWorkTimeOnDayWithoutScheduleToRemoveTime { get; set; } = 0;

        public string VacationsTextColor { get; set; } = "#000000";
        public string VacationsBackColor { get; set; } = "#93C949";

        /// <summary>
        /// The current culture's month names, January at index 0.
        /// </summary>
        public string[] Months { get; set; } = CultureInfo.CurrentCulture.DateTimeFormat.MonthNames.Take(12).ToArray();
    }
}
