using System;
using System.Linq;
using FullMotion.LiveForSpeed.InSim.Events;
using FullMotion.LiveForSpeed.OutGauge.Events;
using System.Text.RegularExpressions;

namespace Live_for_G15.Model
{
    /// <summary>
    /// simple bean containing a complete statement of the current app
    /// status. All components take new values from the bean to fill
    /// their display.
    /// </summary>
    class LFGBean
    {
        private readonly LapTimes lapTimes = new LapTimes();
        private Mode mode = new NoRace();
        private Mode lastMode = null;
        private Driver player = null;
        private Fuel fuel = new Fuel();
        private DateTime elapsedTime = DateTime.Now;
        private int raceLaps = -1;
        private State currentLFSState = null;
        private Gauge gauge = null;

        private bool requestConnectDisconnect = false;
        private bool requestReset = false;
        private bool isInSimConnected = false;

        /// <summary>
        /// Get the lap times object.<br/>
        /// The lap times object can also be changed directly which will have the same
        /// effect as setting the new lap time list.
        /// </summary>
        public LapTimes LapTimes { get { return lapTimes; } }

        /// <summary>
        /// Get/Set the current mode
        /// </summary>
        public Mode Mode
        {
            get { return mode; }
            set { this.mode = value; }
        }

        /// <summary>
        /// Get/Set the last mode, which serves to mark a mode change. If the two
        /// don't match then probably a mode change happened.
        /// </summary>
        public Mode LastMode
        {
            get { return lastMode; }
            set { this.lastMode = value; }
        }

        /// <summary>
        /// Gets/sets the player driver
        /// </summary>
        public Driver Player
        {
            get { return player; }
            set { this.player = value; }
        }

        /// <summary>
        /// gets/sets a new Fuel instance. The fuel information can be changed directly
        /// in the Fuel object if necessary.
        /// </summary>
        public Fuel Fuel
        {
            get { return fuel; }
            set { this.fuel = value; }
        }

        public DateTime ElapsedTime
        {
            get { return this.elapsedTime; }
            set { this.elapsedTime = value; }
        }

        /// <summary>
        /// Get/Set the number of laps a race is to run.
        /// </summary>
        public int RaceLaps
        {
            get { return raceLaps; }
            set { this.raceLaps = value; }
        }

        /// <summary>
        /// returns the current statefrom LFS (only set when connected)
        /// </summary>
        public State CurrentLFSState
        {
            get { return currentLFSState; }
            set { this.currentLFSState = value; }
        }

        /// <summary>
        /// returns the current gauge data
        /// </summary>
        public Gauge Gauge
        {
            get { return gauge; }
            set { this.gauge = value; }
        }

        /// <summary>
        /// Flag that indicates that a connect or disconnect to LFS
        /// is requested.
        /// </summary>
        public bool RequestConnectDisconnect
        {
            set { this.requestConnectDisconnect = value;}
            get { return this.requestConnectDisconnect; }
        }

        /// <summary>
        /// Flag that indicates that a in sim (field) reset is wanted.
        /// </summary>
        public bool RequestReset
        {
            set { this.requestReset = value;}
            get { return this.requestReset; }
        }

        /// <summary>
        /// Flag that indicates that we are connected to the InSim part of LFS.
        /// </summary>
        public bool IsInSimConnected
        {
            set { this.isInSimConnected = value;}
            get { return this.isInSimConnected; }
        }

        /// <summary>
        /// to string conversion for debug messages
        /// </summary>
        /// <returns>readable string</returns>
        public override string ToString()
        {
            // Every field except lapTimes is listed, so the debug output does not grow with the
            // lap time list.
            return string.Format("mode={0} lastMode={1} player={2} fuel={3} elapsedTime={4} "
                + "raceLaps={5} currentLFSState={6} gauge={7} requestConnectDisconnect={8} "
                + "requestReset={9} isInSimConnected={10} ",
                mode, lastMode, player, fuel, elapsedTime,
                raceLaps, currentLFSState, gauge, requestConnectDisconnect,
                requestReset, isInSimConnected);
        }

        /// <summary>
        /// Resets the bean to a known state. The lap times are kept in order to
        /// survive a mode change from quali to race.
        /// </summary>
        public void reset()
        {
            // Every field except lapTimes returns to its initializer value here. A field added to
            // the class needs a matching line here or it will survive a reset.
            mode = new NoRace();
            lastMode = null;
            player = null;
            fuel = new Fuel();
            elapsedTime = DateTime.Now;
            // -1 matches the initializer and is the value used before the number of race laps is
            // known.
            raceLaps = -1;
            currentLFSState = null;
            gauge = null;
            // Clearing both request flags here means a reset drops any connect, disconnect or
            // reset request that is still pending.
            requestConnectDisconnect = false;
            requestReset = false;
            isInSimConnected = false;
        }

        /// <summary>
        /// Strip LFS codes from driver name. Many leftovers for codes are still
        /// there because there is no proper way to handle the utf-8 characters
        /// the Insim versions send out. 
        /// </summary>
        /// <param name="name">name to remove codes from.</param>
        public static string stripLFScodes(string name)
        {
            string retval;
            // replace the known codes that have to be escaped for further handling.
            // A doubled caret is a literal caret: it is held as "\0" until the codes below are
            // replaced, so "^^v" becomes "^v" and not "|".
            retval = Regex.Replace(name, @"((\^)\^)|(\^[0-9LGCJETB])", m => m.Groups[2].Success ? "\0" : "");
            retval = retval.Replace("^v", "|");
            retval = retval.Replace("^a", "*");
            retval = retval.Replace("^c", ":");
            retval = retval.Replace("^d", "\\");
            retval = retval.Replace("^s", "/");
            retval = retval.Replace("^q", "?");
            retval = retval.Replace("^t", "\"");
            retval = retval.Replace("^l", "<");
            retval = retval.Replace("^r", ">");
            retval = retval.Replace("\0", "^");

            return retval;
        }
    }
}
