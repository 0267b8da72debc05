using System;

namespace lorvoFen.log {
    /// <summary>
    /// Console logger. Each line is written to the console.
    /// </summary>
    class ConsoleLogger : AbstractLogger {
        /// <summary>
        /// Created through LoggerFactory with LoggerName.ConsoleLogger; it takes no settings.
        /// </summary>
        public ConsoleLogger() {
        }

        protected override void Print(string s) {
            Console.WriteLine(s);
        }
    }
}
