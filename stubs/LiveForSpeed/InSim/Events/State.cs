// Part of a small replacement of the game's InSim/OutGauge client library, written from the program's calls (stubs/).
using System;
using FullMotion.LiveForSpeed.InSim.Enums;

namespace FullMotion.LiveForSpeed.InSim.Events
{
    /// <summary>
    /// The game's state (STA line).
    /// </summary>
    public class State : EventArgs
    {
        /// <summary>
        /// Creates the state.
        /// </summary>
        public State(RaceState raceState, LapInfo raceLaps, int viewedPlayerId, int numberOfPlayers, string shortTrackName)
        {
            RaceState = raceState;
            RaceLaps = raceLaps;
            ViewedPlayerId = viewedPlayerId;
            NumberOfPlayers = numberOfPlayers;
            ShortTrackName = shortTrackName;
        }

        /// <summary>Kind of session running.</summary>
        public RaceState RaceState { get; }

        /// <summary>Length of the race.</summary>
        public LapInfo RaceLaps { get; }

        /// <summary>Id of the player the game views.</summary>
        public int ViewedPlayerId { get; }

        /// <summary>Number of players in the race.</summary>
        public int NumberOfPlayers { get; }

        /// <summary>Short track name, e.g. BL1.</summary>
        public string ShortTrackName { get; }

        /// <summary>Readable form for logging.</summary>
        public override string ToString()
        {
            return string.Format("State(race={0} laps={1} viewed={2} players={3} track={4})",
                RaceState, RaceLaps, ViewedPlayerId, NumberOfPlayers, ShortTrackName);
        }
    }
}
