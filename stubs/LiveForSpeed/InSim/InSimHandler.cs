// Part of a small replacement of the game's InSim/OutGauge client library, written from the program's calls (stubs/).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using FullMotion.LiveForSpeed.InSim.Enums;
using FullMotion.LiveForSpeed.InSim.Events;
using FullMotion.LiveForSpeed.InSim.Exceptions;
using FullMotion.LiveForSpeed.OutGauge.Events;
using log4net;

namespace FullMotion.LiveForSpeed.InSim
{
    /// <summary>
    /// Connection to the game over its line based text protocol. Events are raised on a
    /// background reader thread.
    /// </summary>
    public class InSimHandler
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>Silence during the handshake after which Initialize gives up.</summary>
        private const int HandshakeTimeoutMs = 3000;

        /// <summary>
        /// State of the connection to the game.
        /// </summary>
        public enum HandlerState
        {
            /// <summary>Never connected, or the last attempt failed.</summary>
            NotConnected,
            /// <summary>Initialize is running.</summary>
            Connecting,
            /// <summary>Connected; events are coming.</summary>
            Ready,
            /// <summary>Closed by Close() or by the game.</summary>
            Closed
        }

        /// <summary>One TCP connection with its reader and writer.</summary>
        private class Connection
        {
            public TcpClient Client;
            public StreamReader Reader;
            public StreamWriter Writer;
        }

        private readonly InSimConfiguration configuration = new InSimConfiguration();
        private readonly object initLock = new object();
        private readonly object connLock = new object();
        private readonly object writeLock = new object();
        private Connection connection;
        private volatile HandlerState state = HandlerState.NotConnected;
        private volatile State currentLFSState;

        /// <summary>Raised for each STA line, the first one included.</summary>
        public event EventHandler<State> StateChanged;

        /// <summary>Raised for each NPL line.</summary>
        public event EventHandler<RaceTrackPlayer> PlayerJoined;

        /// <summary>Raised for each PLL line.</summary>
        public event EventHandler<RaceTrackPlayerLeave> PlayerLeft;

        /// <summary>Raised for each LAP line.</summary>
        public event EventHandler<RaceTrackPlayerLap> PlayerLap;

        /// <summary>Raised for each SPX line.</summary>
        public event EventHandler<RaceTrackPlayerSplitTime> PlayerSplitTime;

        /// <summary>Raised for each NLP line.</summary>
        public event EventHandler<RaceTrackNodeLap> NodeLap;

        /// <summary>Raised for each OG line (only while OutGauge is on).</summary>
        public event EventHandler<Gauge> GaugeUpdated;

        /// <summary>
        /// Creates a handler; nothing is connected until Initialize.
        /// </summary>
        public InSimHandler()
        {
        }

        /// <summary>
        /// Host, port and password used by Initialize.
        /// </summary>
        public InSimConfiguration Configuration
        {
            get { return configuration; }
        }

        /// <summary>
        /// State of the connection.
        /// </summary>
        public HandlerState State
        {
            get { return state; }
        }

        /// <summary>
        /// Last state the game sent (STA); null before the first connection.
        /// </summary>
        public State CurrentLFSState
        {
            get { return currentLFSState; }
        }

        /// <summary>
        /// Connects, sends ISI, waits for VER and the first STA, then starts the reader thread.
        /// A connection that is still open is closed first.
        /// </summary>
        /// <exception cref="InSimHandlerException.ConnectionFailed">no TCP connection</exception>
        /// <exception cref="InSimHandlerException.NoVersion">no VER line first</exception>
        /// <exception cref="InSimHandlerException.NoInitialState">no STA line</exception>
        public void Initialize()
        {
            lock (initLock)
            {
                if (state == HandlerState.Ready)
                {
                    Close();
                }

                Connection conn = new Connection();
                lock (connLock)
                {
                    connection = conn;
                    state = HandlerState.Connecting;
                }

                List<string> pending;
                State firstState;
                try
                {
                    Connect(conn);
                    pending = Handshake(conn, out firstState);
                }
                catch (Exception ex)
                {
                    log.Warn("InSim Initialize failed: " + ex.Message);
                    lock (connLock)
                    {
                        if (connection == conn)
                        {
                            connection = null;
                            state = HandlerState.NotConnected;
                        }
                    }
                    CloseConnection(conn);
                    throw;
                }

                lock (connLock)
                {
                    if (connection != conn)
                    {
                        CloseConnection(conn);
                        throw new InSimHandlerException.ConnectionFailed("connection closed during Initialize");
                    }
                    currentLFSState = firstState;
                    state = HandlerState.Ready;
                }
                log.Info("InSim connected to " + configuration.LFSHost + ":" + configuration.LFSHostPort);

                Thread reader = new Thread(() => ReadLoop(conn, pending));
                reader.IsBackground = true;
                reader.Name = "InSim reader";
                reader.Start();
            }
        }

        /// <summary>
        /// Closes the connection; State becomes Closed. Safe to call at any time.
        /// </summary>
        public void Close()
        {
            Connection conn;
            lock (connLock)
            {
                conn = connection;
                connection = null;
                if (state != HandlerState.NotConnected)
                {
                    state = HandlerState.Closed;
                }
            }
            if (conn != null)
            {
                log.Info("InSim connection closed");
                CloseConnection(conn);
            }
        }

        /// <summary>
        /// Asks the game for an NPL line for every player (TINY NPL).
        /// </summary>
        public void RequestPlayerInfo()
        {
            SendIfReady("TINY NPL");
        }

        /// <summary>
        /// Asks the game to send OG lines (SMALL SSG interval).
        /// </summary>
        /// <param name="interval">update interval as the game takes it; 0 stops</param>
        public void StartOutGauge(int interval)
        {
            SendIfReady("SMALL SSG " + interval.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Asks the game to stop sending OG lines (SMALL SSG 0).
        /// </summary>
        public void StopOutGauge()
        {
            SendIfReady("SMALL SSG 0");
        }

        private void Connect(Connection conn)
        {
            string host = configuration.LFSHost;
            int port = configuration.LFSHostPort;
            try
            {
                conn.Client = new TcpClient();
                IAsyncResult ar = conn.Client.BeginConnect(host, port, null, null);
                if (!ar.AsyncWaitHandle.WaitOne(HandshakeTimeoutMs))
                {
                    throw new TimeoutException("no answer within " + HandshakeTimeoutMs + " ms");
                }
                conn.Client.EndConnect(ar);
                conn.Client.NoDelay = true;
                NetworkStream stream = conn.Client.GetStream();
                // Unlike the game's real InSim protocol, which exchanges binary packets, this stub
                // talks to the game in newline-terminated UTF-8 text lines, both for the handshake
                // and for every event.
                Encoding utf8 = new UTF8Encoding(false);
                conn.Reader = new StreamReader(stream, utf8, false);
                conn.Writer = new StreamWriter(stream, utf8);
                conn.Writer.NewLine = "\n";
                conn.Writer.AutoFlush = true;
            }
            catch (Exception ex)
            {
                throw new InSimHandlerException.ConnectionFailed(
                    "cannot connect to " + host + ":" + port + ": " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Sends ISI, reads VER and lines up to the first STA. Returns the lines after VER up to
        /// and including the STA, for the reader thread to handle in order.
        /// </summary>
        private List<string> Handshake(Connection conn, out State firstState)
        {
            string pass = configuration.AdminPass;
            string isi = string.IsNullOrEmpty(pass) ? "ISI" : "ISI " + pass;
            try
            {
                lock (writeLock)
                {
                    conn.Writer.WriteLine(isi);
                }
            }
            catch (Exception ex)
            {
                throw new InSimHandlerException.ConnectionFailed("cannot send ISI: " + ex.Message, ex);
            }

            conn.Client.ReceiveTimeout = HandshakeTimeoutMs;
            string line;
            try
            {
                line = conn.Reader.ReadLine();
            }
            catch (Exception ex)
            {
                throw new InSimHandlerException.NoVersion("no VER line (silent for " + HandshakeTimeoutMs + " ms or read error): " + ex.Message, ex);
            }
            if (line == null)
            {
                throw new InSimHandlerException.NoVersion("connection closed before VER");
            }
            line = line.TrimEnd('\r');
            if (!(line == "VER" || line.StartsWith("VER ", StringComparison.Ordinal)))
            {
                throw new InSimHandlerException.NoVersion("first line is not VER: " + line);
            }
            log.Info("InSim game version: " + line.Substring(3).Trim());

            List<string> pending = new List<string>();
            while (true)
            {
                try
                {
                    line = conn.Reader.ReadLine();
                }
                catch (Exception ex)
                {
                    throw new InSimHandlerException.NoInitialState("no STA line (silent for " + HandshakeTimeoutMs + " ms or read error): " + ex.Message, ex);
                }
                if (line == null)
                {
                    throw new InSimHandlerException.NoInitialState("connection closed before STA");
                }
                line = line.TrimEnd('\r');
                pending.Add(line);
                if (line.StartsWith("STA ", StringComparison.Ordinal))
                {
                    try
                    {
                        firstState = ParseState(Split(line, 6));
                        break;
                    }
                    catch (Exception ex)
                    {
                        // A malformed STA is dropped like any malformed line; keep waiting.
                        log.Warn("InSim malformed STA during handshake: " + line + " (" + ex.Message + ")");
                        pending.RemoveAt(pending.Count - 1);
                    }
                }
            }
            conn.Client.ReceiveTimeout = 0;
            return pending;
        }

        private void ReadLoop(Connection conn, List<string> pending)
        {
            foreach (string line in pending)
            {
                if (!IsCurrent(conn))
                {
                    return;
                }
                HandleLine(line);
            }
            while (true)
            {
                string line;
                try
                {
                    line = conn.Reader.ReadLine();
                }
                catch (Exception ex)
                {
                    if (IsCurrent(conn))
                    {
                        log.Warn("InSim read failed: " + ex.Message);
                    }
                    line = null;
                }
                // Lines still buffered after Close() are dropped.
                if (line == null || !IsCurrent(conn))
                {
                    break;
                }
                HandleLine(line.TrimEnd('\r'));
            }

            bool closedByGame = false;
            lock (connLock)
            {
                if (connection == conn)
                {
                    connection = null;
                    state = HandlerState.Closed;
                    closedByGame = true;
                }
            }
            if (closedByGame)
            {
                log.Info("InSim connection closed by the game");
                CloseConnection(conn);
            }
        }

        private bool IsCurrent(Connection conn)
        {
            lock (connLock)
            {
                return connection == conn;
            }
        }

        private void HandleLine(string line)
        {
            if (line.Trim().Length == 0)
            {
                return;
            }
            string[] words = line.Split(new[] { ' ' }, 2);
            try
            {
                switch (words[0])
                {
                    case "VER":
                        log.Debug("InSim ignoring later VER: " + line);
                        break;
                    case "STA":
                        State st = ParseState(Split(line, 6));
                        currentLFSState = st;
                        Raise(StateChanged, st);
                        break;
                    case "NPL":
                        Raise(PlayerJoined, ParsePlayer(Split(line, 5)));
                        break;
                    case "PLL":
                        string[] pll = Words(line, 2);
                        Raise(PlayerLeft, new RaceTrackPlayerLeave(ParseInt(pll[1])));
                        break;
                    case "SPX":
                        string[] spx = Words(line, 5);
                        Raise(PlayerSplitTime, new RaceTrackPlayerSplitTime(ParseInt(spx[1]), ParseInt(spx[2]),
                            ParseTime(spx[3]), ParseTime(spx[4])));
                        break;
                    case "LAP":
                        string[] lap = Words(line, 3);
                        Raise(PlayerLap, new RaceTrackPlayerLap(ParseInt(lap[1]), ParseTime(lap[2])));
                        break;
                    case "NLP":
                        Raise(NodeLap, ParseNodeLap(line));
                        break;
                    // In this stub, OutGauge data comes as OG text lines on the same TCP
                    // connection as InSim. The game itself sends OutGauge packets over UDP.
                    case "OG":
                        Raise(GaugeUpdated, ParseGauge(line));
                        break;
                    default:
                        log.Warn("InSim unknown line skipped: " + line);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Parse errors only: exceptions from event handlers are caught in Raise.
                log.Warn("InSim malformed line skipped: " + line + " (" + ex.Message + ")");
            }
        }

        private void Raise<T>(EventHandler<T> handler, T e)
        {
            if (handler == null)
            {
                return;
            }
            try
            {
                handler(this, e);
            }
            catch (Exception ex)
            {
                log.Error("InSim event handler failed for " + e, ex);
            }
        }

        /// <summary>Splits into count parts; the last part is the rest of the line.</summary>
        private static string[] Split(string line, int count)
        {
            string[] parts = line.Split(new[] { ' ' }, count);
            if (parts.Length != count || parts[count - 1].Length == 0)
            {
                throw new FormatException("expected " + (count - 1) + " fields");
            }
            return parts;
        }

        /// <summary>Splits into exactly count words.</summary>
        private static string[] Words(string line, int count)
        {
            string[] parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != count)
            {
                throw new FormatException("expected " + (count - 1) + " fields");
            }
            return parts;
        }

        private static State ParseState(string[] p)
        {
            int race = ParseInt(p[1]);
            if (race < 0 || race > 2)
            {
                throw new FormatException("race state must be 0, 1 or 2");
            }
            return new State((RaceState)race, new LapInfo(ParseInt(p[2])), ParseInt(p[3]), ParseInt(p[4]),
                p[5].Trim());
        }

        private static RaceTrackPlayer ParsePlayer(string[] p)
        {
            bool isLocal;
            if (p[3] == "local")
            {
                isLocal = true;
            }
            else if (p[3] == "remote")
            {
                isLocal = false;
            }
            else
            {
                throw new FormatException("expected local or remote");
            }
            return new RaceTrackPlayer(ParseInt(p[1]), p[2], isLocal, p[4]);
        }

        private static RaceTrackNodeLap ParseNodeLap(string line)
        {
            string[] parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            NodeLapInfo[] infos = new NodeLapInfo[parts.Length - 1];
            for (int i = 1; i < parts.Length; i++)
            {
                string[] g = parts[i].Split(':');
                if (g.Length != 4)
                {
                    throw new FormatException("expected id:lap:node:position");
                }
                infos[i - 1] = new NodeLapInfo(ParseInt(g[0]), ParseInt(g[1]), ParseInt(g[2]), ParseInt(g[3]));
            }
            return new RaceTrackNodeLap(infos);
        }

        private static Gauge ParseGauge(string line)
        {
            string[] p = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (p.Length < 7)
            {
                throw new FormatException("expected at least 6 fields");
            }
            bool shift = false;
            bool limiter = false;
            bool km = false;
            for (int i = 7; i < p.Length; i++)
            {
                switch (p[i])
                {
                    case "shift":
                        shift = true;
                        break;
                    case "limiter":
                        limiter = true;
                        break;
                    case "km":
                        km = true;
                        break;
                    default:
                        throw new FormatException("unknown OG flag " + p[i]);
                }
            }
            return new Gauge(p[1], ParseFloat(p[2]), ParseFloat(p[3]), ParseInt(p[4]), ParseFloat(p[5]),
                ParseFloat(p[6]), shift, limiter, km);
        }

        private static int ParseInt(string s)
        {
            return int.Parse(s.Trim(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
        }

        private static float ParseFloat(string s)
        {
            return float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>Parses m:ss.fff; minutes may exceed 59.</summary>
        private static TimeSpan ParseTime(string s)
        {
            int colon = s.IndexOf(':');
            if (colon < 1 || colon != s.LastIndexOf(':'))
            {
                throw new FormatException("time must be m:ss.fff");
            }
            int minutes = int.Parse(s.Substring(0, colon), NumberStyles.None, CultureInfo.InvariantCulture);
            decimal seconds = decimal.Parse(s.Substring(colon + 1), NumberStyles.AllowDecimalPoint,
                CultureInfo.InvariantCulture);
            if (seconds >= 60m)
            {
                throw new FormatException("seconds must be below 60");
            }
            return TimeSpan.FromTicks(minutes * TimeSpan.TicksPerMinute + (long)(seconds * TimeSpan.TicksPerSecond));
        }

        private void SendIfReady(string line)
        {
            Connection conn;
            lock (connLock)
            {
                conn = state == HandlerState.Ready ? connection : null;
            }
            if (conn == null)
            {
                log.Debug("InSim not connected, not sending: " + line);
                return;
            }
            try
            {
                lock (writeLock)
                {
                    conn.Writer.WriteLine(line);
                }
            }
            catch (Exception ex)
            {
                log.Warn("InSim send failed: " + line + " (" + ex.Message + ")");
            }
        }

        private static void CloseConnection(Connection conn)
        {
            if (conn.Client == null)
            {
                return;
            }
            try
            {
                if (conn.Client.Connected)
                {
                    conn.Client.Client.Shutdown(SocketShutdown.Both);
                }
            }
            catch (Exception ex)
            {
                log.Debug("InSim shutdown: " + ex.Message);
            }
            try
            {
                conn.Client.Close();
            }
            catch (Exception ex)
            {
                log.Debug("InSim close: " + ex.Message);
            }
        }
    }
}
