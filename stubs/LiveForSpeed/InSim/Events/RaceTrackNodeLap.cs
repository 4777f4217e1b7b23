// Part of a small replacement of the game's InSim/OutGauge client library, written from the program's calls (stubs/).
using System;

namespace FullMotion.LiveForSpeed.InSim.Events
{
    /// <summary>
    /// Where every car is (NLP line).
    /// </summary>
    public class RaceTrackNodeLap : EventArgs
    {
        /// <summary>
        /// Creates the event.
        /// </summary>
        public RaceTrackNodeLap(NodeLapInfo[] lapInfo)
        {
            LapInfo = lapInfo;
        }

        /// <summary>One entry per car.</summary>
        public NodeLapInfo[] LapInfo { get; }

        /// <summary>Readable form for logging.</summary>
        public override string ToString()
        {
            return "RaceTrackNodeLap(" + string.Join(" ", (object[])LapInfo) + ")";
        }
    }
}
