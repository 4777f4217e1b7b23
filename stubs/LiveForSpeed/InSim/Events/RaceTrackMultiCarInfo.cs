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
