/*
 * Tracks a changed area of a width-by-height surface as a GDI+ Region, counting each Union or
 * Exclude call. Before each such call, MergeRectangles reads a limit from the registry (default
 * 3000). Once the count reaches it, the region is either rebuilt from its own rectangles or
 * collapsed to their bounding box. The opened registry key is kept for later calls and released in
 * Dispose along with the region.
 */
using System;
using System.Drawing;
using System.Security.AccessControl;
using Zalmevik.Dravonex.Core.Extensions;
using Microsoft.Win32;
using Zalmevik.Dravonex.Helpers.Log4net;

namespace Zalmevik.Server.Common.RDP
{
    public class RdpSurfaceRegion : IDisposable
    {
        private readonly SessionLogger m_logger;
        private readonly Region m_region;
        private readonly int m_width;
        private readonly int m_height;
        private RegistryKey m_regKey;
        /// <summary>
        /// Counts Union and Exclude calls since the last reset, not the rectangles the region
        /// actually holds.
        /// </summary>
        private int m_rectCount;

        public RdpSurfaceRegion(int width, int height, SessionLogger logger)
        {
            m_logger = logger;
            m_region = new Region();
            m_width = width;
            m_height = height;
            m_rectCount = 0;
        }

        public void Dispose()
        {
            m_region.Dispose();
            if (m_regKey != null)
            {
                m_regKey.Dispose();
                m_regKey = null;
            }
        }

        public void MakeEmpty()
        {
            m_region.MakeEmpty();
            m_rectCount = 0;
        }

        public void Union(Rectangle rect)
        {
            // Merging runs before the new rectangle is added, so the count can reach the limit and
            // is only reduced on the next call.
            MergeRectangles();
            m_region.Union(rect);
            m_rectCount++;
        }

        public void Exclude(Rectangle rect)
        {
            MergeRectangles();
            m_region.Exclude(rect);
            m_rectCount++;
        }

        public Rectangle[] GetRectangles()
        {
            return m_region.GetRectangles(true, m_width, m_height);
        }

        private void MergeRectangles()
        {
            int maxRects = GetRegistrySetting("CPS.RdpSurfaceRegionMaxRect", 3000);
            if (m_rectCount < maxRects)
                return;

            var rects = GetRectangles();
            // if the region yields fewer rectangles than the current rect count,
            // rebuild the region from those rectangles
            if (rects.Length < m_rectCount)
            {
                m_logger.DebugFormat("Reducing rectangles count in region from {0} to {1}", m_rectCount, rects.Length);
                MakeEmpty();
                foreach (Rectangle rect in rects)
                {
                    m_region.Union(rect);
                    m_rectCount++;
                }
            }
            else
            {
                // really got lots of disjoint rectangles
                int left = m_width;
                int top = m_height;
                int right = 0;
                int bottom = 0;
                // Starting from an inverted box, each rectangle widens it; rectangles at
                // (10,10,20x20) and (100,50,30x30) give left 10, top 10, right 130, bottom 80,
                // merged to a 120x70 rectangle at (10,10).
                foreach (Rectangle rect in rects)
                {
                    left = Math.Min(left, rect.Left);
                    top = Math.Min(top, rect.Top);
                    right = Math.Max(right, rect.Right);
                    bottom = Math.Max(bottom, rect.Bottom);
                }

                // With no rectangles the box stays inverted (left = width, right = 0), so this
                // test fails and the region is emptied instead.
                if (right > left && bottom > top)
                {
                    m_logger.DebugFormat("Too many rectangles in region. Merging to <{0},{1}>-<{2},{3}>.", left, top, right, bottom);
                    // MakeEmpty also resets the count to zero, and the single bounding rectangle
                    // added next is not counted.
                    MakeEmpty();
                    m_region.Union(new RectangleF(left, top, right - left, bottom - top));
                }
                else
                {
                    m_logger.WarnFormat("Unexpected bounding rectangles in region <{0},{1}>-<{2},{3}>. Emptying region.", left, top, right, bottom);
                    foreach (Rectangle rect in rects)
                        m_logger.DebugFormat("- <{0},{1}>-<{2},{3}>", rect.Left, rect.Top, rect.Right, rect.Bottom);
                    MakeEmpty();
                }
            }
        }

        private int GetRegistrySetting(string name, int defaultValue)
        {
            // The key is opened read-only on first use and cached; if the subkey does not exist it
            // stays null, so every call retries the open and returns the default.
            if (m_regKey == null)
            {
                m_regKey = Registry.LocalMachine.OpenSubKey("Software\\Zalmevik\\Cloud", RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.QueryValues);
            }

            if (m_regKey == null)
            {
                return defaultValue;
            }

            return (int)m_regKey.GetValue(name, defaultValue);
        }
    }
}
