using Microsoft.ApplicationBlocks.Data;
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using time.track.logic;

namespace tests
{
    /// <summary>
    /// A new database made from schema.sql for each test, and parameterized inserts into it.
    /// </summary>
    internal static class TestDb
    {
        // The databases of one run, under the build output; the run before's are removed.
        private static readonly string Folder = Path.Combine(AppContext.BaseDirectory, "databases");

        static TestDb()
        {
            if (Directory.Exists(Folder))
                Directory.Delete(Folder, true);
            Directory.CreateDirectory(Folder);
        }

        public static Logic NewLogic()
        {
            string connectionString = "Data Source=" + Path.Combine(Folder, Guid.NewGuid() + ".db");
            SqlHelper.ExecuteNonQuery(connectionString, CommandType.Text, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")));
            return new Logic(connectionString);
        }

        /// <summary>
        /// Inserts one row whose columns and values are the properties of row.
        /// </summary>
        public static void Insert(this Logic logic, string table, object row)
        {
            var properties = row.GetType().GetProperties();
            string sql = "INSERT INTO " + table + " (" + string.Join(", ", properties.Select(p => p.Name)) + ") VALUES (" + string.Join(", ", properties.Select(p => "@" + p.Name)) + ")";
            SqlHelper.ExecuteNonQuery(logic.DbMethods.ConnectionString, CommandType.Text, sql, properties.Select(p => new SqlParameter("@" + p.Name, p.GetValue(row))).ToArray());
        }

        public static DataTable Query(this Logic logic, string sql, params SqlParameter[] parameters)
        {
            return SqlHelper.ExecuteDataset(logic.DbMethods.ConnectionString, CommandType.Text, sql, parameters).Tables[0];
        }

        /// <summary>
        /// A time of day, as the schema stores it: on 1900-01-01.
        /// </summary>
        public static DateTime T(int hours, int minutes = 0)
        {
            return new DateTime(1900, 1, 1, hours, minutes, 0);
        }

        public static string NewId()
        {
            return Guid.NewGuid().ToString();
        }
    }
}
