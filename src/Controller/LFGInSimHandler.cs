/*
 * Connects the game's InSim through the library's handler, set up from the configuration, and
 * passes each message to the bean's current mode. Joins, leaves, laps, splits and nodes go to the
 * mode for every player. Only the local player also gets stored best times on join and triggers
 * fuel and lap-time updates on each lap. OutGauge updates refresh the bean's gauge and current
 * fuel. reset clears the mode and fuel and asks the game to send every player again.
 */
using System;
using FullMotion.LiveForSpeed.InSim;
using FullMotion.LiveForSpeed.InSim.Events;
using FullMotion.LiveForSpeed.OutGauge.Events;
using Live_for_G15.Model;
using log4net;

namespace Live_for_G15.Controller
{
    /// <summary>
    /// The controller between the game and the bean: connects to the game's InSim and hands each
    /// message to the bean's current mode. The messages arrive on the library's reader thread.
    /// </summary>
    class LFGInSimHandler
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private LFGConfiguration configuration;
        private LFGBean bean;
        private readonly InSimHandler handler = new InSimHandler();

        public LFGInSimHandler(LFGConfiguration aConfiguration, LFGBean aBean)
        {
            configuration = aConfiguration;
            bean = aBean;
            // Stored lap times are loaded once, before the handlers are attached, so the first
            // local join can read them.
            bean.LapTimes.loadLapTimes();
            handler.Configuration.LFSHost = configuration.Host;
            handler.Configuration.LFSHostPort = configuration.Port;
            handler.Configuration.AdminPass = configuration.AdminPass;
            handler.PlayerJoined += new EventHandler<RaceTrackPlayer>(handler_PlayerJoined);
            handler.PlayerLeft += new EventHandler<RaceTrackPlayerLeave>(handler_PlayerLeft);
            handler.PlayerLap += new EventHandler<RaceTrackPlayerLap>(handler_PlayerLap);
            handler.PlayerSplitTime += new EventHandler<RaceTrackPlayerSplitTime>(handler_PlayerSplitTime);
            handler.NodeLap += new EventHandler<RaceTrackNodeLap>(handler_NodeLap);
            handler.GaugeUpdated += new EventHandler<Gauge>(handler_GaugeUpdated);
        }

        /// <summary>
        /// The library's state; not Ready before the first connection.
        /// </summary>
        public InSimHandler.HandlerState State
        {
            get { return handler.State; }
        }

        /// <summary>
        /// The game's last state.
        /// </summary>
        public State CurrentLFSState
        {
            get { return handler.CurrentLFSState; }
        }

        /// <summary>
        /// Connects when not connected, otherwise closes the connection. The library's
        /// NoVersion, NoInitialState and ConnectionFailed reach the caller.
        /// </summary>
        public void requestConnectDisconnect()
        {
            // Only Ready counts as connected; any other state, including an earlier failed
            // attempt, leads to a new Initialize.
            if (handler.State == InSimHandler.HandlerState.Ready)
            {
                if (log.IsInfoEnabled)
                {
                    log.Info("Closing the InSim connection");
                }
                handler.Close();
                return;
            }

            if (log.IsInfoEnabled)
            {
                log.Info("Connecting to InSim: " + configuration);
            }
            handler.Initialize();
        }

        /// <summary>
        /// Called on each change of session type: empties the current mode and asks the game for
        /// every player again, so that the new mode gets its drivers.
        /// </summary>
        public void reset()
        {
            bean.Mode.clear();
            bean.Fuel.reset();
            // ElapsedTime marks the session start; handler_PlayerLap passes it to the fuel alert.
            bean.ElapsedTime = DateTime.Now;
            State state = handler.CurrentLFSState;
            // A lap total is known only when the race is run by laps. Otherwise -1 marks it
            // unknown, and the race page then shows the lap without a total.
            if (state != null && state.RaceLaps.Type == LapInfoType.Lap)
            {
                bean.RaceLaps = Fuel.getNumberOfLaps(state.RaceLaps.Value);
            }
            else
            {
                bean.RaceLaps = -1;
            }
            // The game answers with a join for each player, which goes through
            // handler_PlayerJoined and refills the mode cleared above.
            handler.RequestPlayerInfo();
        }

        public void StartOutGauge(int interval)
        {
            handler.StartOutGauge(interval);
        }

        public void StopOutGauge()
        {
            handler.StopOutGauge();
        }

        #region game messages
        private void handler_PlayerJoined(object sender, RaceTrackPlayer e)
        {
            // Every player is added to the mode first; only the local one goes further.
            bean.Mode.addPlayer(e);
            if (!e.IsLocal)
            {
                return;
            }
            // The driver comes from the mode, which built it from the join; without one there is
            // nothing to mark local.
            Driver driver = bean.Mode.getDriverByPlayerId(e.PlayerId);
            if (driver == null)
            {
                return;
            }
            driver.isLocal = true;
            bean.Player = driver;
            // the stored times: four best sectors, then the best lap's splits
            TimeSpan[] times = bean.LapTimes.getLapTimes(e.CarName, handler.CurrentLFSState.ShortTrackName);
            Array.Copy(times, 0, driver.BestPossibleLap, 0, 4);
            Array.Copy(times, 4, driver.BestLap, 0, 4);
        }

        private void handler_PlayerLeft(object sender, RaceTrackPlayerLeave e)
        {
            bean.Mode.removePlayer(e);
        }

        private void handler_PlayerLap(object sender, RaceTrackPlayerLap e)
        {
            bean.Mode.addLap(e);
            Driver player = bean.Player;
            // Other drivers' laps reach only the mode; fuel and lap times follow the local player
            // alone.
            if (player == null || player.info.PlayerId != e.PlayerId)
            {
                return;
            }
            State state = handler.CurrentLFSState;
            // Consumption is calculated first, then the alert, from the mode, the game state, the
            // player's laps done and the session start.
            bean.Fuel.calculateFuelConsumption();
            bean.Fuel.calculateFuelAlert(bean.Mode, state, player.LapsDone, bean.ElapsedTime);
            // Best times are kept per car and short track name and written out after each of the
            // player's laps, so they survive a restart.
            bean.LapTimes.updateLapTimes(player.info.CarName, state.ShortTrackName, player.BestPossibleLap, player.BestLap);
            bean.LapTimes.saveLapTimes();
        }

        private void handler_PlayerSplitTime(object sender, RaceTrackPlayerSplitTime e)
        {
            bean.Mode.addSplit(e);
        }

        private void handler_NodeLap(object sender, RaceTrackNodeLap e)
        {
            bean.Mode.addNodes(e);
        }

        private void handler_GaugeUpdated(object sender, Gauge e)
        {
            // Gauge messages arrive only after StartOutGauge. Each one replaces the bean's gauge
            // and current fuel, which the race page reads.
            bean.Gauge = e;
            bean.Fuel.Currentfuel = e.Fuel;
        }
        #endregion

        public override string ToString()
        {
            return String.Format("State={0} CurrentLFSState={1} configuration={2}",
                handler.State, handler.CurrentLFSState, configuration);
        }
    }
}
