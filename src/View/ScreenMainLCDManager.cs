using System;
using System.Drawing;
using Mtn.LgLcdFramework;
using Live_for_G15.Model;

namespace Live_for_G15.View
{
    /// <summary>
    /// The race page: position, lap, the cars ahead and behind with their gaps, and the fuel with
    /// the refuel advice, all from the bean.
    /// </summary>
    class ScreenMainLCDManager : ScreenBaseClass
    {
        private LcdText lcdPosition = new LcdText();
        private LcdText lcdLap = new LcdText();
        private LcdText lcdAhead = new LcdText();
        private LcdText lcdBehind = new LcdText();
        private LcdText lcdFuel = new LcdText();
        private LcdText lcdRefuel = new LcdText();

        public void initialize(LFGBean bean)
        {
            this.Clear();

            // Row tags: position, car ahead, car behind, fuel, pit advice; the lap tag sits in
            // the position row.
            String[] strRowNames = { "Po", "Ah", "Be", "Fu", "Pi" };
            for (int i = 0; i < 5; i++)
            {
                addTag(strRowNames[i], new Point(0, i * 9));
            }
            addTag("La", new Point(70, 0));

            lcdPosition = addValue("--/--", new Point(16, 0));
            lcdLap = addValue("--/--", new Point(86, 0));
            lcdAhead = addValue("+--.-- ----------", new Point(16, 9));
            lcdBehind = addValue("+--.-- ----------", new Point(16, 18));
            lcdFuel = addValue("---% -- laps", new Point(16, 27));
            lcdRefuel = addValue("--", new Point(16, 36));
        }

        private void addTag(string name, Point origin)
        {
            LcdText lbl = new LcdText();
            lbl.Initialise();
            lbl.Origin = origin;
            lbl.Transparent = false;
            lbl.Size = new Size(14, 9);
            lbl.Text = name;
            lbl.Font = new System.Drawing.Font("6px2bus", 6.0f);
            lbl.TextFormat.FormatFlags = StringFormatFlags.NoWrap;
            lbl.Inverted = true;
            this.Add(lbl);
        }

        private LcdText addValue(string text, Point origin)
        {
            LcdText value = new LcdText();
            value.Initialise();
            value.Origin = origin;
            value.Transparent = true;
            value.Size = new Size(160 - origin.X, 9);
            value.Text = text;
            value.Font = new System.Drawing.Font("6px2bus", 6.0f);
            value.TextFormat.FormatFlags = StringFormatFlags.NoWrap;
            this.Add(value);
            return value;
        }

        /// <summary>
        /// Nothing is redrawn in NoRace mode or when the viewed player has no driver, so the last
        /// values stay on screen.
        /// </summary>
        public override void refresh(LFGBean bean)
        {
            if (bean.Mode is NoRace)
                return;

            Driver player = bean.Mode.getDriverByPlayerId(bean.CurrentLFSState.ViewedPlayerId);
            if (player == null)
                return;

            int position = bean.Mode.getPositionByDriver(player);
            lcdPosition.Text = String.Format("{0:00}/{1:00}", position, bean.CurrentLFSState.NumberOfPlayers);
            // the lap driven now; RaceLaps is only known for a race of laps
            lcdLap.Text = bean.RaceLaps > 0
                ? String.Format("{0:00}/{1:00}", player.LapsDone + 1, bean.RaceLaps)
                : String.Format("{0:00}", player.LapsDone + 1);

            Driver ahead = bean.Mode.getDriverAtPosition(position - 1);
            Driver behind = bean.Mode.getDriverAtPosition(position + 1);
            lcdAhead.Text = formatGap(ahead as RaceDriver, player as RaceDriver) + " " + formatName(ahead);
            lcdBehind.Text = formatGap(player as RaceDriver, behind as RaceDriver) + " " + formatName(behind);

            Fuel fuel = bean.Fuel;
            int lapsLeft = fuel.getLapsLeft();
            lcdFuel.Text = String.Format("{0:0}% {1} laps", fuel.Currentfuel * 100, lapsLeft < 0 ? "--" : lapsLeft.ToString());
            if (!fuel.Fuelalert)
            {
                lcdRefuel.Text = "--";
            }
            else if (fuel.RefuelAmount > 0)
            {
                lcdRefuel.Text = String.Format("refuel {0:0}%", fuel.RefuelAmount);
            }
            else
            {
                // a negative amount is the number of laps to run before the stop
                lcdRefuel.Text = String.Format("pit in {0:0} laps", -fuel.RefuelAmount);
            }
        }

        /// <summary>
        /// The gap is measured at the last node of its lap that the car behind and the car ahead
        /// were both seen at: the time the car behind reached it less the time the car ahead did.
        /// </summary>
        private string formatGap(RaceDriver ahead, RaceDriver behind)
        {
            if (ahead == null || behind == null)
            {
                return "+--.--";
            }
            int lap = behind.NodeLap;
            int node = behind.Node;
            while (node >= 0 && !(ahead.hasNodeTime(lap, node) && behind.hasNodeTime(lap, node)))
            {
                node--;
            }
            if (node < 0)
            {
                return "+--.--";
            }
            TimeSpan gap = behind.getNodeTime(lap, node) - ahead.getNodeTime(lap, node);
            // whole seconds are capped at 99, as on the qualifying page
            int seconds = Math.Min(99, (int)gap.TotalSeconds);
            return String.Format("+{0:00}.{1:00}", seconds, gap.Milliseconds / 10);
        }

        private string formatName(Driver driver)
        {
            return driver == null ? "----------" : LFGBean.stripLFScodes(driver.Playername);
        }
    }
}
