/*
 * Displays and edits a weekly availability grid of seven day rows by 24 hour columns, stored as
 * one bit per hour in a 21-byte array. Mouse handlers turn pixel positions into clamped cell
 * coordinates and pass a rectangle to SetSelectionBox, which normalizes it, repaints and raises
 * SelectionChanged only when the range changes. OnPaint draws the hour ruler, header buttons, each
 * cell coloured from its bit, and the selection outline. Callers read the selection through
 * GetWeekSelection and GetHourSelection, write one value to every selected cell with
 * SetSelectionValues, and read or replace the raw bits through Data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;

namespace Zalmevik.Cloud.Mobile.View
{
    public class TimeSelectionPanel : UserControl
    {
        /// <summary>
        /// Raised only from SetSelectionBox, so Data, SetData and SetSelectionValues change cells
        /// without firing it.
        /// </summary>
        public event EventHandler SelectionChanged;

        /// <summary>
        /// Grid geometry in pixels: cells start at X_OFFSET, Y_OFFSET with a pitch of WIDTH by
        /// HEIGHT, and the hour header buttons sit from TIME_HEIGHT down to Y_OFFSET (20 + 25 =
        /// 45).
        /// </summary>
        private const int TIME_HEIGHT = 20;
        private const int X_OFFSET = 68;
        private const int Y_OFFSET = 45;
        private const int HEIGHT = 25;
        private const int WIDTH = 10;
        private const int X_LIMIT = 24;
        private const int Y_LIMIT = 7;

        /// <summary>
        /// Three bytes per weekday; byte weekday*3 + hour/8 holds hours in its low-to-high bits, so
        /// 7 * 3 = 21 bytes cover the grid.
        /// </summary>
        private byte[] m_data = new byte[21];

        /// <summary>
        /// Selection bounds in cell units, kept with start &lt;= end; the initial values select the
        /// whole 24 x 7 grid.
        /// </summary>
        private int m_xStart;
        private int m_yStart;
        private int m_xEnd = 23;
        private int m_yEnd = 6;

        // Use this for mouse drag
        private Point m_mouseDownPosition;

        public TimeSelectionPanel()
        {
            this.InitializeComponent();

            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

            // DayNames starts with Sunday, so row 0 is Sunday and rows 1 to 5 set below are Monday
            // to Friday.
            m_dayNames = System.Globalization.DateTimeFormatInfo.CurrentInfo.DayNames;

            for (int weekday = 1; weekday <= 5; weekday++)
            {
                for (int hour = 0; hour < X_LIMIT; hour++)
                {
                    this.SetData(weekday, hour, true);
                }
            }
        }

        public byte[] Data
        {
            get { return m_data; }
            // The array is stored by reference, not copied, and the getter hands out the same
            // array, so outside writes change the grid without a repaint.
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException();
                }

                if (value.Length != 21)
                {
                    throw new ArgumentException("Data length should be 21.");
                }

                m_data = value;
                Invalidate();
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            if (e.Button == MouseButtons.Left)
            {
                int locationX = GetMouseLocationX(e.X);
                int locationY = GetMouseLocationY(e.Y);

                // Header clicks pick a whole row, column or the full grid; the corner test comes
                // first because a point there also satisfies both single-axis tests.
                if (e.X < X_OFFSET && e.Y < Y_OFFSET)
                {
                    // Click on left-top corner
                    SetSelectionBox(0, 0, X_LIMIT - 1, Y_LIMIT - 1);
                }
                else if (e.X < X_OFFSET)
                {
                    // Click on weekday left panel
                    SetSelectionBox(0, locationY, X_LIMIT - 1, locationY);
                }
                else if (e.Y < Y_OFFSET)
                {
                    // Click on time top panel
                    SetSelectionBox(locationX, 0, locationX, Y_LIMIT - 1);
                }
                else
                {
                    SetSelectionBox(locationX, locationY, locationX, locationY);
                }

                // The anchor for dragging is the clamped cell, so a header click anchors at row or
                // column 0 on the clamped axis.
                m_mouseDownPosition = new Point(locationX, locationY);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (e.Button == MouseButtons.Left)
            {
                int locationX = GetMouseLocationX(e.X);
                int locationY = GetMouseLocationY(e.Y);

                if (e.X < X_OFFSET && e.Y < Y_OFFSET)
                {
                    // Click on left-top corner
                    SetSelectionBox(0, 0, X_LIMIT - 1, Y_LIMIT - 1);
                    return;
                }

                if (e.X < X_OFFSET)
                {
                    // Dragging over the day column extends a band of full rows from the anchor row
                    // to the row under the cursor.
                    SetSelectionBox(0, m_mouseDownPosition.Y, X_LIMIT - 1, locationY);
                    return;
                }

                if (e.Y < Y_OFFSET)
                {
                    SetSelectionBox(m_mouseDownPosition.X, 0, locationX, Y_LIMIT - 1);
                    return;
                }

                // Any direction of drag works because SetSelectionBox swaps reversed bounds.
                SetSelectionBox(m_mouseDownPosition.X, m_mouseDownPosition.Y, locationX, locationY);
            }
        }

        private int GetMouseLocationX(int x)
        {
            // Example: x = 100 gives (100 - 68) / 10 = 3; pixels left of the grid give a negative
            // or zero quotient and end up at column 0.
            int locationX = ((x - X_OFFSET) / WIDTH);
            if (locationX >= X_LIMIT)
            {
                locationX = X_LIMIT - 1;
            }

            return locationX >= 0 ? locationX : 0;
        }

        private int GetMouseLocationY(int y)
        {
            // Example: y = 120 gives (120 - 45) / 25 = 3; results are clamped to rows 0 to 6.
            int locationY = ((y - Y_OFFSET) / HEIGHT);
            if (locationY >= Y_LIMIT)
            {
                locationY = Y_LIMIT - 1;
            }

            return locationY >= 0 ? locationY : 0;
        }

        private void SetSelectionBox(int xStart, int yStart, int xEnd, int yEnd)
        {
            if (xStart > xEnd)
            {
                var temp = xStart;
                xStart = xEnd;
                xEnd = temp;
            }

            if (yStart > yEnd)
            {
                var temp = yStart;
                yStart = yEnd;
                yEnd = temp;
            }

            // Comparing before assigning keeps repeated mouse-move events over the same cell from
            // repainting or raising the event again.
            if (xStart != m_xStart || xEnd != m_xEnd || yStart != m_yStart || yEnd != m_yEnd)
            {
                m_xStart = xStart;
                m_xEnd = xEnd;
                m_yStart = yStart;
                m_yEnd = yEnd;
                Invalidate();

                SelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public Tuple<int, int> GetWeekSelection()
        {
            // Rows are weekdays, so this returns the inclusive first and last weekday index.
            return new Tuple<int, int>(m_yStart, m_yEnd);
        }

        public Tuple<int, int> GetHourSelection()
        {
            return new Tuple<int, int>(m_xStart, m_xEnd);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            var graphic = e.Graphics;

            using (var format = new StringFormat())
            {
                format.LineAlignment = StringAlignment.Center;
                format.Alignment = StringAlignment.Center;

                // Labels every two hours from 0 to 24 inclusive, 13 in all, centred on the column
                // boundaries.
                for (int i = 0; i <= X_LIMIT; i += 2)
                {
                    graphic.DrawString(i.ToString(), this.Font, SystemBrushes.ControlText, X_OFFSET + (WIDTH * i), 10, format);
                }

                // Odd hours get a one-pixel tick instead of a number.
                for (int i = 1; i < X_LIMIT; i += 2)
                {
                    graphic.DrawRectangle(SystemPens.ControlText, X_OFFSET + (WIDTH * i), WIDTH, 1, 1);
                }
            }

            for (int i = 0; i < Y_LIMIT; i++)
            {
                this.DrawButton(graphic, 0, Y_OFFSET + (HEIGHT * i), X_OFFSET, HEIGHT, m_dayNames[i]);
            }

            for (int i = 0; i < X_LIMIT; i++)
            {
                this.DrawButton(graphic, X_OFFSET + (WIDTH * i), TIME_HEIGHT, WIDTH, HEIGHT, null);
            }

            this.DrawButton(graphic, 0, TIME_HEIGHT, X_OFFSET, HEIGHT, Properties.Resources.TIME_SELECTION_BUTTON_ALL);

            for (int weekday = 0; weekday < Y_LIMIT; weekday++)
            {
                for (int hour = 0; hour < X_LIMIT; hour++)
                {
                    // Each cell is drawn 9 wide and 24 high against a 10 by 25 pitch, leaving a
                    // one-pixel gap between cells; set bits are blue.
                    graphic.FillRectangle(this.GetData(weekday, hour) ? Brushes.Blue : Brushes.White, ((hour * WIDTH) + X_OFFSET), ((weekday * HEIGHT) + Y_OFFSET), 9, X_LIMIT);
                }
            }

            if (m_xStart >= 0 && m_yStart >= 0)
            {
                using (var pen = new Pen(Color.Black, 1))
                {
                    pen.DashStyle = DashStyle.Dot;
                    // Dotted frame one pixel outside the selection; for columns 2 to 4 on row 1 it
                    // starts at (87, 69) and spans 30 by 25.
                    graphic.DrawRectangle(pen, ((m_xStart * WIDTH) - 1) + X_OFFSET, ((m_yStart * HEIGHT) - 1) + Y_OFFSET, ((m_xEnd - m_xStart + 1) * WIDTH), ((m_yEnd - m_yStart + 1) * HEIGHT));
                }

                graphic.DrawRectangle(Pens.Black, ((m_xStart * WIDTH)) + X_OFFSET, ((m_yStart * HEIGHT)) + Y_OFFSET, ((m_xEnd - m_xStart + 1) * WIDTH) - 2, ((m_yEnd - m_yStart + 1) * HEIGHT) - 2);
                // The solid black frame and this inner frame in the control colour, each inset one
                // pixel further, form the visible selection border.
                graphic.DrawRectangle(SystemPens.Control, ((m_xStart * WIDTH) + 1) + X_OFFSET, ((m_yStart * HEIGHT) + 1) + Y_OFFSET, ((m_xEnd - m_xStart + 1) * WIDTH) - 4, ((m_yEnd - m_yStart + 1) * HEIGHT) - 4);
            }
        }

        private void DrawButton(Graphics graphic, int x, int y, int width, int height, string text)
        {
            // Three overlapping fills give a raised look: shadow shows on the right and bottom,
            // highlight on the top and left, face inside.
            graphic.FillRectangle(SystemBrushes.ButtonShadow, x, y, width, height);
            graphic.FillRectangle(SystemBrushes.ButtonHighlight, x, y, width - 1, height - 1);
            graphic.FillRectangle(SystemBrushes.ButtonFace, x + 1, y + 1, width - 2, height - 2);

            // Null or whitespace text, as used for the hour header buttons, draws a plain button.
            if (!string.IsNullOrWhiteSpace(text))
            {
                using (var format = new StringFormat())
                {
                    format.LineAlignment = StringAlignment.Center;
                    format.Alignment = StringAlignment.Center;
                    graphic.DrawString(text, this.Font, SystemBrushes.ControlText, x + (width / 2), y + (height / 2), format);
                }
            }
        }

        public bool GetData(int weekday, int hour)
        {
            // Example: weekday 2, hour 13 gives byte 7, bit 5. Callers must keep weekday in 0 to 6
            // and hour in 0 to 23; other values read another day's bits or throw
            // IndexOutOfRangeException.
            var index = (weekday * 3) + (hour / 8);
            return (m_data[index] & (1 << (hour % 8))) != 0;
        }

        public void SetData(int weekday, int hour, bool isAvaliable)
        {
            var index = (weekday * 3) + (hour / 8);
            if (isAvaliable)
            {
                m_data[index] |= (byte)(1 << (hour % 8));
            }
            else
            {
                // Clearing masks with the inverted bit so the other seven hours in the byte keep
                // their values.
                m_data[index] &= (byte)~(1 << (hour % 8));
            }
        }

        /// <summary>
        /// Yields column by column, every selected day for each hour, and reads the bits lazily at
        /// enumeration time.
        /// </summary>
        public IEnumerable<bool> GetSelectionValues()
        {
            for (var x = m_xStart; x <= m_xEnd; x++)
            {
                for (var y = m_yStart; y <= m_yEnd; y++)
                {
                    yield return this.GetData(y, x);
                }
            }
        }

        /// <summary>
        /// Writes one value to every cell in the selection and repaints; SelectionChanged is not
        /// raised.
        /// </summary>
        public void SetSelectionValues(bool isAvaliable)
        {
            for (var x = m_xStart; x <= m_xEnd; x++)
            {
                for (var y = m_yStart; y <= m_yEnd; y++)
                {
                    this.SetData(y, x, isAvaliable);
                }
            }

            Invalidate();
        }

        private IContainer components = null;
        /// <summary>
        /// Replaced in the constructor by the culture's day names, which OnPaint indexes 0 to 6.
        /// </summary>
        private string[] m_dayNames = new string[7];

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // TimeSelectionPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "TimeSelectionPanel";
            this.Size = new System.Drawing.Size(450, 286);
            this.ResumeLayout(false);

        }
    }
}
