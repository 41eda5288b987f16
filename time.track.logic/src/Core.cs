/*
 * Works out one employee's hours for one day and saves the result as a work resume row. First it
 * reads any resume rows already stored for the day and stops at once if the day is closed. Next it
 * loads the employee and the schedule, and builds the day's time window, trimming it so it does
 * not overlap the previous day, the next day, or yesterday's stored resume. Movements are then
 * read inside that window, after an optional recalculation and automatic closing of an odd punch.
 * Absences, vacations and holidays decide which branch runs: exempt schedule, normal schedule, no
 * schedule, or vacation/special weekend. Each of these branches computes worked, break and extra
 * time, a reason id and fault and late flags, then hands everything to SaveWorkResume.
 */
using Data;
using log4net;
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Xml.Serialization;
using time.track.utils;
using time.track.utils.Shared;

namespace time.track.logic
{
    public partial class Core
    {

        /// <summary>
        /// Método que calcula as horas do funcionário em questão, num dia
        /// </summary>
        public bool ResumeWorkHours(string idEmployees, DateTime date, bool closeDays, bool recalcMovements, DataTable dtEmployee)
        {
            // The whole calculation runs inside this try. Any exception is logged with the
            // employee id and the method returns false, so callers cannot tell a failure from a
            // missing employee.
            try
            {
                // Reads resume rows for the calendar day only, from midnight to 23:59:59. This is
                // not the schedule window built later, so a night shift that starts the evening
                // before is still found under its own date.
                DataTable dtEmployeesResume = _logic.DbMethods.GetWorkResume(date.Date, date.Date.AddDays(1).AddSeconds(-1), idEmployees, "", false, false, false, false, false, false);

                //Remove identical works
                if (dtEmployeesResume.Rows.Count > 1)
                    for (int aux = 1; aux < dtEmployeesResume.Rows.Count; aux++)
                    {
                        // Keeps row 0 and deletes every later row from the database. The rows stay
                        // in the in-memory table, which is passed unchanged to SaveWorkResume at
                        // the end.
                        _logic.DbMethods.delWorkResume(dtEmployeesResume.Rows[aux]["idWorkResume"].ToString());
                    }
                // Defaults for a day with no stored resume. An id of "0" is what SaveWorkResume
                // receives when nothing exists yet.
                string idWorkResume = "0";
                // Stays empty for a first calculation. It gets a marker below when a stored row is
                // found, and every branch appends its own text to it.
                string notes = "";
                bool closed = false;
                // Placeholder for the manual extra-hours value when no stored row supplies one. It
                // is passed through to SaveWorkResume as is.
                DateTime extraHourManuValue = new DateTime(1800, 1, 1, 00, 00, 00);
                // Read from the stored row and passed to CalculateWorkHours and
                // AutomaticCloseDays, so it changes how movements are counted.
                bool driveHour = false;
                // A manual extra-hours request on the stored row is carried into the new save. It
                // is read only from an existing resume, never set here.
                bool requestExtraHourManual = false;
                // Set only in the lunch-deduction steps of the scheduled branches. The no-schedule
                // and vacation paths pass false literally instead.
                bool discountLunchHour = false;
                // Reads the flags of the surviving row. All flags go through SharedUtils helpers
                // with a false default, so an empty or unparsable column counts as false.
                if (dtEmployeesResume != null && dtEmployeesResume.Rows.Count > 0)
                {
                    // Row 0 is the one kept by the duplicate cleanup above.
                    var workRow = dtEmployeesResume.Rows[0];
                    idWorkResume = workRow["idWorkResume"].ToString();
                    // Marks the saved notes as a recalculation. The branch notes below are
                    // appended after this prefix.
                    notes = "RECALCULATED ||";
                    // A closed day is never recalculated. This flag is checked right after this
                    // block.
                    closed = SharedUtils.GetBoolFromString(workRow["closed"].ToString(), false);
                    driveHour = SharedUtils.GetBoolFromString(workRow["driveHour"].ToString(), false);
                    requestExtraHourManual = SharedUtils.GetBoolFromString(workRow["extraHoursManual"].ToString(), false);
                    // Overwrites the 1800 placeholder with the stored manual value.
                    extraHourManuValue = SharedUtils.GetDateTimeFromString(workRow["extraHoursManualValue"].ToString());

                }
                // A closed day returns true without any writes except the duplicate deletions
                // already done above.
                if (closed)
                {
                    // Sets shared state on Core so the caller can tell a skipped day from a
                    // recalculated one. Nothing in this method clears it back.
                    IgnoredRecalc = true;
                    // Returning true here means the day was handled and left untouched.
                    return true;
                }
                // Initial schedule id, kept when HasEmployeeSchedule finds no schedule. Many later
                // checks compare against this literal to tell scheduled days from unscheduled
                // ones.
                string idSchedule = "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af";
                // Day-status flags. Each starts false and is set by the checks below before being
                // passed to SaveWorkResume.
                bool isOnAbsence = false;
                bool isOnVacations = false;
                bool isHoliday = false;
                // Set true only when a scheduled day has no movements and no covering absence, or
                // when verifyFault reports it.
                bool isFault = false;
                bool isIsento = false;
                bool isLate = false;
                // Becomes true when the movement count is still odd after exceptions are checked.
                // The day is still calculated and the flag is saved with it.
                bool ignoredException = false;

                // Late time is carried as a DateTime whose time part holds the delay. It stays at
                // the helper's minimum when no lateness is computed.
                DateTime dtLate = SharedUtils.GetMinimunDate();
                string reason = "787b6557-0ebc-4309-9545-93c15d26323a"; //null reason
                // Every TimeSpan starts at zero, so a branch that skips a calculation saves zero
                // for that figure.
                TimeSpan workHours = new TimeSpan();
                // Despite its name, this holds the expected work time for the day. It starts from
                // the schedule minimum and is reduced by absences, partial vacations and special
                // weekends.
                TimeSpan workHoursMinusLunchHour = new TimeSpan();
                // Worked time after breaks and lunch deduction, taken before it is split into
                // normal and extra hours. The no-schedule paths may also subtract the configured
                // minutes from it.
                TimeSpan workHoursAfterToleranceAndMinusAllBreaks = new TimeSpan();
                TimeSpan breakHours = new TimeSpan();
                // Expected break time from the schedule, or the exempt break time for exempt
                // schedules. It is passed through to SaveWorkResume.
                TimeSpan breakHoursExpected = new TimeSpan();
                TimeSpan extraHours = new TimeSpan();
                // Total of absence hours and minutes, leaving out the listed reason ids. A
                // non-zero value stops an empty day from being marked as a fault.
                TimeSpan absenceTime = new TimeSpan();


                // Callers may pass an already loaded employee table to skip this lookup. A null
                // table is filled from the database.
                if (dtEmployee == null)
                {
                    dtEmployee = _logic.DbMethods.getEmployee(idEmployees);
                }
                // An empty or missing employee table skips the whole calculation to the error log,
                // and the method returns false.
                if (dtEmployee != null && dtEmployee.Rows.Count > 0)
                {
                    // Only the first employee row is used for names and lunch flags.
                    var empRow = dtEmployee.Rows[0];

                    // Every log line in this method is prefixed with the account id when the
                    // database runs in cloud mode.
                    Log.Info((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + String.Format("CALCULATE WORK HOURS - employee ({0}, {1}, {2}) on date {3}", idEmployees, empRow["number"], empRow["name"], Utils.DateTimeToStringOnlyDate(date)));


                    //Verify if exist retroactive justification or absence justification and change schedule
                    _logic.DbMethods.setExceptionsIgnored(idEmployees, date);
                    // Both calls run before the schedule, absence and vacation reads below. Those
                    // reads therefore see the ignored exceptions and any absence resumes created
                    // here.
                    AddMonthAbsence(idEmployees, date); // Create work resumes for pending reason absence before calculate work

                    //GET DEFAULT TIMES
                    DateTime hourForChangeDay = new DateTime(date.Year, date.Month, date.Day, 00, 00, 00);
                    // Threshold in minutes under which a single in/out pair does not get lunch
                    // deducted. Zero turns the check off.
                    int minNotDiscountBreak = 0;
                    // The default window is the full calendar day. It is replaced by the
                    // change-of-day hour whether or not a schedule exists.
                    DateTime startDayTime = new DateTime(date.Year, date.Month, date.Day, 00, 00, 00);
                    DateTime endDayTime = new DateTime(date.Year, date.Month, date.Day, 23, 59, 59);

                    //Verify if the work start on previous day
                    bool startPreviousDay = false;

                    // Both lunch flags default to true when the employee column is missing or
                    // empty.
                    bool removeLunchHour = SharedUtils.GetBool(empRow["removeLunchHour"], true);
                    bool removeLunchHourWithoutMoviments = SharedUtils.GetBool(empRow["removeLunchHourWithoutMoviments"], true);
                    // Expected lunch length. It stays zero without a schedule, which turns off
                    // every lunch deduction below.
                    TimeSpan defaultLunchHour = new TimeSpan(0, 0, 0);
                    // Filled only as an out value of GetAbsencesTotalTimeForDay, and saved as the
                    // day's absence time.
                    TimeSpan dayAbsenceTime = new TimeSpan(0, 0, 0);

                    // Holds the schedule minimum as a DateTime. Only its time of day is used.
                    DateTime minWorkHours = new DateTime(date.Year, date.Month, date.Day, 00, 00, 00);
                    // Today's date at midnight, so when the schedule column is empty, the exempt
                    // break time parses to zero.
                    DateTime isentoBreakTime = DateTime.Now.Date;
                    TimeSpan minWorkTime = new TimeSpan(0, 0, 0);
                    bool hasMoviments = false;
                    DataTable dtMoviments = null;
                    // Monthly exempt flag from the schedule. It suppresses the fault of an empty
                    // exempt day.
                    bool isentoHourAllDay = false;

                    // Starts as an empty table so break loops and Rows.Count checks run safely on
                    // days without a schedule.
                    DataTable dtBreaks = new DataTable();

                    DataTable dtDefaulTimes;
                    bool hasCompanyScheduleAssociation, hasNotCompanyScheduleAssociation;

                    // Also returns whether a company-level schedule association exists and whether
                    // a non-company one exists. Both flags reach SaveWorkResume.
                    if (HasEmployeeSchedule(idEmployees, date, out dtDefaulTimes, out hasCompanyScheduleAssociation, out hasNotCompanyScheduleAssociation))
                    {
                        idSchedule = dtDefaulTimes.Rows[0]["idSchedules"].ToString();
                        // Exempt schedules skip break processing of movements and use a fixed
                        // break time instead of the schedule breaks.
                        isIsento = Convert.ToBoolean(dtDefaulTimes.Rows[0]["isento"]);

                        minWorkHours = Convert.ToDateTime(dtDefaulTimes.Rows[0]["minWorkHours"]);
                        // Turns the time of day into a duration by formatting and parsing it. For
                        // example, 08:00:00 becomes 8 hours, so expected time can never reach 24
                        // hours.
                        minWorkTime = TimeSpan.Parse(minWorkHours.ToString("HH:mm:ss"));

                        // Expected time starts at the schedule minimum before absences and
                        // vacations reduce it.
                        workHoursMinusLunchHour = minWorkTime;
                        //Verify if is on SUNDAY
                        if (_logic.Parameters.ExtraHoursSundayFullTime && date.DayOfWeek == DayOfWeek.Sunday)
                        {
                            // With the Sunday full-time parameter on, Sunday has zero expected
                            // time, so all Sunday work ends up as extra hours in the comparisons
                            // below.
                            workHoursMinusLunchHour = new TimeSpan(0, 0, 0);
                        }

                        // isHoliday takes the weekSchedule column. It only suppresses the fault of
                        // an exempt day without movements and is passed to SaveWorkResume.
                        isHoliday = Convert.ToBoolean(dtDefaulTimes.Rows[0]["weekSchedule"]);
                        isentoHourAllDay = Convert.ToBoolean(dtDefaulTimes.Rows[0]["monthIsento"]);



                        //Put schedule breaks on dttable
                        dtBreaks = _logic.DbMethods.getSchedulesBreaks(idSchedule);
                        // Adds up the expected break time from the schedule breaks, and returns
                        // the lunch length used for deductions through the out value.
                        breakHoursExpected = GetExpectedBreakTimeFromSchedule(dtBreaks, out defaultLunchHour);
                        // An empty exempt break column leaves isentoBreakTime at midnight, which
                        // parses to zero below.
                        if (dtDefaulTimes.Rows[0]["isentoBreakTime"].ToString() != "")
                            isentoBreakTime = Convert.ToDateTime(dtDefaulTimes.Rows[0]["isentoBreakTime"]);

                        if (isIsento) //DEDUCT BREAK HOURS IF NECCESSARY
                        {
                            // For exempt schedules, both the expected break and the lunch length
                            // become the exempt break time's time of day. For example, 01:00 gives
                            // a 1 hour lunch.
                            breakHoursExpected = TimeSpan.Parse(isentoBreakTime.ToString("HH:mm:ss"));

                            defaultLunchHour = breakHoursExpected;
                        }

                        //Get start day time
                        hourForChangeDay = Convert.ToDateTime(dtDefaulTimes.Rows[0]["hourToChangeDay"]);
                        // Shifts the window back one day when set, for schedules whose shift
                        // begins the evening before.
                        startPreviousDay = dtDefaulTimes.Rows[0]["startPreviousDay"] != null && Convert.ToBoolean(dtDefaulTimes.Rows[0]["startPreviousDay"]);
                        DateTime notDiscountBreakIfWorkLessThan = Convert.ToDateTime(dtDefaulTimes.Rows[0]["notDiscountBreakIfWorkLessThan"]);
                        // Converts the configured HH:mm into minutes. For example, 05:30 gives
                        // 330.
                        minNotDiscountBreak = notDiscountBreakIfWorkLessThan.Hour * 60 + notDiscountBreakIfWorkLessThan.Minute;
                        startDayTime = new DateTime(date.Year, date.Month, date.Day, 00, 00, 00);
                        // Window start is the date plus the change-of-day hour. For example, the
                        // 10th with a 06:00 change starts at the 10th 06:00.
                        startDayTime = startDayTime.AddHours(hourForChangeDay.Hour).AddMinutes(hourForChangeDay.Minute);

                        if (startPreviousDay)
                        {
                            // With startPreviousDay the same example starts at the 9th 06:00
                            // instead.
                            startDayTime = startDayTime.AddDays(-1);
                        }
                        // The window always spans exactly one day minus a second. For example,
                        // 10th 06:00 ends at 11th 05:59:59.
                        endDayTime = startDayTime.AddDays(1).AddSeconds(-1);
                    }
                    else
                    {
                        // Without a schedule, the helper supplies both the change-of-day hour and
                        // the startPreviousDay flag. The window is then built exactly as in the
                        // scheduled case.
                        hourForChangeDay = VerifyHourToChangeDayWithoutSchedule(idEmployees, date, hourForChangeDay, out startPreviousDay);

                        startDayTime = new DateTime(date.Year, date.Month, date.Day, 00, 00, 00);
                        startDayTime = startDayTime.AddHours(hourForChangeDay.Hour).AddMinutes(hourForChangeDay.Minute);

                        if (startPreviousDay)
                        {
                            startDayTime = startDayTime.AddDays(-1);
                        }
                        endDayTime = startDayTime.AddDays(1).AddSeconds(-1);
                    }

                    // The schedule object is built even for the initial id. CalculateWorkHours,
                    // verifyLate and SaveWorkResume all receive it.
                    Schedules schedule = new Schedules(_logic, idSchedule);

                    // Breaks are loaded for the window as it stands now, before the trims below
                    // move its edges.
                    schedule.LoadScheduleBreaks(startDayTime, endDayTime);

                    //if on the day previous exist schedule and the idSchedule is diferent from not found schedule
                    DateTime previousDate = date.AddDays(-1);
                    DataTable dtDefaulTimesPrevious;
                    bool hasCompanyScheduleAssociationPrevious, hasNotCompanyScheduleAssociationPrevious;
                    // Recomputes yesterday's window from its own schedule, so today's window does
                    // not overlap a night shift that runs past today's start.
                    if (HasEmployeeSchedule(idEmployees, previousDate, out dtDefaulTimesPrevious, out hasCompanyScheduleAssociationPrevious, out hasNotCompanyScheduleAssociationPrevious))
                    {
                        // Only a real schedule on the previous day can push today's start forward.
                        if (dtDefaulTimesPrevious.Rows[0]["idSchedules"].ToString() != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af")
                        {

                            // Same formula as today's window: the date plus the change hour, moved
                            // back a day if startPreviousDay is set.
                            DateTime previousHourForChangeDay = Convert.ToDateTime(dtDefaulTimesPrevious.Rows[0]["hourToChangeDay"]);
                            Boolean previousStartPreviousDay = Convert.ToBoolean(dtDefaulTimesPrevious.Rows[0]["startPreviousDay"]);
                            DateTime previousStartDayTime;
                            previousStartDayTime = new DateTime(previousDate.Year, previousDate.Month, previousDate.Day, 00, 00, 00);
                            previousStartDayTime = previousStartDayTime.AddHours(previousHourForChangeDay.Hour).AddMinutes(previousHourForChangeDay.Minute);
                            if (previousStartPreviousDay)
                            {
                                previousStartDayTime = previousStartDayTime.AddDays(-1);
                            }

                            // Yesterday's window also ends one second before a full day has
                            // passed.
                            DateTime previousEndDayTime = previousStartDayTime.AddDays(1).AddSeconds(-1);

                            // On overlap today starts one second after yesterday ends. For
                            // example, yesterday 9th 22:00 to 10th 21:59:59 against today's 10th
                            // 06:00 moves today's start to 10th 22:00:00.
                            if (startDayTime < previousEndDayTime)
                            {
                                startDayTime = previousEndDayTime.AddSeconds(1);
                            }

                            // An unscheduled day gets a fresh one-day window from the moved start.
                            // A scheduled day keeps its own end.
                            if (idSchedule == "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af")
                            {
                                endDayTime = startDayTime.AddDays(1).AddSeconds(-1);
                            }

                        }
                    }

                    // An unscheduled day is also cut short where the next day's scheduled window
                    // begins.
                    if (idSchedule == "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af")
                    {

                        DateTime nextDate = date.AddDays(1);
                        DataTable dtDefaulTimesNext;
                        // The two association outputs for the next day are discarded. Only its
                        // window start matters.
                        if (HasEmployeeSchedule(idEmployees, nextDate, out dtDefaulTimesNext, out _, out _))
                        {
                            DateTime nextHourForChangeDay = Convert.ToDateTime(dtDefaulTimesNext.Rows[0]["hourToChangeDay"]);
                            Boolean nextStartPreviousDay = Convert.ToBoolean(dtDefaulTimesNext.Rows[0]["startPreviousDay"]);
                            DateTime nextStartDayTime;
                            nextStartDayTime = new DateTime(nextDate.Year, nextDate.Month, nextDate.Day, 00, 00, 00);
                            nextStartDayTime = nextStartDayTime.AddHours(nextHourForChangeDay.Hour).AddMinutes(nextHourForChangeDay.Minute);
                            if (nextStartPreviousDay)
                            {
                                nextStartDayTime = nextStartDayTime.AddDays(-1);
                            }

                            // For example, an end of 11th 05:59:59 against a next-day start of
                            // 11th 05:00 becomes 11th 04:59:59.
                            if (endDayTime > nextStartDayTime)
                            {
                                endDayTime = nextStartDayTime.AddSeconds(-1);
                            }


                        }
                    }

                    // Yesterday's stored resume is read with the previous date as both bounds. Its
                    // saved start and end of day can push today's window further.
                    DataTable dtWorkResume = _logic.DbMethods.GetWorkResume(date.AddDays(-1), date.AddDays(-1), idEmployees, "", false, false, false, false, false, false);
                    if ((dtWorkResume != null) && (dtWorkResume.Rows.Count > 0))
                    {
                        DateTime startYesterdayManual = Convert.ToDateTime(dtWorkResume.Rows[0]["startOfDay"]);
                        DateTime endYesterdayManual = Convert.ToDateTime(dtWorkResume.Rows[0]["endOfDay"]);

                        // If yesterday's saved day ended after today's start, today begins one
                        // second after it.
                        if (endYesterdayManual > startDayTime)
                        {
                            startDayTime = endYesterdayManual.AddSeconds(1);
                        }

                        // If yesterday even ended after today's end, the end moves to the same
                        // second as the new start, which leaves an empty window.
                        if (endYesterdayManual > endDayTime)
                        {
                            endDayTime = endYesterdayManual.AddSeconds(1);
                        }
                    }


                    //recalc movs before resume work
                    if (recalcMovements)
                    {
                        // Recalculation runs with the final window and before movements are read,
                        // so the read below sees the recalculated movements.
                        RecalcMovements(idEmployees, date, startDayTime, endDayTime, idSchedule, dtDefaulTimes);
                    }

                    //Get movimentsa
                    dtMoviments = _logic.DbMethods.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(idEmployees, startDayTime, endDayTime);
                    // hasMoviments reflects the first read and is not re-checked after the
                    // automatic close.
                    if (dtMoviments != null && dtMoviments.Rows.Count > 0)
                    {
                        hasMoviments = true;
                        // An odd count leaves one movement without a pair. With the parameter on
                        // and closeDays requested, AutomaticCloseDays adds the closing movement,
                        // and the table is read again.
                        if (_logic.Parameters.AutomaticOutOnDayEnd && (dtMoviments.Rows.Count % 2) != 0 && closeDays)
                        {
                            AutomaticCloseDays(idEmployees, date, dtMoviments, dtDefaulTimes, startDayTime, endDayTime, driveHour);
                            dtMoviments = _logic.DbMethods.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(idEmployees, startDayTime, endDayTime);
                        }
                    }

                    // Exceptions are checked against the movements as finally read, including any
                    // automatic close.
                    CheckExceptions(idEmployees, date, dtMoviments);

                    //verify if exist not treated movs wen treat exceptions
                    if ((dtMoviments.Rows.Count % 2) != 0)
                    {
                        // An odd count here does not stop the calculation. It only sets
                        // ignoredException for SaveWorkResume.
                        Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "ApplicationCore (resumeWorkHours) - unable to calculate work hours because exist exceptions not trated.");
                        ignoredException = true;
                    }


                    //Verify holdays
                    var (isSpecialWeekend, isHolidayWeekend) = VerifyHolidays(date, idEmployees);

                    //Verify absence
                    DataTable dtEmployeeAbsence;
                    // Absence rows come back through dtEmployeeAbsence and are limited to the
                    // final window. The exempt flag is passed along.
                    isOnAbsence = IsEmployeeOnAbsenceForDate(idEmployees, date, out dtEmployeeAbsence, startDayTime, endDayTime, isIsento);

                    if (isOnAbsence)
                    {
                        Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "CALCULATE WORK HOURS - employee:" + idEmployees + " is on absences on date:" + Utils.DateTimeToString(date));
                        // Each absence row is weighed on its own. Rows with one of the six listed
                        // reason ids count toward neither total.
                        for (int aux = 0; aux < dtEmployeeAbsence.Rows.Count; aux++)
                        {
                            if ((dtEmployeeAbsence.Rows[aux]["idReason"].ToString() != "64696ecc-4ffd-4e76-b646-67b947444cbb")
                                && (dtEmployeeAbsence.Rows[aux]["idReason"].ToString() != "64696ecc-4ffd-4e76-b646-67b947444cbc")
                                && (dtEmployeeAbsence.Rows[aux]["idReason"].ToString() != "de0032ab-357b-42e9-9188-d61592dbe2c5")
                                && (dtEmployeeAbsence.Rows[aux]["idReason"].ToString() != "ecc9338f-64ed-4ce0-84df-4be195cd4757")
                                && (dtEmployeeAbsence.Rows[aux]["idReason"].ToString() != "64696ecc-4ffd-4e76-b646-67b947444cbd")
                                && (dtEmployeeAbsence.Rows[aux]["idReason"].ToString() != "64696ecc-4ffd-4e76-b646-67b947444cbe")
                                && Convert.ToBoolean(dtEmployeeAbsence.Rows[aux]["discountFromExpectedHours"])
                                )
                            {
                                // An absence flagged discountFromExpectedHours lowers expected
                                // time by its hours and minutes. For example, 8h expected minus a
                                // 3h absence leaves 5h.
                                workHoursMinusLunchHour = workHoursMinusLunchHour.Subtract(new TimeSpan(Convert.ToInt32(dtEmployeeAbsence.Rows[aux]["hours"]), Convert.ToInt32(dtEmployeeAbsence.Rows[aux]["minutes"]), 0));
                            }
                            if ((dtEmployeeAbsence.Rows[aux]["idReason"].ToString() != "64696ecc-4ffd-4e76-b646-67b947444cbb")
                                && (dtEmployeeAbsence.Rows[aux]["idReason"].ToString() != "64696ecc-4ffd-4e76-b646-67b947444cbc")
                                 && (dtEmployeeAbsence.Rows[aux]["idReason"].ToString() != "de0032ab-357b-42e9-9188-d61592dbe2c5")
                                && (dtEmployeeAbsence.Rows[aux]["idReason"].ToString() != "ecc9338f-64ed-4ce0-84df-4be195cd4757")
                                 && (dtEmployeeAbsence.Rows[aux]["idReason"].ToString() != "64696ecc-4ffd-4e76-b646-67b947444cbe")
                                && (dtEmployeeAbsence.Rows[aux]["idReason"].ToString() != "64696ecc-4ffd-4e76-b646-67b947444cbd")
                                )
                            {
                                // Every absence outside the listed ids adds to absenceTime,
                                // whether or not it also lowered expected time above.
                                absenceTime = absenceTime.Add(new TimeSpan(Convert.ToInt32(dtEmployeeAbsence.Rows[aux]["hours"]), Convert.ToInt32(dtEmployeeAbsence.Rows[aux]["minutes"]), 0));

                            }

                        }
                        // Expected time never goes below zero. For example, two 5h absences
                        // against 8h give −2h, which becomes 0.
                        if (workHoursMinusLunchHour.TotalMinutes < 0) { workHoursMinusLunchHour = new TimeSpan(0, 0, 0); }
                    }
                    else
                    {
                        Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "CALCULATE WORK HOURS - employee:" + idEmployees + " isnt on absences on date:" + Utils.DateTimeToString(date));
                    }

                    //Verify vacations
                    int numberVacationsSynch;
                    // Only the boolean result is used here. The out count is not read afterwards.
                    isOnVacations = IsEmployeeOnVacations(idEmployees, date, out numberVacationsSynch);
                    if (isOnVacations)
                    {
                        Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "CALCULATE WORK HOURS - employee:" + idEmployees + " is on vacations on date:" + Utils.DateTimeToString(date));
                    }
                    else
                    {
                        Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "CALCULATE WORK HOURS - employee:" + idEmployees + " isnt on vacations on date:" + Utils.DateTimeToString(date));
                    }
                    // Verify if test unclaimed vacation
                    if (isOnVacations && _logic.Parameters.DiscountVacationsIfWork && hasMoviments)
                    {
                        // Vacations are looked up by calendar day, not by the schedule window.
                        DateTime dtStartDate = new DateTime(date.Year, date.Month, date.Day, 00, 00, 00);
                        DateTime dtEndDate = new DateTime(date.Year, date.Month, date.Day, 23, 59, 59);
                        DataTable dtEmpVacations = _logic.DbMethods.getEmployeeVacationsByPeriod(idEmployees, dtStartDate, dtEndDate);
                        if (dtEmpVacations != null && dtEmpVacations.Rows.Count > 0)
                        {
                            string idVacations = dtEmpVacations.Rows[0]["idVacations"].ToString();

                            double numberOfDaysAbsence = Convert.ToDouble(dtEmpVacations.Rows[0]["numberDays"]);
                            // Only vacations of at least one day are removed. Partial-day
                            // vacations stay and are handled in the vacation path below.
                            if (numberOfDaysAbsence >= 1)
                            {
                                // Deletes the vacation record. The year summary is then rewritten
                                // with used lowered by its number of days, while total, older,
                                // code and notes are kept as read.
                                _logic.DbMethods.delEmployeeVacations(idEmployees, idVacations);

                                DataTable dtEmpVacationsResume = _logic.DbMethods.GetEmployeeYearVacationsResume(idEmployees, date.Year);
                                if (dtEmpVacationsResume != null && dtEmpVacationsResume.Rows.Count > 0)
                                {
                                    _logic.DbMethods.UpdateVacationsResume(dtEmpVacationsResume.Rows[0]["idVacationsResume"].ToString(), idEmployees, date.Year, Convert.ToDouble(dtEmpVacationsResume.Rows[0]["total"]), Convert.ToDouble(dtEmpVacationsResume.Rows[0]["used"]) - numberOfDaysAbsence, Convert.ToDouble(dtEmpVacationsResume.Rows[0]["older"]), dtEmpVacationsResume.Rows[0]["code"].ToString(), dtEmpVacationsResume.Rows[0]["notes"].ToString());
                                }
                                // Clearing the flag sends the day through the normal calculation
                                // below.
                                isOnVacations = false;
                            }

                        }
                    }
                    //Caso tenha movimentos o a ausencia por ferias, calcular ausencias e horasdo  periodo


                    if (!isOnVacations)
                    {
                        // Same as "not a special weekend, or
                        // HolidayAsNormalDayIfEmployeeHasSchedule is on and a real schedule
                        // exists". Days that fail this test go to the vacation/special weekend
                        // path after this block.
                        if (!isSpecialWeekend || (isSpecialWeekend && (_logic.Parameters.HolidayAsNormalDayIfEmployeeHasSchedule && idSchedule != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af")))
                        {

                            // A real schedule with loaded defaults gets the scheduled calculation.
                            // Otherwise control falls through to the no-schedule block.
                            if ((idSchedule != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af") && (dtDefaulTimes != null && dtDefaulTimes.Rows.Count > 0))
                            {
                                //Verify if exist breaks
                                if (!isIsento)
                                {
                                    TimeSpan breaksTimeDiscountFromBreak = new TimeSpan(0, 0, 0);
                                    DataTable dtTableBreaks = new DataTable();
                                    // Non-exempt schedules run movements through break processing.
                                    // dtMoviments may be replaced by ref, and the other two
                                    // outputs are not read later.
                                    ProccessTimeAndMovsFromBreaks(idEmployees, dtBreaks, startDayTime, endDayTime, false, ref dtMoviments, ref breaksTimeDiscountFromBreak, ref dtTableBreaks);
                                }

                                //Verify if the movs has break....
                                int movsNumberWithoutBreak = 0;
                                if (dtMoviments != null && dtMoviments.Rows.Count > 0)
                                {
                                    try
                                    {
                                        // Counts movements not flagged to be ignored for break
                                        // time. A count of exactly 2 means a single in/out pair,
                                        // which the lunch rules check for.
                                        movsNumberWithoutBreak = dtMoviments.Select("ignoreToBreakTime = 'False'").Length;
                                    }
                                    catch (Exception exBreaks)
                                    {
                                        Log.Error("Error getting number os break movs, assume all", exBreaks);
                                        // If the filter fails, for example when the column is
                                        // missing, every movement is counted.
                                        movsNumberWithoutBreak = dtMoviments.Rows.Count;
                                    }
                                }
                                Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "CALCULATE WORK HOURS - employee:" + idEmployees + " success selecting schedule details from scheduleID:" + idSchedule);

                                //Is employee isento------------------------------//
                                if (isIsento)
                                {
                                    if (hasMoviments)
                                    {
                                        // Both worked time and the after-breaks figure start from
                                        // the same movement total.
                                        workHoursAfterToleranceAndMinusAllBreaks = workHours = CalculateWorkHours(dtMoviments, date, endDayTime, dtDefaulTimes, startDayTime, endDayTime, schedule, driveHour);

                                        // The schedule can turn off break measuring, which makes
                                        // every break count as not taken for the lunch rule.
                                        if (schedule.IgnoreBreakHours)
                                        {
                                            breakHours = new TimeSpan(0, 0, 0);
                                        }
                                        else
                                        {
                                            breakHours = CalculateBreakHours(dtMoviments, date, endDayTime);
                                        }
                                        // A zero lunch length, as on an exempt schedule with no
                                        // break time, skips deduction.
                                        if (defaultLunchHour.TotalMinutes > 0)
                                        {
                                            // Lunch is deducted always when removeLunchHour is
                                            // set, or else only for a single in/out pair with no
                                            // break taken.
                                            if (removeLunchHour || (removeLunchHourWithoutMoviments && (breakHours.TotalMinutes == 0) && movsNumberWithoutBreak == 2))
                                            {
                                                // DEDUTAR INTERVALO CASO NÃO EXISTA MARCAÇÕES DE ALMOÇO
                                                bool discountBreakTime = true;
                                                // For example, a threshold of 330 minutes with one
                                                // pair covering 300 minutes skips the deduction.
                                                if ((minNotDiscountBreak > 0) && (movsNumberWithoutBreak == 2) && (workHours.TotalMinutes < minNotDiscountBreak))
                                                {
                                                    discountBreakTime = false;
                                                }

                                                // Only the part of lunch not already taken as a
                                                // break is removed. For example, a 1h lunch with 20m
                                                // of breaks removes 40m, so 8h becomes 7h20.
                                                if (discountBreakTime && (breakHours < defaultLunchHour))
                                                {
                                                    discountLunchHour = true;
                                                    // A deduction bigger than the worked time sets
                                                    // worked time to zero instead of going negative.
                                                    if ((workHours - (defaultLunchHour - breakHours)) <= new TimeSpan(0, 0, 0))
                                                    {
                                                        workHours = new TimeSpan(0, 0, 0);
                                                    }
                                                    else
                                                    {
                                                        workHours -= (defaultLunchHour - breakHours);
                                                    }
                                                }
                                            }
                                        }
                                        // Stores worked time after lunch but before the surplus is
                                        // split off as extra hours.
                                        workHoursAfterToleranceAndMinusAllBreaks = workHours;
                                        // A zero minimum means no expected time, so all worked
                                        // time stays as work and the reason is left as
                                        // initialized.
                                        if (minWorkTime == new TimeSpan(0, 0, 0))
                                        {
                                            //  isento company
                                            Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "CALCULATE WORK HOURS - employee:" + idEmployees + " is isento from schedule(" + idSchedule + ") on date:" + Utils.DateTimeToString(date) + "!");
                                            notes = notes + "|| doesnt have a espected work hours";

                                        }
                                        else
                                        {
                                            //isento
                                            Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "CALCULATE WORK HOURS - employee:" + idEmployees + " is isento but need to work " + minWorkTime.ToString() + "hours - from schedule(" + idSchedule + ") on date:" + Utils.DateTimeToString(date) + "!");

                                            // Below expected: justified absences may fill the gap.
                                            // The target is expected time plus vacation time, and
                                            // absence time is capped at that target.
                                            if (workHours < workHoursMinusLunchHour)
                                            {
                                                //Verify absences
                                                TimeSpan absenceTimeVoidWorkHours = GetAbsencesTotalTimeForDay(idEmployees, date, out TimeSpan vacationTimeVoidWorkHours, out dayAbsenceTime);

                                                TimeSpan workHoursPlusAbsences = workHoursMinusLunchHour;
                                                workHoursPlusAbsences = workHoursPlusAbsences.Add(vacationTimeVoidWorkHours);
                                                if (absenceTimeVoidWorkHours > workHoursPlusAbsences)
                                                {
                                                    absenceTimeVoidWorkHours = workHoursPlusAbsences;
                                                }

                                                // For example, with 8h expected, 7h worked and a 2h
                                                // absence, the sum is 9h, so extra becomes 1h and
                                                // worked time drops to 6h.
                                                if ((workHours.Add(absenceTimeVoidWorkHours)) >= workHoursPlusAbsences)
                                                {
                                                    // ADD AUSENCIAS  + MOVIMENTOS

                                                    extraHours = workHours.Add(absenceTimeVoidWorkHours).Subtract(workHoursPlusAbsences);
                                                    //Descontar ausencias de movimentos

                                                    if (workHours > extraHours)
                                                    {
                                                        // Worked time is reduced only when it is larger than
                                                        // the extra. Otherwise it is left as is.
                                                        workHours -= extraHours;
                                                    }
                                                    notes = notes + "|| Work Extra Hours";
                                                    reason = "54a695ab-7a75-4aa3-864d-2058e8ac9d67"; //work extra reason

                                                }
                                                else
                                                {
                                                    notes = notes + "|| not Work Expected Hours";
                                                    // Below expected with too little absence to cover
                                                    // it. Extra stays zero.
                                                    reason = "cf4d81d2-7c9f-46bb-86ac-6b89ff6b267a"; //Null Reason

                                                }

                                            }
                                            else if (workHours > workHoursMinusLunchHour)
                                            {
                                                //Verify absences
                                                TimeSpan absenceTimeVoidWorkHours, vacationTimeVoidWorkHours;
                                                absenceTimeVoidWorkHours = GetAbsencesTotalTimeForDay(idEmployees, date, out vacationTimeVoidWorkHours, out dayAbsenceTime);

                                                TimeSpan auxWorkedHoursPlusAbsences = workHoursMinusLunchHour;
                                                auxWorkedHoursPlusAbsences = auxWorkedHoursPlusAbsences.Add(vacationTimeVoidWorkHours);
                                                // For example, with 8h expected, 9h worked and a 1h
                                                // absence, extra becomes 2h and worked time 7h.
                                                if ((absenceTimeVoidWorkHours.TotalMinutes > 0) && ((workHours.Add(absenceTimeVoidWorkHours)) >= auxWorkedHoursPlusAbsences))
                                                {
                                                    // ADD AUSENCIAS  + MOVIMENTOS

                                                    extraHours = workHours.Add(absenceTimeVoidWorkHours).Subtract(auxWorkedHoursPlusAbsences);
                                                    if (workHours > extraHours)
                                                    {
                                                        workHours -= extraHours;
                                                    }

                                                    notes = notes + "|| Work Extra Hours";
                                                    reason = "54a695ab-7a75-4aa3-864d-2058e8ac9d67"; //work extra reason
                                                }
                                                else
                                                {
                                                    notes = notes + "|| Work Extra Hours";
                                                    // With no absences, the surplus over expected is
                                                    // extra. For example, 9h30 worked against 8h gives
                                                    // 1h30 extra and 8h of work.
                                                    extraHours = workHours - workHoursMinusLunchHour;
                                                    workHours -= extraHours;
                                                    reason = "54a695ab-7a75-4aa3-864d-2058e8ac9d67"; //work extra reason
                                                }
                                            }
                                            else
                                            {
                                                // Worked time matches expected exactly, so there is
                                                // no extra time.
                                                reason = "01f7bd9e-0211-4f53-bfb3-66cd91691d40"; //espected work hours reason
                                            }
                                        }
                                    }
                                    else if (!(isHoliday | isentoHourAllDay) && absenceTime.TotalMinutes == 0)
                                    {
                                        isFault = true;
                                    }

                                    // SaveWorkResume gets the result of the exempt branch.
                                    return SaveWorkResume(idWorkResume, dtEmployeesResume, idEmployees, date, idSchedule, isOnAbsence, isOnVacations, hasCompanyScheduleAssociation, isIsento, workHoursMinusLunchHour, workHours, breakHoursExpected, breakHours, extraHours, notes, reason, isLate, isFault, dtLate, ignoredException, dtMoviments, discountLunchHour, isHoliday, startDayTime, endDayTime, dtDefaulTimes, hasNotCompanyScheduleAssociation, workHoursAfterToleranceAndMinusAllBreaks, dtEmployee, dayAbsenceTime, requestExtraHourManual, extraHourManuValue, isSpecialWeekend, isHolidayWeekend, dtBreaks, schedule);
                                }
                                else
                                {
                                    // Earliest allowed entry is the entry hour minus the
                                    // startEntryHour tolerance. For example, 22:00 minus 01:00
                                    // gives 21:00.
                                    DateTime entryHour = Convert.ToDateTime(dtDefaulTimes.Rows[0]["entryHour"]);
                                    DateTime startEntryHour = Convert.ToDateTime(dtDefaulTimes.Rows[0]["startEntryHour"]);
                                    DateTime startEntry = entryHour;
                                    startEntry = startEntry.AddHours(-startEntryHour.Hour);
                                    startEntry = startEntry.AddMinutes(-startEntryHour.Minute);
                                    startEntry = startEntry.AddSeconds(-startEntryHour.Second);

                                    DateTime startOutHour = Convert.ToDateTime(dtDefaulTimes.Rows[0]["startExitHour"]);
                                    DateTime exitHour = Convert.ToDateTime(dtDefaulTimes.Rows[0]["exitHour"]);
                                    DateTime stopExitHour = Convert.ToDateTime(dtDefaulTimes.Rows[0]["stopExitHour"]);
                                    // Latest allowed exit is the exit hour plus the stopExitHour
                                    // tolerance. For example, 23:30 plus 01:00 rolls to 00:30 on
                                    // the following day.
                                    DateTime stopExit = exitHour;
                                    stopExit = stopExit.AddHours(stopExitHour.Hour);
                                    stopExit = stopExit.AddMinutes(stopExitHour.Minute);
                                    stopExit = stopExit.AddSeconds(stopExitHour.Second);

                                    // The first branch handles windows where the exit falls before
                                    // the entry or rolls into a later day, as in the example
                                    // above. Both branches then run the same steps.
                                    if ((stopExit < startEntry) || (stopExit.Day > startEntry.Day))
                                    {
                                        if (hasMoviments)
                                        {
                                            // Worked time is measured inside the final window with
                                            // the schedule object and the driveHour flag.
                                            workHoursAfterToleranceAndMinusAllBreaks = workHours = CalculateWorkHours(dtMoviments, date, endDayTime, dtDefaulTimes, startDayTime, endDayTime, schedule, driveHour);

                                            if (schedule.IgnoreBreakHours)
                                            {
                                                breakHours = new TimeSpan(0, 0, 0);
                                            }
                                            else
                                            {
                                                breakHours = CalculateBreakHours(dtMoviments, date, endDayTime);
                                            }

                                            bool discountBreakTime = false;
                                            bool checkBreakIntetval = false;
                                            // The first and last rows of the movement table are
                                            // taken as the day's entry and exit.
                                            var auxEntryHour = Convert.ToDateTime(dtMoviments.Rows[0]["date"]);
                                            var auxOutHour = Convert.ToDateTime(dtMoviments.Rows[(dtMoviments.Rows.Count - 1)]["date"]);
                                            if (dtBreaks != null && dtBreaks.Rows.Count > 0)
                                            {
                                                for (int i = 0; i < dtBreaks.Rows.Count; i++)
                                                {

                                                    // The break's entryHour (its start) goes into
                                                    // timeOutBreak, and its exitHour (its end) into
                                                    // timeEntryBreak.
                                                    DateTime timeOutBreak = Convert.ToDateTime(dtBreaks.Rows[i]["entryHour"]);
                                                    DateTime timeEntryBreak = Convert.ToDateTime(dtBreaks.Rows[i]["exitHour"]);

                                                    // The break start is placed on the date of the last
                                                    // movement, then moved by a day if it falls outside
                                                    // the window.
                                                    timeOutBreak = new DateTime(auxOutHour.Year, auxOutHour.Month, auxOutHour.Day, timeOutBreak.Hour, timeOutBreak.Minute, timeOutBreak.Second);
                                                    if (timeOutBreak < startDayTime)
                                                    {
                                                        timeOutBreak = timeOutBreak.AddDays(1);
                                                    }
                                                    if (timeOutBreak > endDayTime)
                                                    {
                                                        // Time out break on during one day
                                                        timeOutBreak = timeOutBreak.AddDays(-1);
                                                    }

                                                    // verify if exist out moviment after the finsh break interval
                                                    if (auxOutHour > timeOutBreak)
                                                    {
                                                        discountBreakTime = true;
                                                    }


                                                    // The break end is placed on the date of the first
                                                    // movement and shifted into the window the same way.
                                                    timeEntryBreak = new DateTime(auxEntryHour.Year, auxEntryHour.Month, auxEntryHour.Day, timeEntryBreak.Hour, timeEntryBreak.Minute, timeEntryBreak.Second);

                                                    if (timeEntryBreak < startDayTime)
                                                    {
                                                        // Time out break on during one day
                                                        timeEntryBreak = timeEntryBreak.AddDays(1);
                                                    }

                                                    if (timeEntryBreak > endDayTime)
                                                    {
                                                        // Time out break on during one day
                                                        timeEntryBreak = timeEntryBreak.AddDays(-1);
                                                    }

                                                    // verify if exist out moviment after the finsh break interval
                                                    if (auxEntryHour < timeEntryBreak)
                                                    {
                                                        checkBreakIntetval = true;
                                                    }
                                                }
                                            }

                                            // Because && binds tighter than ||, removeLunchHour
                                            // alone enters this block. The two break-overlap flags
                                            // only limit the single-pair, no-break path.
                                            if (removeLunchHour || (removeLunchHourWithoutMoviments && breakHours.TotalMinutes == 0 && movsNumberWithoutBreak == 2) && discountBreakTime && checkBreakIntetval)
                                            {
                                                // DESCONTO DE ALMOÇO APENAS SE ATINGIR TEMPO MINIMO
                                                bool discountBreakTime2 = true;
                                                // Same minimum-time rule as the exempt branch: a
                                                // single short pair keeps its lunch.
                                                if ((minNotDiscountBreak > 0) && (movsNumberWithoutBreak == 2) && (workHours.TotalMinutes < minNotDiscountBreak))
                                                {
                                                    discountBreakTime2 = false;
                                                }

                                                // With exactly one break and removeLunchHour set,
                                                // the movements must also cover the whole break
                                                // window.
                                                if (discountBreakTime2 && removeLunchHour && (dtBreaks.Rows.Count == 1))
                                                {
                                                    // DESCONTAR ALMOÇO SEMPRE QUE SÓ TEM 1 INTERVALO
                                                    // HOURDURATION -> EXITHOUR-> STOPEXITHOUR

                                                    var durationTime = Convert.ToDateTime(dtBreaks.Rows[0]["duration"]);
                                                    var breakExitHour = Convert.ToDateTime(dtBreaks.Rows[0]["exitHour"]);
                                                    var stopLunchHour = Convert.ToDateTime(dtBreaks.Rows[0]["stopExitHour"]);

                                                    // Latest break end is exitHour plus stopExitHour
                                                    // plus duration. For example, 13:00 plus 00:15 plus
                                                    // 01:00 gives 14:15. Seconds of the duration are
                                                    // ignored.
                                                    var auxExitDateTime = breakExitHour.AddHours(stopLunchHour.Hour).AddHours(durationTime.Hour).AddMinutes(stopLunchHour.Minute).AddMinutes(durationTime.Minute);

                                                    auxExitDateTime = new DateTime(auxOutHour.Year, auxOutHour.Month, auxOutHour.Day, auxExitDateTime.Hour, auxExitDateTime.Minute, auxExitDateTime.Second);
                                                    if (auxExitDateTime < startDayTime)
                                                    {
                                                        // Time out break on during one day
                                                        auxExitDateTime = auxExitDateTime.AddDays(1);
                                                    }

                                                    if (auxExitDateTime > endDayTime)
                                                    {
                                                        // Time out break on during one day
                                                        auxExitDateTime = auxExitDateTime.AddDays(-1);
                                                    }

                                                    // verify if exist OUT moviment after the finish break interval
                                                    if (auxOutHour < auxExitDateTime)
                                                    {
                                                        discountBreakTime2 = false;
                                                    }


                                                    // VERIFY IF ALMOÇO STARTETN HOUR

                                                    var breakEntryHour = Convert.ToDateTime(dtBreaks.Rows[0]["entryHour"]);
                                                    var breakStartEntryHour = Convert.ToDateTime(dtBreaks.Rows[0]["startEntryHour"]);

                                                    // Earliest break start is entryHour minus
                                                    // startEntryHour. For example, 12:00 minus 00:30
                                                    // gives 11:30.
                                                    auxExitDateTime = breakEntryHour.AddHours(-breakStartEntryHour.Hour).AddMinutes(-breakStartEntryHour.Minute);

                                                    auxExitDateTime = new DateTime(auxEntryHour.Year, auxEntryHour.Month, auxEntryHour.Day, auxExitDateTime.Hour, auxExitDateTime.Minute, auxExitDateTime.Second);
                                                    if (auxExitDateTime < startDayTime)
                                                    {
                                                        // Time out break on during one day
                                                        auxExitDateTime = auxExitDateTime.AddDays(1);
                                                    }

                                                    if (auxExitDateTime > endDayTime)
                                                    {
                                                        // Time out break on during one day
                                                        auxExitDateTime = auxExitDateTime.AddDays(-1);
                                                    }

                                                    // verify if exist OUT moviment after the finish break interval
                                                    if (auxEntryHour > auxExitDateTime)
                                                    {
                                                        discountBreakTime2 = false;
                                                    }


                                                }

                                                // The deduction removes only the untaken part of
                                                // lunch and clamps at zero, as in the exempt branch.
                                                if (discountBreakTime2 && (breakHours < defaultLunchHour))
                                                {
                                                    discountLunchHour = true;
                                                    if ((workHours - (defaultLunchHour - breakHours)) <= new TimeSpan(0, 0, 0))
                                                    {
                                                        workHours = new TimeSpan(0, 0, 0);
                                                    }
                                                    else
                                                    {
                                                        workHours -= (defaultLunchHour - breakHours);
                                                    }
                                                }
                                            }

                                            // Stores worked time after lunch and before the extra
                                            // split.
                                            workHoursAfterToleranceAndMinusAllBreaks = workHours;

                                            // No minimum time leaves all worked time as work under
                                            // the expected-hours reason id.
                                            if (minWorkTime == new TimeSpan(0, 0, 0))
                                            {
                                                Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "CALCULATE WORK HOURS - employee:" + idEmployees + " doesnt have min work hours from schedule(" + idSchedule + ") on date:" + Utils.DateTimeToString(date) + "!");
                                                notes = notes + " || doesnt have min work hours";
                                                reason = "01f7bd9e-0211-4f53-bfb3-66cd91691d40";
                                            }
                                            else
                                            {
                                                Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "CALCULATE WORK HOURS - employee:" + idEmployees + " have min work hours (" + minWorkTime.ToString() + ") from schedule(" + idSchedule + ") on date:" + Utils.DateTimeToString(date) + "!");
                                                // Expected-hours reason id is the default. The
                                                // comparisons below override it.
                                                reason = "01f7bd9e-0211-4f53-bfb3-66cd91691d40";
                                                // The same absence-filling rules as the exempt
                                                // branch, with the target set to expected time plus
                                                // vacation time.
                                                if (workHours < workHoursMinusLunchHour)
                                                {
                                                    //Get absences
                                                    TimeSpan absenceTimeVoidWorkHours = GetAbsencesTotalTimeForDay(idEmployees, date, out TimeSpan vacationTimeVoidWorkHours, out dayAbsenceTime);

                                                    TimeSpan workHoursJustifications = workHoursMinusLunchHour;
                                                    workHoursJustifications = workHoursJustifications.Add(vacationTimeVoidWorkHours);
                                                    if (absenceTimeVoidWorkHours > workHoursJustifications)
                                                    {
                                                        absenceTimeVoidWorkHours = workHoursJustifications;
                                                    }

                                                    if ((workHours.Add(absenceTimeVoidWorkHours)) >= workHoursJustifications)
                                                    {
                                                        // ADD AUSENCIAS  + MOVIMENTOS
                                                        extraHours = workHours.Add(absenceTimeVoidWorkHours).Subtract(workHoursJustifications);
                                                        if (workHours > extraHours)
                                                        {
                                                            workHours -= extraHours;
                                                        }
                                                        notes = notes + "|| Work Extra Hours";
                                                        reason = "54a695ab-7a75-4aa3-864d-2058e8ac9d67"; //work extra reason
                                                    }
                                                    else
                                                    {
                                                        notes = notes + "|| not Work Expected Hours";
                                                        reason = "cf4d81d2-7c9f-46bb-86ac-6b89ff6b267a";//NULLREASON

                                                    }

                                                }
                                                else if (workHours > workHoursMinusLunchHour)
                                                {
                                                    // Above expected: absences count only when some
                                                    // exist. Otherwise the plain surplus becomes extra.
                                                    TimeSpan absenceTimeVoidWorkHours, vacationTimeVoidWorkHours;
                                                    absenceTimeVoidWorkHours = GetAbsencesTotalTimeForDay(idEmployees, date, out vacationTimeVoidWorkHours, out dayAbsenceTime);

                                                    TimeSpan auxWorkedHoursPlusAbsences = workHoursMinusLunchHour;
                                                    auxWorkedHoursPlusAbsences = auxWorkedHoursPlusAbsences.Add(vacationTimeVoidWorkHours);
                                                    if ((absenceTimeVoidWorkHours.TotalMinutes > 0) && ((workHours.Add(absenceTimeVoidWorkHours)) >= auxWorkedHoursPlusAbsences))
                                                    {
                                                        // ADD AUSENCIAS  + MOVIMENTOS
                                                        extraHours = workHours.Add(absenceTimeVoidWorkHours).Subtract(auxWorkedHoursPlusAbsences);
                                                        if (workHours > extraHours)
                                                        {
                                                            workHours -= extraHours;
                                                        }
                                                        notes = notes + "|| Work Extra Hours";
                                                        reason = "54a695ab-7a75-4aa3-864d-2058e8ac9d67"; //work extra reason
                                                    }
                                                    else
                                                    {
                                                        notes = notes + "|| Work Extra Hours";
                                                        extraHours = workHours - workHoursMinusLunchHour;
                                                        workHours -= extraHours;
                                                        reason = "54a695ab-7a75-4aa3-864d-2058e8ac9d67"; //work extra reason
                                                    }
                                                }
                                                else
                                                {
                                                    // Exact match keeps the expected-hours reason.
                                                    reason = "01f7bd9e-0211-4f53-bfb3-66cd91691d40"; //espected work hours reason

                                                }
                                            }

                                            // Fault and lateness are judged from the schedule
                                            // defaults and movements. They run only when the day
                                            // has movements.
                                            isFault = verifyFault(dtDefaulTimes, dtMoviments, date);
                                            var lateTimeSpan = verifyLate(dtDefaulTimes, dtMoviments, date, idEmployees, schedule);

                                            // Only the hours, minutes and seconds of the delay are
                                            // kept in the DateTime. isLate is set when any of them
                                            // is non-zero.
                                            dtLate = new DateTime(1900, 1, 1, lateTimeSpan.Hours, lateTimeSpan.Minutes, lateTimeSpan.Seconds);

                                            if (new TimeSpan(0, 0, 0) != new TimeSpan(dtLate.Hour, dtLate.Minute, dtLate.Second))
                                            {
                                                isLate = true;
                                            }
                                        }
                                        else if (absenceTime.TotalMinutes == 0)
                                        {
                                            isFault = true;
                                        }

                                        if ((idSchedule == "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af") && hasCompanyScheduleAssociation)
                                        {
                                            isFault = false;
                                            isOnAbsence = false;
                                        }

                                        // SaveWorkResume gets the result of the first scheduled
                                        // branch.
                                        return SaveWorkResume(idWorkResume, dtEmployeesResume, idEmployees, date, idSchedule, isOnAbsence, isOnVacations, hasCompanyScheduleAssociation, isIsento, workHoursMinusLunchHour, workHours, breakHoursExpected, breakHours, extraHours, notes, reason, isLate, isFault, dtLate, ignoredException, dtMoviments, discountLunchHour, isHoliday, startDayTime, endDayTime, dtDefaulTimes, hasNotCompanyScheduleAssociation, workHoursAfterToleranceAndMinusAllBreaks, dtEmployee, dayAbsenceTime, requestExtraHourManual, extraHourManuValue, isSpecialWeekend, isHolidayWeekend, dtBreaks, schedule);

                                    }
                                    else
                                    {
                                        if (hasMoviments)
                                        {
                                            // Same-day schedules: the same measuring, lunch and
                                            // extra steps as the branch above.
                                            workHoursAfterToleranceAndMinusAllBreaks = workHours = CalculateWorkHours(dtMoviments, date, endDayTime, dtDefaulTimes, startDayTime, endDayTime, schedule, driveHour);

                                            if (schedule.IgnoreBreakHours)
                                            {
                                                breakHours = new TimeSpan(0, 0, 0);
                                            }
                                            else
                                            {
                                                breakHours = CalculateBreakHours(dtMoviments, date, endDayTime);
                                            }

                                            bool discountBreakTime = false;
                                            bool checkBreakIntetval = false;
                                            // Entry and exit are again the first and last movement
                                            // rows.
                                            var auxEntryHour = Convert.ToDateTime(dtMoviments.Rows[0]["date"]);
                                            var auxOutHour = Convert.ToDateTime(dtMoviments.Rows[(dtMoviments.Rows.Count - 1)]["date"]);
                                            if (dtBreaks != null && dtBreaks.Rows.Count > 0)
                                            {
                                                for (int i = 0; i < dtBreaks.Rows.Count; i++)
                                                {

                                                    // Break start and end are read as above, then placed
                                                    // on the dates of the last and first movements.
                                                    DateTime timeOutBreak = Convert.ToDateTime(dtBreaks.Rows[i]["entryHour"]);
                                                    DateTime timeEntryBreak = Convert.ToDateTime(dtBreaks.Rows[i]["exitHour"]);

                                                    timeOutBreak = new DateTime(auxOutHour.Year, auxOutHour.Month, auxOutHour.Day, timeOutBreak.Hour, timeOutBreak.Minute, timeOutBreak.Second);
                                                    if (timeOutBreak < startDayTime)
                                                    {
                                                        timeOutBreak = timeOutBreak.AddDays(1);
                                                    }
                                                    if (timeOutBreak > endDayTime)
                                                    {
                                                        // Time out break on during one day
                                                        timeOutBreak = timeOutBreak.AddDays(-1);
                                                    }

                                                    // verify if exist out moviment after the finsh break interval
                                                    if (auxOutHour > timeOutBreak)
                                                    {
                                                        discountBreakTime = true;
                                                    }


                                                    timeEntryBreak = new DateTime(auxEntryHour.Year, auxEntryHour.Month, auxEntryHour.Day, timeEntryBreak.Hour, timeEntryBreak.Minute, timeEntryBreak.Second);

                                                    if (timeEntryBreak < startDayTime)
                                                    {
                                                        // Time out break on during one day
                                                        timeEntryBreak = timeEntryBreak.AddDays(1);
                                                    }

                                                    if (timeEntryBreak > endDayTime)
                                                    {
                                                        // Time out break on during one day
                                                        timeEntryBreak = timeEntryBreak.AddDays(-1);
                                                    }

                                                    // verify if exist out moviment after the finsh break interval
                                                    if (auxEntryHour < timeEntryBreak)
                                                    {
                                                        checkBreakIntetval = true;
                                                    }
                                                }
                                            }

                                            // As above, removeLunchHour alone enters the block,
                                            // and the overlap flags limit only the alternative
                                            // path.
                                            if (removeLunchHour || (removeLunchHourWithoutMoviments && breakHours.TotalMinutes == 0 && movsNumberWithoutBreak == 2) && discountBreakTime && checkBreakIntetval)
                                            {
                                                // DESCONTO DE ALMOÇO APENAS SE ATINGIR TEMPO MINIMO
                                                bool discountBreakTime2 = true;
                                                if ((minNotDiscountBreak > 0) && (movsNumberWithoutBreak == 2) && (workHours.TotalMinutes < minNotDiscountBreak))
                                                {
                                                    discountBreakTime2 = false;
                                                }

                                                if (discountBreakTime2 && removeLunchHour && (dtBreaks.Rows.Count == 1))
                                                {
                                                    // DESCONTAR ALMOÇO SEMPRE QUE SÓ TEM 1 INTERVALO
                                                    // HOURDURATION -> EXITHOUR-> STOPEXITHOUR

                                                    var durationTime = Convert.ToDateTime(dtBreaks.Rows[0]["duration"]);
                                                    var breakExitHour = Convert.ToDateTime(dtBreaks.Rows[0]["exitHour"]);
                                                    var stopLunchHour = Convert.ToDateTime(dtBreaks.Rows[0]["stopExitHour"]);

                                                    // Latest break end is the exit hour plus the stop
                                                    // tolerance plus the duration, placed on the last
                                                    // movement's date.
                                                    var auxExitDateTime = breakExitHour.AddHours(stopLunchHour.Hour).AddHours(durationTime.Hour).AddMinutes(stopLunchHour.Minute).AddMinutes(durationTime.Minute);

                                                    auxExitDateTime = new DateTime(auxOutHour.Year, auxOutHour.Month, auxOutHour.Day, auxExitDateTime.Hour, auxExitDateTime.Minute, auxExitDateTime.Second);
                                                    if (auxExitDateTime < startDayTime)
                                                    {
                                                        // Time out break on during one day
                                                        auxExitDateTime = auxExitDateTime.AddDays(1);
                                                    }

                                                    if (auxExitDateTime > endDayTime)
                                                    {
                                                        // Time out break on during one day
                                                        auxExitDateTime = auxExitDateTime.AddDays(-1);
                                                    }

                                                    // verify if exist OUT moviment after the finish break interval
                                                    if (auxOutHour < auxExitDateTime)
                                                    {
                                                        discountBreakTime2 = false;
                                                    }


                                                    // VERIFY IF ALMOÇO STARTETN HOUR

                                                    var breakEntryHour = Convert.ToDateTime(dtBreaks.Rows[0]["entryHour"]);
                                                    var breakStartEntryHour = Convert.ToDateTime(dtBreaks.Rows[0]["startEntryHour"]);

                                                    // Earliest break start is the entry hour minus the
                                                    // start tolerance, placed on the first movement's
                                                    // date.
                                                    auxExitDateTime = breakEntryHour.AddHours(-breakStartEntryHour.Hour).AddMinutes(-breakStartEntryHour.Minute);

                                                    auxExitDateTime = new DateTime(auxEntryHour.Year, auxEntryHour.Month, auxEntryHour.Day, auxExitDateTime.Hour, auxExitDateTime.Minute, auxExitDateTime.Second);
                                                    if (auxExitDateTime < startDayTime)
                                                    {
                                                        // Time out break on during one day
                                                        auxExitDateTime = auxExitDateTime.AddDays(1);
                                                    }

                                                    if (auxExitDateTime > endDayTime)
                                                    {
                                                        // Time out break on during one day
                                                        auxExitDateTime = auxExitDateTime.AddDays(-1);
                                                    }

                                                    // verify if exist OUT moviment after the finish break interval
                                                    if (auxEntryHour > auxExitDateTime)
                                                    {
                                                        discountBreakTime2 = false;
                                                    }
                                                }

                                                // Deducts only the untaken lunch, and never below
                                                // zero.
                                                if (discountBreakTime2 && (breakHours < defaultLunchHour))
                                                {
                                                    discountLunchHour = true;
                                                    if ((workHours - (defaultLunchHour - breakHours)) <= new TimeSpan(0, 0, 0))
                                                    {
                                                        workHours = new TimeSpan(0, 0, 0);
                                                    }
                                                    else
                                                    {
                                                        workHours -= (defaultLunchHour - breakHours);
                                                    }
                                                }
                                            }
                                            workHoursAfterToleranceAndMinusAllBreaks = workHours;

                                            // A zero minimum keeps all worked time under the
                                            // expected-hours reason.
                                            if (minWorkTime == new TimeSpan(0, 0, 0))
                                            {
                                                Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "CALCULATE WORK HOURS - employee:" + idEmployees + " doesnt have min work hours from schedule(" + idSchedule + ") on date:" + Utils.DateTimeToString(date) + "!");
                                                notes = notes + " || doesnt have min work hours";
                                                reason = "01f7bd9e-0211-4f53-bfb3-66cd91691d40"; //espected work hours reason
                                            }
                                            else
                                            {
                                                Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "CALCULATE WORK HOURS - employee:" + idEmployees + " have min work hours (" + minWorkTime.ToString() + ") from schedule(" + idSchedule + ") on date:" + Utils.DateTimeToString(date) + "!");
                                                reason = "01f7bd9e-0211-4f53-bfb3-66cd91691d40"; //espected work hours reason
                                                // Below expected, absences capped at expected plus
                                                // vacation fill the gap. Any surplus from them
                                                // becomes extra.
                                                if (workHours < workHoursMinusLunchHour)
                                                {
                                                    //Get absences
                                                    TimeSpan absenceTimeVoidWorkHours = GetAbsencesTotalTimeForDay(idEmployees, date, out TimeSpan vacationTimeVoidWorkHours, out dayAbsenceTime);

                                                    TimeSpan workHoursJustifications = workHoursMinusLunchHour;
                                                    workHoursJustifications = workHoursJustifications.Add(vacationTimeVoidWorkHours);
                                                    if (absenceTimeVoidWorkHours > workHoursJustifications)
                                                    {
                                                        absenceTimeVoidWorkHours = workHoursJustifications;
                                                    }

                                                    if ((workHours.Add(absenceTimeVoidWorkHours)) >= workHoursJustifications)
                                                    {
                                                        // ADD AUSENCIAS  + MOVIMENTOS
                                                        extraHours = workHours.Add(absenceTimeVoidWorkHours).Subtract(workHoursJustifications);
                                                        if (workHours > extraHours)
                                                        {
                                                            workHours -= extraHours;
                                                        }
                                                        notes = notes + "|| Work Extra Hours";
                                                        reason = "54a695ab-7a75-4aa3-864d-2058e8ac9d67"; //work extra reason
                                                    }
                                                    else
                                                    {
                                                        notes = notes + "|| not Work Expected Hours";
                                                        reason = "cf4d81d2-7c9f-46bb-86ac-6b89ff6b267a";//NULLREASON

                                                    }

                                                }
                                                else if (workHours > workHoursMinusLunchHour)
                                                {
                                                    TimeSpan absenceTimeVoidWorkHours, vacationTimeVoidWorkHours;
                                                    absenceTimeVoidWorkHours = GetAbsencesTotalTimeForDay(idEmployees, date, out vacationTimeVoidWorkHours, out dayAbsenceTime);

                                                    TimeSpan auxWorkedHoursPlusAbsences = workHoursMinusLunchHour;
                                                    auxWorkedHoursPlusAbsences = auxWorkedHoursPlusAbsences.Add(vacationTimeVoidWorkHours);
                                                    if ((absenceTimeVoidWorkHours.TotalMinutes > 0) && ((workHours.Add(absenceTimeVoidWorkHours)) >= auxWorkedHoursPlusAbsences))
                                                    {
                                                        // ADD AUSENCIAS  + MOVIMENTOS
                                                        extraHours = workHours.Add(absenceTimeVoidWorkHours).Subtract(auxWorkedHoursPlusAbsences);
                                                        if (workHours > extraHours)
                                                        {
                                                            workHours -= extraHours;
                                                        }
                                                        notes = notes + "|| Work Extra Hours";
                                                        reason = "54a695ab-7a75-4aa3-864d-2058e8ac9d67"; //work extra reason
                                                    }
                                                    else
                                                    {
                                                        notes = notes + "|| Work Extra Hours";
                                                        extraHours = workHours - workHoursMinusLunchHour;
                                                        workHours -= extraHours;
                                                        reason = "54a695ab-7a75-4aa3-864d-2058e8ac9d67"; //work extra reason
                                                    }
                                                }
                                                else
                                                {
                                                    reason = "01f7bd9e-0211-4f53-bfb3-66cd91691d40"; //espected work hours reason

                                                }
                                            }

                                            // Fault and late checks run only for days with
                                            // movements.
                                            isFault = verifyFault(dtDefaulTimes, dtMoviments, date);
                                            var lateTimeSpan = verifyLate(dtDefaulTimes, dtMoviments, date, idEmployees, schedule);
                                            // The delay's time part is carried in a DateTime.
                                            // isLate is set from the TimeSpan being non-zero.
                                            dtLate = new DateTime(1999, 1, 1, lateTimeSpan.Hours, lateTimeSpan.Minutes, lateTimeSpan.Seconds);
                                            if (new TimeSpan(0, 0, 0) != lateTimeSpan)
                                            {
                                                isLate = true;
                                            }
                                        }
                                        else if (absenceTime.TotalMinutes == 0)
                                        {
                                            isFault = true;
                                        }
                                        if ((idSchedule == "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af") && hasCompanyScheduleAssociation)
                                        {
                                            isFault = false;
                                            isOnAbsence = false;
                                        }
                                        // SaveWorkResume gets the result of the same-day branch.
                                        return SaveWorkResume(idWorkResume, dtEmployeesResume, idEmployees, date, idSchedule, isOnAbsence, isOnVacations, hasCompanyScheduleAssociation, isIsento, workHoursMinusLunchHour, workHours, breakHoursExpected, breakHours, extraHours, notes, reason, isLate, isFault, dtLate, ignoredException, dtMoviments, discountLunchHour, isHoliday, startDayTime, endDayTime, dtDefaulTimes, hasNotCompanyScheduleAssociation, workHoursAfterToleranceAndMinusAllBreaks, dtEmployee, dayAbsenceTime, requestExtraHourManual, extraHourManuValue, isSpecialWeekend, isHolidayWeekend, dtBreaks, schedule);
                                    }

                                }
                            }

                            //Employee dont have a schedule
                            Log.Info((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "CALCULATE WORK HOURS - Employee dont have any schedule selected");
                            // Reached for days with the initial schedule id or without loaded
                            // defaults. All worked time is extra, and workHours stays zero.
                            if (hasMoviments)
                            {
                                // The movement total goes straight into extraHours and the
                                // after-breaks figure.
                                workHoursAfterToleranceAndMinusAllBreaks = extraHours = CalculateWorkHours(dtMoviments, date, endDayTime, dtDefaulTimes, startDayTime, endDayTime, schedule, driveHour);

                                if (schedule.IgnoreBreakHours)
                                {
                                    breakHours = new TimeSpan(0, 0, 0);
                                }
                                else
                                {
                                    breakHours = CalculateBreakHours(dtMoviments, date, endDayTime);
                                }

                                // The extra reason id is set only for positive time. Otherwise the
                                // initial reason id stays.
                                if (extraHours.TotalMinutes > 0)
                                {
                                    reason = "54a695ab-7a75-4aa3-864d-2058e8ac9d67"; //work extra reason
                                }

                                notes = notes + "|| employee work and dont have expected schedule";

                                // Days with the initial id but a company schedule association are
                                // never saved as fault or absence.
                                if ((idSchedule == "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af") && hasCompanyScheduleAssociation)
                                {
                                    isFault = false;
                                    isOnAbsence = false;
                                }

                                // Optional fixed discount on unscheduled days. For example, with
                                // 30 minutes to remove and a 360 minute minimum, 420 minutes
                                // worked becomes 6h30 of extra.
                                if (_logic.Parameters.TimeToRemoveOnDayWithoutSchedule > 0 && workHoursAfterToleranceAndMinusAllBreaks.TotalMinutes > _logic.Parameters.MinWorkTimeOnDayWithoutScheduleToRemoveTime)
                                {
                                    workHoursAfterToleranceAndMinusAllBreaks = workHoursAfterToleranceAndMinusAllBreaks.Add(-TimeSpan.FromMinutes(_logic.Parameters.TimeToRemoveOnDayWithoutSchedule));
                                    extraHours = workHoursAfterToleranceAndMinusAllBreaks;
                                }

                                // No lunch deduction happens on this path, so false is passed for
                                // discountLunchHour.
                                return SaveWorkResume(idWorkResume, dtEmployeesResume, idEmployees, date, idSchedule, isOnAbsence, isOnVacations, hasCompanyScheduleAssociation, isIsento, workHoursMinusLunchHour, workHours, breakHoursExpected, breakHours, extraHours, notes, reason, isLate, isFault, dtLate, ignoredException, dtMoviments, false, isHoliday, startDayTime, endDayTime, dtDefaulTimes, hasNotCompanyScheduleAssociation, workHoursAfterToleranceAndMinusAllBreaks, dtEmployee, dayAbsenceTime, requestExtraHourManual, extraHourManuValue, isSpecialWeekend, isHolidayWeekend, dtBreaks, schedule);
                            }
                            else
                            {
                                // Without movements the day is saved with zero times. isFault is
                                // never set true on this path.
                                if ((idSchedule == "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af") && hasCompanyScheduleAssociation)
                                {
                                    isFault = false;
                                    isOnAbsence = false;
                                }
                                return SaveWorkResume(idWorkResume, dtEmployeesResume, idEmployees, date, idSchedule, isOnAbsence, isOnVacations, hasCompanyScheduleAssociation, isIsento, workHoursMinusLunchHour, workHours, breakHoursExpected, breakHours, extraHours, notes, reason, isLate, isFault, dtLate, ignoredException, dtMoviments, false, isHoliday, startDayTime, endDayTime, dtDefaulTimes, hasNotCompanyScheduleAssociation, workHoursAfterToleranceAndMinusAllBreaks, dtEmployee, dayAbsenceTime, requestExtraHourManual, extraHourManuValue, isSpecialWeekend, isHolidayWeekend, dtBreaks, schedule);
                            }
                        }
                    }

                    //obter horas a trabalhar
                    bool isVacationHalfDay = false;
                    // Reached for vacation days and for special weekends not treated as normal
                    // days. The vacation row decides how much expected time remains.
                    DataTable dtEmployeesVacation = _logic.DbMethods.GetEmployeeVacationFromDate(idEmployees, date);
                    if ((dtEmployeesVacation != null) && (dtEmployeesVacation.Rows.Count > 0))
                    {
                        // Convert.ToInt32 rounds to the nearest even number, so 0.5 gives 0 and is
                        // treated as partial, while 0.6 gives 1 and is treated as a full day.
                        if (Convert.ToInt32(dtEmployeesVacation.Rows[0]["numberDays"]) < 1)
                        {
                            isVacationHalfDay = true;
                            DateTime initTime = Convert.ToDateTime(dtEmployeesVacation.Rows[0]["startDate"]);
                            DateTime endTime = Convert.ToDateTime(dtEmployeesVacation.Rows[0]["endDate"]);

                            // The vacation's own duration measures how much of the day it covers.
                            TimeSpan timeSpan = endTime - initTime;
                            // A zero span, or one whose hours part is 23, such as 00:00 to
                            // 23:59:59, takes half the expected time instead.
                            if (timeSpan.TotalMinutes == 0 || timeSpan.Hours == 23)
                            {
                                timeSpan = new TimeSpan(workHoursMinusLunchHour.Ticks / 2);
                            }
                            else
                            {
                                // Break time is taken off the vacation span only when the schedule
                                // has more than one break.
                                if (dtBreaks != null && dtBreaks.Rows.Count > 1)
                                {
                                    for (int aux = 0; aux < dtBreaks.Rows.Count; aux++)
                                    {
                                        DateTime entryBreakHour = Convert.ToDateTime(dtBreaks.Rows[aux]["entryHour"]);
                                        entryBreakHour = new DateTime(initTime.Year, initTime.Month, initTime.Day, entryBreakHour.Hour, entryBreakHour.Minute, entryBreakHour.Second);
                                        DateTime exitBreakHour = Convert.ToDateTime(dtBreaks.Rows[aux]["exitHour"]);
                                        exitBreakHour = new DateTime(initTime.Year, initTime.Month, initTime.Day, exitBreakHour.Hour, exitBreakHour.Minute, exitBreakHour.Second);


                                        // Breaks that end before the vacation ends are taken off
                                        // the vacation span, so break time is not counted as
                                        // vacation.
                                        if (entryBreakHour < endTime)
                                        {
                                            timeSpan -= entryBreakHour - exitBreakHour;
                                        }
                                    }
                                }
                            }
                            // Expected time minus the vacation span, never below zero. For
                            // example, 8h expected with a 09:00–13:00 vacation leaves 4h.
                            workHoursMinusLunchHour = (workHoursMinusLunchHour - timeSpan);
                            if (workHoursMinusLunchHour < new TimeSpan(0, 0, 0))
                            {
                                workHoursMinusLunchHour = new TimeSpan(0, 0, 0);
                            }
                        }
                        else
                        {
                            // A full-day vacation leaves no expected time.
                            workHoursMinusLunchHour = new TimeSpan(0, 0, 0);
                        }
                    }

                    // A special weekend flagged as a holiday weekend halves expected time, so 8h
                    // becomes 4h. Otherwise expected time is zero. Halving runs after the vacation
                    // adjustment.
                    if (isSpecialWeekend)
                    {
                        if (isHolidayWeekend)
                        {
                            workHoursMinusLunchHour = new TimeSpan(workHoursMinusLunchHour.Ticks / 2);
                        }
                        else
                        {
                            workHoursMinusLunchHour = new TimeSpan(0, 0, 0);
                        }
                    }

                    if (hasMoviments)
                    {
                        // Worked time is measured over the same window as in the other paths.
                        workHoursAfterToleranceAndMinusAllBreaks = CalculateWorkHours(dtMoviments, date, endDayTime, dtDefaulTimes, startDayTime, endDayTime, schedule, driveHour);

                        if (isVacationHalfDay || isHolidayWeekend)
                        {
                            // On a partial vacation or holiday weekend only the time above the
                            // remaining expected time is extra. For example, 5h worked against 4h
                            // gives 1h extra and 4h of work.
                            workHours = workHoursAfterToleranceAndMinusAllBreaks;
                            if (workHours > workHoursMinusLunchHour)
                            {
                                extraHours = workHours - workHoursMinusLunchHour;
                                workHours -= extraHours;
                            }
                        }
                        else
                        {
                            // Otherwise all worked time is extra, after the optional
                            // unscheduled-day discount.
                            if (_logic.Parameters.TimeToRemoveOnDayWithoutSchedule > 0 && workHoursAfterToleranceAndMinusAllBreaks.TotalMinutes > _logic.Parameters.MinWorkTimeOnDayWithoutScheduleToRemoveTime)
                            {
                                workHoursAfterToleranceAndMinusAllBreaks = workHoursAfterToleranceAndMinusAllBreaks.Add(-TimeSpan.FromMinutes(_logic.Parameters.TimeToRemoveOnDayWithoutSchedule));
                            }
                            extraHours = workHoursAfterToleranceAndMinusAllBreaks;
                        }

                        // Break time is measured only for reporting here. No lunch is deducted.
                        if (schedule.IgnoreBreakHours)
                        {
                            breakHours = new TimeSpan(0, 0, 0);
                        }
                        else
                        {
                            breakHours = CalculateBreakHours(dtMoviments, date, endDayTime);
                        }

                        // Only the hours, minutes and seconds are compared. Exactly 24h of extra
                        // gives zero, and negative time does not set the extra reason id.
                        if ((new TimeSpan(extraHours.Hours, extraHours.Minutes, extraHours.Seconds)) > new TimeSpan(0, 0, 0))
                        {
                            reason = "54a695ab-7a75-4aa3-864d-2058e8ac9d67"; //work extra reason
                        }
                        notes = notes + "|| employee work and is on vacations or in absences";


                        // A company association with the initial schedule id clears the fault and
                        // absence flags.
                        if (hasCompanyScheduleAssociation && idSchedule == "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af")
                        {
                            isFault = false;
                            isOnAbsence = false;
                        }

                        // Saves the vacation/special-weekend day with its measured time.
                        return SaveWorkResume(idWorkResume, dtEmployeesResume, idEmployees, date, idSchedule, isOnAbsence, isOnVacations, hasCompanyScheduleAssociation, isIsento, workHoursMinusLunchHour, workHours, breakHoursExpected, breakHours, extraHours, notes, reason, isLate, isFault, dtLate, ignoredException, dtMoviments, false, isHoliday, startDayTime, endDayTime, dtDefaulTimes, hasNotCompanyScheduleAssociation, workHoursAfterToleranceAndMinusAllBreaks, dtEmployee, dayAbsenceTime, requestExtraHourManual, extraHourManuValue, isSpecialWeekend, isHolidayWeekend, dtBreaks, schedule);

                    }

                    // Without movements the day is saved with the reduced expected time and zero
                    // worked time.
                    if (hasCompanyScheduleAssociation && idSchedule == "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af")
                    {
                        isFault = false;
                        isOnAbsence = false;
                    }

                    // SaveWorkResume gets the vacation or special-weekend day without movements.
                    return SaveWorkResume(idWorkResume, dtEmployeesResume, idEmployees, date, idSchedule, isOnAbsence, isOnVacations, hasCompanyScheduleAssociation, isIsento, workHoursMinusLunchHour, workHours, breakHoursExpected, breakHours, extraHours, notes, reason, isLate, isFault, dtLate, ignoredException, dtMoviments, false, isHoliday, startDayTime, endDayTime, dtDefaulTimes, hasNotCompanyScheduleAssociation, workHoursAfterToleranceAndMinusAllBreaks, dtEmployee, dayAbsenceTime, requestExtraHourManual, extraHourManuValue, isSpecialWeekend, isHolidayWeekend, dtBreaks, schedule);

                }
                else
                {

                    // After the log, control falls to the final return, which reports false.
                    Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "CALCULATE WORK HOURS - Employee:" + idEmployees + " not found!");
                }

            }
            catch (Exception ex)
            {
                // The full exception is logged with the account prefix, and the method still
                // returns false below.
                Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "Error getting resumeWorkHours from employee with ID: " + idEmployees + "  message error: " + ex.Message, ex);

            }
            // Reached only for a missing employee or after an exception. Every successful path
            // returns SaveWorkResume's result or the closed-day true.
            return false;
        }
    }
}
