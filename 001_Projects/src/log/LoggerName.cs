/*
 * Name strings passed to LoggerFactory to choose which logger it creates.
 */
namespace lorvoFen.log
{
    public static class LoggerName
    {
        public const string ConsoleLogger = "lorvoFen.log.ConsoleLogger";
        public const string NullLogger = "lorvoFen.log.NullLogger";
    }
}
