using Data;

namespace time.track.logic {
    /// <summary>
    /// What Schedules, Vacations, Week and Core share: the data layer's queries, the parameters
    /// and the core calculations.
    /// </summary>
    public class Logic {
        public Employees DbMethods { get; set; }
        public Parameters Parameters { get; set; }
        public Core Core { get; set; }

        public Logic(string connectionString) {
            DbMethods = new Employees { ConnectionString = connectionString };
            Parameters = new Parameters();
            Core = new Core(this);
        }
    }
}
