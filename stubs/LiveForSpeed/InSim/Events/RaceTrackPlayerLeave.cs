// Part of a small replacement of the game's InSim/OutGauge client library, written from the program's calls (stubs/).
using System;

namespace FullMotion.LiveForSpeed.InSim.Events
{
    /// <summary>
    /// A player left the race (PLL line).
    /// </summary>
    public class RaceTrackPlayerLeave : EventArgs
    {
        /// <summary>
        /// Creates the event.
        /// </summary>
        public RaceTrackPlayerLeave(int playerId)
        {
            PlayerId = playerId;
        }

        /// <summary>Player id.</summary>
        public int PlayerId { get; }

        /// <summary>Readable form for logging.</summary>
        public override string ToString()
        {
            return "RaceTrackPlayerLeave(id=" + PlayerId + ")";
        }
    }
}
