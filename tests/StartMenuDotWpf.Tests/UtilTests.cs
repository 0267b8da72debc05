/*
 * Checks that FileUtil converts paths both ways against a base file's folder. Also checks that the
 * lorvoFen.log.Stopwatch laps each measure their own interval and add up exactly to TotalTime.
 */
using System.Threading;
using lorvoFen.io;
using Xunit;

namespace StartMenuDotWpf.Tests
{
    public class UtilTests
    {
        [Fact]
        public void FileUtilResolvesPathsAgainstTheBaseFile()
        {
            // The base is a file, so its folder C:\base is the anchor in both directions.
            Assert.Equal(@"C:\base\sub\a.txt", FileUtil.GetAbsolutePath(@"sub\a.txt", @"C:\base\config.xml"));
            Assert.Equal(@"sub\a.txt", FileUtil.GetRelativePath(@"C:\base\config.xml", @"C:\base\sub\a.txt"));
        }

        [Fact]
        public void StopwatchLapsAddUpToTheTotalTime()
        {
            lorvoFen.log.Stopwatch stopwatch = new lorvoFen.log.Stopwatch();
            stopwatch.Start();
            Thread.Sleep(30);
            var first = stopwatch.Lap();
            Thread.Sleep(30);
            var second = stopwatch.Lap();

            // The 20 ms threshold, below the 30 ms sleep, leaves slack for timer resolution.
            Assert.True(first.TotalMilliseconds >= 20, "the first lap is " + first);
            Assert.True(second.TotalMilliseconds >= 20, "the second lap is " + second);
            // Exact equality means the laps split the total with no gap or overlap.
            Assert.Equal(first + second, stopwatch.TotalTime);
        }
    }
}
