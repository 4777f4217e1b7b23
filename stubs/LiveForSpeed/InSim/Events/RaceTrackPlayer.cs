// Part of a small replacement of the game's InSim/OutGauge client library, written from the program's calls (stubs/).
using System;

namespace FullMotion.LiveForSpeed.InSim.Events
{
    /// <summary>
    /// A player joined the race (NPL line).
    /// </summary>
    public class RaceTrackPlayer : EventArgs
    {
        /// <summary>
        /// Creates the event.
        /// </summary>
        public RaceTrackPlayer(int playerId, string carName, bool isLocal, string playername)
        {
            PlayerId = playerId;
            CarName = carName;
            IsLocal = isLocal;
            Playername = playername;
        }

        /// <summary>Player id.</summary>
        public int PlayerId { get; }

        /// <summary>Short car name, e.g. XRT.</summary>
        public string CarName { get; }

        /// <summary>True for the player on this computer.</summary>
        public bool IsLocal { get; }

        /// <summary>Player name, with the game's colour codes.</summary>
        public string Playername { get; }

        /// <summary>Readable form for logging.</summary>
        public override string ToString()
        {
            return string.Format("RaceTrackPlayer(id={0} car={1} local={2} name={3})",
                PlayerId, CarName, IsLocal, Playername);
        }
    }
}
