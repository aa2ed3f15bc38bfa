using System.Drawing;
using System.Windows.Forms;

namespace Zalmevik.DirectAuthorize.Auth.Center
{
    /// <summary>
    /// Caption and value rows of the read-only property pages.
    /// </summary>
    internal static class PropertyRows
    {
        /// <summary>
        /// A two-column layout filling its page: captions on the left, values on the right.
        /// </summary>
        public static TableLayoutPanel CreateLayout(Control page)
        {
            var layout = new TableLayoutPanel
            {
                ColumnCount = 2,
                Dock = DockStyle.Fill,
                AutoScroll = true,
                Padding = new Padding(6)
            };
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            page.Controls.Add(layout);
            return layout;
        }

        /// <summary>
        /// Adds a row; a value of null adds nothing (the property is not used).
        /// </summary>
        public static void Add(TableLayoutPanel layout, string caption, string value)
        {
            if (value == null)
                return;
            int row = layout.RowCount++;
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.Controls.Add(new Label { Text = caption, AutoSize = true, Margin = new Padding(3, 3, 12, 6) }, 0, row);
            layout.Controls.Add(new Label { Text = value, AutoSize = true, UseMnemonic = false, MaximumSize = new Size(320, 0), Margin = new Padding(3, 3, 3, 6) }, 1, row);
        }
    }
}
