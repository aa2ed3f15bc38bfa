using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Zalmevik.DirectAuthorize.Mfa
{
    /// <summary>
    /// Lets the user pick one of several authentication mechanisms, shown by the named property.
    /// Closes with OK and SelectedMechanism, Cancel, or Abort when there is nothing to pick.
    /// </summary>
    public class MechanismDialog : Form
    {
        private readonly ListBox m_list;
        private readonly List<object> m_mechanisms;

        public MechanismDialog(List<object> mechanisms, string displayMember, string title)
        {
            m_mechanisms = mechanisms;
            Text = string.IsNullOrWhiteSpace(title) ? "Multi-factor authentication" : title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(360, 220);
            var label = new Label { Text = "Select an authentication mechanism:", Location = new Point(12, 12), AutoSize = true };
            m_list = new ListBox { Location = new Point(12, 35), Size = new Size(336, 140), DisplayMember = displayMember };
            m_list.Items.AddRange(mechanisms.ToArray());
            if (m_list.Items.Count > 0)
                m_list.SelectedIndex = 0;
            m_list.DoubleClick += (s, e) => Accept();
            var ok = new Button { Text = "OK", Location = new Point(192, 185) };
            ok.Click += (s, e) => Accept();
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(273, 185) };
            Controls.AddRange(new Control[] { label, m_list, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public object SelectedMechanism { get; private set; }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (m_mechanisms.Count == 0)
                DialogResult = DialogResult.Abort;
        }

        private void Accept()
        {
            if (m_list.SelectedItem == null)
                return;
            SelectedMechanism = m_list.SelectedItem;
            DialogResult = DialogResult.OK;
        }
    }
}
