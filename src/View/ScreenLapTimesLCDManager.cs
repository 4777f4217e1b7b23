/*
 * Shows a lap-time table for the driver of the viewed player. initialize builds sector headers,
 * row labels and four value rows. refresh rewrites the rows on each call. Last, current and best
 * laps arrive as cumulative splits that renderLapTimes turns into sector durations. The
 * best-possible row is built from per-sector times summed into a lap total. Zero or negative times
 * show as dashes.
 */
using System;
using Mtn.LgLcdFramework;
using System.Drawing;
using Live_for_G15.Model;
using System.Reflection;
using log4net;

namespace Live_for_G15.View
{
    class ScreenLapTimesLCDManager : ScreenBaseClass
    {
        private LcdText lcdTextLastLap = new LcdText();
        private LcdText lcdTextBestLap = new LcdText();
        private LcdText lcdTextBestPossibleLap = new LcdText();
        private LcdText lcdTextCurrentLap = new LcdText();


        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public void initialize(LFGBean bean)
        {
            this.Clear();

            String[] strSectorNames = { "Sec1", "Sec2", "Sec3", "Sec4", "Lap" };
            String[] strRowNames = { "    ", "LL", "BL", "BP", "CL" };

            for (int i = 0; i < 5; i++)
            {
                LcdText lbl = new LcdText();
                lbl.Initialise();
                // Headers are 29 pixels apart starting at x = 14: 14, 43, 72, 101 and 130.
                lbl.Origin = new Point(14 + i * 29, 0);
                lbl.Transparent = false;
                lbl.Size = new Size(200, 8);
                lbl.Text = strSectorNames[i];
                lbl.Font = new System.Drawing.Font("6px2bus", 6.0f);
                lbl.TextFormat.FormatFlags = StringFormatFlags.NoWrap;
                lbl.Inverted = true;

                this.Add(lbl);
            }

            for (int i = 0; i < 5; i++)
            {
                LcdText lbl = new LcdText();
                lbl.Initialise();
                // Row labels are 9 pixels apart at y = 0, 9, 18, 27 and 36. The top cell is the
                // blank 15x8 corner; the label rows are 14x9, level with the value rows that share
                // their y.
                lbl.Origin = new Point(0, i * 9);
                lbl.Transparent = false;
                lbl.Size = new Size(i==0?15:14, i==0?8:9);
                lbl.Text = strRowNames[i];
                lbl.Font = new System.Drawing.Font("6px2bus", 6.0f);
                lbl.TextFormat.FormatFlags = StringFormatFlags.NoWrap;
                lbl.Inverted = true;

                this.Add(lbl);
            }


            // Inverted 14x1 strip at y = 8 fills the single row between the 8-pixel-high corner
            // cell and the first label row at y = 9, so the label column is continuous.
            LcdText lbl2 = new LcdText();
            lbl2.Initialise();
            lbl2.Origin = new Point(0, 8);
            lbl2.Transparent = false;
            lbl2.Size = new Size(14, 1);
            lbl2.Text = "";
            lbl2.Font = new System.Drawing.Font("6px2bus", 6.0f);
            lbl2.TextFormat.FormatFlags = StringFormatFlags.NoWrap;
            lbl2.Inverted = true;

            this.Add(lbl2);


            lcdTextLastLap.Initialise();
            lcdTextLastLap.Origin = new Point(14, 9);
            lcdTextLastLap.Transparent = true;
            lcdTextLastLap.Size = new Size(200, 50);
            lcdTextLastLap.Text = "--.-- --.-- --.-- --.-- -:--.--";
            lcdTextLastLap.Font = new System.Drawing.Font("6px2bus", 6.0f);
            lcdTextLastLap.TextFormat.FormatFlags = StringFormatFlags.NoWrap;

            this.Add(lcdTextLastLap);

            lcdTextBestLap.Initialise();
            lcdTextBestLap.Origin = new Point(14, 18);
            lcdTextBestLap.Transparent = true;
            lcdTextBestLap.Size = new Size(200, 50);
            lcdTextBestLap.Text = "--.-- --.-- --.-- --.-- -:--.--";
            lcdTextBestLap.Font = new System.Drawing.Font("6px2bus", 6.0f);
            lcdTextBestLap.TextFormat.FormatFlags = StringFormatFlags.NoWrap;

            this.Add(lcdTextBestLap);

            lcdTextBestPossibleLap.Initialise();
            lcdTextBestPossibleLap.Origin = new Point(14, 27);
            lcdTextBestPossibleLap.Transparent = true;
            lcdTextBestPossibleLap.Size = new Size(200, 50);
            lcdTextBestPossibleLap.Text = "--.-- --.-- --.-- --.-- -:--.--";
            lcdTextBestPossibleLap.Font = new System.Drawing.Font("6px2bus", 6.0f);
            lcdTextBestPossibleLap.TextFormat.FormatFlags = StringFormatFlags.NoWrap;

            this.Add(lcdTextBestPossibleLap);

            lcdTextCurrentLap.Initialise();
            lcdTextCurrentLap.Origin = new Point(14, 36);
            lcdTextCurrentLap.Transparent = true;
            lcdTextCurrentLap.Size = new Size(200, 50);
            lcdTextCurrentLap.Text = "--.-- --.-- --.-- --.-- -:--.--";
            lcdTextCurrentLap.Font = new System.Drawing.Font("6px2bus", 6.0f);
            lcdTextCurrentLap.TextFormat.FormatFlags = StringFormatFlags.NoWrap;

            this.Add(lcdTextCurrentLap);
        }

        public override void refresh(LFGBean bean)
        {
            // While the mode is NoRace no driver data is read, and the rows keep their last text.
            if (bean.Mode is NoRace)
                return;

            // If no driver matches the viewed player id, nothing is updated.
            Driver playerDriver = bean.Mode.getDriverByPlayerId(bean.CurrentLFSState.ViewedPlayerId);
            if (playerDriver != null)
            {
                renderLapTimes(playerDriver.LastLap, lcdTextLastLap);
                renderLapTimes(playerDriver.CurrentLap, lcdTextCurrentLap);
                renderLapTimes(playerDriver.BestLap, lcdTextBestLap);
                renderBestPossibleTime(playerDriver.BestPossibleLap, lcdTextBestPossibleLap, playerDriver.BestLap[3]);

            }
        }

        /// <summary>
        /// Whole seconds and hundredths, capped at 99 seconds; zero or negative spans give --.--.
        /// 65.437 s gives 65.43, and 125.5 s gives 99.50 because only the seconds are capped.
        /// </summary>
        private string formatSectorTime(TimeSpan timeSpan)
        {
            string strRet = "--.--";
            if (timeSpan.Ticks > 0)
            {
                int seconds = timeSpan.Hours * 3600 + timeSpan.Minutes * 60 + timeSpan.Seconds;
                if (seconds > 99)
                    seconds = 99;
                strRet = String.Format("{0:00}.{1:00}", seconds, timeSpan.Milliseconds / 10);
            }
            return strRet;
        }

        /// <summary>
        /// Uses only the Minutes component, capped at 9, so hours are dropped: 1:23.456 gives
        /// 1:23.45 and 12:05.3 gives 9:05.30.
        /// </summary>
        private string formatLapTime(TimeSpan timeSpan)
        {
            string strRet = "-:--.--";
            if (timeSpan.Ticks > 0)
            {
                int minutes = timeSpan.Minutes;
                if (minutes > 9)
                    minutes = 9;

                strRet = String.Format("{0:0}:{1:00}.{2:00}", minutes, timeSpan.Seconds, timeSpan.Milliseconds / 10);
            }
            return strRet;
        }

        /// <summary>
        /// arrTimes holds cumulative splits in entries 0..2 and the lap total in entry 3; each
        /// field is a split minus the previous split kept in additionTime. With [30 s, 65 s, 0, 100
        /// s] the fields read 30.00, 35.00, then 100 - 65 = 35.00 from the lap total; the fourth
        /// shows --.-- and the lap shows 1:40.00.
        /// </summary>
        private void renderLapTimes(TimeSpan[] arrTimes, LcdText text)
        {
            TimeSpan prevTime = new TimeSpan(0);
            TimeSpan additionTime = new TimeSpan(0);
            TimeSpan renderTime;
            // Set once the final sector has been taken from the lap total; later fields then
            // render the zero prevTime as --.--.
            bool renderedLapTime = false;

            text.Text = "";
            // render sectors
            for (int i = 1; i <= 4; i++)
            {
                renderTime = prevTime;
                // make sure not to overrun lap time
                if (!renderedLapTime)
                {
                    if (i == 4)
                    {
                        // The fourth field is the lap total minus the third split, and only when a
                        // third split exists; otherwise the final sector was already shown
                        // earlier.
                        if (arrTimes[2].Ticks > 0)
                        {
                            renderTime = arrTimes[3].Subtract(additionTime);
                        }
                    }
                    else
                    {
                        if (arrTimes[i - 1].Ticks > 0)
                        {
                            renderTime = arrTimes[i - 1].Subtract(additionTime);
                            additionTime = arrTimes[i - 1];
                        }
                        else
                        {
                            // With no split at this position, the rest of the lap up to the total
                            // goes here. While the lap total is still zero this is negative and
                            // shows as --.--.
                            renderTime = arrTimes[3].Subtract(additionTime);
                            renderedLapTime = true;
                        }
                    }
                }

                text.Text += formatSectorTime(renderTime);
                text.Text += " ";
            }


            text.Text += formatLapTime(arrTimes[3]);

        }

        /// <summary>
        /// Here arrTimes holds one duration per sector, each shown directly and added into
        /// totalTime. Sectors of 30, 35, 35 and 0 s give 1:40.00, shown only if bestLapTime is
        /// positive.
        /// </summary>
        private void renderBestPossibleTime(TimeSpan[] arrTimes, LcdText text, TimeSpan bestLapTime)
        {
            TimeSpan totalTime = new TimeSpan(0);
            // render sectors
            text.Text = "";
            for (int i = 0; i < 4; i++)
            {

                text.Text += formatSectorTime(arrTimes[i]);
                text.Text += " ";

                totalTime = totalTime.Add(arrTimes[i]);
            }

            if (bestLapTime.Ticks > 0)
                text.Text += formatLapTime(totalTime);
            else
                text.Text += "-:--.--";
        }
    }
}
