// Part of a small replacement of the game's InSim/OutGauge client library, written from the program's calls (stubs/).
using System;
using System.Globalization;

namespace FullMotion.LiveForSpeed.OutGauge.Events
{
    /// <summary>
    /// Dashboard data of the viewed car (OG line).
    /// </summary>
    public class Gauge : EventArgs
    {
        /// <summary>
        /// Creates the event.
        /// </summary>
        public Gauge(string car, float rpm, float speed, int gear, float turbo, float fuel,
            bool shiftLight, bool pitSpeedLimiter, bool isKM)
        {
            Car = car;
            RPM = rpm;
            Speed = speed;
            Gear = gear;
            Turbo = turbo;
            Fuel = fuel;
            ShiftLight = shiftLight;
            PitSpeedLimiter = pitSpeedLimiter;
            IsKM = isKM;
        }

        /// <summary>Short car name, e.g. XRT.</summary>
        public string Car { get; }

        /// <summary>Engine speed in rpm.</summary>
        public float RPM { get; }

        /// <summary>Speed in m/s.</summary>
        public float Speed { get; }

        /// <summary>Gear: 0 reverse, 1 neutral, 2 first, ...</summary>
        public int Gear { get; }

        /// <summary>Turbo pressure in bar.</summary>
        public float Turbo { get; }

        /// <summary>Fuel left, 0 to 1.</summary>
        public float Fuel { get; }

        /// <summary>Shift light on.</summary>
        public bool ShiftLight { get; }

        /// <summary>Pit speed limiter on.</summary>
        public bool PitSpeedLimiter { get; }

        /// <summary>Player prefers km/h.</summary>
        public bool IsKM { get; }

        /// <summary>Readable form for logging.</summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture,
                "Gauge(car={0} rpm={1} speed={2} gear={3} turbo={4} fuel={5} shift={6} limiter={7} km={8})",
                Car, RPM, Speed, Gear, Turbo, Fuel, ShiftLight, PitSpeedLimiter, IsKM);
        }
    }
}
