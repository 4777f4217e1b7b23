// Part of a small replacement of the game's InSim/OutGauge client library, written from the program's calls (stubs/).
namespace FullMotion.LiveForSpeed.InSim
{
    /// <summary>
    /// Where and how to connect to the game.
    /// </summary>
    public class InSimConfiguration
    {
        /// <summary>
        /// Host the game listens on; default 127.0.0.1.
        /// </summary>
        public string LFSHost { get; set; } = "127.0.0.1";

        /// <summary>
        /// TCP port the game listens on; default 29999.
        /// </summary>
        public int LFSHostPort { get; set; } = 29999;

        /// <summary>
        /// Admin password sent with the ISI line; default empty.
        /// </summary>
        public string AdminPass { get; set; } = "";
    }
}
