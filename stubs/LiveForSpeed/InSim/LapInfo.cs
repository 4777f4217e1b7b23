// Part of a small replacement of the game's InSim/OutGauge client library, written from the program's calls (stubs/).
using System;

namespace FullMotion.LiveForSpeed.InSim
{
    /// <summary>
    /// How the length of a race is given.
    /// </summary>
    public enum LapInfoType
    {
        /// <summary>No limit (practice).</summary>
        Unlimited,
        /// <summary>A number of laps.</summary>
        Lap,
        /// <summary>A number of hours.</summary>
        Time
    }

    /// <summary>
    /// Race length decoded from the game's raw laps byte.
    /// </summary>
    public class LapInfo
    {
        private readonly LapInfoType type;
        private readonly int value;

        /// <summary>
        /// Decodes the raw laps byte: 0 is unlimited, 1-190 laps (raw value kept as it is),
        /// 191-238 hours (raw - 190).
        /// </summary>
        /// <param name="raw">raw laps byte, 0 to 238</param>
        public LapInfo(int raw)
        {
            if (raw == 0)
            {
                type = LapInfoType.Unlimited;
                value = 0;
            }
            else if (raw >= 1 && raw <= 190)
            {
                type = LapInfoType.Lap;
                value = raw;
            }
            else if (raw >= 191 && raw <= 238)
            {
                type = LapInfoType.Time;
                value = raw - 190;
            }
            else
            {
                throw new ArgumentOutOfRangeException("raw", raw, "raw laps must be 0 to 238");
            }
        }

        /// <summary>
        /// Kind of race length.
        /// </summary>
        public LapInfoType Type
        {
            get { return type; }
        }

        /// <summary>
        /// Laps (raw, 1-190) for Lap, hours for Time, 0 for Unlimited.
        /// </summary>
        public int Value
        {
            get { return value; }
        }

        /// <summary>
        /// Readable form for logging.
        /// </summary>
        public override string ToString()
        {
            return type + " " + value;
        }
    }
}
