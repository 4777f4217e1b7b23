using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Live_for_G15.Controller;

namespace Live_for_G15.Tests
{
    /// <summary>
    /// The test's side of the exchange: a game on this machine at the configured port that greets
    /// the program with the given lines and records what the program sends.
    /// </summary>
    internal class Game : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, new LFGConfiguration().Port);
        private readonly List<string> received = new List<string>();
        private readonly ManualResetEvent connected = new ManualResetEvent(false);
        private TcpClient client;
        private StreamWriter writer;
        public bool Closed;

        public Game(params string[] greeting)
        {
            listener.Start();
            new Thread(() =>
            {
                client = listener.AcceptTcpClient();
                writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\n" };
                connected.Set();
                StreamReader reader = new StreamReader(client.GetStream());
                // The first line is read before the greeting is sent, but the loop below still
                // stores it, so it becomes Received[0].
                string line = reader.ReadLine();
                send(greeting);
                try
                {
                    // The loop ends on null when the program closes its side. The caught
                    // IOException covers Dispose closing the socket in the middle of a read.
                    for (; line != null; line = reader.ReadLine())
                    {
                        lock (received)
                        {
                            received.Add(line);
                        }
                    }
                }
                catch (IOException)
                {
                }
                Closed = true;
            }) { IsBackground = true }.Start();
        }

        public void send(params string[] lines)
        {
            // Waits up to five seconds for the accept, because the writer is created only then.
            connected.WaitOne(5000);
            // The lock keeps the greeting and a test's own lines from interleaving.
            lock (writer)
            {
                foreach (string line in lines)
                {
                    writer.WriteLine(line);
                }
            }
        }

        public List<string> Received
        {
            // Returns a copy, so tests can enumerate it while the reader thread keeps adding
            // lines.
            get { lock (received) { return new List<string>(received); } }
        }

        public void Dispose()
        {
            listener.Stop();
            if (client != null)
            {
                client.Close();
            }
        }
    }
}
