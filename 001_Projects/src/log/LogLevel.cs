/*
 * Log severities, numbered from ERROR at zero up to VERBOSE at four.
 */
namespace lorvoFen.log
{
    public enum LogLevel
    {
        ERROR = 0,
        WARN,
        INFO,
        DEBUG,
        VERBOSE
    }
}
