/*
 * Holds a cursor's icon, hot spot, size and AND and XOR masks, and reports whether any mask bit is
 * set in both masks.
 */
using System.Drawing;

namespace FreeRDP
{
    public class CursorInfo
    {
        public Icon Icon { get; set; }
        public Point HotSpot { get; set; }
        public Size Size { get; set; }
        public byte[] AndMask { get; set; }
        public byte[] XorMask { get; set; }
        /// <summary>
        /// For example, bytes 0x18 and 0x08 share bit 0x08, giving true; a null mask gives false.
        /// </summary>
        public bool ContainsInvertedRegions
        {
            get
            {
                if (AndMask == null || XorMask == null) return false;
                for (int i = 0; i < AndMask.Length; i++)
                {
                    if ((AndMask[i] & XorMask[i]) != 0) return true;
                }
                return false;
            }
        }
    }
}
