/*
 * ILogger that discards every call. Its two settings properties only store what is assigned.
 */
namespace lorvoFen.log {
    class NullLogger : ILogger {
        /// <summary>
        /// Starts as null, because nothing assigns it.
        /// </summary>
        public LogLevel[] OutputLogLevel { get; set; }
        public bool ShowCurrentLine { get; set; }
        public void PushLocalLogLevel(LogLevel[] newLevel) { }
        public void PopLocalLogLevel() { }
        public void Print(LogLevel level, string s) { }
        public void Print(LogLevel level, string prefix, string s) { }
        public void PrintPush(LogLevel level, string s) { }
        public void PrintPop() { }
    }
}
