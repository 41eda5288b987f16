using System;
using System.Data;
using time.track.logic;
using Xunit;
using static tests.TestDb;

namespace tests
{
    /// <summary>
    /// Core.ResumeWorkHours run as a caller runs it, each case reading the stored summary back.
    /// The office schedule runs 09:00 to 18:00 with 8 h expected and a 13:00 to 14:00 lunch.
    /// </summary>
    public class ResumeWorkHoursTests
    {
        private static readonly DateTime Day = new DateTime(2026, 3, 10); // a Tuesday
        private readonly Logic _logic = NewLogic();
        private readonly string _employee = NewId();
        private readonly string _office = NewId();

        public ResumeWorkHoursTests()
        {
            _logic.Insert("Employees", new { idEmployees = _employee, number = 1, name = "Ana" });
            _logic.Insert("Schedules", new { idSchedules = _office, name = "Office", minWorkHours = T(8), entryHour = T(9), exitHour = T(18),
                startEntryHour = T(0, 30), stopEntryHour = T(0, 10), startExitHour = T(0, 10), stopExitHour = T(0, 30) });
            _logic.Insert("SchedulesBreaks", new { idBreaks = NewId(), idSchedule = _office, duration = T(1), exitHour = T(13), entryHour = T(14),
                startEntryHour = T(0, 30), stopEntryHour = T(0, 30), startExitHour = T(0, 30), stopExitHour = T(0, 30), countToRemoveLunchHour = true, proccessTimeAndMovs = true });
        }

        private void Associate(string idSchedule)
        {
            for (int weekDay = 0; weekDay < 7; weekDay++)
                _logic.Insert("SchedulesAssociations", new { idSchedulesAssociations = NewId(), idEmployee = _employee, idSchedule, weekDay });
        }

        private void Clock(params DateTime[] dates)
        {
            foreach (DateTime date in dates)
                _logic.Insert("Movements", new { idMovements = NewId(), idEmployee = _employee, date });
        }

        private DataRow Resume(DateTime day, bool closeDays = false)
        {
            Assert.True(_logic.Core.ResumeWorkHours(_employee, day, closeDays, true, null));
            DataTable dt = _logic.DbMethods.GetWorkResume(day, day, _employee, "", false, false, false, false, false, false);
            Assert.Single(dt.Rows);
            return dt.Rows[0];
        }

        private static TimeSpan Hours(DataRow row, string column)
        {
            return ((DateTime)row[column]).TimeOfDay;
        }

        [Fact]
        public void NormalDayWithClockedLunchAppliesTolerancesAndCountsExtraTime()
        {
            Associate(_office);
            Clock(Day.AddHours(8).AddMinutes(50), Day.AddHours(13).AddMinutes(5), Day.AddHours(13).AddMinutes(55), Day.AddHours(18).AddMinutes(40));

            DataRow row = Resume(Day);

            Assert.Equal(_office, row["idSchedule"].ToString());
            Assert.Equal(TimeSpan.FromHours(8), Hours(row, "expectedHours"));
            Assert.Equal(TimeSpan.FromHours(8), Hours(row, "workHours"));
            Assert.Equal(TimeSpan.FromMinutes(40), Hours(row, "extraHours"));
            Assert.Equal(TimeSpan.FromMinutes(50), Hours(row, "breakHours"));
            Assert.Equal(TimeSpan.FromHours(1), Hours(row, "breakHoursExpected"));
            Assert.False((bool)row["isFault"]);
            Assert.False((bool)row["isLate"]);
        }
    }
}
