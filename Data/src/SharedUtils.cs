using System;
using System.Globalization;

namespace time.track.utils
{
    /// <summary>
    /// Conversions shared by the data layer and the logic.
    /// </summary>
    public static class SharedUtils
    {
        /// <summary>
        /// 1 for true and 0 for false, as a bit column stores them.
        /// </summary>
        public static int BoolToInt(Boolean value)
        {
            return value ? 1 : 0;
        }

        /// <summary>
        /// Makes each id of a comma-separated list start and end with a single quote, adding only
        /// the quotes that are missing: "a, 'b'" becomes "'a','b'". A null list stays null.
        /// </summary>
        public static String CheckGuidStartAndEndChars(String ids)
        {
            if (ids == null)
                return null;

            String[] items = ids.Split(',');
            for (int i = 0; i < items.Length; i++)
            {
                String item = items[i].Trim();
                if (!item.StartsWith("'"))
                    item = "'" + item;
                if (item.Length == 1 || !item.EndsWith("'"))
                    item = item + "'";
                items[i] = item;
            }
            return String.Join(",", items);
        }

        /// <summary>
        /// Puts a time of day into the day window: on startOfDay's date, a day later when that
        /// falls before startOfDay, a day earlier when it falls after endOfDay.
        /// </summary>
        public static DateTime CorrectDate(DateTime time, DateTime startOfDay, DateTime endOfDay)
        {
            DateTime corrected = startOfDay.Date.Add(time.TimeOfDay);
            if (corrected < startOfDay)
                corrected = corrected.AddDays(1);
            if (corrected > endOfDay)
                corrected = corrected.AddDays(-1);
            return corrected;
        }

        public static String DateTimeNowToString(String format)
        {
            return DateTimeToString(DateTime.Now, format);
        }

        /// <summary>
        /// Formats in the invariant culture, so ':' and '-' stay as written in the format.
        /// </summary>
        public static String DateTimeToString(DateTime date, String format)
        {
            return date.ToString(format, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The value as a bool, or defaultValue for DBNull or null.
        /// </summary>
        public static bool GetBool(Object value, bool defaultValue)
        {
            if (value == null || value == DBNull.Value)
                return defaultValue;
            return Convert.ToBoolean(value);
        }

        /// <summary>
        /// Reads "True"/"False", as a bit column reads, and "1"/"0"; anything else gives
        /// defaultValue.
        /// </summary>
        public static bool GetBoolFromString(String text, bool defaultValue)
        {
            if (text == "1" || String.Equals(text, "True", StringComparison.OrdinalIgnoreCase))
                return true;
            if (text == "0" || String.Equals(text, "False", StringComparison.OrdinalIgnoreCase))
                return false;
            return defaultValue;
        }

        /// <summary>
        /// The value as a DateTime, or GetMinimunDate() for DBNull or null.
        /// </summary>
        public static DateTime GetDateTime(Object value)
        {
            if (value == null || value == DBNull.Value)
                return GetMinimunDate();
            return Convert.ToDateTime(value);
        }

        /// <summary>
        /// Parses a date written in the current culture, as DateTime.ToString() writes it, or
        /// returns GetMinimunDate() when the text is not a date.
        /// </summary>
        public static DateTime GetDateTimeFromString(String text)
        {
            DateTime date;
            return DateTime.TryParse(text, out date) ? date : GetMinimunDate();
        }

        /// <summary>
        /// 1900-01-01 00:00:00, the date that times of day are stored on.
        /// </summary>
        public static DateTime GetMinimunDate()
        {
            return new DateTime(1900, 1, 1, 0, 0, 0);
        }
    }
}
