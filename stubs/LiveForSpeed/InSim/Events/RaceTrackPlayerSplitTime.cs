// Part of a small replacement of the game's InSim/OutGauge client library, written from the program's calls (stubs/).
using System;

namespace FullMotion.LiveForSpeed.InSim.Events
{
    /// <summary>
    /// A player passed a split (SPX line).
    /// </summary>
    public class RaceTrackPlayerSplitTime : EventArgs
    {
        /// <summary>
        /// Creates the event.
        /// </summary>
        public RaceTrackPlayerSplitTime(int playerId, int split, TimeSpan splitTime, TimeSpan totalTime)
        {
            PlayerId = playerId;
            Split = split;
            SplitTime = splitTime;
            TotalTime = totalTime;
        }

        /// <summary>Player id.</summary>
        public int PlayerId { get; }

        /// <summary>Split number, 1 to 3.</summary>
        public int Split { get; }

        /// <summary>Time from the start of the lap.</summary>
        public TimeSpan SplitTime { get; }

        /// <summary>Time from the start of the race.</summary>
        public TimeSpan TotalTime { get; }

        /// <summary>Readable form for logging.</summary>
        public override string ToString()
        {
            return string.Format("RaceTrackPlayerSplitTime(id={0} split={1} time={2} total={3})",
                PlayerId, Split, SplitTime, TotalTime);
        }
    }
}
