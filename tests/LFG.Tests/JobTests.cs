/*
 * End-to-end tests of the program's jobs. Most of them connect a TestProgram to a Game over TCP
 * and play sessions, players, laps and dashboard data as game lines. They then wait with until for
 * the program's state or a named LCD element to show the result. Two tests instead run LFG.exe
 * under mono in a directory of its own and type button numbers on its standard input. They compare
 * the lcd.png it writes with frames drawn by an in-process TestProgram.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Live_for_G15.Model;
using Live_for_G15.View;
using Mtn.LgLcdFramework;
using Xunit;

namespace Live_for_G15.Tests
{
    /// <summary>
    /// One test a job, through the program's own code as LFG.cs joins it.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Three NPL lines, split on '|'. Each gives id, car, local or remote, and name. The colour
        /// codes in "^1Ann ^7Lee" come out as "Ann Lee" on the pages, and player 1 is the local
        /// one.
        /// </summary>
        private const string Players = "NPL 1 XRT local ^1Ann ^7Lee|NPL 2 FXO remote Bob|NPL 3 XFG remote Cid";

        /// <summary>connected to a game in the given state, its players joined</summary>
        private static TestProgram connected(Game game, bool withPlayers = true, bool keepLapTimes = false)
        {
            // Deleting the file stops best laps saved by an earlier test from loading; only the
            // reload test keeps it.
            if (!keepLapTimes)
            {
                File.Delete("laptimes.csv");
            }
            TestProgram program = new TestProgram();
            program.connect(game);
            if (withPlayers)
            {
                // Players are sent only after the program asks for them with TINY NPL. The method
                // returns once all three are drivers of the current mode.
                program.until(() => game.Received.Contains("TINY NPL"));
                game.send(Players.Split('|'));
                program.until(() => program.bean.Mode.drivers.Count == 3);
            }
            return program;
        }

        #region LFG.exe
        private static Process start(string directory)
        {
            Directory.CreateDirectory(directory);
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.GetFullPath("LFG.exe") + "\"");
            info.WorkingDirectory = directory;
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            // Output is read asynchronously and dropped, so a full pipe cannot stall the process.
            info.RedirectStandardOutput = true;
            Process process = Process.Start(info);
            process.OutputDataReceived += (sender, e) => { };
            process.BeginOutputReadLine();
            return process;
        }

        /// <summary>waits until the process's LCD shows the expected frame</summary>
        private static void shows(string directory, Bitmap expected)
        {
            Stopwatch watch = Stopwatch.StartNew();
            string path = Path.Combine(directory, "lcd.png");
            // Polls every 100 ms for up to 20 s. The file may still hold an older frame, so it is
            // read again on each pass.
            while (watch.ElapsedMilliseconds < 20000)
            {
                if (File.Exists(path) && TestProgram.sameFrame(TestProgram.readFrame(path), expected))
                {
                    return;
                }
                Thread.Sleep(100);
            }
            Assert.Fail("the LCD did not show the expected page");
        }

        [Fact]
        public void StartUpShowsTheLogoThenTheInitPageWithItsMessages()
        {
            // The reference program never connects to a game; it only draws the frames the process
            // is expected to show.
            TestProgram reference = new TestProgram();
            Bitmap logo = reference.frame(reference.output.ScreenLogo);
            reference.output.writeInitMessage("\n\nLive for G15 loaded\npress button 3 to start insim\npress button 4 to exit\n");
            Bitmap init = reference.frame(reference.output.ScreenInit);
            string directory = Path.GetFullPath("startup");
            Process process = start(directory);
            try
            {
                shows(directory, logo);
                // A line "1" on standard input counts as button 1, which moves from the logo to
                // the init page.
                process.StandardInput.WriteLine("1");
                shows(directory, init);
            }
            finally
            {
                process.Kill();
            }
        }

        [Fact]
        public void ButtonFourSaysFarewellAndEndsTheProcess()
        {
            TestProgram reference = new TestProgram();
            reference.output.writeInitMessage("shutting down\nbye bye");
            Bitmap farewell = reference.frame(reference.output.ScreenInit);
            string directory = Path.GetFullPath("exit");
            Process process = start(directory);
            shows(directory, reference.frame(reference.output.ScreenLogo));
            // the farewell is written to the init page, shown with button 1
            process.StandardInput.WriteLine("1");
            // Button 4 ends the process. The test expects exit code 1 and the farewell as the last
            // frame written to lcd.png.
            process.StandardInput.WriteLine("4");
            Assert.True(process.WaitForExit(20000));
            Assert.Equal(1, process.ExitCode);
            Assert.True(TestProgram.sameFrame(TestProgram.readFrame(Path.Combine(directory, "lcd.png")), farewell));
        }
        #endregion

        [Fact]
        public void ButtonThreeConnectsAndDisconnects()
        {
            // The greeting answers the program's first line with a version and then the session
            // state; no players are sent.
            using (Game game = new Game("VER 0.7", "STA 1 3 1 0 BL1"))
            using (TestProgram program = connected(game, false))
            {
                Assert.Equal("ISI", game.Received[0]);
                Assert.Same(program.output.ScreenMain, program.output.ActiveScreen);
                // LcdButton.Next is button 3, and pressing it while connected disconnects. The
                // wait also covers the game seeing its connection close.
                program.press(LcdButton.Next);
                program.until(() => !program.bean.IsInSimConnected && game.Closed);
                Assert.IsType<NoRace>(program.bean.Mode);
                Assert.Same(program.output.ScreenLogo, program.output.ActiveScreen);
            }
        }

        [Fact]
        public void ConnectErrorsShowOnTheInitPageAndTheProgramGoesOn()
        {
            TestProgram program = new TestProgram();
            // No Game is listening yet, so the connect fails.
            program.press(LcdButton.Next);
            program.step();
            // Uses EndsWith because the init page may hold earlier text above the error.
            Assert.EndsWith("ERROR connecting to insim\ntry again\n", TestProgram.text(program.output.ScreenInit, "initText"));
            Assert.False(program.bean.IsInSimConnected);

            // a game that sends no version
            using (Game game = new Game("STA 1 3 1 0 BL1"))
            {
                // The page is cleared first so the assert below can compare the whole text.
                program.output.writeInitMessage("");
                program.press(LcdButton.Next);
                program.step();
                // Without a VER line, the connect fails the same way as with no game at all.
                Assert.Equal("ERROR connecting to insim\ntry again\n", TestProgram.text(program.output.ScreenInit, "initText"));
                program.step();
                Assert.False(program.bean.IsInSimConnected);
            }
        }

        [Fact]
        public void SessionTypeFollowsTheGameWithItsPagesAndOutGauge()
        {
            using (Game game = new Game("VER 0.7", "STA 0 0 1 0 BL1"))
            using (TestProgram program = connected(game, false))
            {
                Assert.IsType<NoRace>(program.bean.Mode);
                program.until(() => game.Received.Count == 3);
                // After ISI, the program asks for players and sends SMALL SSG 0. The rows below
                // expect SSG 5 inside a session and SSG 0 again without one.
                Assert.Equal(new[] { "ISI", "TINY NPL", "SMALL SSG 0" }, game.Received);
                // Each row holds the STA line, the expected mode, the page that should become
                // active, and the SSG line. The second number is the raw laps value as LapInfo
                // decodes it: 192 is two hours, 5 is five laps, and 0 in state 1 gives Practice.
                object[][] sessions =
                {
                    new object[] { "STA 2 0 1 0 BL1", typeof(Quali), program.output.ScreenTimes, "SMALL SSG 5" },
                    new object[] { "STA 1 192 1 0 BL1", typeof(Race), program.output.ScreenMain, "SMALL SSG 5" },
                    new object[] { "STA 1 0 1 0 BL1", typeof(Practice), program.output.ScreenGauge, "SMALL SSG 5" },
                    new object[] { "STA 1 5 1 0 BL1", typeof(Race), program.output.ScreenMain, "SMALL SSG 5" },
                    new object[] { "STA 0 0 1 0 BL1", typeof(NoRace), program.output.ScreenLogo, "SMALL SSG 0" },
                };
                foreach (object[] session in sessions)
                {
                    // each change asks for the players again and turns OutGauge on or off
                    int count = game.Received.Count + 2;
                    // Moving to the init page first makes the switch to the session's page
                    // observable.
                    program.output.ActiveScreen = program.output.ScreenInit;
                    game.send((string)session[0]);
                    program.until(() => program.bean.Mode.GetType() == (Type)session[1] && program.output.ActiveScreen == session[2]
                        && game.Received.Count == count);
                    Assert.Equal(new[] { "TINY NPL", (string)session[3] }, game.Received.Skip(count - 2));
                }
            }
        }

        [Fact]
        public void ButtonOneCyclesTheSessionPagesAndWraps()
        {
            TestProgram program = new TestProgram();
            Assert.Same(program.output.ScreenLogo, program.output.ActiveScreen);
            // Configure is button 1; outside a session it alternates between the logo and the init
            // page.
            program.press(LcdButton.Configure);
            Assert.Same(program.output.ScreenInit, program.output.ActiveScreen);
            program.press(LcdButton.Configure);
            Assert.Same(program.output.ScreenLogo, program.output.ActiveScreen);

            // a page of another session type starts the new list from its first page
            program.bean.Mode = new Quali();
            // The qualifying list is times, gauge and lap times, and the fourth press wraps back
            // to times.
            LcdManager[] pages = { program.output.ScreenTimes, program.output.ScreenGauge, program.output.ScreenLapTimes, program.output.ScreenTimes };
            foreach (LcdManager page in pages)
            {
                program.press(LcdButton.Configure);
                Assert.Same(page, program.output.ActiveScreen);
            }
        }

        [Fact]
        public void GaugePageShowsTheOutGaugeData()
        {
            using (Game game = new Game("VER 0.7", "STA 1 0 1 1 BL1"))
            using (TestProgram program = connected(game, false))
            {
                ScreenGaugeLCDManager page = program.output.ScreenGauge;
                // OG fields are car, rpm, speed in m/s, gear, turbo and fuel, followed by flags.
                // Here 30 m/s shows as 108 km/h (30 × 3.6).
                game.send("OG XRT 6000 30 4 1.25 0.5 shift limiter km");
                program.until(() => TestProgram.text(page, "lcdRPM") == "06000");
                Assert.Equal("108", TestProgram.text(page, "lcdSpeed"));
                Assert.Equal("km/h", TestProgram.text(page, "lcdSpeedMeasure"));
                // Gear 4 shows as "3", since 0 is reverse, 1 is neutral and 2 is first. The shift
                // flag inverts it.
                Assert.Equal("3", TestProgram.text(page, "lcdGear"));
                Assert.True(TestProgram.element<LcdText>(page, "lcdGear").Inverted);
                Assert.Equal("1.25", TestProgram.text(page, "lcdTurbo"));
                Assert.True(TestProgram.element<LcdText>(page, "lcdTurbo").Visible);
                Assert.True(TestProgram.element<LcdText>(page, "lcdLimiter").Visible);
                Assert.Equal(0.5f, program.bean.Fuel.Currentfuel);

                // another car without turbo, in mph
                game.send("OG XFG 3000 30 0 0 0.4");
                program.until(() => TestProgram.text(page, "lcdRPM") == "03000");
                // Without the km flag, the same 30 m/s shows as 67 mph.
                Assert.Equal("67", TestProgram.text(page, "lcdSpeed"));
                Assert.Equal("mph", TestProgram.text(page, "lcdSpeedMeasure"));
                // Gear 0 shows as R. Turbo 0 and a missing limiter flag hide those texts.
                Assert.Equal("R", TestProgram.text(page, "lcdGear"));
                Assert.False(TestProgram.element<LcdText>(page, "lcdGear").Inverted);
                Assert.False(TestProgram.element<LcdText>(page, "lcdTurbo").Visible);
                Assert.False(TestProgram.element<LcdText>(page, "lcdLimiter").Visible);
            }
        }

        [Fact]
        public void LapTimesPageShowsLastBestPossibleAndCurrentLap()
        {
            using (Game game = new Game("VER 0.7", "STA 1 0 1 3 BL1"))
            using (TestProgram program = connected(game))
            {
                ScreenLapTimesLCDManager page = program.output.ScreenLapTimes;
                program.output.ActiveScreen = page;
                // Splits of 25 and 55 with a 1:20 lap give sectors of 25, 30 and 25. The next
                // lap's split 1 at 24 beats sector 1.
                game.send("SPX 1 1 0:25.000 0:25.000", "SPX 1 2 0:55.000 0:55.000", "LAP 1 1:20.000",
                    "SPX 1 1 0:24.000 1:44.000");
                program.until(() => TestProgram.text(page, "lcdTextCurrentLap").StartsWith("24.00"));
                Assert.Equal("25.00 30.00 25.00 --.-- 1:20.00", TestProgram.text(page, "lcdTextLastLap"));
                Assert.Equal("25.00 30.00 25.00 --.-- 1:20.00", TestProgram.text(page, "lcdTextBestLap"));
                // The best possible lap is 24 + 30 + 25 = 79 s, shown as 1:19.00. Empty slots show
                // "--.--" and an empty lap time shows "-:--.--".
                Assert.Equal("24.00 30.00 25.00 --.-- 1:19.00", TestProgram.text(page, "lcdTextBestPossibleLap"));
                Assert.Equal("24.00 --.-- --.-- --.-- -:--.--", TestProgram.text(page, "lcdTextCurrentLap"));
            }
        }

        [Fact]
        public void QualifyingPageOrdersByBestLapWithGapsNamesAndPositions()
        {
            using (Game game = new Game("VER 0.7", "STA 2 0 1 3 BL1"))
            using (TestProgram program = connected(game))
            {
                ScreenQualiTimesLCDManager page = program.output.ScreenTimes;
                Assert.Same(page, program.output.ActiveScreen);
                game.send("LAP 1 1:21.000", "LAP 2 1:20.000", "LAP 3 1:22.500");
                program.until(() => TestProgram.element<LcdText[]>(page, "lines")[2].Text.StartsWith("1:22.50"));
                string[] lines = TestProgram.element<LcdText[]>(page, "lines").Select(l => l.Text).ToArray();
                // Rows are ordered by best lap. Each gap is measured from the local player's 1:21,
                // so Bob's is -01.00 and Cid's is +01.50.
                Assert.Equal(new[] { "1:20.00 -01.00 Bob", "1:21.00 +00.00 Ann Lee", "1:22.50 +01.50 Cid" }, lines.Take(3));
                string[] column = TestProgram.element<LcdText[]>(page, "columnTexts").Select(l => l.Text).ToArray();
                // The first entry, "2", matches the local player's place. Below it come the row
                // positions, with ">>" on the local player's row.
                Assert.Equal(new[] { "2", "01", ">>", "03" }, column.Take(4));
            }
        }

        [Fact]
        public void RaceMainPageShowsPositionLapGapsAndFuelAdvice()
        {
            using (Game game = new Game("VER 0.7", "STA 1 5 1 3 BL1"))
            using (TestProgram program = connected(game))
            {
                ScreenMainLCDManager page = program.output.ScreenMain;
                // NLP entries are player:lap:node:position. Local player 1 is second, with Bob
                // ahead and Cid behind.
                game.send("NLP 2:1:10:1 1:1:5:2 3:1:2:3");
                // The pauses set the times at node 10: Bob reaches it with the first message, Ann
                // about 300 ms later, and Cid about 500 ms after the start. That gives gaps of 0.3
                // s ahead and 0.2 s behind.
                Thread.Sleep(300);
                game.send("NLP 2:1:20:1 1:1:10:2 3:1:5:3");
                Thread.Sleep(200);
                game.send("NLP 2:1:30:1 1:1:15:2 3:1:10:3");
                program.until(() => TestProgram.text(page, "lcdBehind").EndsWith("Cid") && !TestProgram.text(page, "lcdBehind").Contains("-"));
                Assert.Equal("02/03", TestProgram.text(page, "lcdPosition"));
                Assert.Equal("01/05", TestProgram.text(page, "lcdLap"));
                assertGap(0.3, "Bob", TestProgram.text(page, "lcdAhead"));
                assertGap(0.2, "Cid", TestProgram.text(page, "lcdBehind"));

                // two laps of the local car, a quarter of the tank each
                game.send("OG XRT 5000 40 4 0.8 0.6875", "LAP 1 1:20.000", "OG XRT 5000 40 4 0.8 0.4375", "LAP 1 1:20.000");
                program.until(() => TestProgram.text(page, "lcdRefuel") != "--");
                Assert.Equal("03/05", TestProgram.text(page, "lcdLap"));
                // 0.4375 shows as 44%, which is enough for one more lap at a quarter per lap.
                Assert.Equal("44% 1 laps", TestProgram.text(page, "lcdFuel"));
                Assert.Equal("refuel 33%", TestProgram.text(page, "lcdRefuel"));
            }
        }

        private static void assertGap(double seconds, string name, string text)
        {
            // Gaps are written as "+ss.ss name". The range allows for timing jitter from the
            // sleeps, with more room above than below.
            Match match = Regex.Match(text, @"^\+(\d\d\.\d\d) (.*)$");
            Assert.True(match.Success, text);
            Assert.InRange(double.Parse(match.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture), seconds - 0.1, seconds + 0.15);
            Assert.Equal(name, match.Groups[2].Value);
        }

        [Fact]
        public void BestLapTimesAreSavedPerCarAndTrackAndLoadedAtTheNextStart()
        {
            using (Game game = new Game("VER 0.7", "STA 1 0 1 3 BL1"))
            using (TestProgram program = connected(game))
            {
                game.send("SPX 1 1 0:25.000 0:25.000", "SPX 1 2 0:55.000 0:55.000", "LAP 1 1:20.000", "LAP 2 1:10.000");
                // Waiting for player 2's lap ensures all four lines were handled before the
                // program is disposed.
                program.until(() => File.Exists("laptimes.csv") && program.bean.Mode.getDriverByPlayerId(2).LapsDone == 1);
            }
            // The second line holds car, track, the four best-possible sectors, and then the best
            // lap's splits and lap time, each as m:ss.fff.
            Assert.Equal("XRT;BL1;0:25.000;0:30.000;0:25.000;0:00.000;0:25.000;0:55.000;0:00.000;1:20.000",
                File.ReadAllLines("laptimes.csv")[1]);

            using (Game game = new Game("VER 0.7", "STA 1 0 1 3 BL1"))
            using (TestProgram program = connected(game, true, true))
            {
                ScreenLapTimesLCDManager page = program.output.ScreenLapTimes;
                program.output.ActiveScreen = page;
                // The best lap appears without any new laps, loaded from the file for the local
                // XRT on BL1.
                program.until(() => TestProgram.text(page, "lcdTextBestLap") != "--.-- --.-- --.-- --.-- -:--.--");
                Assert.Equal("25.00 30.00 25.00 --.-- 1:20.00", TestProgram.text(page, "lcdTextBestLap"));
                Assert.Equal("25.00 30.00 25.00 --.-- 1:20.00", TestProgram.text(page, "lcdTextBestPossibleLap"));
                Assert.True(program.bean.Player.isLocal);
            }
            // The file is removed so later tests start without saved times.
            File.Delete("laptimes.csv");
        }
    }
}
