// Part of a small replacement of the LCD library Mtn.LgLcdFramework, written from the program's calls (stubs/).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;

namespace Mtn.LgLcdFramework
{
    /// <summary>
    /// The application's connection to the keyboard LCD: holds the named pages, composes the
    /// active one into a 160x43 black-and-white frame and hands it to the keyboard.
    /// </summary>
    public class LcdOutput
    {
        /// <summary>LCD width in pixels.</summary>
        internal const int Width = 160;

        /// <summary>LCD height in pixels.</summary>
        internal const int Height = 43;

        private readonly object sync = new object();
        private readonly Dictionary<string, LcdManager> screens = new Dictionary<string, LcdManager>();
        private Bitmap frame;
        private bool connected;

        #region Events

        /// <summary>
        /// A soft button was pressed; raised on the keyboard's thread.
        /// </summary>
        public event SoftButtonDownEventHandler SoftButtonDown;

        /// <summary>
        /// A soft button was released; raised on the keyboard's thread.
        /// </summary>
        public event SoftButtonUpEventHandler SoftButtonUp;

        /// <summary>
        /// The user asked to configure the application. The stand-in keyboard never raises it.
        /// </summary>
#pragma warning disable 0067
        public event ConfigureEventHandler Configure;
#pragma warning restore 0067

        #endregion

        #region Properties

        /// <summary>
        /// Name the application shows to the keyboard.
        /// </summary>
        public string LcdApplicationName { get; set; }

        /// <summary>
        /// Priority of the pages on the LCD. Default Background.
        /// </summary>
        public LcdPriority Priority { get; set; } = LcdPriority.Background;

        /// <summary>
        /// The page composed by Update; null draws nothing.
        /// </summary>
        public LcdManager ActiveScreen { get; set; }

        /// <summary>
        /// True once Initialise has connected to the keyboard.
        /// </summary>
        public bool IsConnected
        {
            get { return connected; }
        }

        /// <summary>
        /// The page added under this name; throws KeyNotFoundException for an unknown name.
        /// </summary>
        public LcdManager this[string name]
        {
            get
            {
                lock (sync)
                {
                    return screens[name];
                }
            }
        }

        #endregion

        #region Pages

        /// <summary>
        /// Adds a page under a name; a name already used throws ArgumentException.
        /// </summary>
        public void AddScreen(LcdManager screen, string name)
        {
            lock (sync)
            {
                screens.Add(name, screen);
            }
        }

        /// <summary>
        /// Removes all pages from the LCD; nothing is drawn afterwards.
        /// </summary>
        public void RemoveAllScreens()
        {
            lock (sync)
            {
                screens.Clear();
                DisposeFrame();
            }
        }

        #endregion

        #region Output

        /// <summary>
        /// Connects to the keyboard.
        /// </summary>
        public void Initialise()
        {
            lock (sync)
            {
                Keyboard.Connect(this);
                connected = true;
            }
        }

        /// <summary>
        /// Composes the active page into the frame that Draw hands to the keyboard.
        /// </summary>
        public void Update(DateTime now)
        {
            lock (sync)
            {
                DisposeFrame();
                LcdManager page = ActiveScreen;
                if (page == null || screens.Count == 0)
                {
                    return;
                }
                frame = new Bitmap(Width, Height, PixelFormat.Format32bppArgb);
                using (Graphics g = Graphics.FromImage(frame))
                {
                    g.Clear(Color.White);
                    g.TextRenderingHint = TextRenderingHint.SingleBitPerPixelGridFit;
                    g.SmoothingMode = SmoothingMode.None;
                    g.InterpolationMode = InterpolationMode.NearestNeighbor;
                    g.PixelOffsetMode = PixelOffsetMode.Half;
                    foreach (LcdElement element in page.Snapshot())
                    {
                        if (element != null && element.Visible)
                        {
                            element.Render(g);
                        }
                    }
                }
                Threshold(frame);
            }
        }

        /// <summary>
        /// Hands the last composed frame to the keyboard; does nothing before Initialise or
        /// when no page was composed.
        /// </summary>
        public void Draw()
        {
            lock (sync)
            {
                if (connected && frame != null)
                {
                    Keyboard.Show(frame);
                }
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Raises SoftButtonDown then SoftButtonUp; called by the keyboard.
        /// </summary>
        internal void PressSoftButton(LcdButton button)
        {
            SoftButtonDownEventHandler down = SoftButtonDown;
            if (down != null)
            {
                down(button);
            }
            SoftButtonUpEventHandler up = SoftButtonUp;
            if (up != null)
            {
                up(button);
            }
        }

        /// <summary>
        /// Makes every pixel pure black or pure white.
        /// </summary>
        private static void Threshold(Bitmap bitmap)
        {
            int[] pixels = LcdBitmap.ReadPixels(bitmap);
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = LcdBitmap.IsDark(pixels[i]) ? unchecked((int)0xFF000000) : unchecked((int)0xFFFFFFFF);
            }
            LcdBitmap.WritePixels(bitmap, pixels);
        }

        private void DisposeFrame()
        {
            if (frame != null)
            {
                frame.Dispose();
                frame = null;
            }
        }

        #endregion
    }
}
