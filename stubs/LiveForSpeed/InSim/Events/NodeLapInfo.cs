// Part of a small replacement of the game's InSim/OutGauge client library, written from the program's calls (stubs/).
namespace FullMotion.LiveForSpeed.InSim.Events
{
    /// <summary>
    /// Where one car is: one group of an NLP line.
    /// </summary>
    public class NodeLapInfo
    {
        /// <summary>
        /// Creates the info.
        /// </summary>
        public NodeLapInfo(int playerId, int lap, int node, int position)
        {
            PlayerId = playerId;
            Lap = lap;
            Node = node;
            Position = position;
        }

        /// <summary>Player id.</summary>
        public int PlayerId { get; }

        /// <summary>Lap the car is on.</summary>
        public int Lap { get; }

        /// <summary>Track node the car is at.</summary>
        public int Node { get; }

        /// <summary>Race position, 1 is the leader.</summary>
        public int Position { get; }

        /// <summary>Readable form for logging.</summary>
        public override string ToString()
        {
            return PlayerId + ":" + Lap + ":" + Node + ":" + Position;
        }
    }
}
