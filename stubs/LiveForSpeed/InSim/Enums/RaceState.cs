// Part of a small replacement of the game's InSim/OutGauge client library, written from the program's calls (stubs/).
namespace FullMotion.LiveForSpeed.InSim.Enums
{
    /// <summary>
    /// Kind of session the game is running.
    /// </summary>
    public enum RaceState
    {
        /// <summary>No race or qualifying running.</summary>
        None = 0,
        /// <summary>A race is running.</summary>
        Racing = 1,
        /// <summary>Qualifying is running.</summary>
        Qualifying = 2
    }
}
