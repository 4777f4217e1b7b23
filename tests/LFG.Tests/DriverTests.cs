/*
 * Unit tests for per-driver timing and for how drivers sort. The lap helper feeds a driver its
 * split reports and then its lap report, in the order the game sends them. The tests then read
 * back four-slot TimeSpan arrays: BestLap and LastLap hold the split times as reported, with the
 * lap time in slot 3, while BestPossibleLap holds sector lengths and leaves slot 3 empty. The
 * sorting tests build plain lists and rely on List.Sort calling each driver's CompareTo.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using FullMotion.LiveForSpeed.InSim.Events;
using Live_for_G15.Model;
using Xunit;

namespace Live_for_G15.Tests
{
    /// <summary>
    /// Sectors, best laps and the order of the drivers.
    /// </summary>
    public class DriverTests
    {
        private static TimeSpan s(double seconds)
        {
            return TimeSpan.FromSeconds(seconds);
        }

        /// <summary>
        /// Every test player drives an XRT and is named "P" plus its id, so the id alone tells
        /// players apart.
        /// </summary>
        private static RaceTrackPlayer player(int id)
        {
            return new RaceTrackPlayer(id, "XRT", false, "P" + id);
        }

        /// <summary>
        /// Splits are cumulative times from the lap start, numbered from 1. The lap report goes
        /// last because it closes the lap and empties CurrentLap.
        /// </summary>
        private static void lap(Driver driver, double lapTime, params double[] splits)
        {
            for (int i = 0; i < splits.Length; i++)
            {
                // Both time arguments get the same value; these tests only vary the split number
                // and its time.
                driver.addSplit(new RaceTrackPlayerSplitTime(driver.info.PlayerId, i + 1, s(splits[i]), s(splits[i])));
            }
            driver.addLap(new RaceTrackPlayerLap(driver.info.PlayerId, s(lapTime)));
        }

        [Fact]
        public void LapsKeepTheBestLapAndTheBestSectors()
        {
            Driver driver = new QualiDriver(player(1));
            lap(driver, 90, 30, 60);
            // Splits at 30 and 60 with a 90 lap give three sectors of 30 each: 30, then 60 - 30,
            // then 90 - 60.
            Assert.Equal(new[] { s(30), s(30), s(30), TimeSpan.Zero }, driver.BestPossibleLap);
            // Slot 2 stays zero because this lap reported only two splits.
            Assert.Equal(new[] { s(30), s(60), TimeSpan.Zero, s(90) }, driver.BestLap);
            Assert.Equal(driver.BestLap, driver.LastLap);
            Assert.Equal(new TimeSpan[4], driver.CurrentLap);

            // a slower lap keeps the best lap, but its faster sector counts
            lap(driver, 95, 28, 63);
            Assert.Equal(s(90), driver.BestLap[3]);
            Assert.Equal(s(95), driver.LastLap[3]);
            // The second lap's sectors are 28, 35 (63 - 28) and 32 (95 - 63), so only the 28 beats
            // a stored 30.
            Assert.Equal(new[] { s(28), s(30), s(30), TimeSpan.Zero }, driver.BestPossibleLap);
            Assert.Equal(2, driver.LapsDone);
        }

        [Fact]
        public void LapsWithMissingOrBadSplits()
        {
            Driver driver = new QualiDriver(player(1));
            // no split: the whole lap is the first sector
            lap(driver, 90);
            Assert.Equal(s(90), driver.BestPossibleLap[0]);
            // a lap no longer than its last split is not taken as best lap or sector
            lap(driver, 50, 20, 40, 60);
            Assert.Equal(s(90), driver.BestLap[3]);
            // Slot 3 of BestPossibleLap stays zero here too, as it did after the first lap.
            Assert.Equal(TimeSpan.Zero, driver.BestPossibleLap[3]);
            // splits outside 1 to 3 are ignored
            driver.addSplit(new RaceTrackPlayerSplitTime(1, 4, s(10), s(10)));
            // CurrentLap is still all zero after split 4, because the report comes right after a
            // completed lap.
            Assert.Equal(new TimeSpan[4], driver.CurrentLap);

            // in qualifying, split 1 after a lap that was not completed keeps the stored best lap
            QualiDriver quali = new QualiDriver(player(2));
            lap(quali, 90, 30);
            // Two split-1 reports in a row, with no lap report between them, model a lap that was
            // abandoned and restarted.
            quali.addSplit(new RaceTrackPlayerSplitTime(2, 1, s(31), s(31)));
            quali.addSplit(new RaceTrackPlayerSplitTime(2, 1, s(32), s(32)));
            // Split1 and Lap keep the first lap's 30 and 90, not the later 31 or 32.
            Assert.Equal(s(30), quali.Split1);
            Assert.Equal(s(90), quali.Lap);
        }

        [Fact]
        public void LapsAndSplitsOfUnknownPlayersAreIgnored()
        {
            foreach (Mode mode in new Mode[] { new Race(), new Practice(), new Quali() })
            {
                mode.addPlayer(player(1));
                mode.addLap(new RaceTrackPlayerLap(9, s(90)));
                mode.addSplit(new RaceTrackPlayerSplitTime(9, 1, s(30), s(30)));
                // Player 1 still has no laps, and none of the calls throws.
                Assert.Equal(0, mode.getDriverByPlayerId(1).LapsDone);
            }
        }

        [Fact]
        public void QualiDriversSortByBestLapThoseWithoutLast()
        {
            QualiDriver slow = new QualiDriver(player(1)), fast = new QualiDriver(player(2)), none = new QualiDriver(player(3));
            lap(slow, 91);
            lap(fast, 90);
            List<Driver> drivers = new List<Driver> { none, slow, fast };
            drivers.Sort();
            // The lower best lap comes first, and a driver with no lap goes last.
            Assert.Equal(new Driver[] { fast, slow, none }, drivers);
            // The test expects a driver to compare equal to another driver with the same player
            // id, even though only one of them has a lap. It also expects two drivers without laps
            // to compare equal.
            Assert.Equal(0, slow.CompareTo(new QualiDriver(player(1))));
            Assert.Equal(0, none.CompareTo(new QualiDriver(player(4))));
        }

        [Fact]
        public void RaceDriversSortByPositionThoseWithoutLast()
        {
            RaceDriver first = new RaceDriver(player(1)), second = new RaceDriver(player(2)), none = new RaceDriver(player(3));
            // The third argument matches the expected order, 2 for player 2 and 1 for player 1.
            // Player 3 has no node and sorts last.
            second.setNode(1, 5, 2);
            first.setNode(1, 7, 1);
            List<Driver> drivers = new List<Driver> { none, second, first };
            drivers.Sort();
            Assert.Equal(new Driver[] { first, second, none }, drivers);
            Assert.Equal(0, first.CompareTo(new RaceDriver(player(1))));
        }

        [Fact]
        public void RaceDriverNodeTimesAreKeptPerLap()
        {
            RaceDriver driver = new RaceDriver(player(1));
            Assert.False(driver.hasNodeTime(1, 5));
            driver.setNode(1, 5, 1);
            DateTime reached = driver.getNodeTime(1, 5);
            // The pause ensures that a new reading would be later, so the assert can tell a kept
            // time from a replaced one.
            Thread.Sleep(20);
            // reported again at the same node: the time it was reached stays
            driver.setNode(1, 5, 1);
            Assert.Equal(reached, driver.getNodeTime(1, 5));
            Assert.True(driver.hasNodeTime(1, 5));
            // the next lap returns to start
            driver.setNode(2, 5, 1);
            // Reaching lap 2 drops lap 1's node times, and the new time is later than the one kept
            // on lap 1.
            Assert.False(driver.hasNodeTime(1, 5));
            Assert.True(driver.getNodeTime(2, 5) > reached);
        }
    }
}
