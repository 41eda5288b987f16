/*
 * Drives Core.ResumeWorkHours over one day of clockings, then reads that day's WorkResume row back
 * through GetWorkResume and checks its hours and flags. The constructor stores the employee with a
 * department, the office schedule with its tolerance widths, and its lunch break. Each test then
 * associates a schedule, inserts Movements and, where needed, vacations, holidays, absences or
 * parameter changes before calling Resume. Duration columns come back as DateTime values whose
 * time of day is the amount, which Hours extracts.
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
    /// Core.ResumeWorkHours run as a caller runs it, each case reading the stored summary back.
    /// The office schedule runs 09:00 to 18:00 with 8 h expected and a 13:00 to 14:00 lunch, which
    /// a day of a single entry and exit shorter than 6 h keeps.
    /// </summary>
    public class ResumeWorkHoursTests
    {
        private static readonly DateTime Day = new DateTime(2026, 3, 10); // a Tuesday
        private readonly Logic _logic = NewLogic();
        private readonly string _employee = NewId();
        private readonly string _office = NewId();
        /// <summary>
        /// The employee's department, which lets a department holiday that applies be told apart
        /// from one that does not.
        /// </summary>
        private readonly string _department = NewId();

        public ResumeWorkHoursTests()
        {
            _logic.Insert("Employees", new { idEmployees = _employee, number = 1, name = "Ana", idDepartment = _department });
            _logic.Insert("Schedules", new { idSchedules = _office, name = "Office", minWorkHours = T(8), entryHour = T(9), exitHour = T(18),
                startEntryHour = T(0, 30), stopEntryHour = T(0, 10), startExitHour = T(0, 10), stopExitHour = T(0, 30), notDiscountBreakIfWorkLessThan = T(6) });
            // The one-hour lunch from 13:00 to 14:00, with a 30-minute window on both sides of
            // each end.
            _logic.Insert("SchedulesBreaks", new { idBreaks = NewId(), idSchedule = _office, duration = T(1), exitHour = T(13), entryHour = T(14),
                startEntryHour = T(0, 30), stopEntryHour = T(0, 30), startExitHour = T(0, 30), stopExitHour = T(0, 30), countToRemoveLunchHour = true, proccessTimeAndMovs = true });
        }

        /// <summary>
        /// Associates the schedule with all seven weekdays, 0 to 6, so whichever day is summarised
        /// finds it.
        /// </summary>
        private void Associate(string idSchedule)
        {
            for (int weekDay = 0; weekDay < 7; weekDay++)
                _logic.Insert("SchedulesAssociations", new { idSchedulesAssociations = NewId(), idEmployee = _employee, idSchedule, weekDay });
        }

        /// <summary>
        /// Each date becomes one Movements row with no entry or exit flag, so only the count and
        /// order of clockings vary between tests.
        /// </summary>
        private void Clock(params DateTime[] dates)
        {
            foreach (DateTime date in dates)
                _logic.Insert("Movements", new { idMovements = NewId(), idEmployee = _employee, date });
        }

        /// <summary>
        /// Runs the summary as a caller would, then requires exactly one WorkResume row for that
        /// day. Passing day as both bounds selects only that day.
        /// </summary>
        private DataRow Resume(DateTime day, bool closeDays = false)
        {
            // ResumeWorkHours returns false when the day is not worked out, as with an unknown
            // employee, so the assert stops the test at that point.
            Assert.True(_logic.Core.ResumeWorkHours(_employee, day, closeDays, true, null));
            DataTable dt = _logic.DbMethods.GetWorkResume(day, day, _employee, "", false, false, false, false, false, false);
            Assert.Single(dt.Rows);
            return dt.Rows[0];
        }

        private static TimeSpan Hours(DataRow row, string column)
        {
            // A duration of 8 h reads back as a DateTime at 08:00, so its TimeOfDay is the amount.
            return ((DateTime)row[column]).TimeOfDay;
        }

        [Fact]
        public void NormalDayWithClockedLunchAppliesTolerancesAndCountsExtraTime()
        {
            Associate(_office);
            // Entry 10 min early, lunch out at 13:05 and back at 13:55, exit 40 min late.
            Clock(Day.AddHours(8).AddMinutes(50), Day.AddHours(13).AddMinutes(5), Day.AddHours(13).AddMinutes(55), Day.AddHours(18).AddMinutes(40));

            DataRow row = Resume(Day);

            Assert.Equal(_office, row["idSchedule"].ToString());
            Assert.Equal(TimeSpan.FromHours(8), Hours(row, "expectedHours"));
            Assert.Equal(TimeSpan.FromHours(8), Hours(row, "workHours"));
            // The 08:50 entry adds nothing. The 50-minute lunch taken within its windows leaves
            // the expected 8 h counted, and 18:00 to 18:40 becomes extra.
            Assert.Equal(TimeSpan.FromMinutes(40), Hours(row, "extraHours"));
            // breakHours records the lunch actually taken, 50 min, beside the 1 h expected.
            Assert.Equal(TimeSpan.FromMinutes(50), Hours(row, "breakHours"));
            Assert.Equal(TimeSpan.FromHours(1), Hours(row, "breakHoursExpected"));
            Assert.False((bool)row["isFault"]);
            Assert.False((bool)row["isLate"]);
        }

        [Fact]
        public void ClockedLunchLeavesAShortDayAsASingleEntryAndExitThatKeepsItsLunch()
        {
            Associate(_office);
            // 09:00 to 13:10 plus 13:50 to 15:00 makes 4:10 plus 1:10, 5:20 in all.
            Clock(Day.AddHours(9), Day.AddHours(13).AddMinutes(10), Day.AddHours(13).AddMinutes(50), Day.AddHours(15));

            DataRow row = Resume(Day);

            // That is under 6 h, so no lunch is deducted and discountLunchHour stays false.
            Assert.Equal(new TimeSpan(5, 20, 0), Hours(row, "workHours"));
            Assert.False((bool)row["discountLunchHour"]);
        }

        [Fact]
        public void UnclockedLunchIsDeducted()
        {
            Associate(_office);
            // 09:00 to 18:00 with no clocking at lunch: 9 h less the 1 h lunch gives exactly the 8
            // h expected, so nothing is extra.
            Clock(Day.AddHours(9), Day.AddHours(18));

            DataRow row = Resume(Day);

            Assert.Equal(TimeSpan.FromHours(8), Hours(row, "workHours"));
            Assert.Equal(TimeSpan.Zero, Hours(row, "extraHours"));
            Assert.Equal(TimeSpan.Zero, Hours(row, "breakHours"));
            Assert.True((bool)row["discountLunchHour"]);
        }

        [Fact]
        public void IsentoScheduleTakesNoTolerancesAndDeductsItsBreakTime()
        {
            string free = NewId();
            // Isento schedule with 1 h of break time and 8 h expected. entryHour and stopEntryHour
            // are set, yet the test expects no tolerance to apply.
            _logic.Insert("Schedules", new { idSchedules = free, name = "Free", isento = true, minWorkHours = T(8), isentoBreakTime = T(1), entryHour = T(9), stopEntryHour = T(1) });
            Associate(free);
            // 09:30 to 19:00 is 9:30. Less the 1 h break that is 8:30, counted as 8 h worked and
            // 30 min extra, and the late start is not trimmed.
            Clock(Day.AddHours(9).AddMinutes(30), Day.AddHours(19));

            DataRow row = Resume(Day);

            Assert.True((bool)row["isIsento"]);
            Assert.Equal(TimeSpan.FromHours(1), Hours(row, "breakHoursExpected"));
            Assert.Equal(TimeSpan.FromHours(8), Hours(row, "workHours"));
            Assert.Equal(TimeSpan.FromMinutes(30), Hours(row, "extraHours"));
        }

        [Fact]
        public void OvernightScheduleCountsTheShiftInTheDayThatHourToChangeDayOpens()
        {
            string night = NewId();
            // Overnight shift from 22:00 to 06:00 with 15-minute windows. hourToChangeDay 12 makes
            // the day run from noon to noon.
            _logic.Insert("Schedules", new { idSchedules = night, name = "Night", minWorkHours = T(8), entryHour = T(22), exitHour = T(6), hourToChangeDay = T(12),
                startEntryHour = T(0, 15), stopEntryHour = T(0, 15), startExitHour = T(0, 15), stopExitHour = T(0, 15) });
            Associate(night);
            // 05:55 falls before noon and so belongs to the previous day. Only 21:50 and the next
            // morning's 06:10 fall in this day.
            Clock(Day.AddHours(5).AddMinutes(55), Day.AddHours(21).AddMinutes(50), Day.AddDays(1).AddHours(6).AddMinutes(10));

            DataRow row = Resume(Day);

            // The summarised day starts at noon and ends one second before the next noon.
            Assert.Equal(Day.AddHours(12), row["startOfDay"]);
            Assert.Equal(Day.AddDays(1).AddHours(12).AddSeconds(-1), row["endOfDay"]);
            // Both clockings sit within 15 min of 22:00 and 06:00, so the shift counts as its 8 h.
            Assert.Equal(TimeSpan.FromHours(8), Hours(row, "workHours"));
            Assert.False((bool)row["isFault"]);
            // The two clockings in the window form a pair, so ignoredException stays false.
            Assert.False((bool)row["ignoredException"]);
        }

        [Fact]
        public void DayWithoutScheduleCountsAllWorkAsExtra()
        {
            // No association is made, so the employee has no schedule that day.
            Clock(Day.AddHours(9), Day.AddHours(13));

            DataRow row = Resume(Day);

            // The row still records a fixed schedule id. Nothing is expected, and the 4 h from
            // 09:00 to 13:00 all count as extra.
            Assert.Equal("0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af", row["idSchedule"].ToString());
            Assert.Equal(TimeSpan.Zero, Hours(row, "expectedHours"));
            Assert.Equal(TimeSpan.FromHours(4), Hours(row, "extraHours"));
        }

        [Fact]
        public void VacationDayExpectsNothingAndHalfDayVacationExpectsHalf()
        {
            Associate(_office);
            // A full approved vacation on Day, and an approved half day (numberDays 0.5) on the
            // next day.
            _logic.Insert("Vacations", new { idVacations = NewId(), idEmployee = _employee, startDate = Day, endDate = Day.AddDays(1).AddSeconds(-1), numberDays = 1, approved = true });
            DateTime next = Day.AddDays(1);
            _logic.Insert("Vacations", new { idVacations = NewId(), idEmployee = _employee, startDate = next, endDate = next.AddDays(1).AddSeconds(-1), numberDays = 0.5, approved = true });
            // On the half day, 09:00 to 13:30 is 4:30 against the 4 h left expected.
            Clock(next.AddHours(9), next.AddHours(13).AddMinutes(30));

            DataRow row = Resume(Day);
            DataRow halfDay = Resume(next);

            Assert.True((bool)row["isOnVacations"]);
            // The full vacation day expects nothing, so a day without clockings is no fault.
            Assert.Equal(TimeSpan.Zero, Hours(row, "expectedHours"));
            Assert.False((bool)row["isFault"]);
            Assert.Equal(TimeSpan.FromHours(4), Hours(halfDay, "expectedHours"));
            Assert.Equal(TimeSpan.FromHours(4), Hours(halfDay, "workHours"));
            // Half of 8 h is expected, and the 30 min beyond it are extra.
            Assert.Equal(TimeSpan.FromMinutes(30), Hours(halfDay, "extraHours"));
        }

        [Fact]
        public void WorkedVacationIsCancelledWhenDiscountVacationsIfWork()
        {
            Associate(_office);
            // With DiscountVacationsIfWork set, clockings on a vacation day cancel the vacation.
            _logic.Parameters.DiscountVacationsIfWork = true;
            string vacation = NewId();
            _logic.Insert("Vacations", new { idVacations = vacation, idEmployee = _employee, startDate = Day, endDate = Day.AddDays(1).AddSeconds(-1), numberDays = 1, approved = true });
            // The year's summary already counts 5 days used, so the cancelled day shows as one day
            // returned.
            _logic.Insert("VacationsResume", new { idVacationsResume = NewId(), idEmployee = _employee, year = 2026, total = 22, used = 5 });
            Clock(Day.AddHours(9), Day.AddHours(18));

            DataRow row = Resume(Day);

            // The day is worked out normally: 9 h less the lunch.
            Assert.False((bool)row["isOnVacations"]);
            Assert.Equal(TimeSpan.FromHours(8), Hours(row, "workHours"));
            // The vacation is gone even from the list that includes unapproved ones, and used
            // drops from 5 to 4.0, read back as a double.
            Assert.Equal(0, _logic.DbMethods.getEmployeeVacations(_employee, true).Rows.Count);
            Assert.Equal(4.0, _logic.DbMethods.GetEmployeeYearVacationsResume(_employee, 2026).Rows[0]["used"]);
        }

        [Fact]
        public void HolidayExpectsNothingAndHalfDayHolidayOfTheDepartmentExpectsHalf()
        {
            Associate(_office);
            // This holiday has no department and applies to everyone. The half day applies only to
            // the employee's department, and the third belongs to another department.
            _logic.Insert("Holidays", new { idHolidays = NewId(), date = Day, name = "National" });
            _logic.Insert("Holidays", new { idHolidays = NewId(), date = Day.AddDays(1), name = "Local", halfDay = true, idDepartment = _department });
            _logic.Insert("Holidays", new { idHolidays = NewId(), date = Day.AddDays(2), name = "Elsewhere", idDepartment = NewId() });

            DataRow holiday = Resume(Day);
            DataRow halfDay = Resume(Day.AddDays(1));
            DataRow workDay = Resume(Day.AddDays(2));

            // A full holiday is flagged isSpecialWeekend, expects nothing, and is no fault
            // although nothing is clocked.
            Assert.True((bool)holiday["isSpecialWeekend"]);
            Assert.Equal(TimeSpan.Zero, Hours(holiday, "expectedHours"));
            Assert.False((bool)holiday["isFault"]);
            // The half-day department holiday is flagged isHolidayWeekend instead and expects half
            // of 8 h.
            Assert.True((bool)halfDay["isHolidayWeekend"]);
            Assert.Equal(TimeSpan.FromHours(4), Hours(halfDay, "expectedHours"));
            Assert.False((bool)workDay["isSpecialWeekend"]);
            // Another department's holiday is ignored, so the unclocked day is an ordinary fault.
            Assert.True((bool)workDay["isFault"]);
        }

        [Fact]
        public void AbsenceThatDiscountsLowersTheExpectedHours()
        {
            Associate(_office);
            string reason = NewId(), absence = NewId();
            // discountFromExpectedHours makes the absence's duration come off the expected hours.
            _logic.Insert("Reasons", new { idReasons = reason, name = "Doctor", discountFromExpectedHours = true });
            // An approved afternoon absence of 3 h 30, from 14:30 to 18:00.
            _logic.Insert("Absences", new { idAbsences = absence, startDate = Day.AddHours(14).AddMinutes(30), endDate = Day.AddHours(18), hours = 3, minutes = 30, reason, approved = true, approvedBySuperior = true });
            _logic.Insert("EmployeeAbsences", new { idEmployeeAbsences = NewId(), idAbsences = absence, idEmployee = _employee });
            // Clocked 09:00 to 13:40, which is 4:40.
            Clock(Day.AddHours(9), Day.AddHours(13).AddMinutes(40));

            DataRow row = Resume(Day);

            Assert.True((bool)row["isOnAbsence"]);
            // 8 h less 3:30 leaves 4:30 expected. 4:30 of the 4:40 count as work and the remaining
            // 10 min as extra.
            Assert.Equal(new TimeSpan(4, 30, 0), Hours(row, "expectedHours"));
            Assert.Equal(new TimeSpan(4, 30, 0), Hours(row, "workHours"));
            Assert.Equal(TimeSpan.FromMinutes(10), Hours(row, "extraHours"));
            Assert.Equal(new TimeSpan(3, 30, 0), Hours(row, "dayAbsenceTime"));
            // The absence covers the rest of the day, so the day is no fault.
            Assert.False((bool)row["isFault"]);
        }

        [Fact]
        public void LateEntryAndLateReturnFromLunchAddUp()
        {
            Associate(_office);
            // Entry 40 min late, and lunch back at 14:45, 45 min after 14:00.
            Clock(Day.AddHours(9).AddMinutes(40), Day.AddHours(13), Day.AddHours(14).AddMinutes(45), Day.AddHours(18));

            DataRow row = Resume(Day);

            Assert.True((bool)row["isLate"]);
            // 40 plus 45 min gives 1:25 of lateness, each measured from the scheduled 09:00 and
            // 14:00.
            Assert.Equal(new TimeSpan(1, 25, 0), Hours(row, "lateTime"));
            // 09:40 to 13:00 is 3:20 and 14:45 to 18:00 is 3:15, together 6:35 with nothing extra.
            Assert.Equal(new TimeSpan(6, 35, 0), Hours(row, "workHours"));
            Assert.Equal(TimeSpan.Zero, Hours(row, "extraHours"));
        }

        [Fact]
        public void FaultDayGetsAPendingAbsenceForHrWhenTheMonthIsWorkedOut()
        {
            Associate(_office);
            // The day before is a full 09:00 to 18:00. Day has only 19:00 to 20:00, after the
            // schedule's exit.
            Clock(Day.AddDays(-1).AddHours(9), Day.AddDays(-1).AddHours(18), Day.AddHours(19), Day.AddHours(20));

            Assert.False((bool)Resume(Day.AddDays(-1))["isFault"]);
            Assert.True((bool)Resume(Day)["isFault"]);
            // The following day is summarised too before the pending absences are read.
            Resume(Day.AddDays(1));

            // State 8 over the three days returns exactly one absence, starting at Day's midnight.
            DataTable awaitingHr = _logic.DbMethods.getEmployeesAbsencesDetailsWithStates(_employee, "", Day.AddDays(-1), Day.AddDays(2), 8, "", "");
            Assert.Equal(Day, Assert.Single(awaitingHr.Rows.Cast<DataRow>())["startDate"]);
        }

        [Fact]
        public void ClosedDayIsSkipped()
        {
            // A WorkResume row already exists for the day, closed, with 3 h worked.
            _logic.Insert("WorkResume", new { idWorkResume = NewId(), idEmployee = _employee, date = Day, startOfDay = Day, endOfDay = Day.AddDays(1).AddSeconds(-1), closed = true, workHours = T(3) });
            Associate(_office);
            Clock(Day.AddHours(9), Day.AddHours(18));

            DataRow row = Resume(Day);

            // IgnoredRecalc reports that the closed day was not recalculated, so the stored 3 h
            // stays despite 9 h of clockings.
            Assert.True(_logic.Core.IgnoredRecalc);
            Assert.Equal(TimeSpan.FromHours(3), Hours(row, "workHours"));
        }

        [Fact]
        public void UnknownEmployeeIsNotWorkedOut()
        {
            // An employee id with no Employees row makes ResumeWorkHours return false.
            Assert.False(_logic.Core.ResumeWorkHours(NewId(), Day, false, false, null));
        }

        [Fact]
        public void OddClockingsAreClosedAutomaticallyOnlyWhenAskedAndOnceOnRecalculation()
        {
            Associate(_office);
            // AutomaticOutOnDayEnd lets an odd set of clockings be closed by an automatic exit
            // when closeDays is passed.
            _logic.Parameters.AutomaticOutOnDayEnd = true;
            // Three clockings: entry, lunch out and lunch back, with no exit.
            Clock(Day.AddHours(9), Day.AddHours(13), Day.AddHours(14));

            // Running twice with closeDays checks that the automatic exit is added once, not once
            // per run.
            Resume(Day, true);
            DataRow row = Resume(Day, true);

            // The automatic exit at the schedule's 18:00 gives 09:00 to 13:00 plus 14:00 to 18:00,
            // which is 8 h.
            Assert.Equal(TimeSpan.FromHours(8), Hours(row, "workHours"));
            Assert.False((bool)row["ignoredException"]);
            // Selects only automatic movements that are not deleted.
            DataTable automatic = _logic.Query("SELECT date FROM Movements WHERE automatic = 1 AND deletedAt IS NULL");
            Assert.Equal(Day.AddHours(18), Assert.Single(automatic.Rows.Cast<DataRow>())["date"]);
        }

        [Fact]
        public void OddClockingsRecordAnExceptionThatAnAbsenceMarksIgnored()
        {
            Associate(_office);
            // The same three clockings, this time without setting AutomaticOutOnDayEnd.
            Clock(Day.AddHours(9), Day.AddHours(13), Day.AddHours(14));

            // The odd day is flagged ignoredException, and one Exceptions row is stored.
            Assert.True((bool)Resume(Day, true)["ignoredException"]);
            Assert.Single(_logic.Query("SELECT ignored FROM Exceptions").Rows);

            string absence = NewId();
            // An unapproved absence from 14:00 to 18:00, with the same reason id as
            // AwaitingHrReason in EmployeesTests.
            _logic.Insert("Absences", new { idAbsences = absence, startDate = Day.AddHours(14), endDate = Day.AddHours(18), hours = 4, reason = "64696ecc-4ffd-4e76-b646-67b947444cbb" });
            _logic.Insert("EmployeeAbsences", new { idEmployeeAbsences = NewId(), idAbsences = absence, idEmployee = _employee });
            // Recalculates once with the absence in place, and again after the missing 18:00 exit
            // is clocked.
            Resume(Day);
            Clock(Day.AddHours(18));
            Resume(Day);

            // Across both recalculations the exception stays a single row, now marked ignored.
            Assert.True((bool)Assert.Single(_logic.Query("SELECT ignored FROM Exceptions").Rows.Cast<DataRow>())["ignored"]);
        }
    }
}
