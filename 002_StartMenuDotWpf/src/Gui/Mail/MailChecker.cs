/*
 * Checks one POP3 mailbox per call over a plain TCP connection and records the result on the
 * MailAccount. ThreadProc runs the whole session in a fixed order: greeting, USER, PASS and STAT,
 * then UIDL and TOP for each message through GetMailItems, then QUIT. Any reply starting with '-'
 * throws, so the shared catch marks the check as failed. Header lines are unfolded and their
 * ISO-2022-JP encoded words decoded by Base64ToString, and VerifyNewMail flags mails whose UIDL
 * was not in the previous list. Afterwards the account is handed to the optional callback, whether
 * the check succeeded or not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Net.Sockets;

namespace StartMenuDotWPF.Gui.Mail
{
    /// <summary>
    /// Bundles the account and the completion callback into one value, because ThreadProc receives
    /// a single object argument and unboxes it back to this struct.
    /// </summary>
    public struct MailCheckerArgs
    {
        public MailAccount acc;
        public MailCheckResultDelegate target;

        public MailCheckerArgs(MailAccount acc, MailCheckResultDelegate target)
        {
            this.acc = acc;
            this.target = target;
        }
    }

    public class MailChecker
    {
        /// <summary>
        /// Default check interval, used by MailCheckerControl when an account's config has no
        /// interval node; the control counts it down once per Tick call.
        /// </summary>
        public static readonly int DEFAULT_INTERVAL = 1800;

        /// <summary>
        /// Send and receive timeout for the socket, in milliseconds; a stalled server makes the
        /// read throw, which ends the check as failed.
        /// </summary>
        private static readonly int TIMEOUT_TIME = 30000;
        /// <summary>
        /// Size of each read buffer; ReceiveString cuts short a single-line reply longer than this.
        /// </summary>
        private static readonly int BUFFER_LENGTH = 4096;

        /// <summary>
        /// Start marker of a MIME encoded word, in lower case because Base64ToString searches a
        /// lower-cased copy of the header.
        /// </summary>
        private static readonly string BASE64_START = "=?iso-2022-jp?b?";
        private static readonly string BASE64_END = "?=";
        
        /// <summary>
        /// Runs one blocking POP3 session for the account in the argument; each reply is read
        /// before the next command is sent. previousCheck is only updated on success, while
        /// previousResult is set either way.
        /// </summary>
        public static void ThreadProc(object o)
        {   // 1アカウントにつき 1 スレッド
            MailCheckerArgs args = (MailCheckerArgs)o;
            MailAccount acc = args.acc;
            
            TcpClient client = new TcpClient();

            try
            {
                client.ReceiveTimeout = TIMEOUT_TIME;
                client.SendTimeout = TIMEOUT_TIME;
                client.Connect(acc.hostName, acc.port);

                NetworkStream stream = client.GetStream();

                string recvBuf;
                string sendBuf;

                // first command.
                recvBuf = ReceiveString(stream, BUFFER_LENGTH);

                // POP3 error replies begin with '-ERR'; throwing jumps to the catch, which records
                // the failure, and the finally still closes the socket.
                if (recvBuf.StartsWith("-"))
                {
                    throw new Exception();
                }

                // tell the user id to server.
                sendBuf = "USER " + acc.userName + "\r\n";
                SendString(stream, sendBuf);
                recvBuf = ReceiveString(stream, BUFFER_LENGTH);

                if (recvBuf.StartsWith("-"))
                {
                    throw new Exception();
                }

                // tell the password to server.
                sendBuf = "PASS " + acc.password + "\r\n";
                SendString(stream, sendBuf);
                recvBuf = ReceiveString(stream, BUFFER_LENGTH);

                if (recvBuf.StartsWith("-"))
                {
                    throw new Exception();
                }

                // request the count of mails.
                sendBuf = "STAT\r\n";
                SendString(stream, sendBuf);
                recvBuf = ReceiveString(stream, BUFFER_LENGTH);

                if (recvBuf.StartsWith("-"))
                {
                    throw new Exception();
                }

                int mailCount = ParseMailCount(recvBuf);
                // The old list is kept before it is replaced so that VerifyNewMail can compare
                // UIDLs; if GetMailItems throws, acc.mails keeps its old list.
                List<MailItem> backupItem = acc.mails;
                acc.mails = GetMailItems(mailCount, stream);
                VerifyNewMail(ref acc.mails, backupItem);

                // release the connection
                sendBuf = "QUIT\r\n";
                SendString(stream, sendBuf);
                recvBuf = ReceiveString(stream, BUFFER_LENGTH);

                if (recvBuf.StartsWith("-"))
                {
                    throw new Exception();
                }

                acc.previousCheck = DateTime.Now;
                acc.previousResult = true;
            }
            catch (Exception)
            {   // 呼び出し元へ返却
                acc.previousResult = false;
            }
            finally
            {
                client.Close();
            }

            // The callback runs on this worker thread after the socket is closed, for success and
            // failure alike; the account's previousResult tells which.
            if (args.target != null)
            {
                args.target(acc);
            }
        }

        /// <summary>
        /// Reads the message count from a STAT reply: '+OK 3 1200\r\n' splits on spaces into three
        /// words and yields 3. Any other word count, or a non-numeric second word, gives 0, so
        /// GetMailItems then fetches nothing.
        /// </summary>
        private static int ParseMailCount(string src)
        {
            char[] delimiterChars = { ' ' };

            string[] words = src.Split(delimiterChars);

            if (words.Length != 3)
            {
                return 0;
            }

            try
            {
                return int.Parse(words[1]);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Takes the third word of a UIDL reply; for example, '+OK 2 abc\r\n' gives 'abc' once Trim
        /// removes the line end. A reply without exactly three space-separated words yields an
        /// empty string.
        /// </summary>
        private static string ParseUIDL(string src)
        {
            char[] delimiterChars = { ' ' };
            string[] words = src.Split(delimiterChars);

            if (words.Length != 3)
            {
                return "";
            }

            try
            {
                return words[2].Trim();
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Splits on CR and LF separately, so each CRLF leaves an empty entry between lines;
        /// callers only test entries by prefix, so the empty ones simply match nothing.
        /// </summary>
        private static string[] SeparateToMultiLine(string src)
        {
            char[] delimiterChars = { '\r', '\n' };

            return src.Split(delimiterChars);
        }

        /// <summary>
        /// Decodes the first ISO-2022-JP B-encoded word in a header value and recurses on the rest.
        /// Text before the marker is kept as is, the base64 between the marker and the next '?=' is
        /// decoded, and the remainder is passed back in. The recursion stops when no marker is
        /// left, and that remainder is returned unchanged. For 'Re: =?ISO-2022-JP?B?&lt;data&gt;?=
        /// x', 'Re: ' is kept, &lt;data&gt; is decoded and the next call returns ' x'.
        /// </summary>
        public static string Base64ToString(string src)
        {
            string lowerCase = src.ToLower();
            StringBuilder ret = new StringBuilder();
            int startIndex = 0;

            if (lowerCase.IndexOf(BASE64_START) < 0)
            {
                return src;
            }

            if (!lowerCase.StartsWith(BASE64_START))
            {
                ret.Append(src.Substring(startIndex, lowerCase.IndexOf(BASE64_START)));
            }

            // The index comes from the lower-cased copy, so the marker match ignores case;
            // startIndex now points at the first base64 character.
            startIndex += lowerCase.IndexOf(BASE64_START) + BASE64_START.Length;

            // If no '?=' follows, IndexOf gives -1 and Substring throws; this call is outside the
            // try, so the exception leaves the method.
            string encoded = src.Substring(startIndex, lowerCase.IndexOf(BASE64_END, startIndex) - startIndex);
            startIndex += encoded.Length + BASE64_END.Length;

            string decoded;
            try
            {
                byte[] byteArray = System.Convert.FromBase64String(encoded);
                System.Text.Encoding enc = System.Text.Encoding.GetEncoding("iso-2022-jp");
                decoded = enc.GetString(byteArray);
            }
            catch (Exception)
            {
                // Text that cannot be decoded is kept in its raw base64 form instead of failing
                // the whole header.
                decoded = encoded;
            }
            
            ret.Append(decoded);
            // 続くエンコード語も復号する（エンコード語の間の空白は除く）
            string rest = src.Substring(startIndex);
            // Whitespace after the last encoded word is kept, because rest is only trimmed when
            // another encoded word follows.
            ret.Append(Base64ToString(rest.TrimStart().ToLower().StartsWith(BASE64_START) ? rest.TrimStart() : rest));

            return ret.ToString();
        }
        

        /// <summary>
        /// Fetches messages 1 to maxCount one at a time. UIDL gives the unique id, and TOP with 0
        /// body lines returns only the header block, from which From and Subject are taken. A '-'
        /// reply to either command throws out to ThreadProc and abandons the whole list.
        /// </summary>
        private static List<MailItem> GetMailItems(int maxCount, NetworkStream stream)
        {
            List<MailItem> items = new List<MailItem>();

            for (int i = 1; i <= maxCount; i++)
            {
                MailItem item = new MailItem();
                string sendBuf;
                string recvBuf;

                // request the mail UIDL.
                sendBuf = "UIDL " + i.ToString() + " \r\n";
                SendString(stream, sendBuf);
                recvBuf = ReceiveString(stream, BUFFER_LENGTH);

                if (recvBuf.StartsWith("-"))
                {
                    throw new Exception();
                }

                item.uidl = ParseUIDL(recvBuf);

                // request the sender & subject.
                sendBuf = "TOP " + i.ToString() + " 0\r\n";
                SendString(stream, sendBuf);

                recvBuf = ReceiveStringMultiLine(stream);
                if (recvBuf.StartsWith("-"))
                {
                    throw new Exception();
                }

                // 折り返されたヘッダは1行に戻す
                string[] splittedBuf = SeparateToMultiLine(recvBuf.Replace("\r\n ", " ").Replace("\r\n\t", "\t"));
                for (int j = 0; j < splittedBuf.Length; j++)
                {
                    // Matching is case-insensitive, and the value is taken from after 'from: '
                    // (six characters in). A later matching line overwrites an earlier one.
                    if (splittedBuf[j].ToLower().StartsWith("from:"))
                    {
                        item.sender = Base64ToString(splittedBuf[j].Substring("from: ".Length));
                    }
                    if (splittedBuf[j].ToLower().StartsWith("subject:"))
                    {
                        item.subject = Base64ToString(splittedBuf[j].Substring("subject: ".Length));
                    }
                }

                items.Add(item);
            }

            return items;
        }
        /// <summary>
        /// Marks a mail as new when its UIDL appears nowhere in the previous list: with old UIDLs
        /// {a, b} and new {b, c}, b gets false and c gets true. Each item is read out, changed and
        /// stored back into the list, which works whether MailItem is a value type or a reference
        /// type.
        /// </summary>
        private static void VerifyNewMail(ref List<MailItem> newMails, List<MailItem> oldMails)
        {
            for (int i = 0; i < newMails.Count; i++)
            {
                bool match = true;
                foreach (var old in oldMails)
                {
                    if (newMails[i].uidl.Equals(old.uidl))
                    {
                        match = false;
                    }
                }

                MailItem tmp = newMails[i];
                tmp.newMail = match;
                newMails[i] = tmp;
            }
        }

        /// <summary>
        /// Keeps reading until the accumulated text ends with the POP3 multi-line terminator
        /// CRLF.CRLF, or until the server closes the stream and Read returns 0. Each chunk is
        /// decoded on its own and appended.
        /// </summary>
        private static string ReceiveStringMultiLine(NetworkStream stream)
        {
            StringBuilder ret = new StringBuilder();
            byte[] buf = new byte[BUFFER_LENGTH];
            int readByte;
            System.Text.Encoding encoding = System.Text.Encoding.GetEncoding(50220);
            readByte = stream.Read(buf, 0, BUFFER_LENGTH);
            ret.Append(encoding.GetString(buf, 0, readByte));
            while (!ret.ToString().EndsWith("\r\n.\r\n") && readByte > 0)
            {
                readByte = stream.Read(buf, 0, BUFFER_LENGTH);
                ret.Append(encoding.GetString(buf, 0, readByte));
            }

            return ret.ToString();
        }

        /// <summary>
        /// Reads one reply with a first blocking Read, then reads more only while bytes are already
        /// waiting and the buffer has room, so it does not wait for a line end. At most
        /// bufferLength bytes are kept.
        /// </summary>
        private static string ReceiveString(NetworkStream stream, int bufferLength)
        {
            byte[] message = new byte[bufferLength];

            int readByte = stream.Read(message, 0, bufferLength);
            int totalRead = readByte;
            while (stream.DataAvailable && totalRead < (bufferLength - 1) && (readByte > 0))
            {
                readByte = stream.Read(message, totalRead, bufferLength - totalRead);
                totalRead += readByte;
            }

            System.Text.Encoding encoding = System.Text.Encoding.GetEncoding(50220);
            return encoding.GetString(message, 0, totalRead);
        }

        /// <summary>
        /// Commands go out as ASCII, so the .NET ASCII encoder sends any non-ASCII character in a
        /// user name or password as '?'.
        /// </summary>
        private static void SendString(NetworkStream stream, string msg)
        {
            System.Text.Encoding encoding = System.Text.Encoding.ASCII;
            byte[] byteMessage = encoding.GetBytes(msg);

            stream.Write(byteMessage, 0, byteMessage.Length);
        }
    }
}
