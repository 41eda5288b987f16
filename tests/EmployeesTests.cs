/*
 * Checks the employee queries of the data layer against a fresh database. Each test builds its
 * rows through Logic.Insert, calls one DbMethods query or command, and compares the returned
 * DataTable columns or affected-row counts. xUnit creates a new instance for every test, so each
 * test gets its own Logic from NewLogic and its own default reason row from the constructor.
 * AddEmployee and AddAbsence fill the Employees, Absences and EmployeeAbsences tables the absence
 * queries read. Column flattens a result column to strings, so a whole result list, order
 * included, can be compared in one assert.
 */
using System;
using System.Data;
using System.Linq;
using time.track.logic;
using Xunit;
using static tests.TestDb;

namespace tests
{
    /// <summary>
    /// The data layer's given queries (Data.Employees) on a database made from schema.sql.
    /// </summary>
    public class EmployeesTests
    {
        /// <summary>
        /// The reporting window for the absence tests: an absence is listed only if it starts
        /// between Start and End, the last second of that month's final day.
        /// </summary>
        private static readonly DateTime Start = new DateTime(2026, 3, 1);
        private static readonly DateTime End = new DateTime(2026, 3, 31, 23, 59, 59);
        /// <summary>
        /// Reason id that the state filter treats on its own. State 8 lists only absences with this
        /// reason, and states 0 and 2 include them. States 6 and 7 leave them out.
        /// </summary>
        private const string AwaitingHrReason = "64696ecc-4ffd-4e76-b646-67b947444cbb";
        private readonly Logic _logic = NewLogic();
        /// <summary>
        /// Id of the reason row inserted in the constructor. AddAbsence uses it whenever no reason
        /// is passed.
        /// </summary>
        private readonly string _reason = NewId();

        public EmployeesTests()
        {
            _logic.Insert("Reasons", new { idReasons = _reason, name = "Doctor" });
        }

        /// <summary>
        /// Inserts an employee whose name is built from its number and returns its new id. A null
        /// rhEmployeeNumber or idDepartment is handed to Insert unchanged.
        /// </summary>
        private string AddEmployee(int number, string rhEmployeeNumber = null, string idDepartment = null, int typeOfApproval = 0)
        {
            string id = NewId();
            _logic.Insert("Employees", new { idEmployees = id, number, name = "Employee " + number, rhEmployeeNumber, idDepartment, typeOfApproval });
            return id;
        }

        /// <summary>
        /// Inserts an absence lasting eight hours from startDate, plus the EmployeeAbsences row
        /// that links it to idEmployee.
        /// </summary>
        private void AddAbsence(string idEmployee, string comments, DateTime startDate, bool approved = false, bool approvedBySuperior = false, DateTime? deletedAt = null, string reason = null)
        {
            string idAbsences = NewId();
            // Boxing a null DateTime? yields null, so the cast lets ?? substitute DBNull.Value.
            // Without the cast, DateTime? and DBNull have no common type and the expression does
            // not compile.
            _logic.Insert("Absences", new { idAbsences, startDate, endDate = startDate.AddHours(8), comments, approved, approvedBySuperior, reason = reason ?? _reason, deletedAt = (object)deletedAt ?? DBNull.Value });
            _logic.Insert("EmployeeAbsences", new { idEmployeeAbsences = NewId(), idAbsences, idEmployee });
        }

        private static string[] Column(DataTable dt, string column)
        {
            // Reads the column from every row in row order. ToString turns DBNull into an empty
            // string and numbers into their text, so asserts compare against strings such as "2".
            return dt.Rows.Cast<DataRow>().Select(r => r[column].ToString()).ToArray();
        }

        [Fact]
        public void AbsencesDetailsFilterByIdsOrNumbersAndKeepOnlyThoseStartingInThePeriod()
        {
            string first = AddEmployee(1), second = AddEmployee(2), third = AddEmployee(3);
            AddAbsence(first, "first", Start.AddDays(2));
            AddAbsence(second, "second", Start.AddDays(3));
            AddAbsence(third, "third", Start.AddDays(4));
            // Starts the day before Start, so it lies outside the period and must not appear even
            // when its employee is selected.
            AddAbsence(first, "began before", Start.AddDays(-1));

            // The id filter takes a comma-separated list, here with a space after the comma, and
            // returns only those employees' absences in the period.
            Assert.Equal(new[] { "first", "second" }, Column(_logic.DbMethods.getEmployeesAbsencesDetails(first + ", " + second, "", Start, End), "comments"));
            // The second filter matches the employee number given as text, so "3" selects the
            // third employee.
            Assert.Equal(new[] { "third" }, Column(_logic.DbMethods.getEmployeesAbsencesDetails("", "3", Start, End), "comments"));
            // Empty filters select every employee, yet the absence that began before Start is
            // still left out.
            Assert.Equal(new[] { "first", "second", "third" }, Column(_logic.DbMethods.getEmployeesAbsencesDetails("", "", Start, End), "comments"));
            // A null filter behaves like an empty string, for either filter.
            Assert.Equal(new[] { "third" }, Column(_logic.DbMethods.getEmployeesAbsencesDetails(null, "3", Start, End), "comments"));
            Assert.Equal(new[] { "first", "second", "third" }, Column(_logic.DbMethods.getEmployeesAbsencesDetails("", null, Start, End), "comments"));
        }

        [Fact]
        public void AbsencesWithStatesTellTheStatesApartAndFilterByRhNumberAndDepartment()
        {
            // Two distinct departments, so the department filter can pick out the employee. The
            // colleague matches only by RH2 or by other.
            string department = NewId(), other = NewId();
            string employee = AddEmployee(1, "RH1", department), colleague = AddEmployee(2, "RH2", other);
            // One absence per state. Both approvals set is approved, and neither set is pending.
            // Only approved set is awaiting the superior. deletedAt without approvals is rejected,
            // deletedAt with both approvals is eliminated, and AwaitingHrReason marks awaiting HR.
            AddAbsence(employee, "approved", Start.AddDays(1), true, true);
            AddAbsence(employee, "pending", Start.AddDays(2));
            AddAbsence(employee, "awaiting superior", Start.AddDays(3), true, false);
            AddAbsence(employee, "rejected", Start.AddDays(4), deletedAt: Start);
            AddAbsence(employee, "eliminated", Start.AddDays(5), true, true, Start);
            AddAbsence(employee, "awaiting HR", Start.AddDays(6), reason: AwaitingHrReason);
            AddAbsence(colleague, "colleague approved", Start.AddDays(7), true, true);

            // Entry i holds the comments expected for state i. State 0 is every state, 6 is
            // pending without awaiting HR, and 7 is everything except eliminated and awaiting HR.
            // The colleague's absence never appears because the id filter names only employee.
            string[][] expected = {
                new[] { "approved", "pending", "awaiting superior", "rejected", "eliminated", "awaiting HR" },
                new[] { "approved" },
                new[] { "pending", "awaiting HR" },
                new[] { "awaiting superior" },
                new[] { "rejected" },
                new[] { "eliminated" },
                new[] { "pending" },
                new[] { "approved", "pending", "awaiting superior", "rejected" },
                new[] { "awaiting HR" } };
            for (int state = 0; state <= 8; state++)
                Assert.Equal(expected[state], Column(_logic.DbMethods.getEmployeesAbsencesDetailsWithStates(employee, "", Start, End, state, "", ""), "comments"));

            // With no id filter, the RH employee number alone narrows the list to the colleague.
            Assert.Equal(new[] { "colleague approved" }, Column(_logic.DbMethods.getEmployeesAbsencesDetailsWithStates("", "", Start, End, 1, "RH2", ""), "comments"));
            // The department filter alone picks the employee's approved absence and drops the
            // colleague, who is in the other department.
            Assert.Equal(new[] { "approved" }, Column(_logic.DbMethods.getEmployeesAbsencesDetailsWithStates("", "", Start, End, 1, "", department), "comments"));
        }

        [Fact]
        public void TaskManagementIndexesAreAddedListedUpdatedAndDeletedOnce()
        {
            string employee = AddEmployee(1), packing = NewId(), cutting = NewId();
            _logic.Insert("TaskManagement", new { idTaskManagement = packing, name = "Packing" });
            _logic.Insert("TaskManagement", new { idTaskManagement = cutting, name = "Cutting" });

            // Returns the new index row's id, which the update and delete calls below need.
            string packingIndex = _logic.DbMethods.addEmployeesTaskManagementIndex(employee, packing, 1, 1.5);
            _logic.DbMethods.addEmployeesTaskManagementIndex(employee, cutting, 2, 2.25);

            // The list comes back with Cutting before Packing, although Packing was added first.
            Assert.Equal(new[] { "Cutting", "Packing" }, Column(_logic.DbMethods.getEmployeesTaskManagementIndex(employee), "name"));
            // Returns the affected row count, 1 for the existing index. The type moves from 1 to 3
            // and the value from 1.5 to 0.75.
            Assert.Equal(1, _logic.DbMethods.updateEmployeesTaskManagementIndex(packingIndex, employee, packing, 3, 0.75));
            // Single fails the test unless exactly one index row matches this employee and task.
            DataRow row = _logic.DbMethods.getEmployeesTaskManagementIndexByTaskManagement(employee, packing).Rows.Cast<DataRow>().Single();
            Assert.Equal(3, row["taskManagementIndexType"]);
            Assert.Equal(0.75, row["taskManagementIndexValue"]);

            Assert.Equal(1, _logic.DbMethods.deleteEmployeesTaskManagementIndex(packingIndex));
            // A second delete of the same id affects no rows and returns 0 rather than throwing.
            Assert.Equal(0, _logic.DbMethods.deleteEmployeesTaskManagementIndex(packingIndex));
            Assert.Equal(new[] { "Cutting" }, Column(_logic.DbMethods.getEmployeesTaskManagementIndex(employee), "name"));
        }

        [Fact]
        public void AllChangesJoinDepartmentAndScheduleChangesInThePeriodSortedByDate()
        {
            string sales = NewId(), stock = NewId(), day = NewId(), night = NewId();
            _logic.Insert("Department", new { idDepartment = sales, name = "Sales" });
            _logic.Insert("Department", new { idDepartment = stock, name = "Stock" });
            _logic.Insert("Schedules", new { idSchedules = day, name = "Day" });
            _logic.Insert("Schedules", new { idSchedules = night, name = "Night" });
            string employee = AddEmployee(1, idDepartment: stock);
            // A department change is stored as a generic data change, named after the idDepartment
            // column, with old and new department ids as its values.
            _logic.Insert("EmployeesDataChanged", new { idEmployeesDataChanged = NewId(), idEmployees = employee, name = "idDepartment", oldValue = sales, value = stock, createdAt = new DateTime(2026, 3, 20, 10, 0, 0) });
            // Schedule changes store year, month and day separately. This one falls inside the
            // period, while the next one is in the following month and must be left out.
            _logic.Insert("SchedulesChanges", new { idSchedulesChanges = NewId(), idEmployee = employee, idScheduleBefore = day, idScheduleAfter = night, year = 2026, month = 3, day = 5 });
            _logic.Insert("SchedulesChanges", new { idSchedulesChanges = NewId(), idEmployee = employee, idScheduleBefore = night, idScheduleAfter = day, year = 2026, month = 4, day = 5 });

            DataTable dt = _logic.DbMethods.GetAllChanges(employee, Start, End);

            // Both changes come back sorted by date and formatted day-month-year with dashes. The
            // schedule change comes first, though it was inserted second.
            Assert.Equal(new[] { "05-03-2026", "20-03-2026" }, Column(dt, "date"));
            // Ids are resolved to names: the schedule row reads Day to Night and the department
            // row reads Sales to Stock.
            Assert.Equal(new[] { "Day", "Sales" }, Column(dt, "oldValue"));
            Assert.Equal(new[] { "Night", "Stock" }, Column(dt, "newValue"));
            // department holds the employee's current department on every row, not the department
            // the change refers to.
            Assert.Equal(new[] { "Stock", "Stock" }, Column(dt, "department"));
        }

        [Fact]
        public void ApprovalsOfSeveralIdsComeNewestFirstAndAreAddedUpdatedAndDeleted()
        {
            string first = NewId(), second = NewId(), approver = NewId();
            _logic.Insert("Approvals", new { idApprovals = NewId(), typeOfApproval = "absence", idGeneral = first, levelOfApproval = 1, createdAt = Start });
            _logic.Insert("Approvals", new { idApprovals = NewId(), typeOfApproval = "absence", idGeneral = second, levelOfApproval = 2, createdAt = Start.AddDays(2) });
            // Three approvals created on different days. The third belongs to an unrelated id and
            // must not be returned.
            _logic.Insert("Approvals", new { idApprovals = NewId(), typeOfApproval = "absence", idGeneral = NewId(), levelOfApproval = 3, createdAt = Start.AddDays(1) });
            // Here the ids are comma-separated without spaces. Rows come newest createdAt first,
            // so second (level 2) precedes first (level 1).
            Assert.Equal(new[] { "2", "1" }, Column(_logic.DbMethods.GetApprovalsById(first + "," + second), "levelOfApproval"));

            // Returns the new approval's id. It shares idGeneral with the level-1 approval
            // inserted above.
            string added = _logic.DbMethods.AddApprovals("absence", first, approver, 1, 4, false);
            // The update moves the level from 4 to 5 and approved from false to true, and returns
            // the affected row count.
            Assert.Equal(1, _logic.DbMethods.UpdateApprovals(added, approver, 2, 5, true));
            // Two rows now share first's id, so the added one is picked out by its idApprovals.
            DataRow row = _logic.DbMethods.GetApprovalsById(first).Rows.Cast<DataRow>().Single(r => r["idApprovals"].ToString() == added);
            Assert.Equal(5, row["levelOfApproval"]);
            Assert.True((bool)row["approved"]);

            Assert.Equal(1, _logic.DbMethods.DeleteApprovals(added));
            // Only the originally inserted level-1 approval is left for first.
            Assert.Equal(new[] { "1" }, Column(_logic.DbMethods.GetApprovalsById(first), "levelOfApproval"));
        }

        [Fact]
        public void EmployeesToApproveAreThoseWithATypeOfApproval()
        {
            // Employee 2 is inserted with a type of approval, employee 1 with none, and employee 3
            // gets one only through the update below.
            string second = AddEmployee(2, typeOfApproval: 1);
            AddEmployee(1);
            string third = AddEmployee(3);

            // Sets type 2 with enable false on the third employee and reports one affected row.
            Assert.Equal(1, _logic.DbMethods.UpdateEmployeeTypeOfApproval(third, 2, false));

            DataTable dt = _logic.DbMethods.getEmployeesToApprove().Tables[0];
            // Employee 1, whose type stays 0, is left out. The result lists second before third.
            Assert.Equal(new[] { second, third }, Column(dt, "idEmployees"));
            // Rows[1] is the third employee, whose enable flag the update cleared.
            Assert.False((bool)dt.Rows[1]["enable"]);
        }
    }
}
