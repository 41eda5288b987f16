/*
 * Wraps one log4net logger, named after Log, behind static Info, Debug and Error calls; the Error
 * overload with an exception hands it on whole for its stack trace.
 */
using log4net;
using System;

namespace time.track.utils.Shared
{
    /// <summary>
    /// The library's log, through log4net.
    /// </summary>
    public static class Log
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(Log));

        public static void Info(String message)
        {
            _log.Info(message);
        }

        public static void Debug(String message)
        {
            _log.Debug(message);
        }

        public static void Error(String message)
        {
            _log.Error(message);
        }

        public static void Error(String message, Exception exception)
        {
            _log.Error(message, exception);
        }
    }
}
