/*
 * Reads and writes employee-related rows in a SQL database: absences with their reasons,
 * per-employee task-management index values, approvals, employee approval types, and a history of
 * department and schedule changes. Each public method builds a complete SQL text with
 * String.Format, sending caller strings through EscapeSqlLiteral for single values or ToSqlInList
 * for comma-separated lists, and dates as 'yyyy-MM-dd HH:mm:ss' text. Reads go to GetFromDB and
 * return its first table, or null after logging when no table comes back. Writes go to
 * ExecuteScalar and stamp createdAt, updatedAt or deletedAt with the current time. Deletes only
 * fill deletedAt, and the reads that test deletedAt IS NULL then skip the row.
 */
using Microsoft.ApplicationBlocks.Data;
using System;
using System.Data;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Web;
using time.track.utils;

namespace Data
{
    public partial class Employees : MainObject
    {
        /// <summary>
        /// Returns non-deleted absences whose startDate lies in the given range, with reason
        /// display flags and a justification count per absence, for one or more employees picked by
        /// id list or by number list. With neither list given, every employee's absences in the
        /// range are returned.
        /// </summary>
        public DataTable getEmployeesAbsencesDetails(String idEmployees, String number, DateTime startDate, DateTime endDate)
        {

            // Only one of the two filters is used, and ids win: with idEmployees = "a,b" and
            // number = "7" the clause is built from "a,b" alone and the number is ignored.
            String whereString = "";
            if (!String.IsNullOrEmpty(idEmployees))
            {
                // The text returned by CheckGuidStartAndEndChars is what ToSqlInList splits on
                // commas and quotes item by item.
                idEmployees = SharedUtils.CheckGuidStartAndEndChars(idEmployees);
                whereString = string.Format("AND e.idEmployees in ({0})", ToSqlInList(idEmployees));
            }
            else if (!String.IsNullOrEmpty(number))
            {
                whereString = string.Format("AND e.number in ({0})", ToSqlInList(number));
            }
            // SET dateformat ymd makes SQL Server read the date literals as year-month-day.
            // BETWEEN is inclusive at both ends and tests only a.startDate. An absence that starts
            // the day before startDate and runs into the range is therefore not returned.
            // totalJustifications counts AbsencesJustification rows per absence, including deleted
            // ones, because that subquery has no deletedAt test.
            String queryString = string.Format("SET dateformat ymd " +
                "SELECT e.idEmployees, e.name, e.number, a.idAbsences, a.startDate, a.endDate, a.numberDays, a.comments, a.approved, a.approvedBySuperior, a.hours, a.minutes," +
                "r.name as reasonName, r.backColor, r.textColor, r.countAbsenteeism, r.discountFromExpectedHours, (SELECT COUNT(*) FROM AbsencesJustification aj WHERE aj.idAbsences = a.idAbsences) as totalJustifications, a.deletedAt, r.countToEffectiveHours, r.discountFromCompensatoryBreak, r.isExported, " +
                "r.backColorYellowExportGerhup, r.differentColorsWhenMovements, r.backColorWhenMovements, r.textColorWhenMovements, r.alertsWhenMovements, r.abbreviation, r.mandatoryAddJustificationDocument, r.absenceTimeIsAddedToTheEffectiveHoursColumn " +
                "FROM Absences a, Reasons r, EmployeeAbsences ea, Employees e " +
                "WHERE a.deletedAt IS NULL AND r.deletedAt IS NULL AND ea.deletedAt IS NULL " +
                "AND a.idAbsences = ea.idAbsences  AND a.reason = r.idReasons AND ea.idEmployee = e.idEmployees " +
                "AND a.startDate BETWEEN '{1}' AND '{2}' " +
                "{0}" +
                "ORDER BY a.startDate", whereString, SharedUtils.DateTimeToString(startDate, "yyyy-MM-dd HH:mm:ss"), SharedUtils.DateTimeToString(endDate, "yyyy-MM-dd HH:mm:ss"));
            // A null DataSet or one with no tables both lead to the null return below.
            DataSet ds = GetFromDB(queryString);

            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                    return ds.Tables[0];
            }

            // Only the query text is logged, at Info level, so callers must treat null as the
            // failure signal.
            Shared.Log.Info(queryString);
            return null;
        }

        /// <summary>
        /// Lists the non-deleted task-management index rows of one employee, each joined to its
        /// non-deleted TaskManagement row for the task name and sorted by that name. An index row
        /// whose task is deleted is left out.
        /// </summary>
        public DataTable getEmployeesTaskManagementIndex(String idEmployee)
        {
            // The id is placed inside quotes after doubling any single quote, so a value like O'x
            // becomes 'O''x' in the SQL.
            String queryString = string.Format("SELECT etmi.idEmployeesTaskManagementIndex, etmi.idEmployees, etmi.idTaskManagement, etmi.taskManagementIndexType, etmi.taskManagementIndexValue, tm.name " +
                                            "FROM EmployeesTaskManagementIndex etmi, TaskManagement tm " +
                                            "WHERE etmi.deletedAt IS NULL AND tm.deletedAt IS NULL AND (etmi.idEmployees = '{0}') AND etmi.idTaskManagement = tm.idTaskManagement " +
                                            "ORDER BY tm.name", EscapeSqlLiteral(idEmployee));
            DataSet ds = GetFromDB(queryString);

            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                    return ds.Tables[0];
            }

            // On failure the query goes to the Info log and the employee id to the Error log
            // before null is returned.
            Shared.Log.Info(queryString);

            Shared.Log.Error("Error get Employee Contracts (" + idEmployee + ")!");
            return null;
        }

        /// <summary>
        /// Same query as getEmployeesTaskManagementIndex, narrowed to one task id as well as one
        /// employee. Duplicate rows for that pair would all be returned, since nothing here limits
        /// the count.
        /// </summary>
        public DataTable getEmployeesTaskManagementIndexByTaskManagement(String idEmployee, String idTaskManagement)
        {
            String queryString = string.Format("SELECT etmi.idEmployeesTaskManagementIndex, etmi.idEmployees, etmi.idTaskManagement, etmi.taskManagementIndexType, etmi.taskManagementIndexValue, tm.name " +
                                            "FROM EmployeesTaskManagementIndex etmi, TaskManagement tm " +
                                            "WHERE etmi.deletedAt IS NULL AND tm.deletedAt IS NULL AND (etmi.idEmployees = '{0}') AND (etmi.idTaskManagement = '{1}') AND etmi.idTaskManagement = tm.idTaskManagement " +
                                            "ORDER BY tm.name", EscapeSqlLiteral(idEmployee), EscapeSqlLiteral(idTaskManagement));
            DataSet ds = GetFromDB(queryString);

            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                    return ds.Tables[0];
            }

            Shared.Log.Info(queryString);

            Shared.Log.Error("Error get Employee Contracts (" + idEmployee + ")!");
            return null;
        }

        /// <summary>
        /// Inserts a task-management index row and returns its new id, or "-1" when ExecuteScalar
        /// reports a negative value.
        /// </summary>
        public String addEmployeesTaskManagementIndex(String idEmployees, String idTaskManagement, int taskManagementIndexType, double taskManagementIndexValue)
        {
            // The key is generated here rather than by the database, so the caller gets the id
            // without reading the row back.
            String idEmployeesTaskManagementIndex = Guid.NewGuid().ToString();

            // The double goes through ToString and then has commas replaced by dots, so under a
            // culture with a comma decimal separator 2.5 prints as "2,5" and is sent as '2.5'. The
            // int type and the number are both quoted and left to SQL Server to convert.
            String queryString = String.Format(@"SET DATEFORMAT ymd
                INSERT INTO [EmployeesTaskManagementIndex] (idEmployeesTaskManagementIndex, idEmployees, idTaskManagement, taskManagementIndexType, taskManagementIndexValue, createdAt)
                    VALUES ('{0}', '{1}', '{2}', '{3}', '{4}', '{5}')",
                                                idEmployeesTaskManagementIndex, EscapeSqlLiteral(idEmployees), EscapeSqlLiteral(idTaskManagement), taskManagementIndexType, taskManagementIndexValue.ToString().Replace(",", "."), SharedUtils.DateTimeNowToString("yyyy-MM-dd HH:mm:ss"));

            // Any non-negative result counts as success, and the generated id is returned.
            if (ExecuteScalar(queryString) < 0)
                return "-1";

            return idEmployeesTaskManagementIndex;
        }

        /// <summary>
        /// Overwrites every editable column of one index row, matched by its id, and sets updatedAt
        /// to now. The ExecuteScalar result is passed back to the caller unchanged.
        /// </summary>
        public int updateEmployeesTaskManagementIndex(String idEmployeesTaskManagementIndex, String idEmployees, String idTaskManagement, int taskManagementIndexType, double taskManagementIndexValue)
        {
            // The update does not test deletedAt, so a soft-deleted row can still be changed
            // through this method.
            String queryString = String.Format(@"SET DATEFORMAT ymd
                                            UPDATE [EmployeesTaskManagementIndex]
                                               SET [idEmployees] = '{1}', [idTaskManagement] = '{2}', [taskManagementIndexType] = '{3}', [taskManagementIndexValue] = '{4}', updatedAt = '{5}'
                                             WHERE idEmployeesTaskManagementIndex = '{0}'", EscapeSqlLiteral(idEmployeesTaskManagementIndex), EscapeSqlLiteral(idEmployees), EscapeSqlLiteral(idTaskManagement), taskManagementIndexType, taskManagementIndexValue.ToString().Replace(",", "."), SharedUtils.DateTimeNowToString("yyyy-MM-dd HH:mm:ss"));

            return ExecuteScalar(queryString);
        }

        /// <summary>
        /// Soft-deletes one index row by setting deletedAt. The deletedAt IS NULL condition means a
        /// second call matches nothing, and the first deletion time is kept.
        /// </summary>
        public int deleteEmployeesTaskManagementIndex(String idEmployeesTaskManagementIndex)
        {
            String queryString = String.Format("UPDATE EmployeesTaskManagementIndex SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idEmployeesTaskManagementIndex = '{0}'", EscapeSqlLiteral(idEmployeesTaskManagementIndex), SharedUtils.DateTimeNowToString("yyyy-MM-dd HH:mm:ss"));

            return ExecuteScalar(queryString);
        }

        /// <summary>
        /// Builds a single, date-ordered change history for a comma-separated list of employees. It
        /// merges department moves from EmployeesDataChanged with schedule swaps from
        /// SchedulesChanges, each labelled by a fixed typeChange text and showing old and new
        /// names.
        /// </summary>
        public DataTable GetAllChanges(String listIdEmployees, DateTime startDate, DateTime endDate)
        {
            // The first half maps the stored old and new department ids to names through two
            // Department joins, and d3 adds the employee's current department. The second half
            // rebuilds a date from the separate year, month and day columns. LTRIM turns the
            // number into text and RIGHT('00'+…,2) pads it, so month 3 and day 7 become '03' and
            // '07' in a yyyyMMdd string. Style 105 gives dd-mm-yyyy text for display. UNION drops
            // identical rows.
            String queryString = String.Format(@"SELECT e.idEmployees, e.number, e.name, 'Departamento' as typeChange, d.name as oldValue, d2.name as newValue, CONVERT(varchar, edc.createdAt, 105) as date, edc.createdAt as originalDate, e.rhEmployeeNumber, d3.name as department

            FROM Employees e, EmployeesDataChanged edc, Department d, Department d2, Department d3

            WHERE e.deletedAt IS NULL AND e.idDepartment = d3.idDepartment
            AND edc.name = 'idDepartment' AND e.idEmployees = edc.idEmployees AND edc.oldValue = d.idDepartment AND edc.value = d2.idDepartment
            AND e.idEmployees in ({0}) AND edc.createdAt BETWEEN '{1}' AND '{2}'

            UNION

            SELECT e.idEmployees, e.number, e.name, 'Horário' as typeChange, s2.name as oldValue, s.name as newValue, 
            CONVERT(varchar,cast(CAST(sc.year as char(4)) + RIGHT('00' + LTRIM(sc.month),2) + RIGHT('00' + LTRIM(sc.day),2) AS Date), 105) as date, 
            cast(CAST(sc.year as char(4)) + RIGHT('00' + LTRIM(sc.month),2) + RIGHT('00' + LTRIM(sc.day),2) AS Datetime) as originalDate, e.rhEmployeeNumber, d3.name as department

            FROM Employees e, SchedulesChanges sc, Schedules s, Schedules s2, Department d3

            WHERE e.deletedAt IS NULL AND sc.deletedAt IS NULL AND e.idDepartment = d3.idDepartment 
            AND e.idEmployees = sc.idEmployee AND s.idSchedules = sc.idScheduleAfter AND s2.idSchedules = idScheduleBefore
            AND e.idEmployees in ({0}) AND cast(CAST(sc.year as char(4)) + RIGHT('00' + LTRIM(sc.month),2) + RIGHT('00' + LTRIM(sc.day),2) AS Datetime) BETWEEN '{1}' AND '{2}'

            ORDER BY originalDate", ToSqlInList(listIdEmployees), SharedUtils.DateTimeToString(startDate, "yyyy-MM-dd HH:mm:ss"), SharedUtils.DateTimeToString(endDate, "yyyy-MM-dd HH:mm:ss"));

            // A null list reaches the query as empty text, because ToSqlInList returns null for it
            // and String.Format writes null as nothing.
            DataSet ds = GetFromDB(queryString);

            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                    return ds.Tables[0];
            }

            // Sorting uses originalDate, the raw datetime, because the style 105 text in date
            // would not sort chronologically across months or years.
            Shared.Log.Info(queryString);

            Shared.Log.Error("Error GetAllChanges (" + listIdEmployees + ")!");
            return null;
        }

        /// <summary>
        /// Returns the non-deleted approval rows for one or more idGeneral values, newest first by
        /// createdAt. The input may be a comma-separated list, and it passes through
        /// CheckGuidStartAndEndChars and then ToSqlInList.
        /// </summary>
        public DataTable GetApprovalsById(String idGeneral)
        {
            String queryString = string.Format("SELECT *" +
                                            " FROM Approvals" +
                                            " WHERE deletedAt IS NULL AND idGeneral in ({0}) " +
                                            " ORDER BY createdAt DESC ", ToSqlInList(SharedUtils.CheckGuidStartAndEndChars(idGeneral)));
            DataSet ds = GetFromDB(queryString);
            if (ds != null)
            {
                if(ds.Tables.Count > 0)
                    return ds.Tables[0];
            }

            Shared.Log.Info(queryString);

            Shared.Log.Error("Error GetApprovalsById (" + idGeneral + ")!");
            return null;
        }

        /// <summary>
        /// Inserts one approval row with a new id and the current time as createdAt. It returns
        /// that id, or "-1" when ExecuteScalar reports a negative value.
        /// </summary>
        public String AddApprovals(String typeOfApproval, String idGeneral, String idEmployeesWhoApproved, int numberOfApprovals, int levelOfApproval, Boolean approved)
        {
            String idApprovals = Guid.NewGuid().ToString();

            // The bool is stored as the integer returned by SharedUtils.BoolToInt. The two counts
            // are written inside quotes and left to SQL Server to convert.
            String queryString = String.Format(@"SET DATEFORMAT ymd
                INSERT INTO [Approvals] (idApprovals, typeOfApproval, idGeneral, idEmployeesWhoApproved, numberOfApprovals, levelOfApproval, approved, createdAt)
                    VALUES ('{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}')",
                                                idApprovals, EscapeSqlLiteral(typeOfApproval), EscapeSqlLiteral(idGeneral), EscapeSqlLiteral(idEmployeesWhoApproved), numberOfApprovals, levelOfApproval, SharedUtils.BoolToInt(approved), SharedUtils.DateTimeNowToString("yyyy-MM-dd HH:mm:ss"));

            if (ExecuteScalar(queryString) < 0)
                return "-1";

            return idApprovals;
        }

        /// <summary>
        /// Rewrites who approved, the counts and the approved flag of one approval, and sets
        /// updatedAt to now. typeOfApproval and idGeneral are left as they are, and deleted rows
        /// are not excluded.
        /// </summary>
        public int UpdateApprovals(String idApprovals, String idEmployeesWhoApproved, int numberOfApprovals, int levelOfApproval, Boolean approved)
        {
            String queryString = String.Format(@"SET DATEFORMAT ymd
                                            UPDATE [Approvals]
                                               SET [idEmployeesWhoApproved] = '{1}', [numberOfApprovals] = '{2}', levelOfApproval = '{3}', approved = '{4}', updatedAt = '{5}'
                                             WHERE idApprovals = '{0}'", EscapeSqlLiteral(idApprovals), EscapeSqlLiteral(idEmployeesWhoApproved), numberOfApprovals, levelOfApproval, SharedUtils.BoolToInt(approved), SharedUtils.DateTimeNowToString("yyyy-MM-dd HH:mm:ss"));

            return ExecuteScalar(queryString);
        }

        /// <summary>
        /// Soft-deletes one approval by filling deletedAt. It only matches rows not yet deleted, so
        /// repeating the call keeps the first timestamp.
        /// </summary>
        public int DeleteApprovals(String idApprovals)
        {
            String queryString = String.Format("UPDATE Approvals SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idApprovals = '{0}'", EscapeSqlLiteral(idApprovals), SharedUtils.DateTimeNowToString("yyyy-MM-dd HH:mm:ss"));

            return ExecuteScalar(queryString);
        }

        /// <summary>
        /// Returns the whole DataSet, not just a table, of non-deleted employees whose
        /// typeOfApproval is non-zero, ordered by number. The typeOfApproval value is the one
        /// written by UpdateEmployeeTypeOfApproval.
        /// </summary>
        public DataSet getEmployeesToApprove()
        {
            // String.Format is called here with no arguments, so the text is used exactly as
            // written.
            String queryString = String.Format(@"SET DATEFORMAT ymd SELECT *
                FROM Employees
                WHERE deletedAt IS NULL 
                AND typeOfApproval <> 0 
                ORDER BY number ");

            DataSet ds = GetFromDB(queryString);
            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                    return ds;
            }

            Shared.Log.Error("Error getting getEmployeesDataChangedToApprove");
            return null;
        }

        /// <summary>
        /// Sets one employee's typeOfApproval and enable flag and stamps updatedAt. Setting
        /// typeOfApproval to a non-zero value is what makes the employee appear in
        /// getEmployeesToApprove.
        /// </summary>
        public int UpdateEmployeeTypeOfApproval(String idEmployees, int typeOfApproval, Boolean enable)
        {
            String queryString = String.Format(@"UPDATE Employees SET typeOfApproval = '{1}', enable = '{2}', updatedAt = '{3}' WHERE idEmployees = '{0}'", EscapeSqlLiteral(idEmployees), typeOfApproval, SharedUtils.BoolToInt(enable), SharedUtils.DateTimeNowToString("yyyy-MM-dd HH:mm:ss"));

            return ExecuteScalar(queryString);
        }

        /// <summary>
        /// Returns absences in a startDate range for a chosen approval state, picked by the state
        /// switch below. Employees are optionally narrowed by id, number or HR number list and by
        /// department. Every branch excludes deleted reasons, and some branches single out three
        /// fixed reason ids.
        /// </summary>
        public DataTable getEmployeesAbsencesDetailsWithStates(String idEmployees, String number, DateTime startDate, DateTime endDate, int state, String rhNumber, String idDepartment)
        {
            // The employee filters are exclusive in the order ids, then number, then rhNumber. If
            // both number and rhNumber are given, only number is used.
            String whereString = "";
            if (!String.IsNullOrEmpty(idEmployees))
            {
                idEmployees = SharedUtils.CheckGuidStartAndEndChars(idEmployees);
                whereString = string.Format("AND e.idEmployees in ({0})", ToSqlInList(idEmployees));
            }
            else if (!String.IsNullOrEmpty(number))
            {
                whereString = string.Format("AND e.number in ({0})", ToSqlInList(number));
            }
            else if (!String.IsNullOrEmpty(rhNumber))
            {
                whereString = string.Format("AND e.rhEmployeeNumber in ({0})", ToSqlInList(rhNumber));
            }

            // The department condition is added on top of whichever employee filter was chosen. It
            // may also stand alone, which is why it starts with a space.
            if (!String.IsNullOrEmpty(idDepartment))
            {
                whereString += String.Format(" AND e.idDepartment = '{0}' ", EscapeSqlLiteral(idDepartment));
            }

            // Each case differs only in its extra WHERE conditions on the two approval flags,
            // deletedAt and the fixed reason ids. The selected columns are the same in every case,
            // which case 7 relies on for its UNION.
            string queryString = "";
            switch (state)
            {
                // Deleted absences are kept here except those with one of the three fixed reason
                // ids, which appear only while not deleted. Unlike the other branches, this one
                // does not test ea.deletedAt.
                case 0:
                    //Todas
                    queryString = String.Format("SET dateformat ymd " +
                    "SELECT e.idEmployees, e.name, e.number, a.idAbsences, a.startDate, a.endDate, a.numberDays, a.comments, a.approved, a.approvedBySuperior, a.hours, a.minutes," +
                    "r.name as reasonName, r.backColor, r.textColor, r.countAbsenteeism, r.discountFromExpectedHours, (SELECT COUNT(*) FROM AbsencesJustification aj WHERE aj.idAbsences = a.idAbsences) as totalJustifications, " +
                    "a.deletedAt, r.idReasons, a.justify " +
                    "FROM Absences a, Reasons r, EmployeeAbsences ea, Employees e " +
                    "WHERE r.deletedAt IS NULL " +
                    "AND a.idAbsences = ea.idAbsences AND a.reason = r.idReasons AND ea.idEmployee = e.idEmployees " +
                    "AND a.startDate BETWEEN '{1}' AND '{2}' " +
                    "AND " +
                    "(" +
                        "(r.idReasons <> '64696ecc-4ffd-4e76-b646-67b947444cbb' AND r.idReasons <> 'de0032ab-357b-42e9-9188-d61592dbe2c5' AND r.idReasons <> '64696ecc-4ffd-4e76-b646-67b947444cbc')" +
                        "OR " +
                        "((r.idReasons = '64696ecc-4ffd-4e76-b646-67b947444cbb' OR r.idReasons = 'de0032ab-357b-42e9-9188-d61592dbe2c5' OR r.idReasons = '64696ecc-4ffd-4e76-b646-67b947444cbc') AND a.deletedAt IS NULL)" +
                    ")" +
                    "{0}" +
                    "ORDER BY a.startDate", whereString, SharedUtils.DateTimeToString(startDate, "yyyy-MM-dd HH:mm:ss"), SharedUtils.DateTimeToString(endDate, "yyyy-MM-dd HH:mm:ss"));
                    break;
                // Both approval flags must be 1, and neither the absence nor its employee link may
                // be deleted.
                case 1:
                    //Aprovados
                    queryString = String.Format("SET dateformat ymd " +
                    "SELECT e.idEmployees, e.name, e.number, a.idAbsences, a.startDate, a.endDate, a.numberDays, a.comments, a.approved, a.approvedBySuperior, a.hours, a.minutes," +
                    "r.name as reasonName, r.backColor, r.textColor, r.countAbsenteeism, r.discountFromExpectedHours, (SELECT COUNT(*) FROM AbsencesJustification aj WHERE aj.idAbsences = a.idAbsences) as totalJustifications, " +
                    "a.deletedAt, r.idReasons, a.justify " +
                    "FROM Absences a, Reasons r, EmployeeAbsences ea, Employees e " +
                    "WHERE r.deletedAt IS NULL " +
                    "AND a.idAbsences = ea.idAbsences AND a.reason = r.idReasons AND ea.idEmployee = e.idEmployees " +
                    "AND a.startDate BETWEEN '{1}' AND '{2}' " +
                    "AND a.approved = 1 AND a.approvedBySuperior = 1 AND a.deletedAt IS NULL AND ea.deletedAt IS NULL " +
                    "{0}" +
                    "ORDER BY a.startDate", whereString, SharedUtils.DateTimeToString(startDate, "yyyy-MM-dd HH:mm:ss"), SharedUtils.DateTimeToString(endDate, "yyyy-MM-dd HH:mm:ss"));
                    break;
                // Both flags 0 and nothing deleted, with no restriction on reason. This is the
                // union of what cases 6 and 8 return.
                case 2:
                    //Pendentes
                    queryString = String.Format("SET dateformat ymd " +
                    "SELECT e.idEmployees, e.name, e.number, a.idAbsences, a.startDate, a.endDate, a.numberDays, a.comments, a.approved, a.approvedBySuperior, a.hours, a.minutes," +
                    "r.name as reasonName, r.backColor, r.textColor, r.countAbsenteeism, r.discountFromExpectedHours, (SELECT COUNT(*) FROM AbsencesJustification aj WHERE aj.idAbsences = a.idAbsences) as totalJustifications, " +
                    "a.deletedAt, r.idReasons, a.justify " +
                    "FROM Absences a, Reasons r, EmployeeAbsences ea, Employees e " +
                    "WHERE r.deletedAt IS NULL " +
                    "AND a.idAbsences = ea.idAbsences AND a.reason = r.idReasons AND ea.idEmployee = e.idEmployees " +
                    "AND a.startDate BETWEEN '{1}' AND '{2}' " +
                    "AND a.approved = 0 AND a.approvedBySuperior = 0 AND a.deletedAt IS NULL AND ea.deletedAt IS NULL " +
                    "{0}" +
                    "ORDER BY a.startDate", whereString, SharedUtils.DateTimeToString(startDate, "yyyy-MM-dd HH:mm:ss"), SharedUtils.DateTimeToString(endDate, "yyyy-MM-dd HH:mm:ss"));
                    break;
                // Approved is 1 while approvedBySuperior is still 0, and nothing is deleted.
                case 3:
                    //Aguardam Aprovacao
                    queryString = String.Format("SET dateformat ymd " +
                    "SELECT e.idEmployees, e.name, e.number, a.idAbsences, a.startDate, a.endDate, a.numberDays, a.comments, a.approved, a.approvedBySuperior, a.hours, a.minutes," +
                    "r.name as reasonName, r.backColor, r.textColor, r.countAbsenteeism, r.discountFromExpectedHours, (SELECT COUNT(*) FROM AbsencesJustification aj WHERE aj.idAbsences = a.idAbsences) as totalJustifications, " +
                    "a.deletedAt, r.idReasons, a.justify " +
                    "FROM Absences a, Reasons r, EmployeeAbsences ea, Employees e " +
                    "WHERE r.deletedAt IS NULL " +
                    "AND a.idAbsences = ea.idAbsences AND a.reason = r.idReasons AND ea.idEmployee = e.idEmployees " +
                    "AND a.startDate BETWEEN '{1}' AND '{2}' " +
                    "AND a.approved = 1 AND a.approvedBySuperior = 0 AND a.deletedAt IS NULL AND ea.deletedAt IS NULL " +
                    "{0}" +
                    "ORDER BY a.startDate", whereString, SharedUtils.DateTimeToString(startDate, "yyyy-MM-dd HH:mm:ss"), SharedUtils.DateTimeToString(endDate, "yyyy-MM-dd HH:mm:ss"));
                    break;
                // A deleted absence with at least one flag at 0, except for the three fixed
                // reasons. A deleted row with one flag 1 and the other 0 matches both this case
                // and case 5.
                case 4:
                    //Reprovados
                    queryString = String.Format("SET dateformat ymd " +
                    "SELECT e.idEmployees, e.name, e.number, a.idAbsences, a.startDate, a.endDate, a.numberDays, a.comments, a.approved, a.approvedBySuperior, a.hours, a.minutes," +
                    "r.name as reasonName, r.backColor, r.textColor, r.countAbsenteeism, r.discountFromExpectedHours, (SELECT COUNT(*) FROM AbsencesJustification aj WHERE aj.idAbsences = a.idAbsences) as totalJustifications, " +
                    "a.deletedAt, r.idReasons, a.justify " +
                    "FROM Absences a, Reasons r, EmployeeAbsences ea, Employees e " +
                    "WHERE r.deletedAt IS NULL " +
                    "AND a.idAbsences = ea.idAbsences AND a.reason = r.idReasons AND ea.idEmployee = e.idEmployees " +
                    "AND a.startDate BETWEEN '{1}' AND '{2}' " +
                    "AND (a.approved = 0 OR a.approvedBySuperior = 0) AND a.deletedAt IS NOT NULL " +
                    "AND (r.idReasons <> '64696ecc-4ffd-4e76-b646-67b947444cbb' AND r.idReasons <> 'de0032ab-357b-42e9-9188-d61592dbe2c5' AND r.idReasons <> '64696ecc-4ffd-4e76-b646-67b947444cbc')" +
                    "{0}" +
                    "ORDER BY a.startDate", whereString, SharedUtils.DateTimeToString(startDate, "yyyy-MM-dd HH:mm:ss"), SharedUtils.DateTimeToString(endDate, "yyyy-MM-dd HH:mm:ss"));
                    break;
                // A deleted absence with at least one flag at 1. This case has no reason-id
                // exclusion.
                case 5:
                    //Eliminados
                    queryString = String.Format("SET dateformat ymd " +
                    "SELECT e.idEmployees, e.name, e.number, a.idAbsences, a.startDate, a.endDate, a.numberDays, a.comments, a.approved, a.approvedBySuperior, a.hours, a.minutes," +
                    "r.name as reasonName, r.backColor, r.textColor, r.countAbsenteeism, r.discountFromExpectedHours, (SELECT COUNT(*) FROM AbsencesJustification aj WHERE aj.idAbsences = a.idAbsences) as totalJustifications, " +
                    "a.deletedAt, r.idReasons, a.justify " +
                    "FROM Absences a, Reasons r, EmployeeAbsences ea, Employees e " +
                    "WHERE r.deletedAt IS NULL " +
                    "AND a.idAbsences = ea.idAbsences AND a.reason = r.idReasons AND ea.idEmployee = e.idEmployees " +
                    "AND a.startDate BETWEEN '{1}' AND '{2}' " +
                    "AND (a.approved = 1 OR a.approvedBySuperior = 1) AND a.deletedAt IS NOT NULL " +
                    "{0}" +
                    "ORDER BY a.startDate", whereString, SharedUtils.DateTimeToString(startDate, "yyyy-MM-dd HH:mm:ss"), SharedUtils.DateTimeToString(endDate, "yyyy-MM-dd HH:mm:ss"));
                    break;
                // Like case 2, but a row with either of the two listed reason ids is kept only if
                // updatedAt is set. A never-updated row with one of those reasons is left to case
                // 8.
                case 6:
                    //Pendentes por Colaborador
                    queryString = String.Format("SET dateformat ymd " +
                    "SELECT e.idEmployees, e.name, e.number, a.idAbsences, a.startDate, a.endDate, a.numberDays, a.comments, a.approved, a.approvedBySuperior, a.hours, a.minutes," +
                    "r.name as reasonName, r.backColor, r.textColor, r.countAbsenteeism, r.discountFromExpectedHours, (SELECT COUNT(*) FROM AbsencesJustification aj WHERE aj.idAbsences = a.idAbsences) as totalJustifications, " +
                    "a.deletedAt, r.idReasons, a.justify " +
                    "FROM Absences a, Reasons r, EmployeeAbsences ea, Employees e " +
                    "WHERE r.deletedAt IS NULL " +
                    "AND a.idAbsences = ea.idAbsences AND a.reason = r.idReasons AND ea.idEmployee = e.idEmployees " +
                    "AND a.startDate BETWEEN '{1}' AND '{2}' " +
                    "AND a.approved = 0 AND a.approvedBySuperior = 0 AND a.deletedAt IS NULL AND ea.deletedAt IS NULL " +
                    "AND (a.updatedAt IS NOT NULL OR (r.idReasons <> '64696ecc-4ffd-4e76-b646-67b947444cbb' AND r.idReasons <> '64696ecc-4ffd-4e76-b646-67b947444cbc'))" +
                    "{0}" +
                    "ORDER BY a.startDate", whereString, SharedUtils.DateTimeToString(startDate, "yyyy-MM-dd HH:mm:ss"), SharedUtils.DateTimeToString(endDate, "yyyy-MM-dd HH:mm:ss"));
                    break;
                // Unions the filters of cases 1, 3, 4 and 6 in that order. The single ORDER BY
                // applies to the combined result, and UNION removes rows that match more than one
                // part. The employee filter {0} is repeated in every part so each one is narrowed
                // the same way.
                case 7:
                    //Aprovados e Pendentes
                    queryString = String.Format(@"SET dateformat ymd

                    SELECT e.idEmployees, e.name, e.number, a.idAbsences, a.startDate, a.endDate, a.numberDays, a.comments, a.approved, a.approvedBySuperior, a.hours, a.minutes,
                    r.name as reasonName, r.backColor, r.textColor, r.countAbsenteeism, r.discountFromExpectedHours, (SELECT COUNT(*) FROM AbsencesJustification aj WHERE aj.idAbsences = a.idAbsences) as totalJustifications, 
                    a.deletedAt, r.idReasons, a.justify
                    FROM Absences a, Reasons r, EmployeeAbsences ea, Employees e
                    WHERE r.deletedAt IS NULL 
                    AND a.idAbsences = ea.idAbsences AND a.reason = r.idReasons AND ea.idEmployee = e.idEmployees
                    AND a.startDate BETWEEN '{1}' AND '{2}' 
                    AND a.approved = 1 AND a.approvedBySuperior = 1 AND a.deletedAt IS NULL AND ea.deletedAt IS NULL
                    {0}

                    UNION

                    SELECT e.idEmployees, e.name, e.number, a.idAbsences, a.startDate, a.endDate, a.numberDays, a.comments, a.approved, a.approvedBySuperior, a.hours, a.minutes,
                    r.name as reasonName, r.backColor, r.textColor, r.countAbsenteeism, r.discountFromExpectedHours, (SELECT COUNT(*) FROM AbsencesJustification aj WHERE aj.idAbsences = a.idAbsences) as totalJustifications, 
                    a.deletedAt, r.idReasons, a.justify
                    FROM Absences a, Reasons r, EmployeeAbsences ea, Employees e
                    WHERE r.deletedAt IS NULL 
                    AND a.idAbsences = ea.idAbsences AND a.reason = r.idReasons AND ea.idEmployee = e.idEmployees
                    AND a.startDate BETWEEN '{1}' AND '{2}' 
                    AND a.approved = 1 AND a.approvedBySuperior = 0 AND a.deletedAt IS NULL AND ea.deletedAt IS NULL
                    {0}

                    UNION

                    SELECT e.idEmployees, e.name, e.number, a.idAbsences, a.startDate, a.endDate, a.numberDays, a.comments, a.approved, a.approvedBySuperior, a.hours, a.minutes,
                    r.name as reasonName, r.backColor, r.textColor, r.countAbsenteeism, r.discountFromExpectedHours, (SELECT COUNT(*) FROM AbsencesJustification aj WHERE aj.idAbsences = a.idAbsences) as totalJustifications, 
                    a.deletedAt, r.idReasons, a.justify
                    FROM Absences a, Reasons r, EmployeeAbsences ea, Employees e
                    WHERE r.deletedAt IS NULL 
                    AND a.idAbsences = ea.idAbsences AND a.reason = r.idReasons AND ea.idEmployee = e.idEmployees
                    AND a.startDate BETWEEN '{1}' AND '{2}' 
                    AND (a.approved = 0 OR a.approvedBySuperior = 0) AND a.deletedAt IS NOT NULL 
                    AND (r.idReasons <> '64696ecc-4ffd-4e76-b646-67b947444cbb' AND r.idReasons <> 'de0032ab-357b-42e9-9188-d61592dbe2c5' AND r.idReasons <> '64696ecc-4ffd-4e76-b646-67b947444cbc')
                    {0}

                    UNION

                    SELECT e.idEmployees, e.name, e.number, a.idAbsences, a.startDate, a.endDate, a.numberDays, a.comments, a.approved, a.approvedBySuperior, a.hours, a.minutes,
                    r.name as reasonName, r.backColor, r.textColor, r.countAbsenteeism, r.discountFromExpectedHours, (SELECT COUNT(*) FROM AbsencesJustification aj WHERE aj.idAbsences = a.idAbsences) as totalJustifications, 
                    a.deletedAt, r.idReasons, a.justify
                    FROM Absences a, Reasons r, EmployeeAbsences ea, Employees e
                    WHERE r.deletedAt IS NULL 
                    AND a.idAbsences = ea.idAbsences AND a.reason = r.idReasons AND ea.idEmployee = e.idEmployees
                    AND a.startDate BETWEEN '{1}' AND '{2}' 
                    AND a.approved = 0 AND a.approvedBySuperior = 0 AND a.deletedAt IS NULL AND ea.deletedAt IS NULL 
                    AND (a.updatedAt IS NOT NULL OR (r.idReasons <> '64696ecc-4ffd-4e76-b646-67b947444cbb' AND r.idReasons <> '64696ecc-4ffd-4e76-b646-67b947444cbc'))
                    {0}

                    ORDER BY a.startDate", whereString, SharedUtils.DateTimeToString(startDate, "yyyy-MM-dd HH:mm:ss"), SharedUtils.DateTimeToString(endDate, "yyyy-MM-dd HH:mm:ss"));
                    break;
                // Both flags 0, not deleted, and the reason is one of the two ids that case 6
                // restricts. This case does not test updatedAt, so an updated row with such a
                // reason matches both case 6 and this case.
                case 8:
                    //Aguardando RH
                    queryString = String.Format("SET dateformat ymd " +
                    "SELECT e.idEmployees, e.name, e.number, a.idAbsences, a.startDate, a.endDate, a.numberDays, a.comments, a.approved, a.approvedBySuperior, a.hours, a.minutes," +
                    "r.name as reasonName, r.backColor, r.textColor, r.countAbsenteeism, r.discountFromExpectedHours, (SELECT COUNT(*) FROM AbsencesJustification aj WHERE aj.idAbsences = a.idAbsences) as totalJustifications, " +
                    "a.deletedAt, r.idReasons, a.justify " +
                    "FROM Absences a, Reasons r, EmployeeAbsences ea, Employees e " +
                    "WHERE r.deletedAt IS NULL " +
                    "AND a.idAbsences = ea.idAbsences AND a.reason = r.idReasons AND ea.idEmployee = e.idEmployees " +
                    "AND a.startDate BETWEEN '{1}' AND '{2}' " +
                    "AND a.approved = 0 AND a.approvedBySuperior = 0 AND a.deletedAt IS NULL AND ea.deletedAt IS NULL " +
                    "AND (r.idReasons = '64696ecc-4ffd-4e76-b646-67b947444cbb' OR r.idReasons = '64696ecc-4ffd-4e76-b646-67b947444cbc')" +
                    "{0}" +
                    "ORDER BY a.startDate", whereString, SharedUtils.DateTimeToString(startDate, "yyyy-MM-dd HH:mm:ss"), SharedUtils.DateTimeToString(endDate, "yyyy-MM-dd HH:mm:ss"));
                    break;
                // Any other state leaves queryString as the empty string, and that empty text is
                // what GetFromDB receives.
                default:
                    break;
            }
            
            // A null DataSet or one with no tables leads to the Info log of the query and a null
            // return.
            DataSet ds = GetFromDB(queryString);

            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                    return ds.Tables[0];
            }

            Shared.Log.Info(queryString);
            return null;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit between quotes in a SQL literal: O'x
        /// becomes O''x. Null passes through as null.
        /// </summary>
        private static String EscapeSqlLiteral(String value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Turns a comma-separated string into a list of quoted SQL literals for an IN clause.
        /// </summary>
        private static String ToSqlInList(String values)
        {
            // Null stays null, so the caller's String.Format writes nothing inside the
            // parentheses. An empty string instead splits into one empty item and yields ''.
            if (values == null)
                return null;

            // Commas always split, so a value that itself contains a comma cannot be passed as one
            // item.
            String[] items = values.Split(',');
            for (int i = 0; i < items.Length; i++)
            {
                String item = items[i].Trim();
                // An item already wrapped in single quotes is unwrapped, and its doubled quotes
                // are undone before escaping again. This stops quotes from being added twice. For
                // example, 'b''c' becomes b'c and then 'b''c' again, while a bare a becomes 'a'.
                if (item.Length >= 2 && item.StartsWith("'") && item.EndsWith("'"))
                    item = item.Substring(1, item.Length - 2).Replace("''", "'");
                // Each item is trimmed, escaped and quoted, so the input "a, 'b''c'" becomes
                // 'a','b''c'.
                items[i] = "'" + EscapeSqlLiteral(item) + "'";
            }
            // The items are joined without spaces, and their order and duplicates are kept as
            // given.
            return String.Join(",", items);
        }
    }
}
