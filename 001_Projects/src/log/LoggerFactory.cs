using System;

namespace lorvoFen.log {
    public static class LoggerFactory {

        public static ILogger CreateLogger(string loggerName) {
            switch (loggerName) {
                case "lorvoFen.log.ConsoleLogger":
                    return new ConsoleLogger();
                case "lorvoFen.log.NullLogger":
                    return new NullLogger();
                default:
                    throw new ArgumentException("Invalid logger name: \"" + loggerName + "\".");
            }
        }
    }
}
