using FullMotion.LiveForSpeed.InSim.Events;

namespace Live_for_G15.Model
{
    /// <summary>
    /// A driver in practice: no nodes, ordered by best lap, as in quali.
    /// </summary>
    public class PracticeDriver : QualiDriver
    {
        /// <summary>
        /// this internal constructor is intended for use by the practice mode only
        /// </summary>
        internal PracticeDriver(RaceTrackPlayer rtp) : base(rtp)
        {
        }
    }
}
