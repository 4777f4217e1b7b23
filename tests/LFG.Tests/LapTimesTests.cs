using System;
using System.IO;
using System.Linq;
using Live_for_G15.Model;
using Xunit;

namespace Live_for_G15.Tests
{
    /// <summary>
    /// The best times stored per car and track in laptimes.csv.
    /// </summary>
    public class LapTimesTests : IDisposable
    {
        private static readonly TimeSpan[] sectors = { TimeSpan.FromSeconds(25.5), TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(26.25), TimeSpan.Zero };
        private static readonly TimeSpan[] splits = { TimeSpan.FromSeconds(25.5), TimeSpan.FromSeconds(56), TimeSpan.Zero, TimeSpan.FromSeconds(82.25) };

        public LapTimesTests()
        {
            // xUnit builds a new instance per test, so each test starts and ends without
            // laptimes.csv.
            File.Delete("laptimes.csv");
        }

        public void Dispose()
        {
            File.Delete("laptimes.csv");
        }

        [Fact]
        public void SavedTimesAreLoadedAgainPerCarAndTrack()
        {
            LapTimes times = new LapTimes();
            times.saveLapTimes();
            // Saving with no recorded times writes no file.
            Assert.False(File.Exists("laptimes.csv"));
            times.updateLapTimes("XRT", "BL1", sectors, splits);
            times.saveLapTimes();

            LapTimes loaded = new LapTimes();
            loaded.loadLapTimes();
            // Each entry holds eight times: four sectors, then four splits.
            Assert.Equal(sectors, loaded.getLapTimes("XRT", "BL1").Take(4));
            Assert.Equal(splits, loaded.getLapTimes("XRT", "BL1").Skip(4));
            // An unknown car and track pair gives eight zero times.
            Assert.Equal(new TimeSpan[8], loaded.getLapTimes("XRT", "AS1"));
            Assert.Equal(new TimeSpan[8], loaded.getLapTimes("FXO", "BL1"));
        }

        [Fact]
        public void CommentsBlankShortAndBadLinesAreSkippedAndTheOthersKept()
        {
            // The commented, blank, short and unparseable lines are dropped without stopping the
            // load.
            File.WriteAllLines("laptimes.csv", new[] { "#XRT;BL1;0:25.000;0:30.000;0:25.000;0:00.000;0:25.000;0:55.000;0:00.000;1:20.000",
                "", "FXO;BL1;0:25.000", "XRT;AS1;0:25.000;0:30.000;0:25.000;0:00.000;0:25.000;0:55.000;0:00.000;x:20.000",
                "XRT;BL1;0:25.000;0:30.000;0:25.000;0:00.000;0:25.000;0:55.000;0:00.000;1:20.000" });
            LapTimes times = new LapTimes();
            times.loadLapTimes();
            // The last split "1:20.000" reads as minutes and seconds, so 80 seconds.
            Assert.Equal(TimeSpan.FromSeconds(80), times.getLapTimes("XRT", "BL1")[7]);
            Assert.Equal(new TimeSpan[8], times.getLapTimes("FXO", "BL1"));
            Assert.Equal(new TimeSpan[8], times.getLapTimes("XRT", "AS1"));
        }
    }
}
