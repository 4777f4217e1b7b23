using System;
using FullMotion.LiveForSpeed.InSim.Events;

namespace Live_for_G15.Model
{
    /// <summary>
    /// Simple bean that holds information about one driver in quali.
    /// The driver is addressed by uniqueID.
    /// </summary>
    public class QualiDriver  : Driver
    {
        private TimeSpan split1 = new TimeSpan(0);
        private TimeSpan split2 = new TimeSpan(0);
        private TimeSpan split3 = new TimeSpan(0);
        private TimeSpan lap = new TimeSpan(0);

        private TimeSpan cSplit1 = new TimeSpan(0);
        private TimeSpan cSplit2 = new TimeSpan(0);
        private TimeSpan cSplit3 = new TimeSpan(0);
        private TimeSpan cLap = new TimeSpan(0);

        public TimeSpan Split1
        {
            get { return split1; }
            set { this.split1 = value; }
        }
        public TimeSpan Split2
        {
            get { return split2; }
            set { this.split2 = value; }
        }
        public TimeSpan Split3
        {
            get { return split3; }
            set { this.split3 = value; }
        }
        public TimeSpan Lap
        {
            get { return lap; }
            set { this.lap = value; }
        }
        public TimeSpan CSplit1
        {
            get { return cSplit1; }
            set { this.cSplit1 = value; }
        }
        public TimeSpan CSplit2
        {
            get { return cSplit2; }
            set { this.cSplit2 = value; }
        }
        public TimeSpan CSplit3
        {
            get { return cSplit3; }
            set { this.cSplit3 = value; }
        }
        public TimeSpan CLap
        {
            get { return cLap; }
            set { this.cLap = value; }
        }

        

        /// <summary>
        /// this internal constructor is intended for use by the quali driver factory only
        /// </summary>
        internal QualiDriver(RaceTrackPlayer rtp)
        {
            this.info = rtp;
        }

        #region functions redefined
        /// <see cref="Driver.setNode(int lap, int node, int qualiPosition)"/>
        public override void setNode(int lap, int node, int position)
        {
            // this is ignored here, because in quali there are no nodes.
        }

        /// <see cref="Driver.hasNodeTime(int lap, int node)"/>
        public override bool hasNodeTime(int lap, int node)
        {
            return false;
        }

        /// <see cref="Driver.getNodeTime(int lap, int node)"/>
        public override DateTime getNodeTime(int lap, int node)
        {
            return new DateTime(0);
        }

        /// <see cref="Driver.CompareTo(Driver)"/>
        public override int CompareTo(Driver other)
        {
            // Null and non-quali drivers always sort after this driver.
            if(other == null || !(other is QualiDriver))
            {
                return 1;
            }

            if(this.info.PlayerId.Equals(other.info.PlayerId))
            {
                return 0;
            }

            // give priority to the one which has finished a lap
            QualiDriver ri = (QualiDriver)other;
            
            // while both are not finished compare
            if(BestLap[3].Ticks == 0 && ri.BestLap[3].Ticks == 0)
            {
                return 0;
            }

            // other has finished
            if(BestLap[3].Ticks == 0)
            {
                return 1;
            }

            // this has finished
            if(other.BestLap[3].Ticks == 0)
            {
                return -1;
            }

            // compare by total lap time only
            return BestLap[3].CompareTo(ri.BestLap[3]);
        }

        public override void addLap(RaceTrackPlayerLap e)
        {
            base.addLap(e);

            // CLap is only promoted on the next split 1, not here.
            CLap = e.LapTime;
        }


        public override void addSplit(RaceTrackPlayerSplitTime s)
        {
            // set the standard implementation aspects
            base.addSplit(s);

            switch (s.Split)
            {
                case 1:
                    // first only update the current split times in one go.
                    if (CLap.Ticks > 0 && (CLap < Lap || Lap.Equals(new TimeSpan(0))))
                    {
                        // but only update after a completed lap that is better or when none is stored yet
                        Split1 = CSplit1;
                        Split2 = CSplit2;
                        Split3 = CSplit3;
                        Lap = CLap;
                    }

                    // and clear the current time spans to be able to collect new data
                    CSplit1 = s.TotalTime;
                    CSplit2 = new TimeSpan(0);
                    CSplit3 = new TimeSpan(0);
                    CLap = new TimeSpan(0);
                    break;
                case 2:
                    CSplit2 = s.TotalTime;
                    CSplit3 = new TimeSpan(0);
                    CLap = new TimeSpan(0);
                    break;
                case 3:
                    CSplit3 = s.TotalTime;
                    CLap = new TimeSpan(0);
                    break;
            }
        }
        #endregion
    }
}
