// Part of a small replacement of the game's InSim/OutGauge client library, written from the program's calls (stubs/).
using System;

namespace FullMotion.LiveForSpeed.InSim.Events
{
    /// <summary>
    /// Placeholder for detailed car info; never raised.
    /// </summary>
    public class RaceTrackMultiCarInfo : EventArgs
    {
    }
}
