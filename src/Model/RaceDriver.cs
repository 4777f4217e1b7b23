using System;
using System.Collections.Generic;
using FullMotion.LiveForSpeed.InSim.Events;

namespace Live_for_G15.Model
{
    /// <summary>
    /// Simple bean that holds information about one driver in a race: the race position and
    /// the time each node was reached, marked with the lap it was reached in.
    /// </summary>
    public class RaceDriver : Driver
    {
        private int position = 0;
        private int nodeLap = 0;
        private int node = 0;
        // node => lap it was last reached in and the time then
        private Dictionary<int, KeyValuePair<int, DateTime>> nodeTimes = new Dictionary<int, KeyValuePair<int, DateTime>>();

        /// <summary>
        /// The lap of the last node reached.
        /// </summary>
        public int NodeLap
        {
            get { return nodeLap; }
        }

        /// <summary>
        /// The last node reached.
        /// </summary>
        public int Node
        {
            get { return node; }
        }

        /// <summary>
        /// this internal constructor is intended for use by the race mode only
        /// </summary>
        internal RaceDriver(RaceTrackPlayer rtp)
        {
            this.info = rtp;
        }

        #region functions redefined
        /// <see cref="Driver.setNode(int lap, int node, int position)"/>
        public override void setNode(int lap, int node, int position)
        {
            this.position = position;
            lock (nodeTimes)
            {
                this.nodeLap = lap;
                this.node = node;
                // The node keeps the time it was first reached in this lap, however often it is
                // reported; an older lap's time is replaced.
                if (!hasNodeTime(lap, node))
                {
                    nodeTimes[node] = new KeyValuePair<int, DateTime>(lap, DateTime.Now);
                }
            }
        }

        /// <see cref="Driver.hasNodeTime(int lap, int node)"/>
        public override bool hasNodeTime(int lap, int node)
        {
            KeyValuePair<int, DateTime> time;
            lock (nodeTimes)
            {
                return nodeTimes.TryGetValue(node, out time) && time.Key == lap;
            }
        }

        /// <see cref="Driver.getNodeTime(int lap, int node)"/>
        public override DateTime getNodeTime(int lap, int node)
        {
            KeyValuePair<int, DateTime> time;
            lock (nodeTimes)
            {
                if (nodeTimes.TryGetValue(node, out time) && time.Key == lap)
                {
                    return time.Value;
                }
            }
            return new DateTime(0);
        }

        /// <see cref="Driver.CompareTo(Driver)"/>
        public override int CompareTo(Driver other)
        {
            // Null and non-race drivers always sort after this driver.
            if (other == null || !(other is RaceDriver))
            {
                return 1;
            }

            if (this.info.PlayerId.Equals(other.info.PlayerId))
            {
                return 0;
            }

            // a driver with no position yet comes after those with one
            int otherPosition = ((RaceDriver)other).position;
            if (position == 0 || otherPosition == 0)
            {
                return otherPosition - position;
            }
            return position - otherPosition;
        }
        #endregion
    }
}
