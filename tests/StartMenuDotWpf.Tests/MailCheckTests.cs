/*
 * Runs MailCheckerProc.CheckMail and MailChecker.ThreadProc against Pop3TestServer, a local POP3
 * server whose messages and refusals each test sets up. Check and RunThreadProc turn the
 * asynchronous callbacks into blocking calls with a time limit. The tests cover reading headers,
 * including a subject folded across two encoded words, marking new mail across repeated checks of
 * one account, keeping the list after a failed check, and the result code for each failing step.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using StartMenuDotWPF.Gui.Mail;
using Xunit;

namespace StartMenuDotWpf.Tests
{
    public class MailCheckTests
    {
        /// <summary>
        /// Limit for each wait on a check or thread; running past it fails the test instead of
        /// hanging.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(15);

        private static MailAccount Account(int port)
        {
            // Every account points at the loopback address, so only the port changes between
            // tests.
            return new MailAccount("account01", "Home", "127.0.0.1", "me", "secret", port, 600);
        }

        /// <summary>
        /// Two RFC 2047 encoded words split by a CRLF and a space; the checker must unfold the line
        /// and join the words.
        /// </summary>
        private const string FoldedSubject = "=?iso-2022-jp?B?GyRCJUYlORsoQg==?=\r\n =?iso-2022-jp?B?GyRCJUgbKEI=?=";

        private static MailCheckResult Check(MailAccount account)
        {
            // TrySetResult means a second callback would be ignored instead of throwing.
            TaskCompletionSource<MailCheckResult> done = new TaskCompletionSource<MailCheckResult>();
            MailCheckerProc.CheckMail(account, TaskScheduler.Default, result => done.TrySetResult(result));
            // Wait returns false on timeout, which fails with the message; Result is read only
            // after the check has finished.
            Assert.True(done.Task.Wait(Timeout), "the mail check did not end");
            return done.Task.Result;
        }

        [Fact]
        public void CheckMailReadsHeadersAndMarksOnlyNewMessages()
        {
            using Pop3TestServer server = new Pop3TestServer();
            // a header line that ends with a period may end a read, but not the reply
            server.Messages.Add(new Pop3TestServer.Message("uid-1", "Alice <alice@example.com>", "Hello."));
            // a long subject folds onto a second line as a second encoded word: "テス" + "ト"
            server.Messages.Add(new Pop3TestServer.Message("uid-2", "Bob <bob@example.com>", FoldedSubject));
            // One account is reused for every check below, so its mails list carries over from
            // check to check.
            MailAccount account = Account(server.Port);

            Assert.Equal(MailCheckResult.SUCCEEDED, Check(account));
            Assert.Equal(new[] { "uid-1", "uid-2" }, account.mails.Select(m => m.uidl));
            Assert.Equal(new[] { "Alice <alice@example.com>", "Bob <bob@example.com>" }, account.mails.Select(m => m.sender));
            Assert.Equal(new[] { "Hello.", "テスト" }, account.mails.Select(m => m.subject));
            Assert.All(account.mails, m => Assert.True(m.newMail));

            server.Messages.Add(new Pop3TestServer.Message("uid-3", "Carol <carol@example.com>", "Report"));
            Assert.Equal(MailCheckResult.SUCCEEDED, Check(account));
            // Only uid-3 was missing from the previous list, so it is the only message marked new.
            Assert.Equal(new[] { false, false, true }, account.mails.Select(m => m.newMail));

            // a check that fails partway keeps the list it had, so the next one finds nothing new
            server.RefuseUidl = "uid-3";
            Assert.Equal(MailCheckResult.GET_UIDL_FAILED, Check(account));
            server.RefuseUidl = null;
            Assert.Equal(MailCheckResult.SUCCEEDED, Check(account));
            // If the failed check had cleared the list, all three messages would now read as new;
            // three falses show the list from the second check survived.
            Assert.Equal(new[] { false, false, false }, account.mails.Select(m => m.newMail));
        }

        [Fact]
        public void CheckMailReportsEachFailure()
        {
            using (Pop3TestServer server = new Pop3TestServer { RefusePass = true })
            {
                // A refused PASS maps to AUTH_FAILED, and a refused STAT maps to
                // GET_MAIL_COUNT_FAILED.
                Assert.Equal(MailCheckResult.AUTH_FAILED, Check(Account(server.Port)));
            }
            using (Pop3TestServer server = new Pop3TestServer { RefuseStat = true })
            {
                Assert.Equal(MailCheckResult.GET_MAIL_COUNT_FAILED, Check(Account(server.Port)));
            }
            // No server listens on this port, so the connection itself fails.
            Assert.Equal(MailCheckResult.CONNECTION_FAILED, Check(Account(Pop3TestServer.FreePort())));
        }

        private static MailAccount RunThreadProc(MailAccount account)
        {
            MailAccount received = null;
            // ThreadProc takes a single object argument, so the account and callback travel
            // together in MailCheckerArgs.
            Thread thread = new Thread(MailChecker.ThreadProc);
            thread.Start(new MailCheckerArgs(account, acc => received = acc));
            // Join makes the callback's assignment visible here; a timeout fails the test.
            Assert.True(thread.Join(Timeout), "the mail checker thread did not end");
            return received;
        }

        [Fact]
        public void ThreadProcDecodesSubjectsAndReportsTheResult()
        {
            using (Pop3TestServer server = new Pop3TestServer())
            {
                server.Messages.Add(new Pop3TestServer.Message("uid-1", "Alice <alice@example.com>", "Hello."));
                server.Messages.Add(new Pop3TestServer.Message("uid-2", "Bob <bob@example.com>", FoldedSubject));
                MailAccount received = RunThreadProc(Account(server.Port));

                Assert.NotNull(received);
                // previousResult is true after a successful check and false after the refused
                // connection below.
                Assert.True(received.previousResult);
                Assert.Equal(new[] { "uid-1", "uid-2" }, received.mails.Select(m => m.uidl));
                Assert.Equal(new[] { "Hello.", "テスト" }, received.mails.Select(m => m.subject));
                // Both messages are new on an account's first check, so HasNewMail is true.
                Assert.True(received.HasNewMail());
            }

            MailAccount failed = RunThreadProc(Account(Pop3TestServer.FreePort()));
            // The callback still receives the account when the connection fails.
            Assert.NotNull(failed);
            Assert.False(failed.previousResult);
        }
    }
}
