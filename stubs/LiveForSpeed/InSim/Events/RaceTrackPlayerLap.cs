// Part of a small replacement of the game's InSim/OutGauge client library, written from the program's calls (stubs/).
using System;

namespace FullMotion.LiveForSpeed.InSim.Events
{
    /// <summary>
    /// A player finished a lap (LAP line).
    /// </summary>
    public class RaceTrackPlayerLap : EventArgs
    {
        /// <summary>
        /// Creates the event.
        /// </summary>
        public RaceTrackPlayerLap(int playerId, TimeSpan lapTime)
        {
            PlayerId = playerId;
            LapTime = lapTime;
        }

        /// <summary>Player id.</summary>
        public int PlayerId { get; }

        /// <summary>Time of the lap.</summary>
        public TimeSpan LapTime { get; }

        /// <summary>Readable form for logging.</summary>
        public override string ToString()
        {
            return string.Format("RaceTrackPlayerLap(id={0} lap={1})", PlayerId, LapTime);
        }
    }
}
