/*
 * Runs the library end to end on a throwaway database: rows go in straight through SqlHelper, then
 * Logic works out the day and DbMethods reads back the WorkResume row. Hours, tolerances and the
 * break are times of day on 1900-01-01, the form the data layer stores them in.
 */
using Microsoft.ApplicationBlocks.Data;
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using time.track.logic;

// Makes a database from schema.sql, puts in an employee, an office schedule with a lunch break,
// its association and a day's clockings, works out the day and prints the stored summary.
string connectionString = "Data Source=" + Path.Combine(Path.GetTempPath(), "timetrack-example.db");
File.Delete(Path.Combine(Path.GetTempPath(), "timetrack-example.db"));
SqlHelper.ExecuteNonQuery(connectionString, CommandType.Text, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")));

string employee = Guid.NewGuid().ToString(), schedule = Guid.NewGuid().ToString();
DateTime day = new DateTime(2026, 3, 10);
Func<int, int, DateTime> time = (hours, minutes) => new DateTime(1900, 1, 1, hours, minutes, 0);
// The association's weekDay is (int)day.DayOfWeek, the numbering getEmployeeSchedulesForDate looks
// up; 10 March 2026 is a Tuesday, giving 2, and the idEmployee makes it the employee's own
// association.
SqlHelper.ExecuteNonQuery(connectionString, CommandType.Text, @"
    INSERT INTO Employees (idEmployees, number, name) VALUES (@employee, 1, 'Ana Silva')
    INSERT INTO Schedules (idSchedules, name, minWorkHours, entryHour, exitHour, startEntryHour, stopEntryHour, startExitHour, stopExitHour)
        VALUES (@schedule, 'Office', @eight, @nine, @eighteen, @tolerance, @tolerance, @tolerance, @tolerance)
    INSERT INTO SchedulesBreaks (idBreaks, idSchedule, duration, exitHour, entryHour, startEntryHour, stopEntryHour, startExitHour, stopExitHour, countToRemoveLunchHour, proccessTimeAndMovs)
        VALUES (@break, @schedule, @one, @thirteen, @fourteen, @tolerance, @tolerance, @tolerance, @tolerance, 1, 1)
    INSERT INTO SchedulesAssociations (idSchedulesAssociations, idEmployee, idSchedule, weekDay) VALUES (@association, @employee, @schedule, @weekDay)",
    new SqlParameter("@employee", employee), new SqlParameter("@schedule", schedule), new SqlParameter("@break", Guid.NewGuid().ToString()),
    new SqlParameter("@association", Guid.NewGuid().ToString()), new SqlParameter("@weekDay", (int)day.DayOfWeek), new SqlParameter("@eight", time(8, 0)),
    new SqlParameter("@nine", time(9, 0)), new SqlParameter("@eighteen", time(18, 0)), new SqlParameter("@one", time(1, 0)),
    new SqlParameter("@thirteen", time(13, 0)), new SqlParameter("@fourteen", time(14, 0)), new SqlParameter("@tolerance", time(0, 15)));
// 08:55 falls before the 09:00 entry hour and 18:45 after the 18:00 exit; 13:02 to 14:00 spans the
// break.
foreach (TimeSpan clocking in new[] { new TimeSpan(8, 55, 0), new TimeSpan(13, 2, 0), new TimeSpan(14, 0, 0), new TimeSpan(18, 45, 0) })
{
    SqlHelper.ExecuteNonQuery(connectionString, CommandType.Text, "INSERT INTO Movements (idMovements, idEmployee, date) VALUES (@id, @employee, @date)",
        new SqlParameter("@id", Guid.NewGuid().ToString()), new SqlParameter("@employee", employee), new SqlParameter("@date", day.Add(clocking)));
}

Logic logic = new Logic(connectionString);
Console.WriteLine("Clockings 08:55, 13:02, 14:00, 18:45 on " + day.ToString("yyyy-MM-dd") + ", schedule " + new Schedules(logic, schedule).GetStartStopSchedule());
Console.WriteLine("ResumeWorkHours: " + logic.Core.ResumeWorkHours(employee, day, false, false, null));
// With reason "" and every flag false, GetWorkResume applies no filter, and day as both ends
// matches a summary dated at its midnight; Rows[0] throws when none was saved, and a failed query
// gives null, so .Rows throws.
DataRow summary = logic.DbMethods.GetWorkResume(day, day, employee, "", false, false, false, false, false, false).Rows[0];
foreach (string column in new[] { "expectedHours", "workHours", "breakHoursExpected", "breakHours", "extraHours", "workHoursAfterTolerance", "lateTime" })
{
    Console.WriteLine("  " + column.PadRight(24) + ((DateTime)summary[column]).ToString("HH:mm"));
}
foreach (string column in new[] { "isFault", "isLate", "discountLunchHour", "notes" })
{
    Console.WriteLine("  " + column.PadRight(24) + summary[column]);
}
