// LfsHost is a stand-in for the racing game's server side (its InSim/OutGauge text
// connection), for development and tests. It is NOT the game: it only replays a session
// file to each program that connects, and answers TINY NPL and SMALL SSG from what it
// has sent so far on that connection.
//
// Usage: LfsHost.exe <session file> [port]   (port 29999 by default, 127.0.0.1 only)
//
// Session file: one line per line sent to the program, in order. "wait <ms>" pauses,
// a blank line or a line starting with "#" is a comment; neither is sent. OG lines are
// only sent while the program has asked for OutGauge (SMALL SSG n, n > 0).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace LfsHost
{
    /// <summary>
    /// Replays a session file over TCP, one thread per connection.
    /// </summary>
    public class Program
    {
        /// <summary>One line of the session file: a wait or a line to send.</summary>
        private class Step
        {
            public int WaitMs = -1;
            public string Line;
        }

        /// <summary>
        /// Entry point: LfsHost.exe &lt;session file&gt; [port].
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 1 || args.Length > 2)
            {
                Console.Error.WriteLine("usage: LfsHost.exe <session file> [port]");
                return 2;
            }
            int port = 29999;
            if (args.Length == 2 && (!int.TryParse(args[1], NumberStyles.None, CultureInfo.InvariantCulture, out port)
                || port < 1 || port > 65535))
            {
                Console.Error.WriteLine("LfsHost: bad port: " + args[1]);
                return 2;
            }
            List<Step> steps;
            try
            {
                steps = ReadSession(args[0]);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("LfsHost: " + ex.Message);
                return 2;
            }

            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            try
            {
                listener.Start();
            }
            catch (SocketException ex)
            {
                Console.Error.WriteLine("LfsHost: cannot listen on 127.0.0.1:" + port + ": " + ex.Message);
                return 1;
            }
            Console.WriteLine("LfsHost listening on 127.0.0.1:" + port + ", replaying " + args[0]);

            int number = 0;
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Session session = new Session(++number, client, steps);
                Thread thread = new Thread(session.Run);
                thread.IsBackground = true;
                thread.Name = "session " + number;
                thread.Start();
            }
        }

        /// <summary>Reads and checks the session file.</summary>
        private static List<Step> ReadSession(string path)
        {
            List<Step> steps = new List<Step>();
            string[] lines = File.ReadAllLines(path, Encoding.UTF8);
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].TrimEnd('\r', ' ', '\t');
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }
                if (line == "wait" || line.StartsWith("wait ", StringComparison.Ordinal))
                {
                    int ms;
                    if (!int.TryParse(line.Substring(4).Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out ms))
                    {
                        throw new FormatException(path + ":" + (i + 1) + ": expected wait <ms>");
                    }
                    steps.Add(new Step { WaitMs = ms });
                }
                else
                {
                    steps.Add(new Step { Line = line });
                }
            }
            return steps;
        }

        /// <summary>One connected program.</summary>
        private class Session
        {
            private readonly int number;
            private readonly TcpClient client;
            private readonly List<Step> steps;
            private readonly object writeLock = new object();
            private readonly ManualResetEvent closed = new ManualResetEvent(false);
            /// <summary>NPL lines sent, by player id, in join order; guarded by writeLock.</summary>
            private readonly List<KeyValuePair<string, string>> players = new List<KeyValuePair<string, string>>();
            private volatile bool outGauge;
            private StreamReader reader;
            private StreamWriter writer;

            public Session(int number, TcpClient client, List<Step> steps)
            {
                this.number = number;
                this.client = client;
                this.steps = steps;
            }

            public void Run()
            {
                try
                {
                    Say("connected from " + client.Client.RemoteEndPoint);
                    NetworkStream stream = client.GetStream();
                    Encoding utf8 = new UTF8Encoding(false);
                    reader = new StreamReader(stream, utf8, false);
                    writer = new StreamWriter(stream, utf8);
                    writer.NewLine = "\n";
                    writer.AutoFlush = true;

                    string isi = reader.ReadLine();
                    if (isi == null || !(isi.TrimEnd('\r') == "ISI" || isi.StartsWith("ISI ", StringComparison.Ordinal)))
                    {
                        Say("expected ISI, got " + (isi ?? "end of stream") + "; closing");
                        return;
                    }
                    Say("< " + isi.TrimEnd('\r'));

                    Thread requests = new Thread(ReadRequests);
                    requests.IsBackground = true;
                    requests.Name = "session " + number + " requests";
                    requests.Start();

                    foreach (Step step in steps)
                    {
                        if (step.WaitMs >= 0)
                        {
                            if (closed.WaitOne(step.WaitMs))
                            {
                                break;
                            }
                        }
                        else if (!SendStep(step.Line))
                        {
                            break;
                        }
                    }
                    if (!closed.WaitOne(0))
                    {
                        Say("session file done; keeping the connection open");
                    }
                    closed.WaitOne();
                }
                catch (Exception ex)
                {
                    Say("error: " + ex.Message);
                }
                finally
                {
                    closed.Set();
                    client.Close();
                    Say("closed");
                }
            }

            /// <summary>Sends one file line, keeping track of players; false if the connection is gone.</summary>
            private bool SendStep(string line)
            {
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                lock (writeLock)
                {
                    if (words[0] == "OG" && !outGauge)
                    {
                        return true;
                    }
                    if (!Write(line))
                    {
                        return false;
                    }
                    if (words[0] == "NPL" && words.Length > 1)
                    {
                        players.RemoveAll(p => p.Key == words[1]);
                        players.Add(new KeyValuePair<string, string>(words[1], line));
                    }
                    else if (words[0] == "PLL" && words.Length > 1)
                    {
                        players.RemoveAll(p => p.Key == words[1]);
                    }
                    return true;
                }
            }

            /// <summary>Writes a line; caller holds writeLock. False if the connection is gone.</summary>
            private bool Write(string line)
            {
                try
                {
                    writer.WriteLine(line);
                    return true;
                }
                catch (Exception)
                {
                    closed.Set();
                    return false;
                }
            }

            /// <summary>Second thread: reads the program's requests until it closes.</summary>
            private void ReadRequests()
            {
                try
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        line = line.TrimEnd('\r');
                        Say("< " + line);
                        string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        if (words.Length == 2 && words[0] == "TINY" && words[1] == "NPL")
                        {
                            lock (writeLock)
                            {
                                foreach (KeyValuePair<string, string> player in players)
                                {
                                    Write(player.Value);
                                }
                            }
                        }
                        else if (words.Length == 3 && words[0] == "SMALL" && words[1] == "SSG")
                        {
                            int interval;
                            if (int.TryParse(words[2], NumberStyles.None, CultureInfo.InvariantCulture, out interval))
                            {
                                outGauge = interval > 0;
                                Say("OutGauge " + (outGauge ? "on" : "off"));
                            }
                            else
                            {
                                Say("bad SSG interval, ignored");
                            }
                        }
                        else
                        {
                            Say("unknown request, ignored");
                        }
                    }
                }
                catch (Exception)
                {
                    // The connection is gone; fall through.
                }
                finally
                {
                    closed.Set();
                }
            }

            private void Say(string text)
            {
                Console.WriteLine("[" + number + "] " + text);
            }
        }
    }
}
