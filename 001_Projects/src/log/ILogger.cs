/*
 * Logger contract with level filtering, a stack of temporary level sets, and paired PrintPush and
 * PrintPop calls.
 */
namespace lorvoFen.log
{
    public interface ILogger
    {
        LogLevel[] OutputLogLevel{get;set;}

        bool ShowCurrentLine { get; set; }

        void PushLocalLogLevel(LogLevel[] newLevel);
        void PopLocalLogLevel();

        void Print(LogLevel level, string s);

        void Print(LogLevel level, string prefix, string s);

        void PrintPush(LogLevel level, string s);

        void PrintPop();
    }
}
