/*
 * Checks a POP3 mailbox in the background and reports a MailCheckResult through a callback.
 * CheckMail connects a TcpClient on the calling thread, then runs the session as a task on the
 * given scheduler: greeting, USER/PASS, STAT, then for each message UIDL and TOP with zero body
 * lines to pick out From and Subject. Only when every message is read is the old list compared by
 * UIDL to flag new items and replaced on the account. QUIT is sent on the way out once the
 * greeting has succeeded, and a continuation closes the client and calls endAction. Every reply is
 * read through one shared NetworkStreamBuffer, and traffic is logged through the static Logger.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Net.Sockets;

using System.Threading;
using System.Threading.Tasks;

using lorvoFen.log;
using lorvoFen.io;

namespace StartMenuDotWPF.Gui.Mail
{
    public static class MailCheckerProc
    {
        #region フィールド

        /// <summary>
        /// デフォルトの通信タイムアウト時間。
        /// </summary>
        public static readonly int DEFAULT_TIMEOUT_TIME = 30000;

        /// <summary>
        /// デフォルトの受信バッファ長。
        /// </summary>
        public static readonly int RECEIVE_BUFFER_LENGTH = 4096;

        /// <summary>
        /// 改行文字。
        /// </summary>
        public static readonly string[] NEWLINE = new string[] { "\r\n" };

        private static ILogger logger;

        /// <summary>
        /// CheckMail copies this value at its start, so swapping the logger does not affect a check
        /// already running.
        /// </summary>
        public static ILogger Logger
        {
            get { return logger; }
            set { logger = value; }
        }

        #endregion

        #region ctor

        static MailCheckerProc()
        {
            // All four levels are enabled, so the SEND/RECV traces, which are printed at ERROR
            // level, reach the console.
            Logger = lorvoFen.log.LoggerFactory.CreateLogger(LoggerName.ConsoleLogger);
            Logger.OutputLogLevel = new[] { 
                LogLevel.DEBUG, LogLevel.INFO, LogLevel.WARN, LogLevel.ERROR
            };
        }

        #endregion

        #region メソッド

        /// <summary>
        /// 指定されたアドレス情報でメールサーバからユーザ認証を受け受信を行います。
        /// </summary>
        /// <param name="account">受信対象の情報。</param>
        /// <param name="taskScheduler">バックグラウンド処理する為のタスクスケジューラ。</param>
        /// <param name="endAction">メール受信が完了した時処理。</param>
        public static void CheckMail(MailAccount account, TaskScheduler taskScheduler, Action<MailCheckResult> endAction)
        {
            // 30000 ms, that is 30 seconds, applies to each socket send and receive.
            TcpClient selfClient = new TcpClient();
            selfClient.ReceiveTimeout = DEFAULT_TIMEOUT_TIME;
            selfClient.SendTimeout = DEFAULT_TIMEOUT_TIME;

            ILogger selfLogger = Logger;

            try
            {
                // Connect runs synchronously on the caller's thread. If it throws, the outer catch
                // closes the client and reports CONNECTION_FAILED without starting a task.
                selfClient.Connect(account.hostName, account.port);

                // One buffer serves the whole session. Every helper takes it by ref, so each read
                // continues from the buffer state the previous read left.
                NetworkStreamBuffer streamBuffer = new NetworkStreamBuffer(RECEIVE_BUFFER_LENGTH);
                streamBuffer.Logger = selfLogger;

                // The session runs on the supplied scheduler; the lambda captures the client,
                // buffer and logger of this call.
                Task<MailCheckResult> task = Task.Factory.StartNew<MailCheckResult>(() =>
                {
                    // The using block disposes the stream only after the finally below has sent
                    // QUIT.
                    using (NetworkStream stream = selfClient.GetStream())
                    {
                        // 接続できたかの確認
                        if (!ReceivePrompt(stream, ref streamBuffer, selfLogger))
                        {
                            // 接続確認のプロンプトが帰ってこない場合は
                            // 何らかの理由により接続ができない（サーバが停止しているなど

                            return MailCheckResult.CONNECTION_FAILED;
                        }

                        // ReceivePrompt sits outside this try, so an exception there faults the
                        // task, and the continuation turns that into CONNECTION_FAILED.
                        try
                        {
                            // ユーザの確認

                            if (!AuthUser(account.userName, account.password, stream, ref streamBuffer, selfLogger))
                            {
                                // 認証に失敗した場合はユーザ名もしくはパスワードが間違っている。

                                return MailCheckResult.AUTH_FAILED;
                            }

                            // メール件数の取得

                            int count = GetMailCount(stream, ref streamBuffer, selfLogger);
                            // Negative only when STAT got an error reply. ParseMailCount yields 0
                            // for an unparsable +OK line, which is then treated as an empty
                            // mailbox.
                            if (count < 0)
                            {
                                // 取得に失敗した場合はサーバ側の障害（ほとんど無いけど）
                                return MailCheckResult.GET_MAIL_COUNT_FAILED;
                            }

                            // 古い受信情報の保存

                            List<MailItem> currentMails = account.mails;
                            // Items go into a separate list, so any early return leaves
                            // account.mails unchanged.
                            List<MailItem> mails = new List<MailItem>();

                            // メール情報の取得

                            for (int i = 1; i <= count; i++)
                            {
                                // POP3 message numbers run from 1 to count, matching the loop
                                // bounds.
                                MailItem item = new MailItem();

                                // UIDLの取得

                                string uidl = GetMailUidl(i, stream, ref streamBuffer, selfLogger);
                                // Null only for an error reply; an unparsable +OK line gives an
                                // empty string instead.
                                if (uidl == null)
                                {
                                    // 取得に失敗した場合はサーバ側の障害（ほとんど無いけど）
                                    return MailCheckResult.GET_UIDL_FAILED;
                                }

                                item.uidl = uidl;

                                // ヘッダの取得
                                string[] headers = GetMailHeader(i, stream, ref streamBuffer, selfLogger);
                                // An empty array only comes back for an error reply.
                                if (headers.Length == 0)
                                {
                                    // 取得に失敗した場合もサーバ側の障害（ほとんど無いけど）
                                    return MailCheckResult.GET_MAIL_HEADER_FAILED;
                                }

                                // FindHeader returns null when the header is absent, so sender or
                                // subject may be null.
                                item.sender = FindHeader("from", headers);
                                item.subject = FindHeader("subject", headers);

                                mails.Add(item);
                            }

                            // 全件取れた時だけ差し替える（途中で失敗したら古い一覧のまま）
                            CheckNewMail(currentMails, mails);
                            // The only place the account's list changes, after all count messages
                            // were read and flagged.
                            account.mails = mails;

                            return MailCheckResult.SUCCEEDED;
                        }
                        catch (Exception ex)
                        {
                            // 例外。大抵は接続エラーかな

                            selfLogger.Print(LogLevel.ERROR, "例外発生： " + ex.ToString() + "\n" + ex.StackTrace.ToString());

                            // Any exception after authentication starts is reported as
                            // CONNECTION_FAILED; the finally still sends QUIT.
                            return MailCheckResult.CONNECTION_FAILED;
                        }
                        finally
                        {
                            // QUIT is sent but no reply is read. If the stream is already broken,
                            // this send can throw, which faults the task and is reported as
                            // CONNECTION_FAILED.
                            Quit(stream, ref streamBuffer, selfLogger);
                        }
                    }
                }, CancellationToken.None, TaskCreationOptions.None, taskScheduler);

                // Runs whatever way the task ended: it closes the client first, then reports.
                task.ContinueWith((result) => 
                {
                    selfClient.Close();
                    // Result is read only when there is no exception, because reading Result on a
                    // faulted task would rethrow.
                    endAction(result.Exception == null ? result.Result : MailCheckResult.CONNECTION_FAILED);
                });

            }
            catch (Exception)
            {
                // Covers Connect failures and anything thrown while creating the buffer or
                // starting the task.
                selfClient.Close();
                endAction(MailCheckResult.CONNECTION_FAILED);
            }
        }

        /// <summary>
        /// A STAT reply such as "+OK 2 320" splits into three parts and gives 2. Any other part
        /// count, for example extra spaces, or a non-numeric count gives 0.
        /// </summary>
        private static int ParseMailCount(String src)
        {
            string[] part = src.Split(new char[] { ' ' });
            if (part.Length != 3)
            {
                return 0;
            }

            try
            {
                return int.Parse(part[1]);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// A UIDL reply such as "+OK 1 abc" gives "abc". Any reply that does not split into exactly
        /// three parts gives an empty string.
        /// </summary>
        private static string ParseUIDL(string src)
        {
            string[] part = src.Split(new char[] { ' ' });
            if (part.Length != 3)
            {
                return "";
            }
            try
            {
                return part[2].Trim();
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// サーバ上のメール情報を取得します。
        /// </summary>
        /// <param name="maxCount">メール件数。</param>
        private static List<MailItem> GetMailItems(int maxCount, NetworkStream stream, TaskScheduler taskScheduler)
        {
            NetworkStreamBuffer streamBuffer = new NetworkStreamBuffer(RECEIVE_BUFFER_LENGTH);

            List<MailItem> items = new List<MailItem>();
            ILogger logger = LoggerFactory.CreateLogger(LoggerName.ConsoleLogger);

            for (int cnt = 1; cnt <= maxCount; cnt++)
            {
                MailItem newItem = new MailItem();

                Task.Factory.StartNew(() =>
                    {
                        string query = string.Format("UIDL {0}\r\n", cnt.ToString());

                        logger.Print(LogLevel.ERROR, string.Format("SEND>{0}", query));

                        NetworkStreamUtil.SendAsciiString(stream, query);

                        string response = NetworkStreamUtil.ReceiveSingleLineString(stream, ref streamBuffer);

                        logger.Print(LogLevel.ERROR, string.Format("RECV>{0}", response));

                        if (response[0] == '-')
                        {
                            throw new Exception();
                        }

                        newItem.uidl = ParseUIDL(response);
                    }, CancellationToken.None, TaskCreationOptions.None, taskScheduler);

                items.Add(newItem);
            }

            return items;
        }

        /// <summary>
        /// プロンプト（何か始まる前の合図。“>”とかのアレ）を受信します。
        /// </summary>
        private static bool ReceivePrompt(NetworkStream stream, ref NetworkStreamBuffer streamBuffer, ILogger logger)
        {
            // The session counts as open only if the greeting starts with '+'. An empty string
            // would make ret[0] throw.
            string ret = NetworkStreamUtil.ReceiveSingleLineString(stream, ref streamBuffer);

            logger.Print(LogLevel.ERROR, string.Format("RECV>{0}", ret));

            return ret[0] == '+';
        }

        /// <summary>
        /// ユーザ名とパスワードを確認します。
        /// </summary>
        /// <param name="userName">ユーザ名。</param>
        /// <param name="password">パスワード。</param>
        private static bool AuthUser(string userName, string password, NetworkStream stream, ref NetworkStreamBuffer streamBuffer, ILogger logger)
        {
            // USERコマンドの送信

            string query = string.Format("USER {0}\r\n", userName);
            // The user name appears in the log as sent.
            logger.Print(LogLevel.ERROR, string.Format("SEND>{0}", query));

            NetworkStreamUtil.SendAsciiString(stream, query);

            // USERの応答

            string response = NetworkStreamUtil.ReceiveSingleLineString(stream, ref streamBuffer);
            logger.Print(LogLevel.ERROR, string.Format("RECV>{0}", response));

            // 失敗していれば-で始まるので

            if (response[0] == '-')
            {
                return false;
            }

            // PASSコマンドの送信

            query = string.Format("PASS {0}\r\n", password);
            // The log shows a masked line, while the real PASS line with the password is sent
            // next.
            logger.Print(LogLevel.ERROR, string.Format("SEND>{0}", "PASS ********\r\n"));

            NetworkStreamUtil.SendAsciiString(stream, query);

            // PASSの応答

            response = NetworkStreamUtil.ReceiveSingleLineString(stream, ref streamBuffer);

            // 失敗していれば-で始まるので

            if (response[0] == '-')
            {
                return false;
            }

            // Any reply not starting with '-' counts as accepted.
            return true;
        }

        /// <summary>
        /// サーバ上に受信件数を取得します。
        /// </summary>
        /// <returns>取得したメール件数、サーバ上にメールが一通も無い場合は0を返却。</returns>
        private static int GetMailCount(NetworkStream stream, ref NetworkStreamBuffer streamBuffer, ILogger logger)
        {
            // STATコマンドの送信

            string query = string.Format("STAT\r\n");
            logger.Print(LogLevel.ERROR, string.Format("SEND>{0}", query));

            NetworkStreamUtil.SendAsciiString(stream, query);

            // STATの応答

            string response = NetworkStreamUtil.ReceiveSingleLineString(stream, ref streamBuffer);
            logger.Print(LogLevel.ERROR, string.Format("RECV>{0}", response));

            // 失敗していれば-で始まるので

            if (response[0] == '-')
            {
                // -1 lets the caller tell an error reply apart from a valid count of 0.
                return -1;
            }

            // 失敗していなければ

            return ParseMailCount(response);
        }

        /// <summary>
        /// メールの一意識別子を取得します。
        /// </summary>
        private static string GetMailUidl(int index, NetworkStream stream, ref NetworkStreamBuffer streamBuffer, ILogger logger)
        {
            // UIDLの送信

            string query = string.Format("UIDL {0}\r\n", index.ToString());
            logger.Print(LogLevel.ERROR, string.Format("SEND>{0}", query));

            NetworkStreamUtil.SendAsciiString(stream, query);

            // UIDLの受信

            string response = NetworkStreamUtil.ReceiveSingleLineString(stream, ref streamBuffer);
            logger.Print(LogLevel.ERROR, string.Format("RECV>{0}", response));

            // 失敗していれば-で始まるので

            if (response[0] == '-')
            {
                return null;
            }

            return ParseUIDL(response);
        }

        /// <summary>
        /// 指定したメールのヘッダを取得します。
        /// </summary>
        /// <param name="index">メールの添え字。</param>
        private static string[] GetMailHeader(int index, NetworkStream stream, ref NetworkStreamBuffer streamBuffer, ILogger logger)
        {
            // TOPの送信

            string query = string.Format("TOP {0} 0\r\n", index.ToString());
            // "TOP n 0" asks for the headers of message n with no body lines.
            logger.Print(LogLevel.ERROR, string.Format("SEND>{0}", query));

            NetworkStreamUtil.SendAsciiString(stream, query);

            // TOPの受信

            string response = NetworkStreamUtil.ReceiveMultiLineString(stream, ref streamBuffer, "\r\n.\r\n");
            // The reply is read up to the "\r\n.\r\n" terminator. On success, folded header lines
            // are joined below: "Subject: a\r\n b" becomes "Subject: a b". The status line and the
            // final "." stay in the returned array as their own elements.
            logger.Print(LogLevel.ERROR, string.Format("RECV>{0}", response));

            // 失敗していれば-で始まるので

            if (response[0] == '-')
            {
                return new string[] { };
            }

            // 折り返されたヘッダは1行に戻す
            return response.Replace("\r\n ", " ").Replace("\r\n\t", "\t").Split(NEWLINE, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// ヘッダから指定したヘッダを検索します。
        /// </summary>
        /// <param name="headers">ヘッダ群。</param>
        /// <param name="headerName">見つける行。</param>
        /// <returns>見つかった行（エンコード語は復号済み）。無かった場合はnull。</returns>
        private static string FindHeader(string headerName, string[] headers)
        {
            // The line is lowercased before the prefix test, so "From:" matches "from:";
            // headerName itself must be lowercase. For "From: Foo", Substring(5) leaves " Foo",
            // which is trimmed and passed to MailChecker.Base64ToString. The first matching line
            // wins.
            string findTarget = headerName + ":";

            foreach (string line in headers)
            {
                if (line.Trim().ToLower().StartsWith(findTarget))
                {
                    return MailChecker.Base64ToString(line.Trim().Substring(findTarget.Length).Trim());
                }
            }

            return null;
        }

        /// <summary>
        /// メールサーバとの通信を終了します。
        /// </summary>
        private static void Quit(NetworkStream stream, ref NetworkStreamBuffer streamBuffer, ILogger logger)
        {
            // QUITの送信

            string query = string.Format("QUIT\r\n");
            // QUIT is written without reading the server's reply.
            logger.Print(LogLevel.ERROR, string.Format("SEND>{0}", query));

            NetworkStreamUtil.SendAsciiString(stream, query);
        }

        /// <summary>
        /// 新着メールのチェックを行います。
        /// </summary>
        /// <param name="previous">変更前。</param>
        /// <param name="current">変更後。</param>
        private static void CheckNewMail(List<MailItem> previous, List<MailItem> current)
        {
            // Each current item is flagged new unless its UIDL equals some previous UIDL. With
            // previous {a,b} and current {b,c}, b is false and c is true; an empty previous list
            // flags everything.
            for (int cnt = 0; cnt < current.Count; cnt++)
            {
                MailItem currentItem = current[cnt];
                currentItem.newMail = true;
                foreach (MailItem previousItem in previous)
                {
                    if (currentItem.uidl == previousItem.uidl)
                    {
                        currentItem.newMail = false;
                    }
                }

                // Writing the item back into its slot keeps the flag even if MailItem is a value
                // type, where currentItem would be a copy.
                current[cnt] = currentItem;
            }
        }

        #endregion
    }
}
