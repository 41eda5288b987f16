/*
 * Exercises the Vacations, Week and Schedules classes built on a fresh Logic, with rows inserted
 * directly into the tables they read. Each test constructs the class under test with that Logic,
 * plus a schedule id or an employee and date for Schedules. It then checks the properties, out
 * values and text the class derives. _employee is only an id: no Employees row is inserted for it.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using time.track.logic;
using Xunit;
using static tests.TestDb;

namespace tests
{
    /// <summary>
    /// Vacations, Week and Schedules through Logic, on a database made from schema.sql.
    /// </summary>
    public class LogicTests
    {
        private readonly Logic _logic = NewLogic();
        private readonly string _employee = NewId();

        [Fact]
        public void VacationsListApprovedOnesUnlessAllAndTellTheDateAndColours()
        {
            _logic.Insert("Vacations", new { idVacations = NewId(), idEmployee = _employee, startDate = new DateTime(2026, 8, 3), endDate = new DateTime(2026, 8, 3, 23, 59, 59), numberDays = 1, approved = true });
            // numberDays 0.5 marks a half day. This vacation is also unapproved, so only the
            // second GetVacations call returns it.
            _logic.Insert("Vacations", new { idVacations = NewId(), idEmployee = _employee, startDate = new DateTime(2026, 9, 1), endDate = new DateTime(2026, 9, 1, 23, 59, 59), numberDays = 0.5, approved = false });
            Vacations vacations = new Vacations(_logic);

            // Without the second argument only approved vacations are loaded; passing true loads
            // both.
            ArrayList approved = vacations.GetVacations(_employee);
            ArrayList all = vacations.GetVacations(_employee, true);

            Assert.Equal(new[] { new DateTime(2026, 8, 3) }, approved.Cast<Vacations>().Select(v => v.StartDate));
            Assert.Equal(2, all.Count);
            // A time inside the approved day counts as on vacation, and reports approved, a full
            // day and the configured VacationsBackColor.
            Assert.True(vacations.IsOnVacationForDate(approved, new DateTime(2026, 8, 3, 17, 0, 0), false, out bool isApproved, out string textColor, out string backColor, out bool halfDay));
            Assert.True(isApproved);
            Assert.False(halfDay);
            Assert.Equal(_logic.Parameters.VacationsBackColor, backColor);
            // The next day is outside the vacation's range.
            Assert.False(vacations.IsOnVacationForDate(approved, new DateTime(2026, 8, 4), false, out _, out _, out _, out _));
            // On the unapproved half day the out values report not approved and halfDay, with a
            // fixed back colour.
            Assert.True(vacations.IsOnVacationForDate(all, new DateTime(2026, 9, 1, 12, 0, 0), true, out isApproved, out textColor, out backColor, out halfDay));
            Assert.False(isApproved);
            Assert.True(halfDay);
            Assert.Equal("#EFE15F", backColor);
            // The overload taking a single Vacations compares only that entry with the date.
            Assert.True(vacations.IsOnVacationForDate((Vacations)approved[0], new DateTime(2026, 8, 3)));
            Assert.False(vacations.IsOnVacationForDate((Vacations)approved[0], new DateTime(2026, 8, 2)));
        }

        [Fact]
        public void WeekIntervalTextNamesTheDaysAndMonths()
        {
            // Month names come from the current culture, so the expected text follows whatever
            // culture runs the tests. Index 0 is the first month.
            string[] months = CultureInfo.CurrentCulture.DateTimeFormat.MonthNames;

            // The start carries a time of day, and the week crosses a month boundary.
            Week week = new Week(_logic, new DateTime(2026, 1, 26, 15, 0, 0), new DateTime(2026, 2, 1));

            // The text gives day number and month name for each end, joined by "to". The start's
            // 15:00 does not show.
            Assert.Equal("26 " + months[0] + " to 1 " + months[1], week.WeekIntervalText);
            // The stop date given at midnight is moved to 23:59:59 of that day, so the whole last
            // day lies inside the week.
            Assert.Equal(new DateTime(2026, 2, 1, 23, 59, 59), week.StopWeek);
        }

        [Fact]
        public void ScheduleLoadsByIdPutsBreaksIntoTheDayWindowAndLabelsItself()
        {
            string night = NewId(), free = NewId();
            _logic.Insert("Schedules", new { idSchedules = night, name = "Night", entryHour = T(22), exitHour = T(6), minWorkHours = T(8), hourToChangeDay = T(12) });
            _logic.Insert("Schedules", new { idSchedules = free, name = "Free", isento = true, minWorkHours = T(7, 30) });
            // The break leaves at 02:00 and returns at 02:30. The four start and stop values are
            // widths measured from those times.
            _logic.Insert("SchedulesBreaks", new { idBreaks = NewId(), idSchedule = night, duration = T(0, 30), exitHour = T(2), entryHour = T(2, 30),
                startEntryHour = T(0, 15), stopEntryHour = T(0, 10), startExitHour = T(0, 5), stopExitHour = T(0, 20), proccessTimeAndMovs = true });

            Schedules schedule = new Schedules(_logic, night);
            DateTime start = new DateTime(2026, 3, 10, 12, 0, 0);
            // The window runs from noon to one second before the next noon, matching
            // hourToChangeDay 12, so the 02:00 break lands on the following date.
            schedule.LoadScheduleBreaks(start, start.AddDays(1).AddSeconds(-1));

            Assert.True(schedule.EmployeeHasSchedule);
            Assert.Equal("Night", schedule.Name);
            // Entry and exit are shown as HH:mm joined by a dash, even when exit is earlier than
            // entry.
            Assert.Equal("22:00 - 06:00", schedule.GetStartStopSchedule());
            Breaks breaks = Assert.IsType<Breaks>(Assert.Single(schedule.BreaksList));
            Assert.Equal(new DateTime(2026, 3, 11, 2, 0, 0), breaks.ExitHour);
            // 01:45 is the 02:00 exit minus the 15-minute startEntryHour.
            Assert.Equal(new DateTime(2026, 3, 11, 1, 45, 0), breaks.StartEntryHour);
            // 02:50 is the 02:30 return plus the 20-minute stopExitHour.
            Assert.Equal(new DateTime(2026, 3, 11, 2, 50, 0), breaks.StopExitHour);
            Assert.True(breaks.ProccessTimeAndMovs);
            // An isento schedule shows its name and minimum work hours instead of entry and exit.
            Assert.Equal("Free 07:30", new Schedules(_logic, free).GetStartStopSchedule());
            // This fixed id and an id with no row both produce the same placeholder text.
            Assert.Equal("Without schedule", new Schedules(_logic, "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af").GetStartStopSchedule());
            Assert.Equal("Without schedule", new Schedules(_logic, NewId()).GetStartStopSchedule());
        }

        [Fact]
        public void ScheduleInForceIsTheDaysChangeElseTheEmployeesElseTheCompanys()
        {
            string company = NewId(), own = NewId(), changed = NewId();
            // Each schedule row is named after its id, so IdSchedules can be compared directly
            // with the ids.
            foreach (string id in new[] { company, own, changed })
                _logic.Insert("Schedules", new { idSchedules = id, name = id });
            // Associations without idEmployee belong to no employee. The company schedule covers
            // weekDay 1 and 2.
            _logic.Insert("SchedulesAssociations", new { idSchedulesAssociations = NewId(), idSchedule = company, weekDay = 1 });
            _logic.Insert("SchedulesAssociations", new { idSchedulesAssociations = NewId(), idSchedule = company, weekDay = 2 });
            // The employee's own association covers only weekDay 1.
            _logic.Insert("SchedulesAssociations", new { idSchedulesAssociations = NewId(), idEmployee = _employee, idSchedule = own, weekDay = 1 });
            // Replaces own with changed only for the date one week after monday.
            _logic.Insert("SchedulesChanges", new { idSchedulesChanges = NewId(), idEmployee = _employee, idScheduleBefore = own, idScheduleAfter = changed, year = 2026, month = 3, day = 16 });
            // This date falls on a Monday. Since weekDay 1 resolves to it here, Tuesday is 2 and
            // Wednesday 3, as in DayOfWeek.
            DateTime monday = new DateTime(2026, 3, 9);

            // Tuesday has no association of the employee's own, so the company one applies and
            // ChangedSchedule is set.
            Schedules companys = new Schedules(_logic, _employee, monday.AddDays(1));
            Assert.Equal(company, companys.IdSchedules);
            Assert.True(companys.ChangedSchedule);
            // On Monday the employee's own association wins over the company's, and SchoolSchedule
            // is set.
            Schedules employees = new Schedules(_logic, _employee, monday);
            Assert.Equal(own, employees.IdSchedules);
            Assert.True(employees.SchoolSchedule);
            // A week later the SchedulesChanges row overrides the own association.
            Assert.Equal(changed, new Schedules(_logic, _employee, monday.AddDays(7)).IdSchedules);
            // Wednesday has no association of either kind, so no schedule is found.
            Assert.False(new Schedules(_logic, _employee, monday.AddDays(2)).EmployeeHasSchedule);
        }
    }
}
