using System;
using FullMotion.LiveForSpeed.InSim;
using FullMotion.LiveForSpeed.InSim.Enums;
using FullMotion.LiveForSpeed.InSim.Events;
using Live_for_G15.Model;
using Xunit;

namespace Live_for_G15.Tests
{
    /// <summary>
    /// Laps left and the refuel advice, for races of laps and of time.
    /// </summary>
    public class FuelTests
    {
        /// <summary>a quarter of the tank a lap, 0.375 left: one lap left</summary>
        private static Fuel lowFuel()
        {
            Fuel fuel = new Fuel();
            fuel.Currentfuel = 0.625f;
            fuel.calculateFuelConsumption();
            fuel.Currentfuel = 0.375f;
            fuel.calculateFuelConsumption();
            return fuel;
        }

        private static State race(int rawLaps)
        {
            return new State(RaceState.Racing, new LapInfo(rawLaps), 1, 1, "BL1");
        }

        [Fact]
        public void LapsLeftFollowTheAverageUseAndIgnoreRefuelling()
        {
            Fuel fuel = new Fuel();
            fuel.Currentfuel = 0.9f;
            fuel.calculateFuelConsumption();
            Assert.Equal(-1, fuel.getLapsLeft());
            fuel.calculateFuelAlert(new Race(), race(5), 1, DateTime.Now);
            Assert.False(fuel.Fuelalert);

            fuel = lowFuel();
            Assert.Equal(1, fuel.getLapsLeft());
            fuel.Currentfuel = 1f;
            fuel.calculateFuelConsumption();
            Assert.Equal(0.25f, fuel.getAverageFuelConsumption());
            Assert.Equal(4, fuel.getLapsLeft());
        }

        [Fact]
        public void RefuelAdviceInARaceOfLaps()
        {
            // five laps to go: fill up, or rather run one more lap first
            Fuel fuel = lowFuel();
            fuel.calculateFuelAlert(new Race(), race(7), 2, DateTime.Now);
            Assert.True(fuel.Fuelalert);
            Assert.Equal(-1f, fuel.RefuelAmount);
            // refuelled, three laps left: the alert is off again
            fuel.Currentfuel = 0.75f;
            fuel.calculateFuelConsumption();
            fuel.calculateFuelAlert(new Race(), race(7), 3, DateTime.Now);
            Assert.False(fuel.Fuelalert);

            // laps over 99 are stepped by ten: 103 is 130 laps, two to go
            fuel = lowFuel();
            fuel.calculateFuelAlert(new Race(), race(103), 128, DateTime.Now);
            Assert.True(fuel.Fuelalert);
            Assert.Equal(14f, fuel.RefuelAmount);

            // the last lap: no stop, no alert
            fuel = lowFuel();
            fuel.calculateFuelAlert(new Race(), race(3), 2, DateTime.Now);
            Assert.False(fuel.Fuelalert);
            Assert.Equal(0f, fuel.RefuelAmount);
        }

        [Fact]
        public void RefuelAdviceInARaceOfTime()
        {
            // one hour, 19.5 minutes and ten laps done: 21 laps to go
            Fuel fuel = lowFuel();
            fuel.calculateFuelAlert(new Race(), race(191), 10, DateTime.Now.AddMinutes(-19.5));
            Assert.True(fuel.Fuelalert);
            Assert.Equal(489f, fuel.RefuelAmount);
        }

        [Fact]
        public void OutsideARaceOnlyTheAlertIsSet()
        {
            Fuel fuel = lowFuel();
            fuel.calculateFuelAlert(new Quali(), new State(RaceState.Qualifying, new LapInfo(0), 1, 1, "BL1"), 2, DateTime.Now);
            Assert.True(fuel.Fuelalert);
            Assert.Equal(1f, fuel.RefuelAmount);
        }
    }
}
