/*
 * Describes one week as a range of whole days plus a label for display. The constructor fixes the
 * range at build time and formats the label from month names taken from Logic.Parameters. The
 * setters replace the values afterwards without rebuilding the label.
 */
using System;

namespace time.track.logic {
    public class Week {
        private DateTime _startWeek;
        private DateTime _stopWeek;
        private string _weekText;

        public DateTime StartWeek {
            get {
                return _startWeek;
            }
            set {
                _startWeek = value;
            }
        }

        public DateTime StopWeek {
            get {
                return _stopWeek;
            }
            set {
                _stopWeek = value;
            }
        }

        public string WeekIntervalText {
            get {
                return _weekText;
            }
            set {
                _weekText = value;
            }
        }

        public Week(Logic logic, DateTime startWeek, DateTime stopWeek) {
            // we only need the date, so pass time to 00:00:00
            _startWeek = startWeek.Date;
            // Stretches the end to the last second of the stop day, so a stop of 15:30 on some day
            // becomes 23:59:59 of that same day.
            _stopWeek = stopWeek.Date.AddDays(1).AddSeconds(-1);
            // The Months list is zero-based, so month 1 reads index 0.
            string startWeekMonth = logic.Parameters.Months[_startWeek.Month - 1].ToString();
            string stopWeekMonth = logic.Parameters.Months[_stopWeek.Month - 1].ToString();
            // Built as start day, start month, the lower-cased "to" text, stop day and stop month.
            // For example, "3", the month name, the "to" text, "9" and the month name.
            _weekText = _startWeek.Day.ToString() + " " + startWeekMonth + " " + Resources.Localization.Resx.To.ToLower() + " " + _stopWeek.Day.ToString() + " " + stopWeekMonth;
        }
    }
}
