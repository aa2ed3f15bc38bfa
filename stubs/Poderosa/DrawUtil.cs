// Stands in for the Poderosa terminal emulator's drawing helpers (Poderosa.Util.Drawing): the darker
// shade the terminal paints background colours in.
using System.Drawing;

namespace Poderosa.Util.Drawing
{
    public static class DrawUtil
    {
        public static Color DarkColor(Color color)
        {
            return Color.FromArgb(color.A, color.R / 2, color.G / 2, color.B / 2);
        }
    }
}
