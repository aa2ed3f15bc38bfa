using System.Drawing;
using System.Windows.Forms;

namespace Zalmevik.DirectAuthorize.Auth.Center
{
    /// <summary>
    /// Shows one custom attribute in full: the list only shows a shortened value.
    /// </summary>
    internal class CustomAttributeDialog : Form
    {
        private readonly TextBox m_name;
        private readonly TextBox m_value;

        public CustomAttributeDialog()
        {
            Text = "Custom Attribute";
            ClientSize = new Size(400, 260);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;

            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 3, Padding = new Padding(8) };
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            m_name = new TextBox { ReadOnly = true, Dock = DockStyle.Fill };
            m_value = new TextBox { ReadOnly = true, Multiline = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
            var close = new Button { Text = "Close", DialogResult = DialogResult.OK, Anchor = AnchorStyles.Right };

            layout.Controls.Add(new Label { Text = "Name:", AutoSize = true }, 0, 0);
            layout.Controls.Add(m_name, 1, 0);
            layout.Controls.Add(new Label { Text = "Value:", AutoSize = true }, 0, 1);
            layout.Controls.Add(m_value, 1, 1);
            layout.Controls.Add(close, 1, 2);
            Controls.Add(layout);
            AcceptButton = close;
            CancelButton = close;
        }

        public void Initialize(CustomAttributeDisplayInfo info)
        {
            if (info == null)
                return;
            m_name.Text = info.Name;
            m_value.Text = info.Value;
        }
    }
}
