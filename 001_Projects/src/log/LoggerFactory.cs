/*
 * Maps a LoggerName constant to a newly created logger; each call returns a fresh instance.
 */
using System;

namespace lorvoFen.log {
    public static class LoggerFactory {

        public static ILogger CreateLogger(string loggerName) {
            switch (loggerName) {
                case LoggerName.ConsoleLogger:
                    return new ConsoleLogger();
                case LoggerName.NullLogger:
                    return new NullLogger();
                // Any other name, including null, throws ArgumentException quoting the given
                // value.
                default:
                    throw new ArgumentException("Invalid logger name: \"" + loggerName + "\".");
            }
        }
    }
}
