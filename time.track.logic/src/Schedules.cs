/*
 * Holds the settings of one work schedule, read from a database row, with placeholder defaults for
 * when no schedule applies. The constructor taking a schedule id loads through
 * DbMethods.GetSchedule. The constructor taking an employee and a date asks
 * Core.HasEmployeeSchedule which schedule applies on that date. Both loading constructors reset
 * every property through InitialiseClassVariables, then bind only the first returned row through
 * BindClassVariables. LoadScheduleBreaks reads the breaks for the current IdSchedules into
 * BreaksList, so IdSchedules must be set before it is called. GetStartStopSchedule turns the
 * loaded state into display text.
 */
using System;
using System.Collections;
using System.Data;
using time.track.logic.Resources.Localization;
using time.track.utils;

namespace time.track.logic {
    public class Schedules {
        private readonly Logic _logic;

        /// <summary>
        /// Filled with Breaks objects only by LoadScheduleBreaks, and emptied by
        /// InitialiseClassVariables. After the single-argument constructor it stays null until
        /// LoadScheduleBreaks runs.
        /// </summary>
        public ArrayList BreaksList { get; set; }
        public string IdSchedules { get; set; }
        public string Name { get; set; }
        public DateTime MinWorkHours { get; set; }
        public DateTime EntryHour { get; set; }
        public DateTime ExitHour { get; set; }
        public DateTime StartEntryHour { get; set; }
        public DateTime StopEntryHour { get; set; }
        public DateTime StartExitHour { get; set; }
        public DateTime StopExitHour { get; set; }
        public bool Isento { get; set; }
        public bool WeekSchedule { get; set; }
        public string Color { get; set; }
        public string TextColor { get; set; }
        public string Abbreviation { get; set; }
        public bool IgnoreBreakHours { get; set; }
        public DateTime MinWeekWorkHours { get; set; }
        public DateTime HourToChangeDay { get; set; }
        public bool StartPreviousDay { get; set; }
        public string Code { get; set; }
        public DateTime IsentoBreakTime { get; set; }
        public bool Fixed1 { get; set; }
        public DateTime FixedStart1 { get; set; }
        public DateTime FixedStop1 { get; set; }
        public bool Fixed2 { get; set; }
        public DateTime FixedStart2 { get; set; }
        public DateTime FixedStop2 { get; set; }
        public DateTime NotDiscountBreakIfWorkLessThan { get; set; }
        public bool AvailableToAllDepartments { get; set; }
        public bool Enabled { get; set; }
        public bool WeeklyComplementaryBreak { get; set; }
        public bool WeeklyRequiredBreak { get; set; }
        public DateTime ToleranceWeekIsento { get; set; }
        public bool MonthIsento { get; set; }
        public DateTime MinMonthWorkHours { get; set; }
        public DateTime ToleranceMonthIsento { get; set; }
        public bool CountAsNightHours { get; set; }

        /// <summary>
        /// Keeps the whole table returned by the load. Only its first row is bound to the
        /// properties, and DrSchedule keeps a reference to that row.
        /// </summary>
        public DataTable DtSchedule { get; set; }
        public DataRow DrSchedule { get; set; }
        /// <summary>
        /// True both when nothing was loaded and when the bound row carries the placeholder id that
        /// InitialiseClassVariables assigns.
        /// </summary>
        public bool IsEmpty { get; set; }

        public bool EmployeeHasSchedule { get; set; } = false;

        /// <summary>
        /// Set to true only by the id constructor, when the query returns no table at all. An empty
        /// table does not set it.
        /// </summary>
        public bool HasErrorOnLoad { get; set; } = false;

        public bool ChangedSchedule { get; set; } = false;

        public bool SchoolSchedule { get; set; } = false;

        /// <summary>
        /// This constructor skips InitialiseClassVariables, so strings stay null, dates stay
        /// DateTime.MinValue and BreaksList stays null, instead of taking the placeholder defaults.
        /// </summary>
        public Schedules(Logic logic) {
            _logic = logic;
        }

        public Schedules(Logic logic, string idSchedules) {
            _logic = logic;

            // Defaults go in first so that each early return below leaves a consistent "no
            // schedule" state.
            InitialiseClassVariables();

            DtSchedule = _logic.DbMethods.GetSchedule(idSchedules);

            // A null table counts as a load failure. It is logged and flagged, and
            // GetStartStopSchedule then returns an empty string rather than the without-schedule
            // text.
            if (DtSchedule == null) {
                Shared.Log.Error("Error on load Schedules(" + idSchedules + ")");
                HasErrorOnLoad = true;
                EmployeeHasSchedule = false;
                IsEmpty = true;
                return;
            }

            HasErrorOnLoad = false;

            // Zero rows is a normal "no schedule" result, not an error, so HasErrorOnLoad stays
            // false.
            if (DtSchedule.Rows.Count == 0) {
                EmployeeHasSchedule = false;
                IsEmpty = true;
                return;
            }

            EmployeeHasSchedule = true;
            // Any rows after the first stay reachable only through DtSchedule.
            BindClassVariables(DtSchedule.Rows[0]);
        }

        public Schedules(Logic logic, string idEmployee, DateTime date) {
            _logic = logic;

            InitialiseClassVariables();

            // When this returns false, the placeholder defaults from InitialiseClassVariables
            // remain in place, with EmployeeHasSchedule false, IsEmpty true and HasErrorOnLoad
            // false.
            if(_logic.Core.HasEmployeeSchedule(idEmployee, date, out DataTable schedulesList, out bool changedSchedule,
                    out bool schoolSchedule)) {
                DtSchedule = schedulesList;
                ChangedSchedule = changedSchedule;
                SchoolSchedule = schoolSchedule;
                EmployeeHasSchedule = true;

                // Assumes the returned table has at least one row whenever HasEmployeeSchedule
                // reports true.
                BindClassVariables(DtSchedule.Rows[0]);
            }
        }

        public void LoadScheduleBreaks(DateTime startOfDay, DateTime endOfDay) {
            // A fresh list on each call, so repeated calls replace the earlier breaks instead of
            // adding to them.
            BreaksList = new ArrayList();
            var dt = _logic.DbMethods.getSchedulesBreaks(IdSchedules);

            if(dt == null || dt.Rows.Count == 0) {
                return;
            }

            foreach(DataRow dr in dt.Rows) {
                string idBreaks = dr["idBreaks"].ToString();
                DateTime duration = Convert.ToDateTime(dr["duration"]);
                // The break's exit time is placed by SharedUtils.CorrectDate relative to the
                // startOfDay and endOfDay window. The two tolerance columns that follow are read
                // as durations around it: exit 12:00 with startEntryHour 00:15 and stopEntryHour
                // 00:30 gives 11:45 and 12:30.
                DateTime exitHour = SharedUtils.CorrectDate(Convert.ToDateTime(dr["exitHour"]), startOfDay, endOfDay);
                DateTime startEntryHour = exitHour.Add(-Convert.ToDateTime(dr["startEntryHour"]).TimeOfDay);
                DateTime stopEntryHour = exitHour.Add(Convert.ToDateTime(dr["stopEntryHour"]).TimeOfDay);
                // The entry time is anchored the same way, and its startExitHour and stopExitHour
                // durations are subtracted from it and added to it.
                DateTime entryHour = SharedUtils.CorrectDate(Convert.ToDateTime(dr["entryHour"]), startOfDay, endOfDay);
                DateTime startExitHour = entryHour.Add(-Convert.ToDateTime(dr["startExitHour"]).TimeOfDay);
                DateTime stopExitHour = entryHour.Add(Convert.ToDateTime(dr["stopExitHour"]).TimeOfDay);
                bool countToRemoveLunchHour = SharedUtils.GetBool(dr["countToRemoveLunchHour"], false);
                bool proccessTimeAndMovs = SharedUtils.GetBool(dr["proccessTimeAndMovs"], false);

                BreaksList.Add(new Breaks(idBreaks, duration, exitHour, entryHour, startExitHour, stopExitHour,
                    startEntryHour, stopEntryHour, countToRemoveLunchHour, proccessTimeAndMovs));
            }
        }

        /// <summary>
        /// The checks run in order. A load error gives an empty string, no schedule gives the
        /// without-schedule text, and Isento gives the Free text plus MinWorkHours. Any other
        /// schedule gives the entry and exit hours joined by " - ".
        /// </summary>
        public string GetStartStopSchedule() {
            if(HasErrorOnLoad) {
                return string.Empty;
            }

            if(!EmployeeHasSchedule || IsEmpty) {
                return Resx.WithoutSchedule;
            }

            if(Isento) {
                return Resx.Free + " " + Utils.DateTimeToStringOnlyHourAbbreviated(MinWorkHours);
            } else {
                return Utils.DateTimeToStringOnlyHourAbbreviated(EntryHour) + " - " +
                       Utils.DateTimeToStringOnlyHourAbbreviated(ExitHour);
            }
        }

        /// <summary>
        /// Copies the row's columns into the properties one at a time.
        /// </summary>
        private void BindClassVariables(DataRow dr) {
            try {
                DrSchedule = dr;
                IdSchedules = DrSchedule["idSchedules"].ToString();
                // The row's id is compared with the same fixed id that InitialiseClassVariables
                // uses as its placeholder. A row with that id is treated as empty and named with
                // the without-schedule text, even though EmployeeHasSchedule may already be true.
                IsEmpty = IdSchedules == "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af";
                Name = IsEmpty ? Resx.WithoutSchedule : DrSchedule["name"].ToString();
                MinWorkHours = SharedUtils.GetDateTime(DrSchedule["minWorkHours"]);
                EntryHour = SharedUtils.GetDateTime(DrSchedule["entryHour"]);
                ExitHour = SharedUtils.GetDateTime(DrSchedule["exitHour"]);
                StartEntryHour = SharedUtils.GetDateTime(DrSchedule["startEntryHour"]);
                StopEntryHour = SharedUtils.GetDateTime(DrSchedule["stopEntryHour"]);
                StartExitHour = SharedUtils.GetDateTime(DrSchedule["startExitHour"]);
                StopExitHour = SharedUtils.GetDateTime(DrSchedule["stopExitHour"]);
                Isento = SharedUtils.GetBool(DrSchedule["isento"], false);
                WeekSchedule = SharedUtils.GetBool(DrSchedule["weekSchedule"], false);
                Color = DrSchedule["color"].ToString();
                TextColor = DrSchedule["textColor"].ToString();
                Abbreviation = DrSchedule["abbreviation"].ToString();
                IgnoreBreakHours = SharedUtils.GetBool(DrSchedule["ignoreBreakHours"], false);
                MinWeekWorkHours = SharedUtils.GetDateTime(DrSchedule["minWeekWorkHours"]);
                HourToChangeDay = SharedUtils.GetDateTime(DrSchedule["hourToChangeDay"]);
                StartPreviousDay = SharedUtils.GetBool(DrSchedule["startPreviousDay"], false);
                Code = DrSchedule["code"].ToString();
                IsentoBreakTime = SharedUtils.GetDateTime(DrSchedule["isentoBreakTime"]);
                Fixed1 = SharedUtils.GetBool(DrSchedule["fixed1"], false);
                FixedStart1 = SharedUtils.GetDateTime(DrSchedule["fixedStart1"]);
                FixedStop1 = SharedUtils.GetDateTime(DrSchedule["fixedStop1"]);
                Fixed2 = SharedUtils.GetBool(DrSchedule["fixed2"], false);
                FixedStart2 = SharedUtils.GetDateTime(DrSchedule["fixedStart2"]);
                FixedStop2 = SharedUtils.GetDateTime(DrSchedule["fixedStop2"]);
                NotDiscountBreakIfWorkLessThan =
                    SharedUtils.GetDateTime(DrSchedule["notDiscountBreakIfWorkLessThan"]);
                AvailableToAllDepartments = SharedUtils.GetBool(DrSchedule["availableToAllDepartments"], true);
                Enabled = SharedUtils.GetBool(DrSchedule["enabled"], true);
                WeeklyComplementaryBreak = SharedUtils.GetBool(DrSchedule["weeklyComplementaryBreak"], true);
                WeeklyRequiredBreak = SharedUtils.GetBool(DrSchedule["weeklyRequiredBreak"], false);
                ToleranceWeekIsento = SharedUtils.GetDateTime(DrSchedule["toleranceWeekIsento"]);
                MonthIsento = SharedUtils.GetBool(DrSchedule["monthIsento"], false);
                MinMonthWorkHours = SharedUtils.GetDateTime(DrSchedule["minMonthWorkHours"]);
                ToleranceMonthIsento = SharedUtils.GetDateTime(DrSchedule["toleranceMonthIsento"]);
                CountAsNightHours = SharedUtils.GetBool(DrSchedule["countAsNightHours"], false);
            } catch(Exception e) {
                Shared.Log.Error("", e);
            }
        }

        private void InitialiseClassVariables() {
            // This placeholder id is the one BindClassVariables checks when it sets IsEmpty.
            IdSchedules = "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af";
            EmployeeHasSchedule = false;
            IsEmpty = true;
            Name = Resx.WithoutSchedule;
            MinWorkHours = SharedUtils.GetMinimunDate();
            EntryHour = SharedUtils.GetMinimunDate();
            ExitHour = SharedUtils.GetMinimunDate();
            StartEntryHour = SharedUtils.GetMinimunDate();
            StopEntryHour = SharedUtils.GetMinimunDate();
            StartExitHour = SharedUtils.GetMinimunDate();
            StopExitHour = SharedUtils.GetMinimunDate();
            Isento = false;
            WeekSchedule = false;
            Color = "White";
            TextColor = "Black";
            Abbreviation = string.Empty;
            IgnoreBreakHours = false;
            MinWeekWorkHours = SharedUtils.GetMinimunDate();
            HourToChangeDay = SharedUtils.GetMinimunDate();
            StartPreviousDay = false;
            Code = string.Empty;
            IsentoBreakTime = SharedUtils.GetMinimunDate();
            Fixed1 = false;
            FixedStart1 = SharedUtils.GetMinimunDate();
            FixedStop1 = SharedUtils.GetMinimunDate();
            Fixed2 = false;
            FixedStart2 = SharedUtils.GetMinimunDate();
            FixedStop2 = SharedUtils.GetMinimunDate();
            NotDiscountBreakIfWorkLessThan = SharedUtils.GetMinimunDate();
            AvailableToAllDepartments = true;
            Enabled = true;
            WeeklyComplementaryBreak = false;
            WeeklyRequiredBreak = false;
            ToleranceWeekIsento = SharedUtils.GetMinimunDate();
            MonthIsento = false;
            MinMonthWorkHours = SharedUtils.GetMinimunDate();
            ToleranceMonthIsento = SharedUtils.GetMinimunDate();
            CountAsNightHours = false;

            // Breaks are not loaded here. LoadScheduleBreaks must be called separately.
            BreaksList = new ArrayList();
        }
    }
}
