// Part of a small replacement of the LCD library Mtn.LgLcdFramework, written from the program's calls (stubs/).
using System.Collections.Generic;

namespace Mtn.LgLcdFramework
{
    /// <summary>
    /// One LCD page: the elements drawn on it, in the order they were added.
    /// </summary>
    public class LcdManager
    {
        private readonly List<LcdElement> elements = new List<LcdElement>();

        /// <summary>
        /// Adds an element; it is drawn over the ones added before it.
        /// </summary>
        public void Add(LcdElement element)
        {
            lock (elements)
            {
                elements.Add(element);
            }
        }

        /// <summary>
        /// Removes all elements.
        /// </summary>
        public void Clear()
        {
            lock (elements)
            {
                elements.Clear();
            }
        }

        /// <summary>
        /// A copy of the elements, so drawing is safe while another thread rebuilds the page.
        /// </summary>
        internal LcdElement[] Snapshot()
        {
            lock (elements)
            {
                return elements.ToArray();
            }
        }
    }
}
