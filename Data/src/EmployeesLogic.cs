/*
 * Holds the SQL for employees, day summaries (WorkResume), exceptions, clockings (Movements),
 * schedules, holidays, absences and vacations; each method builds one parameterized statement and
 * hands it over. Reads go through GetTableFromDB, which takes the first table of GetFromDB's
 * DataSet and, when there is none, logs the query and the method with its id. Writes go through
 * ExecuteScalar and return its count. Deletes are soft: they stamp deletedAt with DateTime.Now,
 * and most reads skip such rows, though GetSchedule, getHolidays, GetEmployeeYearVacationsResume
 * and the association branches of getEmployeeSchedulesForDate have no deletedAt test. New rows get
 * Guid.NewGuid() as a string id, and optional filters are always bound and made inert in SQL, so
 * one statement text serves every combination.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Data
{
    /// <summary>
    /// The queries that the time-tracking logic calls on Logic.DbMethods. Values go in as
    /// SqlParameters, ids as strings. Each query returns an empty table when nothing matches and
    /// null on failure.
    /// </summary>
    public partial class Employees
    {
        /// <summary>
        /// An unknown id or a soft-deleted employee gives an empty table, not null, so a caller
        /// reading Rows[0] must check Rows.Count first.
        /// </summary>
        public DataTable getEmployee(String idEmployee)
        {
            String queryString = "SELECT * FROM Employees WHERE deletedAt IS NULL AND idEmployees = @idEmployee";

            return GetTableFromDB(queryString, "getEmployee", idEmployee, new SqlParameter("@idEmployee", idEmployee));
        }

        /// <summary>
        /// The stored day summaries of one employee in the period. reason and each flag are
        /// filters that apply only when given: a reason that is not empty, a flag that is true.
        /// </summary>
        public DataTable GetWorkResume(DateTime startDate, DateTime endDate, String idEmployees, String reason, Boolean isFault, Boolean isLate, Boolean isOnAbsence, Boolean isOnVacations, Boolean ignoredException, Boolean closed)
        {
            // Each flag left false makes its clause true for every row, so false means no filter,
            // not "only rows where the flag is 0": isLate true with isFault false returns the late
            // days whether or not they are faults. BETWEEN includes both ends and compares full
            // datetimes, so a summary whose date carries a time after endDate is left out.
            String queryString = @"SELECT * FROM WorkResume
                WHERE deletedAt IS NULL AND idEmployee = @idEmployee AND date BETWEEN @startDate AND @endDate
                AND (@reason = '' OR reason = @reason) AND (@isFault = 0 OR isFault = 1) AND (@isLate = 0 OR isLate = 1)
                AND (@isOnAbsence = 0 OR isOnAbsence = 1) AND (@isOnVacations = 0 OR isOnVacations = 1)
                AND (@ignoredException = 0 OR ignoredException = 1) AND (@closed = 0 OR closed = 1)
                ORDER BY date";

            // reason ?? "" makes null read the same as the empty string, which the SQL treats as
            // no reason filter; idEmployees is also passed as the id that a failure log names.
            return GetTableFromDB(queryString, "GetWorkResume", idEmployees, new SqlParameter("@idEmployee", idEmployees), new SqlParameter("@startDate", startDate), new SqlParameter("@endDate", endDate),
                new SqlParameter("@reason", reason ?? ""), new SqlParameter("@isFault", isFault), new SqlParameter("@isLate", isLate), new SqlParameter("@isOnAbsence", isOnAbsence),
                new SqlParameter("@isOnVacations", isOnVacations), new SqlParameter("@ignoredException", ignoredException), new SqlParameter("@closed", closed));
        }

        /// <summary>
        /// Soft delete of one day summary.
        /// </summary>
        public int delWorkResume(String idWorkResume)
        {
            // The deletedAt IS NULL guard keeps an already deleted row's timestamp, so a second
            // call for the same id affects 0 rows.
            String queryString = "UPDATE WorkResume SET deletedAt = @deletedAt WHERE deletedAt IS NULL AND idWorkResume = @idWorkResume";

            return ExecuteScalar(queryString, new SqlParameter("@idWorkResume", idWorkResume), new SqlParameter("@deletedAt", DateTime.Now));
        }

        /// <summary>
        /// Inserts the day summary when idWorkResume is "0", else rewrites that row. Hour values
        /// are times of day on 1900-01-01.
        /// </summary>
        public int saveWorkResume(String idWorkResume, String idEmployee, DateTime date, String idSchedule, Boolean isOnAbsence, Boolean isOnVacations, Boolean hasCompanyScheduleAssociation, Boolean hasNotCompanyScheduleAssociation,
            Boolean isIsento, Boolean isLate, Boolean isFault, Boolean ignoredException, Boolean discountLunchHour, Boolean isHoliday, Boolean isSpecialWeekend, Boolean isHolidayWeekend, Boolean driveHour, Boolean extraHoursManual,
            DateTime expectedHours, DateTime workHours, DateTime breakHoursExpected, DateTime breakHours, DateTime extraHours, DateTime workHoursAfterTolerance, DateTime dayAbsenceTime, DateTime lateTime, DateTime extraHoursManualValue,
            DateTime startOfDay, DateTime endOfDay, String notes, String reason)
        {
            // The parameter names without '@' double as the column names in the next step, so a
            // new column needs only one SqlParameter here named like it; the order of this array
            // sets the column order of the INSERT.
            SqlParameter[] values = {
                new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@date", date), new SqlParameter("@idSchedule", idSchedule),
                new SqlParameter("@isOnAbsence", isOnAbsence), new SqlParameter("@isOnVacations", isOnVacations), new SqlParameter("@hasCompanyScheduleAssociation", hasCompanyScheduleAssociation),
                new SqlParameter("@hasNotCompanyScheduleAssociation", hasNotCompanyScheduleAssociation), new SqlParameter("@isIsento", isIsento), new SqlParameter("@isLate", isLate),
                new SqlParameter("@isFault", isFault), new SqlParameter("@ignoredException", ignoredException), new SqlParameter("@discountLunchHour", discountLunchHour),
                new SqlParameter("@isHoliday", isHoliday), new SqlParameter("@isSpecialWeekend", isSpecialWeekend), new SqlParameter("@isHolidayWeekend", isHolidayWeekend),
                new SqlParameter("@driveHour", driveHour), new SqlParameter("@extraHoursManual", extraHoursManual), new SqlParameter("@expectedHours", expectedHours),
                new SqlParameter("@workHours", workHours), new SqlParameter("@breakHoursExpected", breakHoursExpected), new SqlParameter("@breakHours", breakHours),
                new SqlParameter("@extraHours", extraHours), new SqlParameter("@workHoursAfterTolerance", workHoursAfterTolerance), new SqlParameter("@dayAbsenceTime", dayAbsenceTime),
                new SqlParameter("@lateTime", lateTime), new SqlParameter("@extraHoursManualValue", extraHoursManualValue), new SqlParameter("@startOfDay", startOfDay),
                new SqlParameter("@endOfDay", endOfDay), new SqlParameter("@notes", notes), new SqlParameter("@reason", reason) };
            // Substring(1) strips the '@': "@idEmployee" gives "idEmployee".
            String[] columns = values.Select(p => p.ParameterName.Substring(1)).ToArray();

            // "0" picks an INSERT with a new Guid and createdAt, any other id an UPDATE that
            // rewrites every listed column and sets updatedAt; an UPDATE whose id matches no row
            // changes nothing and does not become an insert, and it has no deletedAt guard. With
            // columns idEmployee, date, … the INSERT reads "INSERT INTO WorkResume (idWorkResume,
            // createdAt, idEmployee, date, …) VALUES (@idWorkResume, @now, @idEmployee, @date,
            // …)".
            String queryString = idWorkResume == "0"
                ? "INSERT INTO WorkResume (idWorkResume, createdAt, " + String.Join(", ", columns) + ") VALUES (@idWorkResume, @now, @" + String.Join(", @", columns) + ")"
                : "UPDATE WorkResume SET updatedAt = @now, " + String.Join(", ", columns.Select(c => c + " = @" + c)) + " WHERE idWorkResume = @idWorkResume";

            // @idWorkResume and @now are appended after the column parameters and serve both
            // statements. The result is a row count, not the id, so a caller that inserts never
            // learns the Guid made here.
            return ExecuteScalar(queryString, values.Concat(new[] { new SqlParameter("@idWorkResume", idWorkResume == "0" ? Guid.NewGuid().ToString() : idWorkResume), new SqlParameter("@now", DateTime.Now) }).ToArray());
        }

        /// <summary>
        /// Marks the day's exceptions ignored when an absence of the employee falls on that day.
        /// </summary>
        public int setExceptionsIgnored(String idEmployee, DateTime date)
        {
            // An absence counts when it overlaps the day at all: it starts by 23:59:59 of the day
            // and ends at or after its midnight. For a date of 10 March 15:30, @date is 10 March
            // 00:00 and @endOfDay is 10 March 23:59:59, so an absence from 9 March 14:00 to 10
            // March 09:00 matches. Exceptions match on date = @date, so only rows stored at
            // midnight change, as addException stores them; approval of the absence is not
            // checked.
            String queryString = @"UPDATE Exceptions SET ignored = 1
                WHERE idEmployee = @idEmployee AND date = @date AND EXISTS (SELECT a.idAbsences FROM Absences a, EmployeeAbsences ea
                    WHERE a.idAbsences = ea.idAbsences AND a.deletedAt IS NULL AND ea.deletedAt IS NULL AND ea.idEmployee = @idEmployee
                    AND a.startDate <= @endOfDay AND a.endDate >= @date)";

            return ExecuteScalar(queryString, new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@date", date.Date), new SqlParameter("@endOfDay", date.Date.AddDays(1).AddSeconds(-1)));
        }

        /// <summary>
        /// Records an exception for the day unless the day already has one.
        /// </summary>
        public int addException(String idEmployee, DateTime date)
        {
            // INSERT … SELECT … WHERE NOT EXISTS inserts nothing and gives 0 affected rows when
            // the day already has an exception, ignored or not, so repeated calls leave one row
            // per employee and day.
            String queryString = @"INSERT INTO Exceptions (idExceptions, idEmployee, date, ignored, createdAt)
                SELECT @idExceptions, @idEmployee, @date, 0, @createdAt
                WHERE NOT EXISTS (SELECT idExceptions FROM Exceptions WHERE idEmployee = @idEmployee AND date = @date)";

            // date.Date drops the time so the row matches the date = @date tests of
            // setExceptionsIgnored and delExceptions.
            return ExecuteScalar(queryString, new SqlParameter("@idExceptions", Guid.NewGuid().ToString()), new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@date", date.Date), new SqlParameter("@createdAt", DateTime.Now));
        }

        /// <summary>
        /// Removes the day's exceptions that are not ignored.
        /// </summary>
        public int delExceptions(String idEmployee, DateTime date)
        {
            // Ignored rows stay, and since addException skips a day that has any row, a kept
            // ignored exception stops a new one being added for that day.
            String queryString = "DELETE FROM Exceptions WHERE ignored = 0 AND idEmployee = @idEmployee AND date = @date";

            return ExecuteScalar(queryString, new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@date", date.Date));
        }

        /// <summary>
        /// The employee's clockings without a work code in the interval, oldest first.
        /// </summary>
        public DataTable GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(String idEmployee, DateTime startDate, DateTime endDate)
        {
            // Clockings with a work code and deleted ones are left out; automatic ones are
            // included, and the automatic column tells them apart. Both ends of the interval are
            // included.
            String queryString = @"SELECT idMovements, idEmployee, date, automatic, ignoreToBreakTime FROM Movements
                WHERE deletedAt IS NULL AND workCode IS NULL AND idEmployee = @idEmployee AND date BETWEEN @startDate AND @endDate
                ORDER BY date";

            return GetTableFromDB(queryString, "GetLastEmployeeMovimentsWithoutWorkCodeFrominterval", idEmployee, new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@startDate", startDate), new SqlParameter("@endDate", endDate));
        }

        public int addAutomaticMovement(String idEmployee, DateTime date)
        {
            // automatic = 1 is what delAutomaticMovements later selects on; unlike the exception
            // and holiday writes, date keeps its time of day.
            String queryString = "INSERT INTO Movements (idMovements, idEmployee, date, automatic, createdAt) VALUES (@idMovements, @idEmployee, @date, 1, @createdAt)";

            return ExecuteScalar(queryString, new SqlParameter("@idMovements", Guid.NewGuid().ToString()), new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@date", date), new SqlParameter("@createdAt", DateTime.Now));
        }

        /// <summary>
        /// Soft delete of the automatic clockings in the interval.
        /// </summary>
        public int delAutomaticMovements(String idEmployee, DateTime startDate, DateTime endDate)
        {
            // Only rows with automatic = 1 are touched, so clockings without that mark stay; both
            // ends of the interval are included.
            String queryString = "UPDATE Movements SET deletedAt = @deletedAt WHERE deletedAt IS NULL AND automatic = 1 AND idEmployee = @idEmployee AND date BETWEEN @startDate AND @endDate";

            return ExecuteScalar(queryString, new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@startDate", startDate), new SqlParameter("@endDate", endDate), new SqlParameter("@deletedAt", DateTime.Now));
        }

        public DataTable GetSchedule(String idSchedules)
        {
            // The schedule is looked up by id alone, with no deletedAt test.
            String queryString = "SELECT * FROM Schedules WHERE idSchedules = @idSchedules";

            return GetTableFromDB(queryString, "GetSchedule", idSchedules, new SqlParameter("@idSchedules", idSchedules));
        }

        public DataTable getSchedulesBreaks(String idSchedule)
        {
            // Earliest exitHour first; the hours are times of day on one fixed date, so they sort
            // by clock time.
            String queryString = "SELECT * FROM SchedulesBreaks WHERE deletedAt IS NULL AND idSchedule = @idSchedule ORDER BY exitHour";

            return GetTableFromDB(queryString, "getSchedulesBreaks", idSchedule, new SqlParameter("@idSchedule", idSchedule));
        }

        /// <summary>
        /// The schedules that may be in force for the employee on the date, the first one winning:
        /// associationType 0 is a schedule change for that day, 1 the employee's weekly
        /// association, 2 the company's weekly association.
        /// </summary>
        public DataTable getEmployeeSchedulesForDate(String idEmployee, DateTime date)
        {
            // UNION ALL keeps duplicates, and ORDER BY associationType puts a schedule change for
            // the day first, then the employee's weekly association, then the company's, so
            // Rows[0] is the winner and a day with none gives an empty table. @weekDay is
            // (int)DayOfWeek, 0 for Sunday to 6 for Saturday, so SchedulesAssociations.weekDay
            // must use that numbering. Only the SchedulesChanges branch skips deleted rows, and
            // rows of the same type come in no set order.
            String queryString = @"SELECT s.*, 0 AS associationType FROM SchedulesChanges sc, Schedules s
                WHERE sc.deletedAt IS NULL AND s.idSchedules = sc.idScheduleAfter AND sc.idEmployee = @idEmployee AND sc.year = @year AND sc.month = @month AND sc.day = @day
                UNION ALL
                SELECT s.*, 1 AS associationType FROM SchedulesAssociations sa, Schedules s
                WHERE s.idSchedules = sa.idSchedule AND sa.idEmployee = @idEmployee AND sa.weekDay = @weekDay
                UNION ALL
                SELECT s.*, 2 AS associationType FROM SchedulesAssociations sa, Schedules s
                WHERE s.idSchedules = sa.idSchedule AND sa.idEmployee IS NULL AND sa.weekDay = @weekDay
                ORDER BY associationType";

            return GetTableFromDB(queryString, "getEmployeeSchedulesForDate", idEmployee, new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@year", date.Year), new SqlParameter("@month", date.Month),
                new SqlParameter("@day", date.Day), new SqlParameter("@weekDay", (int)date.DayOfWeek));
        }

        /// <summary>
        /// The holidays on the date for every department or for the employee's department.
        /// </summary>
        public DataTable getHolidays(String idEmployee, DateTime date)
        {
            // A holiday without a department applies to everyone, so an unknown employee still
            // gets those. The date.Date parameter only matches holidays stored at midnight.
            String queryString = @"SELECT * FROM Holidays
                WHERE date = @date AND (idDepartment IS NULL OR idDepartment IN (SELECT idDepartment FROM Employees WHERE idEmployees = @idEmployee))";

            return GetTableFromDB(queryString, "getHolidays", idEmployee, new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@date", date.Date));
        }

        /// <summary>
        /// The employee's absences that overlap the interval, whatever their approval; none of the
        /// absence, its link or its reason deleted.
        /// </summary>
        public DataTable getEmployeeAbsencesByPeriod(String idEmployee, DateTime startDate, DateTime endDate)
        {
            // Two intervals overlap when each starts by the other's end: an absence from 5 to 7
            // March overlaps a period from 7 to 10 March, because 5 ≤ 10 and 7 ≥ 7. The join to
            // Reasons drops absences whose reason is missing or deleted, and the reason's two
            // flags come along so the caller needn't look it up.
            String queryString = @"SELECT a.idAbsences, a.reason AS idReason, a.startDate, a.endDate, a.hours, a.minutes, r.discountFromExpectedHours, r.countToEffectiveHours
                FROM Absences a, EmployeeAbsences ea, Reasons r
                WHERE a.deletedAt IS NULL AND ea.deletedAt IS NULL AND r.deletedAt IS NULL AND a.idAbsences = ea.idAbsences AND a.reason = r.idReasons
                AND ea.idEmployee = @idEmployee AND a.startDate <= @endDate AND a.endDate >= @startDate
                ORDER BY a.startDate";

            return GetTableFromDB(queryString, "getEmployeeAbsencesByPeriod", idEmployee, new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@startDate", startDate), new SqlParameter("@endDate", endDate));
        }

        /// <summary>
        /// Adds a whole-day absence that is neither approved nor approved by the superior, linked to
        /// the employee.
        /// </summary>
        public int addUnapprovedAbsence(String idEmployee, DateTime startDate, DateTime endDate, String reason)
        {
            // Two INSERTs run as one batch, the absence and then its link row, tied by
            // @idAbsences. numberDays is 1 and hours and minutes 0 whatever span the dates cover.
            String queryString = @"INSERT INTO Absences (idAbsences, startDate, endDate, numberDays, hours, minutes, comments, approved, approvedBySuperior, reason, createdAt)
                    VALUES (@idAbsences, @startDate, @endDate, 1, 0, 0, '', 0, 0, @reason, @createdAt)
                INSERT INTO EmployeeAbsences (idEmployeeAbsences, idAbsences, idEmployee, createdAt) VALUES (@idEmployeeAbsences, @idAbsences, @idEmployee, @createdAt)";

            return ExecuteScalar(queryString, new SqlParameter("@idAbsences", Guid.NewGuid().ToString()), new SqlParameter("@idEmployeeAbsences", Guid.NewGuid().ToString()), new SqlParameter("@idEmployee", idEmployee),
                new SqlParameter("@startDate", startDate), new SqlParameter("@endDate", endDate), new SqlParameter("@reason", reason), new SqlParameter("@createdAt", DateTime.Now));
        }

        /// <summary>
        /// The employee's vacations, oldest first: all of them, or only the approved ones.
        /// </summary>
        public DataTable getEmployeeVacations(String idEmployee, Boolean all)
        {
            // @all = 1 turns off the approved test, so all = true returns pending and approved
            // vacations alike.
            String queryString = "SELECT * FROM Vacations WHERE deletedAt IS NULL AND idEmployee = @idEmployee AND (@all = 1 OR approved = 1) ORDER BY startDate";

            return GetTableFromDB(queryString, "getEmployeeVacations", idEmployee, new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@all", all));
        }

        /// <summary>
        /// The employee's approved vacations that overlap the interval.
        /// </summary>
        public DataTable getEmployeeVacationsByPeriod(String idEmployee, DateTime startDate, DateTime endDate)
        {
            // The same overlap test as getEmployeeAbsencesByPeriod, but only approved vacations.
            String queryString = @"SELECT * FROM Vacations
                WHERE deletedAt IS NULL AND approved = 1 AND idEmployee = @idEmployee AND startDate <= @endDate AND endDate >= @startDate
                ORDER BY startDate";

            return GetTableFromDB(queryString, "getEmployeeVacationsByPeriod", idEmployee, new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@startDate", startDate), new SqlParameter("@endDate", endDate));
        }

        /// <summary>
        /// The employee's approved vacations on the date's day.
        /// </summary>
        public DataTable GetEmployeeVacationFromDate(String idEmployee, DateTime date)
        {
            // A date of 10 March 15:30 asks for 10 March 00:00 to 23:59:59, so a vacation from 1
            // to 10 March stored at midnight still overlaps, its end being equal to the start.
            return getEmployeeVacationsByPeriod(idEmployee, date.Date, date.Date.AddDays(1).AddSeconds(-1));
        }

        /// <summary>
        /// Soft delete of one vacation of the employee.
        /// </summary>
        public int delEmployeeVacations(String idEmployee, String idVacations)
        {
            // Both ids must match, so another employee's vacation id deletes nothing.
            String queryString = "UPDATE Vacations SET deletedAt = @deletedAt WHERE deletedAt IS NULL AND idEmployee = @idEmployee AND idVacations = @idVacations";

            return ExecuteScalar(queryString, new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@idVacations", idVacations), new SqlParameter("@deletedAt", DateTime.Now));
        }

        public DataTable GetEmployeeYearVacationsResume(String idEmployee, int year)
        {
            // An employee and year with no row give an empty table; this query creates none.
            String queryString = "SELECT * FROM VacationsResume WHERE idEmployee = @idEmployee AND year = @year";

            return GetTableFromDB(queryString, "GetEmployeeYearVacationsResume", idEmployee, new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@year", year));
        }

        public int UpdateVacationsResume(String idVacationsResume, String idEmployee, int year, double total, double used, double older, String code, String notes)
        {
            // Every field is rewritten by id and updatedAt set; an id with no row changes nothing
            // and inserts nothing.
            String queryString = @"UPDATE VacationsResume SET idEmployee = @idEmployee, year = @year, total = @total, used = @used, older = @older, code = @code, notes = @notes, updatedAt = @updatedAt
                WHERE idVacationsResume = @idVacationsResume";

            return ExecuteScalar(queryString, new SqlParameter("@idVacationsResume", idVacationsResume), new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@year", year), new SqlParameter("@total", total),
                new SqlParameter("@used", used), new SqlParameter("@older", older), new SqlParameter("@code", code), new SqlParameter("@notes", notes), new SqlParameter("@updatedAt", DateTime.Now));
        }

        /// <summary>
        /// The first table of the query, or null after logging the failure.
        /// </summary>
        private DataTable GetTableFromDB(String queryString, String methodName, String id, params SqlParameter[] parameters)
        {
            // When GetFromDB gives null, or a DataSet without tables, control falls through to the
            // logging and null. A SELECT that matches nothing still yields a table with its
            // columns and no rows, and that table is returned.
            DataSet ds = GetFromDB(queryString, parameters);

            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                    return ds.Tables[0];
            }

            // The query text goes out at Info and the error names the method and id, as "Error
            // getHolidays (<id>)!"; other parameter values are not logged.
            Shared.Log.Info(queryString);

            Shared.Log.Error("Error " + methodName + " (" + id + ")!");
            return null;
        }
    }
}
