// Part of a small replacement of the LCD library Mtn.LgLcdFramework, written from the program's calls (stubs/).
using System.Drawing;

namespace Mtn.LgLcdFramework
{
    /// <summary>
    /// Something drawn on a page inside the box given by Origin and Size.
    /// </summary>
    public abstract class LcdElement
    {
        #region Properties

        /// <summary>
        /// Top-left corner of the box on the LCD; may lie outside the screen.
        /// </summary>
        public Point Origin { get; set; }

        /// <summary>
        /// Size of the box; what lies beyond the screen is cut off.
        /// </summary>
        public Size Size { get; set; }

        /// <summary>
        /// Hidden elements are not drawn. Default true.
        /// </summary>
        public bool Visible { get; set; } = true;

        /// <summary>
        /// True leaves what is under the element's light parts; false clears its box first.
        /// </summary>
        public bool Transparent { get; set; }

        /// <summary>
        /// LcdText is drawn white on black; LcdBitmap ignores it.
        /// </summary>
        public bool Inverted { get; set; }

        #endregion

        /// <summary>
        /// Kept for the callers; an element is ready for use from construction on.
        /// </summary>
        public void Initialise()
        {
        }

        /// <summary>
        /// Draws the element onto the frame.
        /// </summary>
        internal abstract void Render(Graphics g);

        /// <summary>
        /// The element's box as a rectangle.
        /// </summary>
        internal Rectangle Box
        {
            get { return new Rectangle(Origin, Size); }
        }
    }
}
