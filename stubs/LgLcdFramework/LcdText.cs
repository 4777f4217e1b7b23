// Part of a small replacement of the LCD library Mtn.LgLcdFramework, written from the program's calls (stubs/).
using System.Drawing;

namespace Mtn.LgLcdFramework
{
    /// <summary>
    /// Text drawn inside the element's box.
    /// </summary>
    public class LcdText : LcdElement
    {
        #region Properties

        /// <summary>
        /// The text; null or empty draws no text.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// The font; null draws no text.
        /// </summary>
        public Font Font { get; set; }

        /// <summary>
        /// Layout of the text in its box; never null.
        /// </summary>
        public StringFormat TextFormat { get; } = new StringFormat();

        #endregion

        internal override void Render(Graphics g)
        {
            Color ink = Inverted ? Color.White : Color.Black;
            Color paper = Inverted ? Color.Black : Color.White;
            if (!Transparent)
            {
                using (SolidBrush brush = new SolidBrush(paper))
                {
                    g.FillRectangle(brush, Box);
                }
            }
            string text = Text;
            Font font = Font;
            if (string.IsNullOrEmpty(text) || font == null)
            {
                return;
            }
            RectangleF layout = Box;
            if (TextFormat.LineAlignment == StringAlignment.Far)
            {
                // Bottom aligned text taller than its box keeps its last lines at the bottom; the
                // first ones are cut off at the top.
                float height = g.MeasureString(text, font, Box.Width, TextFormat).Height;
                if (height > layout.Height)
                {
                    layout = new RectangleF(Box.X, Box.Bottom - height, Box.Width, height);
                }
            }
            using (SolidBrush brush = new SolidBrush(ink))
            {
                g.SetClip(Box);
                g.DrawString(text, font, brush, layout, TextFormat);
                g.ResetClip();
            }
        }
    }
}
