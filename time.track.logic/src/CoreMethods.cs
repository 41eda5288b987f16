using System;
using System.Collections;
using System.Data;
using time.track.utils;

namespace time.track.logic
{
    /// <summary>
    /// The members that ResumeWorkHours calls. Movements are read in date order, entry and exit
    /// in turn: the even rows are entries, the odd rows exits.
    /// </summary>
    public partial class Core
    {
        // Absence reasons that are still pending; ResumeWorkHours leaves them out of absence time.
        private static readonly string[] PendingReasons = { "64696ecc-4ffd-4e76-b646-67b947444cbb", "64696ecc-4ffd-4e76-b646-67b947444cbc", "de0032ab-357b-42e9-9188-d61592dbe2c5",
            "ecc9338f-64ed-4ce0-84df-4be195cd4757", "64696ecc-4ffd-4e76-b646-67b947444cbd", "64696ecc-4ffd-4e76-b646-67b947444cbe" };

        private readonly Logic _logic;

        /// <summary>
        /// Set when ResumeWorkHours skips a closed day.
        /// </summary>
        public bool IgnoredRecalc { get; set; }

        public Core(Logic logic)
        {
            _logic = logic;
        }

        /// <summary>
        /// The schedule in force for the employee on the date: a schedule change for that day, else
        /// the employee's weekly association, else the company's. The table holds the Schedules
        /// row first. hasCompanyScheduleAssociation says the schedule is the company's,
        /// hasNotCompanyScheduleAssociation that it is the employee's own. False, with a null
        /// table, when there is none.
        /// </summary>
        public bool HasEmployeeSchedule(string idEmployee, DateTime date, out DataTable dtSchedule, out bool hasCompanyScheduleAssociation, out bool hasNotCompanyScheduleAssociation)
        {
            dtSchedule = _logic.DbMethods.getEmployeeSchedulesForDate(idEmployee, date);
            hasCompanyScheduleAssociation = false;
            hasNotCompanyScheduleAssociation = false;
            if (dtSchedule == null || dtSchedule.Rows.Count == 0)
            {
                dtSchedule = null;
                return false;
            }

            hasCompanyScheduleAssociation = Convert.ToInt32(dtSchedule.Rows[0]["associationType"]) == 2;
            hasNotCompanyScheduleAssociation = !hasCompanyScheduleAssociation;
            return true;
        }

        /// <summary>
        /// The sum of the breaks' durations. defaultLunchHour is the sum of those that count to
        /// remove the lunch hour.
        /// </summary>
        public TimeSpan GetExpectedBreakTimeFromSchedule(DataTable dtBreaks, out TimeSpan defaultLunchHour)
        {
            TimeSpan breaksTime = new TimeSpan(0, 0, 0);
            defaultLunchHour = new TimeSpan(0, 0, 0);
            if (dtBreaks == null)
                return breaksTime;

            foreach (DataRow dr in dtBreaks.Rows)
            {
                TimeSpan duration = Convert.ToDateTime(dr["duration"]).TimeOfDay;
                breaksTime = breaksTime.Add(duration);
                if (SharedUtils.GetBool(dr["countToRemoveLunchHour"], false))
                    defaultLunchHour = defaultLunchHour.Add(duration);
            }
            return breaksTime;
        }

        /// <summary>
        /// For a day without schedule: the previous day's hourToChangeDay and startPreviousDay when
        /// that day has a real schedule; else hourForChangeDay, and false.
        /// </summary>
        public DateTime VerifyHourToChangeDayWithoutSchedule(string idEmployee, DateTime date, DateTime hourForChangeDay, out bool startPreviousDay)
        {
            startPreviousDay = false;
            if (HasEmployeeSchedule(idEmployee, date.AddDays(-1), out DataTable dtPrevious, out _, out _)
                && dtPrevious.Rows[0]["idSchedules"].ToString() != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af")
            {
                startPreviousDay = Convert.ToBoolean(dtPrevious.Rows[0]["startPreviousDay"]);
                return Convert.ToDateTime(dtPrevious.Rows[0]["hourToChangeDay"]);
            }
            return hourForChangeDay;
        }

        /// <summary>
        /// Removes the automatic exits that an earlier calculation added in the day window, so the
        /// day is worked out again from the clockings.
        /// </summary>
        public void RecalcMovements(string idEmployee, DateTime date, DateTime startDayTime, DateTime endDayTime, string idSchedule, DataTable dtDefaulTimes)
        {
            _logic.DbMethods.delAutomaticMovements(idEmployee, startDayTime, endDayTime);
        }

        /// <summary>
        /// Adds an automatic exit that closes the last open entry: at the schedule's exit hour when
        /// there is a schedule and that hour is after the last movement, else at the end of the day
        /// window.
        /// </summary>
        public void AutomaticCloseDays(string idEmployee, DateTime date, DataTable dtMoviments, DataTable dtDefaulTimes, DateTime startDayTime, DateTime endDayTime, bool driveHour)
        {
            DateTime lastMoviment = Convert.ToDateTime(dtMoviments.Rows[dtMoviments.Rows.Count - 1]["date"]);
            DateTime exit = endDayTime;
            if (dtDefaulTimes != null && dtDefaulTimes.Rows.Count > 0)
            {
                DateTime exitHour = SharedUtils.CorrectDate(Convert.ToDateTime(dtDefaulTimes.Rows[0]["exitHour"]), startDayTime, endDayTime);
                if (exitHour > lastMoviment)
                    exit = exitHour;
            }
            _logic.DbMethods.addAutomaticMovement(idEmployee, exit);
        }

        /// <summary>
        /// An odd number of movements records an exception for the day, unless it has one. An even
        /// number removes the day's exceptions that are not ignored.
        /// </summary>
        public void CheckExceptions(string idEmployee, DateTime date, DataTable dtMoviments)
        {
            if (dtMoviments != null && (dtMoviments.Rows.Count % 2) != 0)
                _logic.DbMethods.addException(idEmployee, date);
            else
                _logic.DbMethods.delExceptions(idEmployee, date);
        }

        /// <summary>
        /// isSpecialWeekend when the date is a holiday for every employee or for the employee's
        /// department; isHolidayWeekend too when that holiday is a half day.
        /// </summary>
        public (bool isSpecialWeekend, bool isHolidayWeekend) VerifyHolidays(DateTime date, string idEmployee)
        {
            DataTable dtHolidays = _logic.DbMethods.getHolidays(idEmployee, date);
            if (dtHolidays == null || dtHolidays.Rows.Count == 0)
                return (false, false);

            return (true, Convert.ToBoolean(dtHolidays.Rows[0]["halfDay"]));
        }

        /// <summary>
        /// The employee's absences that overlap the day window, whatever their approval. Rows carry
        /// idReason, discountFromExpectedHours, hours and minutes.
        /// </summary>
        public bool IsEmployeeOnAbsenceForDate(string idEmployee, DateTime date, out DataTable dtEmployeeAbsence, DateTime startDayTime, DateTime endDayTime, bool isIsento)
        {
            dtEmployeeAbsence = _logic.DbMethods.getEmployeeAbsencesByPeriod(idEmployee, startDayTime, endDayTime);
            return dtEmployeeAbsence != null && dtEmployeeAbsence.Rows.Count > 0;
        }

        /// <summary>
        /// Whether an approved vacation of the employee holds the date. numberVacationsSynch is the
        /// number of vacations read.
        /// </summary>
        public bool IsEmployeeOnVacations(string idEmployee, DateTime date, out int numberVacationsSynch)
        {
            Vacations vacations = new Vacations(_logic);
            ArrayList employeeVacations = vacations.GetVacations(idEmployee);
            numberVacationsSynch = employeeVacations.Count;
            return vacations.IsOnVacationForDate(employeeVacations, date, false, out _, out _, out _, out _);
        }

        /// <summary>
        /// For each break that processes time and movements, an exit clocked in the break's start
        /// window and the next entry, clocked in its end window, are that break's clockings: they
        /// are marked ignoreToBreakTime, the time between them is added to breaksTime and a row to
        /// dtTableBreaks. The windows are those that Schedules.LoadScheduleBreaks builds. recalc is
        /// false at the only call and changes nothing here.
        /// </summary>
        public void ProccessTimeAndMovsFromBreaks(string idEmployee, DataTable dtBreaks, DateTime startDayTime, DateTime endDayTime, bool recalc, ref DataTable dtMoviments, ref TimeSpan breaksTime, ref DataTable dtTableBreaks)
        {
            if (dtBreaks == null || dtMoviments == null)
                return;

            if (dtTableBreaks.Columns.Count == 0)
            {
                dtTableBreaks.Columns.Add("idBreaks", typeof(string));
                dtTableBreaks.Columns.Add("exit", typeof(DateTime));
                dtTableBreaks.Columns.Add("entry", typeof(DateTime));
            }

            foreach (DataRow dr in dtBreaks.Rows)
            {
                if (!SharedUtils.GetBool(dr["proccessTimeAndMovs"], false))
                    continue;

                DateTime exitHour = SharedUtils.CorrectDate(Convert.ToDateTime(dr["exitHour"]), startDayTime, endDayTime);
                DateTime entryHour = SharedUtils.CorrectDate(Convert.ToDateTime(dr["entryHour"]), startDayTime, endDayTime);
                DateTime startExitWindow = exitHour.Add(-Convert.ToDateTime(dr["startEntryHour"]).TimeOfDay);
                DateTime stopExitWindow = exitHour.Add(Convert.ToDateTime(dr["stopEntryHour"]).TimeOfDay);
                DateTime startEntryWindow = entryHour.Add(-Convert.ToDateTime(dr["startExitHour"]).TimeOfDay);
                DateTime stopEntryWindow = entryHour.Add(Convert.ToDateTime(dr["stopExitHour"]).TimeOfDay);
                for (int i = 1; i + 1 < dtMoviments.Rows.Count; i += 2)
                {
                    DateTime exit = Convert.ToDateTime(dtMoviments.Rows[i]["date"]);
                    DateTime entry = Convert.ToDateTime(dtMoviments.Rows[i + 1]["date"]);
                    if (exit >= startExitWindow && exit <= stopExitWindow && entry >= startEntryWindow && entry <= stopEntryWindow)
                    {
                        dtMoviments.Rows[i]["ignoreToBreakTime"] = true;
                        dtMoviments.Rows[i + 1]["ignoreToBreakTime"] = true;
                        breaksTime = breaksTime.Add(entry - exit);
                        dtTableBreaks.Rows.Add(dr["idBreaks"].ToString(), exit, entry);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The time from each entry to its exit; a last entry with no exit is left out. With a real
        /// schedule that is not isento, an entry inside the entry tolerances counts from the entry
        /// hour and an exit inside the exit tolerances counts up to the exit hour.
        /// </summary>
        public TimeSpan CalculateWorkHours(DataTable dtMoviments, DateTime date, DateTime limit, DataTable dtDefaulTimes, DateTime startDayTime, DateTime endDayTime, Schedules schedule, bool driveHour)
        {
            TimeSpan workHours = new TimeSpan(0, 0, 0);
            bool tolerances = !schedule.IsEmpty && !schedule.Isento;
            DateTime entryHour = SharedUtils.CorrectDate(schedule.EntryHour, startDayTime, endDayTime);
            DateTime exitHour = SharedUtils.CorrectDate(schedule.ExitHour, startDayTime, endDayTime);

            for (int i = 0; i + 1 < dtMoviments.Rows.Count; i += 2)
            {
                DateTime entry = Convert.ToDateTime(dtMoviments.Rows[i]["date"]);
                DateTime exit = Convert.ToDateTime(dtMoviments.Rows[i + 1]["date"]);
                if (tolerances && entry >= entryHour.Add(-schedule.StartEntryHour.TimeOfDay) && entry <= entryHour.Add(schedule.StopEntryHour.TimeOfDay))
                    entry = entryHour;
                if (tolerances && exit >= exitHour.Add(-schedule.StartExitHour.TimeOfDay) && exit <= exitHour.Add(schedule.StopExitHour.TimeOfDay))
                    exit = exitHour;
                workHours = workHours.Add(exit - entry);
            }
            return workHours;
        }

        /// <summary>
        /// The time from each exit to the next entry.
        /// </summary>
        public TimeSpan CalculateBreakHours(DataTable dtMoviments, DateTime date, DateTime limit)
        {
            TimeSpan breakHours = new TimeSpan(0, 0, 0);
            for (int i = 1; i + 1 < dtMoviments.Rows.Count; i += 2)
            {
                breakHours = breakHours.Add(Convert.ToDateTime(dtMoviments.Rows[i + 1]["date"]) - Convert.ToDateTime(dtMoviments.Rows[i]["date"]));
            }
            return breakHours;
        }

        /// <summary>
        /// The hours and minutes of the day's absences whose reason counts toward effective hours.
        /// dayAbsenceTime is all of the day's absence time but the pending reasons; vacationTime
        /// the span of a part-day vacation on the date, else zero.
        /// </summary>
        public TimeSpan GetAbsencesTotalTimeForDay(string idEmployee, DateTime date, out TimeSpan vacationTime, out TimeSpan dayAbsenceTime)
        {
            TimeSpan absenceTime = new TimeSpan(0, 0, 0);
            vacationTime = new TimeSpan(0, 0, 0);
            dayAbsenceTime = new TimeSpan(0, 0, 0);

            DataTable dtAbsences = _logic.DbMethods.getEmployeeAbsencesByPeriod(idEmployee, date.Date, date.Date.AddDays(1).AddSeconds(-1));
            if (dtAbsences != null)
            {
                foreach (DataRow dr in dtAbsences.Rows)
                {
                    TimeSpan time = new TimeSpan(Convert.ToInt32(dr["hours"]), Convert.ToInt32(dr["minutes"]), 0);
                    if (Convert.ToBoolean(dr["countToEffectiveHours"]))
                        absenceTime = absenceTime.Add(time);
                    if (Array.IndexOf(PendingReasons, dr["idReason"].ToString()) < 0)
                        dayAbsenceTime = dayAbsenceTime.Add(time);
                }
            }

            DataTable dtVacation = _logic.DbMethods.GetEmployeeVacationFromDate(idEmployee, date);
            if (dtVacation != null && dtVacation.Rows.Count > 0 && Convert.ToDouble(dtVacation.Rows[0]["numberDays"]) < 1)
            {
                vacationTime = Convert.ToDateTime(dtVacation.Rows[0]["endDate"]) - Convert.ToDateTime(dtVacation.Rows[0]["startDate"]);
            }
            return absenceTime;
        }

        /// <summary>
        /// True when no movement falls between the start of the entry window and the end of the
        /// exit window, put on the date (the day before with startPreviousDay).
        /// </summary>
        public bool verifyFault(DataTable dtDefaulTimes, DataTable dtMoviments, DateTime date)
        {
            DataRow dr = dtDefaulTimes.Rows[0];
            DateTime startEntry = EntryHourOnDate(dr, date).Add(-Convert.ToDateTime(dr["startEntryHour"]).TimeOfDay);
            DateTime stopExit = startEntry.Date.Add(Convert.ToDateTime(dr["exitHour"]).TimeOfDay).Add(Convert.ToDateTime(dr["stopExitHour"]).TimeOfDay);
            if (stopExit < startEntry)
                stopExit = stopExit.AddDays(1);

            foreach (DataRow mov in dtMoviments.Rows)
            {
                DateTime movDate = Convert.ToDateTime(mov["date"]);
                if (movDate >= startEntry && movDate <= stopExit)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The time by which the first entry is past the entry hour, when it is later than the
        /// entry tolerance; plus, for each break of the schedule, the time by which the return is
        /// past the break's entry hour, when the first entry after the break starts is later than
        /// its StopExitHour. Zero when on time.
        /// </summary>
        public TimeSpan verifyLate(DataTable dtDefaulTimes, DataTable dtMoviments, DateTime date, string idEmployee, Schedules schedule)
        {
            TimeSpan late = new TimeSpan(0, 0, 0);
            DataRow dr = dtDefaulTimes.Rows[0];
            DateTime entryHour = EntryHourOnDate(dr, date);
            DateTime firstEntry = Convert.ToDateTime(dtMoviments.Rows[0]["date"]);
            if (firstEntry > entryHour.Add(Convert.ToDateTime(dr["stopEntryHour"]).TimeOfDay))
                late = late.Add(firstEntry - entryHour);

            foreach (Breaks breaks in schedule.BreaksList)
            {
                for (int i = 2; i < dtMoviments.Rows.Count; i += 2)
                {
                    DateTime entry = Convert.ToDateTime(dtMoviments.Rows[i]["date"]);
                    if (entry > breaks.ExitHour)
                    {
                        if (entry > breaks.StopExitHour)
                            late = late.Add(entry - breaks.EntryHour);
                        break;
                    }
                }
            }
            return late;
        }

        // The schedule's entry hour on the date, or on the day before when the schedule starts on
        // the previous day.
        private static DateTime EntryHourOnDate(DataRow drSchedule, DateTime date)
        {
            DateTime entryHour = date.Date.Add(Convert.ToDateTime(drSchedule["entryHour"]).TimeOfDay);
            return Convert.ToBoolean(drSchedule["startPreviousDay"]) ? entryHour.AddDays(-1) : entryHour;
        }

        /// <summary>
        /// Inserts the day's summary when idWorkResume is "0", else updates that row. Hour values
        /// are stored as times of day on 1900-01-01; driveHour is kept from the stored summary.
        /// Returns whether the write succeeded.
        /// </summary>
        public bool SaveWorkResume(string idWorkResume, DataTable dtEmployeesResume, string idEmployees, DateTime date, string idSchedule, bool isOnAbsence, bool isOnVacations, bool hasCompanyScheduleAssociation, bool isIsento,
            TimeSpan workHoursMinusLunchHour, TimeSpan workHours, TimeSpan breakHoursExpected, TimeSpan breakHours, TimeSpan extraHours, string notes, string reason, bool isLate, bool isFault, DateTime dtLate, bool ignoredException,
            DataTable dtMoviments, bool discountLunchHour, bool isHoliday, DateTime startDayTime, DateTime endDayTime, DataTable dtDefaulTimes, bool hasNotCompanyScheduleAssociation, TimeSpan workHoursAfterToleranceAndMinusAllBreaks,
            DataTable dtEmployee, TimeSpan dayAbsenceTime, bool requestExtraHourManual, DateTime extraHourManuValue, bool isSpecialWeekend, bool isHolidayWeekend, DataTable dtBreaks, Schedules schedule)
        {
            bool driveHour = dtEmployeesResume != null && dtEmployeesResume.Rows.Count > 0 && SharedUtils.GetBoolFromString(dtEmployeesResume.Rows[0]["driveHour"].ToString(), false);
            DateTime minimunDate = SharedUtils.GetMinimunDate();

            return _logic.DbMethods.saveWorkResume(idWorkResume, idEmployees, date.Date, idSchedule, isOnAbsence, isOnVacations, hasCompanyScheduleAssociation, hasNotCompanyScheduleAssociation,
                isIsento, isLate, isFault, ignoredException, discountLunchHour, isHoliday, isSpecialWeekend, isHolidayWeekend, driveHour, requestExtraHourManual,
                minimunDate.Add(workHoursMinusLunchHour), minimunDate.Add(workHours), minimunDate.Add(breakHoursExpected), minimunDate.Add(breakHours), minimunDate.Add(extraHours),
                minimunDate.Add(workHoursAfterToleranceAndMinusAllBreaks), minimunDate.Add(dayAbsenceTime), dtLate, extraHourManuValue, startDayTime, endDayTime, notes, reason) > 0;
        }

        /// <summary>
        /// For each day of the date's month up to the date whose stored summary is a fault and that
        /// has no absence, adds an unapproved absence for that day with the pending reason, for HR
        /// to treat.
        /// </summary>
        public void AddMonthAbsence(string idEmployee, DateTime date)
        {
            DataTable dtFaults = _logic.DbMethods.GetWorkResume(new DateTime(date.Year, date.Month, 1), date.Date.AddDays(1).AddSeconds(-1), idEmployee, "", true, false, false, false, false, false);
            if (dtFaults == null)
                return;

            foreach (DataRow dr in dtFaults.Rows)
            {
                DateTime day = Convert.ToDateTime(dr["date"]).Date;
                DataTable dtAbsences = _logic.DbMethods.getEmployeeAbsencesByPeriod(idEmployee, day, day.AddDays(1).AddSeconds(-1));
                if (dtAbsences != null && dtAbsences.Rows.Count == 0)
                    _logic.DbMethods.addUnapprovedAbsence(idEmployee, day, day.AddDays(1).AddSeconds(-1), "64696ecc-4ffd-4e76-b646-67b947444cbb");
            }
        }
    }
}
