using System;
using System.Linq;
using FullMotion.LiveForSpeed.InSim.Events;
using log4net;
using System.Reflection;

namespace Live_for_G15.Model
{
    /// <summary>
    /// simple bean containing one single player, with its information.
    /// players are identified by playerName only.
    /// 
    /// All values in nodes and lap are stored marked with the race lap they happen in.
    /// Thus a driver returns to start on each lap change. 
    /// Attention: Because the times are per user nothing will happen on disconnect.
    /// </summary>
    public abstract class Driver :  IComparable<Driver>
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Public and not set in the shown Driver code. Playername and CompareTo dereference it, so
        /// every subclass must set it.
        /// </summary>
        public RaceTrackPlayer info;

        public bool isLocal;

        // lap related field initializations
        private int lapsDone = 0;
        private TimeSpan[] lastLap = new TimeSpan[] { new TimeSpan(0), new TimeSpan(0),
            new TimeSpan(0), new TimeSpan(0) };
        private TimeSpan[] bestLap = new TimeSpan[] { new TimeSpan(0), new TimeSpan(0),
            new TimeSpan(0), new TimeSpan(0) };
        private TimeSpan[] bestPossibleLap = new TimeSpan[] { new TimeSpan(0), new TimeSpan(0),
            new TimeSpan(0), new TimeSpan(0) };
        private TimeSpan[] currentLap = new TimeSpan[] { new TimeSpan(0), new TimeSpan(0),
            new TimeSpan(0), new TimeSpan(0) };

        /// <summary>
        /// Get the lap times for my driver.
        /// </summary>
        public TimeSpan[] LastLap
        {
            get { return lastLap; }
        }

        /// <summary>
        /// Get the best times for my driver
        /// </summary>
        public TimeSpan[] BestLap
        {
            get { return bestLap; }
        }

        /// <summary>
        /// Get the best possible times for my driver
        /// </summary>
        public TimeSpan[] BestPossibleLap
        {
            get { return bestPossibleLap; }
        }

        /// <summary>
        /// Get the current times for my driver
        /// </summary>
        public TimeSpan[] CurrentLap
        {
            get { return currentLap; }
        }

        /// <summary>
        /// Get the laps done.
        /// </summary>
        public int LapsDone
        {
            set { this.lapsDone = value; }
            get { return lapsDone; }
        }


        /// <summary>
        /// Get the driver name
        /// </summary>
        public string Playername { 
            get { return info.Playername; } 
        }

        #region Functions that need implementation in quali and race versions
        /// <summary>
        /// Set a new driver position on node. The position can be set by
        /// the driver to allow for driver positions reordering on lap changes
        /// when the focus is set to leader. 
        /// </summary>
        /// <remarks>
        /// For locals driver probably it's easiest to use the race position
        /// for calculating race times.
        /// </remarks>
        /// <param name="lap">absolute lap the node appeared at</param>
        /// <param name="node">node passed in lap</param>
        /// <param name="position">position for the driver</param>
        public abstract void setNode(int lap, int node, int position);

        /// <summary>
        /// Get the time when the node was reached.
        /// </summary>
        /// <param name="lap">lap the node appeared at</param>
        /// <param name="node">node number</param>
        /// <returns>true if last known time is for the given node and lap</returns>
        public abstract bool hasNodeTime(int lap, int node);

        /// <summary>
        /// Get last dated node time if there is one. Otherwise result is undefined.
        /// </summary>
        /// <see cref="Driver.hasNodeTime()"/>
        /// <returns>datetime when node was last reached</returns>
        public abstract DateTime getNodeTime(int lap, int node);

        /// <summary>
        /// Compare positions
        /// </summary>
        /// <param name="other">other driver</param>
        /// <returns>-1 if other is behind this, 1 when ahead</returns>
        public abstract int CompareTo(Driver other);
        #endregion

        #region functions redefined
        /// <summary>
        /// Add a new lap info for the driver.
        /// </summary>
		/// <param name="e">RaceTrackPlayerLap</param>
        public virtual void addLap(RaceTrackPlayerLap e)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("Adding laptime for playerID '"
                    + e.PlayerId + "':" + e.LapTime);
            }
            // count completed laps, not the one we enter into
            lapsDone++;
            // the finish split is in the same lap as the lap time
            this.currentLap[3] = e.LapTime;
            /* push back current lap into last lap and best lap if they are better.
             * Also collect the theoretically possible lap time from the split 
             * information.
            */
            Array.Copy(currentLap, lastLap, currentLap.Length);
            // calculate last split
            TimeSpan ts = new TimeSpan(0);
            int i;
            // This finds the latest split that was recorded. If none was, i ends at -1 and ts
            // stays at zero, so the whole lap fills sector slot 0 (i+1).
            for(i=2; i >= 0; i--)
            {
                if(currentLap[i].Ticks > 0)
                {
                    ts = currentLap[i];
                    break;
                }
            }
            // The final sector is the lap time minus the last split. For example, a 1:30.00 lap
            // with split 2 at 1:00.00 gives a 30.00 sector in slot 2.
            TimeSpan diff = currentLap[3].Subtract(ts);

            // A zero or negative sector is treated as invalid data. Neither the best lap nor the
            // best-possible sector is updated in that case.
            if (diff.Ticks > 0)
            {
                if (bestLap[3].Ticks == 0 || currentLap[3] < bestLap[3])
                {
                    Array.Copy(currentLap, bestLap, currentLap.Length);
                }

                // A zero entry means no time yet, so the first valid sector always replaces it.
                if (bestPossibleLap[i + 1].Ticks == 0 || diff < bestPossibleLap[i + 1])
                {
                    bestPossibleLap[i + 1] = diff;
                }
            }

            // clear the current times
            this.currentLap = new TimeSpan[] { new TimeSpan(0), new TimeSpan(0),
                new TimeSpan(0), new TimeSpan(0) };
        }

        /// <summary>
        /// Add a time for a given split. Split time starts with 1, split times are calculated 
        /// from the difference of split totaltime minus the one before.
        /// </summary>
        /// <param name="s">SplitTime</param>
        public virtual void addSplit(RaceTrackPlayerSplitTime s)
        {
            if(log.IsDebugEnabled)
            {
                log.Debug("Adding time for split: " + s.Split);
                log.Debug("Split TotalTime: " + s.TotalTime);
                log.Debug("Split SplitTime: " + s.SplitTime);
            }
            // Split numbers outside 1 to 3 are ignored, so index 3 is reserved for the lap time.
            if(s.Split < 1 || s.Split > 3)
            {
                return;
            }

            // SplitTime is stored as the time from lap start. Each sector is the difference to the
            // previous split, e.g. splits 25.00 and 55.00 give a sector of 30.00.
            currentLap[s.Split - 1] = s.SplitTime;
            TimeSpan diff = new TimeSpan(0);
            if (s.Split > 1)
            {
                // If the previous split was never recorded, its slot is zero and this sector also
                // contains the earlier one.
                diff = currentLap[s.Split - 1].Subtract(currentLap[s.Split - 2]);
            } 
            else
            {
                diff = currentLap[s.Split - 1];
            }

            // Zero means no sector time yet. The time is also stored when the new diff is
            // negative.
            if (bestPossibleLap[s.Split-1].Ticks == 0 
                || diff < bestPossibleLap[s.Split-1])
            {
                bestPossibleLap[s.Split - 1] = diff;
            }
        }
        #endregion
    }
}
