/*
 * Draws a car dashboard on the LCD: a staircase RPM bar made of 160 one-pixel-wide column bitmaps,
 * a speed readout, a gear digit that inverts with the shift light, an optional boost readout and a
 * pit-limiter badge. The constructor fills two per-car lookup tables. initialize builds every
 * control for the bean's car and picks the RPM scale and speed unit. refresh updates text and
 * visibility, and calls initialize again whenever the car code changes, so the bar scale always
 * matches the current car.
 */
using System;
using Mtn.LgLcdFramework;
using System.Drawing;
using Live_for_G15.Model;


namespace Live_for_G15.View
{
    class ScreenGaugeLCDManager : ScreenBaseClass
    {
        private LcdText lcdRPM = new LcdText();
        private LcdText lcdSpeed = new LcdText();
        private LcdText lcdSpeedMeasure = new LcdText();
        /// <summary>
        /// Indexed by x column 0..159; refresh toggles visibility by index, so slot j must hold the
        /// column drawn at x = j.
        /// </summary>
        private LcdBitmap[] lcdRPMBitmapBar = new LcdBitmap[160];
        private LcdText lcdGear = new LcdText();
        private LcdBitmap lcdGearBackground = new LcdBitmap();
        private LcdText lcdLimiter = new LcdText();
        private LcdBitmap lcdLimiterBackground = new LcdBitmap();

        private LcdText lcdTurbo = new LcdText();
        private LcdText lcdTurboText = new LcdText();
        
        /// <summary>
        /// Widths of the 22 bar segments; they add up to 160, one entry per pixel column. Segment i
        /// produces columns i+1 pixels tall, so the bar rises from 1 to 22 pixels toward the right.
        /// </summary>
        private int[] rpmBarWidth = new int[22] {2,2,2,2,3,4,3,3,4,3,5,5,5,4,6,7,8,7,11,13,21,40 };
        /// <summary>
        /// Indexed directly by the gauge's Gear value: 0 shows R, 1 shows -, 2 shows 1, and so on
        /// up to 8 showing 7.
        /// </summary>
        private string[] gears = new string[9] { "R", "-", "1", "2", "3", "4", "5", "6", "7" };
        private long maxRPM = 10000;
        private float speedDivider = 1.0f;

        /// <summary>
        /// Car code to RPM limit. Values are boxed as long so the (long) unboxing in initialize
        /// matches their type; a boxed int would throw InvalidCastException there.
        /// </summary>
        private System.Collections.Hashtable hashRPM = new System.Collections.Hashtable();
        /// <summary>
        /// Used only as a set through ContainsKey; the stored value is never read.
        /// </summary>
        private System.Collections.Hashtable setTurboCars = new System.Collections.Hashtable();
        /// <summary>
        /// Starts empty, so the first refresh with a non-empty car code triggers initialize.
        /// </summary>
        private string currCar = "";

        public ScreenGaugeLCDManager()
        {

            // add rpm limits
            hashRPM.Add("UF1", (long)6983);
            hashRPM.Add("XFG", (long)7979);
            hashRPM.Add("XRG", (long)6981);
            hashRPM.Add("LX4", (long)8974);
            hashRPM.Add("LX6", (long)8975);
            hashRPM.Add("RB4", (long)7481);
            hashRPM.Add("FXO", (long)7482);
            hashRPM.Add("XRT", (long)7481);
            hashRPM.Add("RAC", (long)6986);
            hashRPM.Add("FZ5", (long)7971);
            hashRPM.Add("UFR", (long)8979);
            hashRPM.Add("XFR", (long)7979);
            hashRPM.Add("FXR", (long)7492);
            hashRPM.Add("XRR", (long)7492);
            hashRPM.Add("FZR", (long)8475);
            hashRPM.Add("MRT", (long)12918);
            hashRPM.Add("FBM", (long)9180);
            hashRPM.Add("FOX", (long)7481);
            hashRPM.Add("FO8", (long)9477);
            hashRPM.Add("BF1", (long)19912);

            setTurboCars.Add("RB4", (long)1);
            setTurboCars.Add("FXO", (long)1);
            setTurboCars.Add("XRT", (long)1);
            setTurboCars.Add("RAC", (long)1);
            setTurboCars.Add("FXR", (long)1);
            setTurboCars.Add("XRR", (long)1);
            setTurboCars.Add("MRT", (long)1);

        }

        public void initialize(LFGBean bean)
        {
            lcdRPM = new LcdText();
            lcdTurbo = new LcdText();
            lcdSpeed = new LcdText();
            lcdSpeedMeasure = new LcdText();
            lcdRPMBitmapBar = new LcdBitmap[160];
            lcdGear = new LcdText();
            lcdGearBackground = new LcdBitmap();
            lcdLimiter = new LcdText();
            lcdLimiterBackground = new LcdBitmap();

            this.Clear();
            // Reset before the lookup so a car missing from hashRPM gets 10000 rather than the
            // previous car's limit.
            this.maxRPM = 10000;
            if (bean.Gauge != null)
            {
                currCar = bean.Gauge.Car;
                if (hashRPM.ContainsKey(bean.Gauge.Car))
                {
                    maxRPM = (long)hashRPM[bean.Gauge.Car];
                }
            }

            // Background image for the bar: column x of segment i gets one black pixel at y = 40 -
            // i, two rows above the top (42 - i) of that column's bar, tracing the staircase
            // outline that stays visible when the bar is empty.
            Bitmap rpmBmpHolder = new Bitmap(160, 43);
            // Next 1000-RPM mark; the column whose right edge first passes it is drawn white,
            // leaving a gap in the bar at each thousand.
            float barCounter = 1000.0f;
            int barWidthHelper = 0;
            for (int i = 0; i < rpmBarWidth.Length; i++)
            {
                int currWidth = rpmBarWidth[i];
                for (int j = 0; j < currWidth; j++)
                {
                    rpmBmpHolder.SetPixel(barWidthHelper, 42 - (i + 2), Color.Black);

                    Bitmap lineBmp = new Bitmap(1, i + 1);
                    Graphics g3 = Graphics.FromImage(lineBmp);
                    Color barColor = Color.Black;
                    // The column's right edge in RPM is (x + 1) * maxRPM / 160. With maxRPM 8000
                    // each column spans 50 RPM: x = 19 gives 1000, not above the mark, while x =
                    // 20 gives 1050, so column 20 turns white and the mark moves to 2000, next
                    // reached at x = 40.
                    if ((barWidthHelper + 1) * maxRPM / 160.0f > barCounter)
                    {
                        barColor = Color.White;
                        barCounter += 1000;
                    }

                    Pen pen = new Pen(barColor);
                    if (barWidthHelper > 1)
                    {
                        g3.DrawLine(pen, new Point(0, 0), new Point(0, i));
                    }
                    else
                    {
                        g3.DrawRectangle(pen, 0, 0, 1, i + 1);
                    }

                    g3.Flush();
                    g3.Dispose();
                    pen.Dispose();

                    LcdBitmap tmpBitmap = new LcdBitmap();
                    tmpBitmap.Initialise();
                    tmpBitmap.Bitmap = lineBmp;
                    // Bottom-aligned: a column i+1 pixels tall placed at y = 42 - i ends on row
                    // 42, the last row of the 43-row bar area.
                    tmpBitmap.Origin = new Point(barWidthHelper, 42 - i);
                    tmpBitmap.Size = new Size(1,i+1);
                    tmpBitmap.Visible = false;
                    tmpBitmap.Transparent = true;
                    lcdRPMBitmapBar[barWidthHelper] = tmpBitmap;
                    this.Add(tmpBitmap);
                    barWidthHelper++;
                }
            }

            LcdBitmap rpmBitmap = new LcdBitmap();
            rpmBitmap.Initialise();
            rpmBitmap.Bitmap = rpmBmpHolder;
            rpmBitmap.Origin = new Point(0, 0);
            rpmBitmap.Size = rpmBmpHolder.Size;
            rpmBitmap.Visible = true;
            rpmBitmap.Transparent = true;
            this.Add(rpmBitmap);

            lcdSpeed.Initialise();
            lcdSpeed.Origin = new Point(44, 0);
            lcdSpeed.Transparent = true;
            lcdSpeed.Size = new Size(60, 27);
            lcdSpeed.Text = "---";
            lcdSpeed.Font = new System.Drawing.Font("6px2bus", 18f);
            // DirectionRightToLeft starts the text at the box's right edge, and Far line alignment
            // puts it at the bottom, so the number stays anchored as its digit count changes.
            lcdSpeed.TextFormat.FormatFlags = StringFormatFlags.DirectionRightToLeft;
            lcdSpeed.TextFormat.LineAlignment = System.Drawing.StringAlignment.Far;
            this.Add(lcdSpeed);

            lcdTurboText.Initialise();
            lcdTurboText.Origin = new Point(121, 11);
            lcdTurboText.Transparent = true;
            lcdTurboText.Size = new Size(42, 7);
            lcdTurboText.Text = "Turbo:";
            lcdTurboText.Font = new System.Drawing.Font("6px2bus", 4.5f);
            lcdTurboText.Visible = false;
            lcdTurboText.TextFormat.LineAlignment = System.Drawing.StringAlignment.Far;
            this.Add(lcdTurboText);

            lcdTurbo.Initialise();
            lcdTurbo.Origin = new Point(146, 11);
            lcdTurbo.Transparent = true;
            lcdTurbo.Size = new Size(42, 7);
            lcdTurbo.Text = "-.--";
            lcdTurbo.Font = new System.Drawing.Font("6px2bus", 4.5f);
            lcdTurbo.Visible = false;
            lcdTurbo.TextFormat.LineAlignment = System.Drawing.StringAlignment.Far;
            this.Add(lcdTurbo);

            lcdSpeedMeasure.Initialise();
            lcdSpeedMeasure.Origin = new Point(98, 0);
            lcdSpeedMeasure.Transparent = true;
            lcdSpeedMeasure.Size = new Size(30, 8);

            // mph only when a gauge exists and reports IsKM false; a null gauge falls back to
            // km/h.
            if (bean.Gauge != null && !bean.Gauge.IsKM)
            {
                lcdSpeedMeasure.Text = "mph";
                speedDivider = 1.60835f;
            }
            else
            {
                lcdSpeedMeasure.Text = "km/h";
                speedDivider = 1.0f;
            }
            lcdSpeedMeasure.Font = new System.Drawing.Font("6px2bus", 5.0f);
            this.Add(lcdSpeedMeasure);

            // Frame for the LIMITER badge: a 3-pixel-wide black rectangle outline in a 32x9 image,
            // hidden until refresh shows it together with lcdLimiter.
            Bitmap bmp = new Bitmap(32, 9);
            Graphics g1 = Graphics.FromImage(bmp);
            g1.DrawRectangle(new Pen(new SolidBrush(Color.Black), 3.0f), 0, 0, 30, 9);
            g1.Flush();
            g1.Dispose();
            lcdLimiterBackground.Initialise();
            lcdLimiterBackground.Bitmap = bmp;
            lcdLimiterBackground.Origin = new Point(128, 0);
            lcdLimiterBackground.Size = bmp.Size;
            lcdLimiterBackground.Visible = false;
            lcdLimiterBackground.Transparent = true;
            this.Add(lcdLimiterBackground);
            

            lcdLimiter.Initialise();
            lcdLimiter.Origin = new Point(130, 2);
            lcdLimiter.Inverted = true;
            lcdLimiter.Transparent = false;
            lcdLimiter.Visible = false;
            lcdLimiter.Size = new Size(29, 7);
            lcdLimiter.Text = "LIMITER";
            lcdLimiter.Font = new System.Drawing.Font("6px2bus", 4.5f);
            lcdLimiter.TextFormat.FormatFlags = StringFormatFlags.NoClip;
            lcdLimiter.TextFormat.LineAlignment = System.Drawing.StringAlignment.Center;
            this.Add(lcdLimiter);


            lcdGear.Initialise();
            lcdGear.Origin = new Point(-3, 3);
            lcdGear.Transparent = true;
            lcdGear.Size = new Size(24, 27);
            lcdGear.Text = "-";
            lcdGear.Font = new System.Drawing.Font("6px2bus", 22);
            lcdGear.TextFormat.FormatFlags = StringFormatFlags.NoWrap;
            lcdGear.TextFormat.LineAlignment = System.Drawing.StringAlignment.Near;
            this.Add(lcdGear);

            // Shift-light marker: only a 21x3 black strip along the top is filled. refresh shows
            // it while the shift light is on, at the same time as it inverts the gear digit on an
            // opaque box.
            Bitmap bmp2 = new Bitmap(22, 32);
            Graphics g = Graphics.FromImage(bmp2);
            g.FillRectangle(new SolidBrush(Color.Black), 0, 0, 21, 3);
            g.Flush();
            g.Dispose();
            lcdGearBackground.Initialise();
            lcdGearBackground.Bitmap = bmp2;
            lcdGearBackground.Origin = new Point(0, 0);
            lcdGearBackground.Size = bmp2.Size;
            lcdGearBackground.Visible = false;
            lcdGearBackground.Transparent = true;
            this.Add(lcdGearBackground);

            // Opaque white 42x14 box covering x 111-152 and y 25-38, where the tall right-hand bar
            // columns run; it is added before lcdRPM, whose box spans x 94-153 and y 26-39.
            Bitmap bmp1 = new Bitmap(42, 14);
            Graphics g2 = Graphics.FromImage(bmp1);
            g2.FillRectangle(new SolidBrush(Color.White), 0, 0, 42, 14);
            g2.Flush();
            g2.Dispose();
            LcdBitmap bmpLCD = new LcdBitmap();
            bmpLCD.Initialise();
            bmpLCD.Bitmap = bmp1;
            bmpLCD.Origin = new Point(111, 25);
            bmpLCD.Size = bmp1.Size;
            bmpLCD.Visible = true;
            bmpLCD.Transparent = false;

            this.Add(bmpLCD);

            lcdRPM.Initialise();
            lcdRPM.Origin = new Point(94, 26);
            lcdRPM.Transparent = true;
            lcdRPM.Size = new Size(60, 14);
            lcdRPM.Text = "0";
            lcdRPM.Font = new System.Drawing.Font("6px2bus", 9f);
            lcdRPM.TextFormat.FormatFlags = StringFormatFlags.DirectionRightToLeft;
            lcdRPM.TextFormat.LineAlignment = System.Drawing.StringAlignment.Far;
            this.Add(lcdRPM);
        }


        /// <summary>
        /// Does nothing when the bean or its gauge is null. A change of car code rebuilds the
        /// screen first, so the rest of the method writes to the new controls.
        /// </summary>
        public override void refresh(LFGBean aBean)
        {
            if (aBean != null && aBean.Gauge != null)
            {
                if (!currCar.Equals(aBean.Gauge.Car))
                {
                    initialize(aBean);
                }

                // Boost is shown only for cars in setTurboCars and only when the value is not
                // negative; otherwise both turbo labels are hidden. A value of 0.856 shows as
                // 0.86.
                if (0 <= aBean.Gauge.Turbo && setTurboCars.ContainsKey(aBean.Gauge.Car))
                {
                    lcdTurbo.Visible = true;
                    lcdTurboText.Visible = true;
                    lcdTurbo.Text = String.Format("{0:0.00}", aBean.Gauge.Turbo);
                }
                else
                {
                    lcdTurbo.Visible = false;
                    lcdTurboText.Visible = false;
                }
                if (0 <= aBean.Gauge.RPM)
                {
                    lcdRPM.Text = String.Format("{0:00000}", aBean.Gauge.RPM);
                    int amountOfBarsToShow = (int)Math.Floor((double)(aBean.Gauge.RPM / maxRPM * 160f));
                    for (int j = 0; j < 160; j++)
                    {
                        // Inclusive test: a value of N shows columns 0 through N, so 80 shows 81
                        // columns, 0 still shows column 0, and 159 or more shows all of them.
                        lcdRPMBitmapBar[j].Visible = (j <= amountOfBarsToShow);
                    }
                }

                // The gear, shift light, speed and limiter updates all sit under this check, so a
                // negative gear leaves all of them unchanged.
                if (0 <= (int)aBean.Gauge.Gear)
                {
                    lcdGear.Text = gears[(int)aBean.Gauge.Gear];

                    if (aBean.Gauge.ShiftLight)
                    {
                        lcdGear.Inverted = true;
                        lcdGear.Transparent = false;
                        lcdGearBackground.Visible = true;
                    }
                    else
                    {
                        lcdGear.Inverted = false;
                        lcdGear.Transparent = true;
                        lcdGearBackground.Visible = false;
                    }
                    if (aBean.Gauge.Speed >= 0)
                    {
                        // Speed is multiplied by 3.6, divided by speedDivider and floored. A speed
                        // of 20 gives 72 in km/h; in mph it gives 72 / 1.60835 = 44.77, shown as
                        // 44.
                        lcdSpeed.Text = String.Format("{0:#0}", (int)Math.Floor((double)(aBean.Gauge.Speed * 3.6f / speedDivider)));
                    }
                    lcdLimiter.Visible = aBean.Gauge.PitSpeedLimiter;
                    lcdLimiterBackground.Visible = aBean.Gauge.PitSpeedLimiter;
                }
            }
        }
    }
}
