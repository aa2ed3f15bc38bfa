using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Zalmevik.Cloud.Tools.ConnectionTest.Gui
{
    /// <summary>
    /// A spinning busy indicator: a ring of spokes whose brightest spoke moves on every tick.
    /// </summary>
    public class ProgressIcon : Control
    {
        public enum StylePresets
        {
            Firefox
        }

        private readonly Timer m_timer = new Timer();
        private int m_position;
        private int m_spokes = 8;

        public ProgressIcon()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor, true);
            m_timer.Tick += (s, e) => { m_position = (m_position + 1) % m_spokes; Invalidate(); };
        }

        public Color Color { get; set; } = Color.DarkGray;

        /// <summary>
        /// Milliseconds per step.
        /// </summary>
        public int RotationSpeed
        {
            get { return m_timer.Interval; }
            set { m_timer.Interval = value; }
        }

        public bool Active
        {
            get { return m_timer.Enabled; }
            set { m_timer.Enabled = value; Invalidate(); }
        }

        public StylePresets StylePreset { get; set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            var centre = new PointF(Width / 2f, Height / 2f);
            float outer = Math.Min(Width, Height) / 2f - 1;
            float dot = Math.Max(2f, outer / 3.5f);
            for (int i = 0; i < m_spokes; i++)
            {
                double angle = 2 * Math.PI * i / m_spokes;
                int age = (m_position - i + m_spokes) % m_spokes;
                int alpha = Active ? 255 - age * (200 / m_spokes) : 60;
                using (var brush = new SolidBrush(Color.FromArgb(alpha, Color)))
                {
                    float x = centre.X + (float)Math.Cos(angle) * (outer - dot / 2) - dot / 2;
                    float y = centre.Y + (float)Math.Sin(angle) * (outer - dot / 2) - dot / 2;
                    e.Graphics.FillEllipse(brush, x, y, dot, dot);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_timer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
