/*
 * Tests the console logger from LoggerFactory by redirecting Console.Out and checking the captured
 * text. They cover filtering by the allowed level set, a pushed local level set that replaces the
 * global one until popped, PrintPush and PrintPop writing start and end lines with their prefixes,
 * and ArgumentException for an unknown logger name. CaptureConsole does the redirection for every
 * test.
 */
using System;
using System.IO;
using lorvoFen.log;
using Xunit;

namespace StartMenuDotWpf.Tests
{
    public class LoggingTests
    {
        /// <summary>
        /// The original writer is restored in finally, even if the action throws, before the
        /// captured text is returned.
        /// </summary>
        internal static string CaptureConsole(Action action)
        {
            TextWriter original = Console.Out;
            StringWriter writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(original);
            }
            return writer.ToString();
        }

        [Fact]
        public void ConsoleLoggerWritesAllowedLevelAndDropsOthers()
        {
            ILogger logger = LoggerFactory.CreateLogger(LoggerName.ConsoleLogger);
            // OutputLogLevel is the set of levels that get printed; here only ERROR passes.
            logger.OutputLogLevel = new[] { LogLevel.ERROR };
            string output = CaptureConsole(() =>
            {
                logger.Print(LogLevel.ERROR, "shown line");
                logger.Print(LogLevel.DEBUG, "hidden line");
            });
            // The "[E] " prefix marks an ERROR line in the output.
            Assert.Contains("[E] ", output);
            Assert.Contains("shown line", output);
            Assert.DoesNotContain("hidden line", output);
        }

        [Fact]
        public void LocalLogLevelOverridesUntilPopped()
        {
            ILogger logger = LoggerFactory.CreateLogger(LoggerName.ConsoleLogger);
            logger.OutputLogLevel = new[] { LogLevel.ERROR };
            string output = CaptureConsole(() =>
            {
                // The local set replaces the global one instead of adding to it. While it is
                // pushed, DEBUG prints and ERROR is dropped; after the pop only ERROR prints
                // again.
                logger.PushLocalLogLevel(new[] { LogLevel.DEBUG });
                logger.Print(LogLevel.DEBUG, "local debug");
                logger.Print(LogLevel.ERROR, "local error");
                logger.PopLocalLogLevel();
                logger.Print(LogLevel.DEBUG, "global debug");
                logger.Print(LogLevel.ERROR, "global error");
            });
            Assert.Contains("local debug", output);
            Assert.DoesNotContain("local error", output);
            Assert.DoesNotContain("global debug", output);
            Assert.Contains("global error", output);
        }

        [Fact]
        public void PrintPushAndPopWriteStartAndEndLines()
        {
            ILogger logger = LoggerFactory.CreateLogger(LoggerName.ConsoleLogger);
            logger.OutputLogLevel = new[] { LogLevel.INFO };
            string[] lines = CaptureConsole(() =>
            {
                logger.PrintPush(LogLevel.INFO, "job");
                logger.PrintPop();
            }).Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(2, lines.Length);
            // EndsWith allows other text before the prefix. The end line repeats "job" even though
            // PrintPop is called with no message.
            Assert.EndsWith(LoggerPrefix.StartPrefix + "job", lines[0]);
            Assert.EndsWith(LoggerPrefix.EndPrefix + "job", lines[1]);
        }

        [Fact]
        public void UnknownLoggerNameThrows()
        {
            // A type name that matches no logger must throw rather than return null.
            Assert.Throws<ArgumentException>(() => LoggerFactory.CreateLogger("lorvoFen.log.NoSuchLogger"));
        }
    }
}
