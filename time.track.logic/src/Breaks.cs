using System;

namespace time.track.logic {
    /// <summary>
    /// One break of a schedule, its hours put into a day window. ExitHour is when the employee
    /// goes out, EntryHour when they come back.
    /// </summary>
    public class Breaks {
        public string IdBreaks { get; }
        public DateTime Duration { get; }
        public DateTime ExitHour { get; }
        public DateTime EntryHour { get; }
        public DateTime StartExitHour { get; }
        public DateTime StopExitHour { get; }
        public DateTime StartEntryHour { get; }
        public DateTime StopEntryHour { get; }
        public bool CountToRemoveLunchHour { get; }
        public bool ProccessTimeAndMovs { get; }

        public Breaks(string idBreaks, DateTime duration, DateTime exitHour, DateTime entryHour, DateTime startExitHour,
            DateTime stopExitHour, DateTime startEntryHour, DateTime stopEntryHour, bool countToRemoveLunchHour,
            bool proccessTimeAndMovs) {
            IdBreaks = idBreaks;
            Duration = duration;
            ExitHour = exitHour;
            EntryHour = entryHour;
            StartExitHour = startExitHour;
            StopExitHour = stopExitHour;
            StartEntryHour = startEntryHour;
            StopEntryHour = stopEntryHour;
            CountToRemoveLunchHour = countToRemoveLunchHour;
            ProccessTimeAndMovs = proccessTimeAndMovs;
        }
    }
}
