using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace Zalmevik.Dravonex.Core.Extensions
{
    public static class RegionExtensions
    {
        /// <summary>
        /// The region as the rectangles it is made of; with <paramref name="clip"/>, each cut to the
        /// surface of <paramref name="width"/> x <paramref name="height"/> (those left empty dropped).
        /// </summary>
        public static Rectangle[] GetRectangles(this Region region, bool clip, int width, int height)
        {
            var surface = new Rectangle(0, 0, width, height);
            using (var identity = new Matrix())
            {
                return region.GetRegionScans(identity)
                    .Select(Rectangle.Round)
                    .Select(r => clip ? Rectangle.Intersect(r, surface) : r)
                    .Where(r => r.Width > 0 && r.Height > 0)
                    .ToArray();
            }
        }
    }
}
