using System;
using time.track.utils;

namespace time.track.logic {
    /// <summary>
    /// Date texts for log lines and labels, in the invariant culture.
    /// </summary>
    public static class Utils {
        public static string DateTimeToString(DateTime date) {
            return SharedUtils.DateTimeToString(date, "yyyy-MM-dd HH:mm:ss");
        }

        public static string DateTimeToStringOnlyDate(DateTime date) {
            return SharedUtils.DateTimeToString(date, "yyyy-MM-dd");
        }

        /// <summary>
        /// Hours and minutes, such as 08:30.
        /// </summary>
        public static string DateTimeToStringOnlyHourAbbreviated(DateTime date) {
            return SharedUtils.DateTimeToString(date, "HH:mm");
        }
    }
}
