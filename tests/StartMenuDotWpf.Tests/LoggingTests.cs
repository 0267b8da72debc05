using System;
using System.IO;
using lorvoFen.log;
using Xunit;

namespace StartMenuDotWpf.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void ConsoleLoggerWritesAllowedLevelAndDropsOthers()
        {
            ILogger logger = LoggerFactory.CreateLogger(LoggerName.ConsoleLogger);
            logger.OutputLogLevel = new[] { LogLevel.ERROR };
            string output = CaptureConsole(() =>
            {
                logger.Print(LogLevel.ERROR, "shown line");
                logger.Print(LogLevel.DEBUG, "hidden line");
            });
            Assert.Contains("[E] ", output);
            Assert.Contains("shown line", output);
            Assert.DoesNotContain("hidden line", output);
        }

        private static string CaptureConsole(Action action)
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
    }
}
