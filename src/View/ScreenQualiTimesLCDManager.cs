/*
 * Shows a four-row qualifying table on the LCD, centred on the driver currently viewed in the sim.
 * initialize builds every text object once: three inverted column headers, a five-cell position
 * column and four row lines. refresh only rewrites the Text of those stored objects, so initialize
 * must run before the first refresh. Each row is built by renderQualiTimes from the row driver's
 * best lap, its gap to the viewed driver and the stripped driver name.
 */
using System;
using System.Drawing;
using Mtn.LgLcdFramework;
using Live_for_G15.Model;
using log4net;
using System.Reflection;

namespace Live_for_G15.View
{
    class ScreenQualiTimesLCDManager : ScreenBaseClass
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private LcdText[] lines = new LcdText[4];
        /// <summary>
        /// Cell 0 shows the viewed driver's position above the divider, and cells 1 to 4 show the
        /// position of each table row; the "XX" values are placeholders until the first refresh.
        /// </summary>
        private string[] column = new string[] { "    ", "XX", "XX", "XX", "XX" };
        private LcdText[] columnTexts = new LcdText[5];

        /// <see cref="ScreenBaseClass.initialize(LFGBean)"/>
        public void initialize(LFGBean bean)
        {
            this.Clear();
            LcdText text;
            // column titles
            text = new LcdText();
            text.Initialise();
            text.Origin = new Point(14, 0);
            text.Transparent = false;
            text.Size = new Size(200, 8);
            text.Text = "Lap";
            text.Font = new Font("6px2bus", 6F);
            text.TextFormat.FormatFlags = StringFormatFlags.NoWrap;
            text.Inverted = true;

            /* add the text to the screen */
            this.Add(text);

            // column titles
            text = new LcdText();
            text.Initialise();
            text.Origin = new Point(53, 0);
            text.Transparent = false;
            text.Size = new Size(200, 8);
            text.Text = "Gap";
            text.Font = new Font("6px2bus", 6F);
            text.TextFormat.FormatFlags = StringFormatFlags.NoWrap;
            text.Inverted = true;

            /* add the text to the screen */
            this.Add(text);

            // column titles
            text = new LcdText();
            text.Initialise();
            text.Origin = new Point(87, 0);
            text.Transparent = false;
            text.Size = new Size(200, 8);
            text.Text = "Driver";
            text.Font = new Font("6px2bus", 6F);
            text.TextFormat.FormatFlags = StringFormatFlags.NoWrap;
            text.Inverted = true;

            /* add the text to the screen */
            this.Add(text);

            for (int i = 0; i < 5; i++)
            {
                // static fixed column for position
                text = new LcdText();
                text.Initialise();
                text.Origin = new Point(0, i * 9);
                text.Transparent = false;
                // Cell 0 is one pixel wider and shorter than the row cells, because the divider
                // line drawn below occupies its ninth pixel row.
                text.Size = new Size(i == 0 ? 15 : 14, i == 0 ? 8 : 9);
                text.Text = column[i];
                text.Font = new Font("6px2bus", 6F);
                text.TextFormat.FormatFlags = StringFormatFlags.NoWrap;
                text.Inverted = true;
                columnTexts[i] = text;

                /* add the text to the screen */
                this.Add(text);
            }

            // divider line
            text = new LcdText();
            text.Initialise();
            text.Origin = new Point(0, 8);
            text.Transparent = false;
            text.Size = new Size(14, 1);
            text.Text = "";
            text.Font = new Font("6px2bus", 6F);
            text.TextFormat.FormatFlags = StringFormatFlags.NoWrap;
            text.Inverted = true;

            /* add the text to the screen */
            this.Add(text);

            for (int i = 0; i < 4; i++)
            {
                lines[i] = new LcdText();
                lines[i].Initialise();
                // Rows start one 9-pixel step down so that they line up with position cells 1 to 4
                // and leave row 0 for the headers.
                lines[i].Origin = new Point(14, (i + 1) * 9);
                lines[i].Transparent = true;
                lines[i].Size = new Size(200, 50);
                lines[i].Text = "-:--.-- x--.-- -------------";
                lines[i].Font = new Font("6px2bus", 6F);
                lines[i].TextFormat.FormatFlags = StringFormatFlags.NoWrap;

                /* add the text to the screen */
                this.Add(lines[i]);
            }
        }

        /// <see cref="ScreenBaseClass.refresh(LFGBean)"/>
        public override void refresh(LFGBean bean)
        {
            if (bean.Mode is NoRace) 
            {
                return;
            }

            // The focus is the viewed driver, not necessarily the local one, and every gap below
            // is measured against it.
            Driver player = bean.Mode.getDriverByPlayerId(bean.CurrentLFSState.ViewedPlayerId);
            if (player == null)
            {
                return;
            }

            // try to get the position to be displayed at bottom of screen
            int offset = 0;
            // offset is the position shown in the first row, so rows show positions offset to
            // offset+3. Near the top it is pinned to 1, for the last driver it shows the last
            // four, and otherwise the viewed driver lands on the third row; for example, position
            // 6 of 10 shows 4, 5, 6, 7.
            int position = bean.Mode.getPositionByDriver(player);
            int size = bean.CurrentLFSState.NumberOfPlayers;
            if (position < 4)
            {
                offset = 1;
            }
            else if (position == size)
            {
                offset = size - 3;
            }
            else
            {
                offset = position - 2;
            }

            column[0] = position + "";
            columnTexts[0].Text = column[0];

            for (int i = 0; i < 4; i++)
            {
                Driver driver = bean.Mode.getDriverAtPosition(i + offset);
                // Stops at the first empty position, so lower rows keep whatever text they showed
                // before.
                if (driver == null)
                {
                    return;
                }

                // The viewed driver's row is marked with ">>" in place of its two-digit position
                // number.
                if (position == i + offset)
                {
                    column[i + 1] = ">>";
                }
                else
                {
                    column[i + 1] = string.Format("{0:00}", i + offset);
                }
                columnTexts[i + 1].Text = column[i + 1];

                if (i + offset == position)
                {
                    this.renderQualiTimes(driver, player, lines[i]);
                }
                else if (driver != null)
                {
                    this.renderQualiTimes(driver, player, lines[i]);
                }
            }
        }

        private string formatGapTime(TimeSpan timeSpan)
        {
            string retval = "+--.--";

            string prefix = "+";
            if (timeSpan.Ticks < 0)
            {
                prefix = "-";
                timeSpan = timeSpan.Negate();
            }
            
            // Hours are ignored, and the whole seconds are capped at 99 to fit two digits, while
            // the hundredths are kept; for example, 125.5 s becomes "+99.50".
            int seconds = timeSpan.Minutes * 60 + timeSpan.Seconds;
            if (seconds > 99)
            {
                seconds = 99;
            }

            // Hundredths are truncated, not rounded; for example, -1.237 s becomes "-01.23".
            retval = string.Format("{0}{1:00}.{2:00}", prefix, seconds,
                timeSpan.Milliseconds / 10);

            return retval;
        }

        private string formatLapTime(TimeSpan timeSpan)
        {
            string retval = "-:--.--";

            // Zero means no completed lap has been stored, so the dashed placeholder is kept.
            if (timeSpan.Ticks > 0)
            {
                int minute = timeSpan.Minutes;
                // Only one minute digit fits, so laps of ten minutes or more show as 9 with their
                // own seconds; for example, 1:23.456 becomes "1:23.45".
                if (minute > 9)
                {
                    minute = 9;
                }
                retval = string.Format("{0:0}:{1:00}.{2:00}", minute,
                    timeSpan.Seconds, timeSpan.Milliseconds / 10);
            }

            return retval;
        }

        private void renderQualiTimes(Driver player, Driver local, LcdText text)
        {
            // Index 3 holds the full lap time, which Driver.addLap stores together with the split
            // times of the best lap.
            TimeSpan[] lap = player.BestLap;

            text.Text = formatLapTime(lap[3]);

            text.Text += " ";
            if (local != null)
            {
                // A negative gap means this row is faster than the viewed driver, and the viewed
                // driver's own row shows "+00.00". If the viewed driver has no lap yet, its time
                // is zero and the gap equals this row's whole lap time.
                text.Text += formatGapTime(lap[3] - local.BestLap[3]);
            }
            else
            {
                text.Text += "x--.--";
            }

            text.Text += " ";
            text.Text += LFGBean.stripLFScodes(player.Playername);
        }
    }
}
