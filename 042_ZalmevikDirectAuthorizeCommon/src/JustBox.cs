using System;
using System.Drawing;
using System.Windows.Forms;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// Asks the user why a role needs to be used (the agent refused it without a justification):
    /// a reason, an optional ticket and a comment. OK is allowed once a reason is chosen.
    /// </summary>
    public class JustBox : Form
    {
        private readonly ComboBox m_reason;
        private readonly TextBox m_ticket;
        private readonly TextBox m_comment;
        private readonly Button m_ok;

        /// <summary>
        /// The values of a previous justification, when given, are shown again.
        /// </summary>
        public JustBox(string title, Justification previous)
        {
            Text = title;
            ClientSize = new Size(380, 250);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;

            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 5, Padding = new Padding(8) };
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            var prompt = new Label { Text = "A justification is required to use this role.", AutoSize = true };
            layout.Controls.Add(prompt, 0, 0);
            layout.SetColumnSpan(prompt, 2);

            m_reason = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill };
            foreach (Justification.ReasonType reason in new[] { Justification.ReasonType.Maintenance, Justification.ReasonType.Troubleshooting, Justification.ReasonType.Emergency, Justification.ReasonType.Other })
                m_reason.Items.Add(reason);
            m_reason.SelectedIndexChanged += (s, e) => m_ok.Enabled = m_reason.SelectedItem != null;
            layout.Controls.Add(new Label { Text = "&Reason:", AutoSize = true }, 0, 1);
            layout.Controls.Add(m_reason, 1, 1);

            m_ticket = new TextBox { Dock = DockStyle.Fill };
            layout.Controls.Add(new Label { Text = "&Ticket:", AutoSize = true }, 0, 2);
            layout.Controls.Add(m_ticket, 1, 2);

            m_comment = new TextBox { Multiline = true, Dock = DockStyle.Fill };
            layout.Controls.Add(new Label { Text = "&Comment:", AutoSize = true }, 0, 3);
            layout.Controls.Add(m_comment, 1, 3);

            m_ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Enabled = false };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill, AutoSize = true };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(m_ok);
            layout.Controls.Add(buttons, 0, 4);
            layout.SetColumnSpan(buttons, 2);

            Controls.Add(layout);
            AcceptButton = m_ok;
            CancelButton = cancel;

            if (previous != null)
            {
                m_reason.SelectedItem = previous.Reason;
                m_ticket.Text = previous.Ticket;
                m_comment.Text = previous.Comment;
            }
        }

        public Justification.ReasonType Reason
        {
            get { return m_reason.SelectedItem == null ? Justification.ReasonType.None : (Justification.ReasonType)m_reason.SelectedItem; }
        }

        /// <summary>
        /// The ticket, or null when none was entered
        /// </summary>
        public string Ticket
        {
            get { return String.IsNullOrWhiteSpace(m_ticket.Text) ? null : m_ticket.Text.Trim(); }
        }

        public string Comment
        {
            get { return m_comment.Text; }
        }
    }
}
