using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Text;

namespace lorvoFen.log {

    /// <summary>
    /// Logger class, designed to be independent of output method.
    /// You can change the output method by inheriting this class.
    /// </summary>
    abstract class AbstractLogger : ILogger {
        /// <summary>
        /// Information that is unique to a nested Print method
        /// </summary>
        private struct OutputStackStruct {
            public string message;
            public LogLevel level;
        }
        
        /// <summary>
        /// Log header of each log level
        /// </summary>
        private static Dictionary<LogLevel, string> _logHeader;

        /// <summary>
        /// Nested Print method stack
        /// </summary>
        private Stack<OutputStackStruct> _outputStack;

        /// <summary>
        /// log output option
        /// </summary>
        private bool _outputCurrentTime;
        
        /// <summary>
        /// log output option
        /// </summary>
        private bool _showCurrentLine;

        /// <summary>
        /// Allow logging for this log level
        /// </summary>
        private HashSet<LogLevel> _globalLogLevel;
        
        /// <summary>
        /// Local Allow logging for this log level
        /// </summary>
        private Stack<HashSet<LogLevel>> _localLogLevelStack;

        /// <summary>
        /// Output Destination,Please implementation it.
        /// </summary>
        /// <param name="s"></param>
        protected abstract void Print(string s);

        /// <summary>
        /// Enable logging to set the log level
        /// </summary>
        public LogLevel[] OutputLogLevel {
            get {
                return _globalLogLevel.ToArray();
            }
            set {
                // The array is copied into a new set, so duplicates collapse and later edits to
                // the caller's array have no effect.
                _globalLogLevel = new HashSet<LogLevel>(value);
            }
        }

        /// <summary>
        /// Whether to output the current time to the beginning of the log
        /// </summary>
        public bool OutputCurrentTime {
            get { return _outputCurrentTime; }
            set { _outputCurrentTime = value; }
        }
        
        /// <summary>
        /// Whether to output the current location of the log to the beginning of the log
        /// </summary>
        public bool ShowCurrentLine {
            get { return _showCurrentLine; }
            set { _showCurrentLine = value; }
        }

        /// <summary>
        /// Headers are shared by all loggers, and each ends with a space so the position or message
        /// follows directly.
        /// </summary>
        static AbstractLogger() {
            _logHeader = new Dictionary<LogLevel, string>() {
                {LogLevel.ERROR,   "[E] "},
                {LogLevel.WARN,    "[W] "},
                {LogLevel.INFO,    "[I] "},
                {LogLevel.DEBUG,   "[D] "},
                {LogLevel.VERBOSE, "[V] "}
            };
        }

        /// <summary>
        /// Constructor
        /// </summary>
        protected AbstractLogger() {
            // Starts with no allowed levels, so nothing is printed until OutputLogLevel is set or
            // a local set is pushed.
            _globalLogLevel = new HashSet<LogLevel>(new LogLevel[] { });
            _localLogLevelStack = new Stack<HashSet<LogLevel>>();
            _outputCurrentTime = true;
            _showCurrentLine = true;
            _outputStack = new Stack<OutputStackStruct>();
        }

        /// <summary>
        /// Push the output log level to the stack
        /// </summary>
        /// <param name="newLevel">new local output log level</param>
        public void PushLocalLogLevel(LogLevel[] newLevel) {
            _localLogLevelStack.Push(new HashSet<LogLevel>(newLevel));
        }

        /// <summary>
        /// Pop the output log level from the stack
        /// </summary>
        public void PopLocalLogLevel() {
            // Popping an empty stack is ignored, so an extra call just leaves the global set in
            // effect.
            if (0 < _localLogLevelStack.Count) {
                _localLogLevelStack.Pop();
            }
        }

        /// <summary>
        /// Check the log level you want to output and the allowed log level.
        /// </summary>
        /// <param name="outputLevel">Log level you want to output</param>
        /// <returns>Permited</returns>
        protected bool CheckOutput(LogLevel outputLevel) {
            // The top pushed set fully replaces the global set rather than adding to it, so
            // pushing an empty set silences every level.
            HashSet<LogLevel> checkedLevel = (0 < _localLogLevelStack.Count)
                ? _localLogLevelStack.Peek() : _globalLogLevel;
            return checkedLevel.Contains(outputLevel);
        }

        /// <summary>
        /// ログの出力メソッド
        /// </summary>
        /// <param name="level"></param>
        /// <param name="s"></param>
        public void Print(LogLevel level, string s) {
            if (CheckOutput(level)) {
                // Every level passed here needs an entry in _logHeader, or the lookup throws
                // KeyNotFoundException.
                Print(GetCurrentTime() + " "+ _logHeader[level]+ GetCurrentPosition() + s);
            }
        }
        
        /// <summary>
        /// ログの出力メソッド
        /// </summary>
        /// <param name="level"></param>
        /// <param name="prefix">開始表記</param>
        /// <param name="s"></param>
        public void Print(LogLevel level, string prefix, string s) {
            if (CheckOutput(level)) {
                Print(GetCurrentTime() + " "+ _logHeader[level]+ GetCurrentPosition() + prefix + s);
            }
        }

        /// <summary>
        /// Print the log in such a way that it can be nested in the log output.
        /// </summary>
        /// <param name="level">Log level you want to output</param>
        /// <param name="s"></param>
        public void PrintPush(LogLevel level, string s) {
            if (CheckOutput(level)) {
                Print(level, LoggerPrefix.StartPrefix, s);
                // Nothing is pushed when the level is filtered out, so the stack holds only blocks
                // whose START line was printed.
                _outputStack.Push(new OutputStackStruct() { level = level, message = s});
            }
            
        }

        /// <summary>
        /// Print the work up to PrintPush.Please call this method after executing the process.
        /// Do not call this method if PrintPush has not been executed.
        /// </summary>
        public void PrintPop() {
            if (0 < _outputStack.Count) {
                var info = _outputStack.Pop();
                // The END line is checked against the level sets in force now, so it is dropped if
                // they changed after PrintPush.
                Print(info.level, LoggerPrefix.EndPrefix, info.message);
            }
        }

        private string GetCurrentTime() {
            // With time disabled the line still begins with the separating space added by Print.
            return (_outputCurrentTime) ? DateTime.Now.ToString("HH:mm:ss.fff") : "";
        }

        private string GetCurrentPosition() {
            if(_showCurrentLine) {
                var s = new StackTrace(true);
                foreach (var frame in s.GetFrames()) {
                    if (null == frame.GetMethod().ReflectedType.GetInterface("lorvoFen.log.ILogger")) {
                        return new StringBuilder().Append("(").Append(frame.GetFileName()).Append(":").Append(frame.GetFileLineNumber()).Append(") ").ToString();
                    }
                }
                return "";
            } else {
                return "";
            }
        }
    }
}
