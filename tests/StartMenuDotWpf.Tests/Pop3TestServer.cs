/*
 * Runs a loopback POP3 server on a port the OS picks. The constructor starts listening and leaves
 * accepting to a background loop, and each client gets its own task running a line-by-line command
 * switch over the shared Messages list. Tests set RefusePass, RefuseStat or RefuseUidl to make the
 * matching command answer -ERR. Dispose stops the listener, which makes the pending accept throw
 * and ends the loop. FreePort supplies a port with no listener, for connection-failure cases.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace StartMenuDotWpf.Tests
{
    /// <summary>
    /// A POP3 server on 127.0.0.1 for the mail checker tests: USER, PASS, STAT, UIDL, TOP and QUIT
    /// over the messages it holds, one response per command (TOP's end line sent apart).
    /// </summary>
    internal sealed class Pop3TestServer : IDisposable
    {
        /// <summary>
        /// Uidl is what UIDL reports and what RefuseUidl is compared with; From and Subject become
        /// the TOP header lines.
        /// </summary>
        public sealed record Message(string Uidl, string From, string Subject);

        /// <summary>
        /// Port 0 lets the OS choose a free port, which Port reads back from LocalEndpoint once
        /// listening has started.
        /// </summary>
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);

        public List<Message> Messages { get; } = new List<Message>();
        public bool RefusePass { get; set; }
        public bool RefuseStat { get; set; }
        /// <summary>
        /// A message whose Uidl equals this string gets -ERR to UIDL, while the other messages are
        /// answered normally.
        /// </summary>
        public string RefuseUidl { get; set; }
        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public Pop3TestServer()
        {
            _listener.Start();
            // The loop is not awaited; it runs until Dispose stops the listener.
            Task.Run(AcceptLoop);
        }

        /// <summary>A port on 127.0.0.1 where nothing listens.</summary>
        public static int FreePort()
        {
            // Binding to port 0 and stopping at once yields a port number that had no listener
            // when returned.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    // Any accept failure, such as the one caused by Stop in Dispose, ends the loop
                    // quietly.
                    return;
                }
                // Serving on a separate task keeps one slow session, such as TOP's pause, from
                // blocking new connections.
                _ = Task.Run(() => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                // Send appends CRLF and writes straight to the stream, so each call is one
                // separate write.
                void Send(string text)
                {
                    byte[] data = Encoding.ASCII.GetBytes(text + "\r\n");
                    stream.Write(data, 0, data.Length);
                }

                try
                {
                    Send("+OK POP3 ready");
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        string[] parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        switch (parts[0].ToUpperInvariant())
                        {
                            case "USER":
                                Send("+OK");
                                break;
                            case "PASS":
                                Send(RefusePass ? "-ERR invalid password" : "+OK");
                                break;
                            case "STAT":
                                // The size is a flat 100 octets per message: two messages give
                                // "+OK 2 200".
                                Send(RefuseStat ? "-ERR unavailable" : "+OK " + Messages.Count + " " + Messages.Count * 100);
                                break;
                            case "UIDL":
                                // POP3 message numbers start at 1, so "UIDL 1" answers with
                                // Messages[0].Uidl; only the form with a number is handled.
                                int index = int.Parse(parts[1]);
                                string uidl = Messages[index - 1].Uidl;
                                Send(uidl == RefuseUidl ? "-ERR unavailable" : "+OK " + index + " " + uidl);
                                break;
                            case "TOP":
                                Message message = Messages[int.Parse(parts[1]) - 1];
                                // With Send's CRLF the two header lines end here; the later
                                // "\r\n." plus CRLF adds the blank line closing the headers and
                                // the dot line closing the reply.
                                Send("+OK\r\nFrom: " + message.From + "\r\nSubject: " + message.Subject);
                                // the end line comes in a later read, as it may from any server
                                Thread.Sleep(100);
                                Send("\r\n.");
                                break;
                            case "QUIT":
                                Send("+OK bye");
                                // Returning leaves both using blocks, closing the connection right
                                // after the goodbye.
                                return;
                            default:
                                Send("-ERR unknown command");
                                break;
                        }
                    }
                }
                catch (IOException)
                {
                    // the client closed the connection
                }
            }
        }

        public void Dispose()
        {
            // Only the listening socket closes; sessions already running go on until their client
            // disconnects.
            _listener.Stop();
        }
    }
}
