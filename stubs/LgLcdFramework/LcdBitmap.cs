// Part of a small replacement of the LCD library Mtn.LgLcdFramework, written from the program's calls (stubs/).
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Mtn.LgLcdFramework
{
    /// <summary>
    /// A bitmap drawn into the element's box, scaled to its Size.
    /// </summary>
    public class LcdBitmap : LcdElement
    {
        private const int Black = unchecked((int)0xFF000000);
        private const int White = unchecked((int)0xFFFFFFFF);

        /// <summary>
        /// The picture; null draws nothing.
        /// </summary>
        public Bitmap Bitmap { get; set; }

        /// <summary>
        /// Each box pixel takes the nearest bitmap pixel, laid over white: a dark one is drawn
        /// black, a light one white, or not at all when Transparent.
        /// </summary>
        internal override void Render(Graphics g)
        {
            Bitmap source = Bitmap;
            Rectangle box = Box;
            if (source == null || box.Width <= 0 || box.Height <= 0)
            {
                return;
            }
            int sw = source.Width;
            int sh = source.Height;
            int[] src = ReadPixels(source);
            int[] dst = new int[box.Width * box.Height];
            for (int y = 0; y < box.Height; y++)
            {
                int sy = (int)((long)y * sh / box.Height);
                for (int x = 0; x < box.Width; x++)
                {
                    int sx = (int)((long)x * sw / box.Width);
                    bool dark = IsDark(src[sy * sw + sx]);
                    dst[y * box.Width + x] = dark ? Black : (Transparent ? 0 : White);
                }
            }
            using (Bitmap overlay = new Bitmap(box.Width, box.Height, PixelFormat.Format32bppArgb))
            {
                WritePixels(overlay, dst);
                g.DrawImage(overlay, box, 0, 0, box.Width, box.Height, GraphicsUnit.Pixel);
            }
        }

        #region Pixel helpers

        /// <summary>
        /// Whether an ARGB pixel laid over white is darker than mid grey.
        /// </summary>
        internal static bool IsDark(int argb)
        {
            int a = (argb >> 24) & 0xFF;
            int r = (argb >> 16) & 0xFF;
            int gr = (argb >> 8) & 0xFF;
            int b = argb & 0xFF;
            int lum = (r * 299 + gr * 587 + b * 114) / 1000;
            int over = (lum * a + 255 * (255 - a)) / 255;
            return over < 128;
        }

        /// <summary>
        /// All pixels as ARGB, row by row.
        /// </summary>
        internal static int[] ReadPixels(Bitmap bitmap)
        {
            int w = bitmap.Width;
            int h = bitmap.Height;
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                int[] pixels = new int[w * h];
                for (int y = 0; y < h; y++)
                {
                    Marshal.Copy(data.Scan0 + y * data.Stride, pixels, y * w, w);
                }
                return pixels;
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }

        /// <summary>
        /// Replaces all pixels of a 32bpp ARGB bitmap.
        /// </summary>
        internal static void WritePixels(Bitmap bitmap, int[] pixels)
        {
            int w = bitmap.Width;
            int h = bitmap.Height;
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            try
            {
                for (int y = 0; y < h; y++)
                {
                    Marshal.Copy(pixels, y * w, data.Scan0 + y * data.Stride, w);
                }
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }

        #endregion
    }
}
