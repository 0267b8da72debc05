using System;

namespace lorvoFen.log {
    /// <summary>
    /// Console logger. The output is discarded.
    /// </summary>
    class ConsoleLogger : AbstractLogger {
        public ConsoleLogger() {
        }

        protected override void Print(string s) {
        }
    }
}
