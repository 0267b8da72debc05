using System.Runtime.CompilerServices;
using System.Text;
using Xunit;

// The logging tests redirect the console, which is shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace StartMenuDotWpf.Tests
{
    internal static class TestSetup
    {
        /// <summary>
        /// iso-2022-jp (code page 50220), which NetworkStreamUtil and MailChecker read, is built into
        /// .NET Framework; on .NET it needs the code pages provider, registered once for all tests.
        /// </summary>
        [ModuleInitializer]
        internal static void RegisterCodePages()
        {
            // A module initializer runs before any test in this assembly, so test order never
            // matters.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }
    }
}
