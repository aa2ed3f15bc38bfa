using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Zalmevik.DirectAuthorize.Common.UI
{
    /// <summary>
    /// Lets the user keep the desktop name made from the role, or give the desktop a name of their
    /// own; an own name must be valid and differ from the existing desktops' names.
    /// </summary>
    public class ChangeDesktopNameDialog : Form
    {
        private readonly RadioButton m_roleName;
        private readonly RadioButton m_customName;
        private readonly TextBox m_name;
        private readonly List<string> m_desktops;

        public ChangeDesktopNameDialog(bool isCustomNameDefined, string currentName, List<string> desktops)
        {
            m_desktops = desktops ?? new List<string>();
            Text = "Desktop Name";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(360, 150);
            m_roleName = new RadioButton { Text = "&Name the desktop after the selected role", Location = new Point(12, 12), AutoSize = true, Checked = !isCustomNameDefined };
            m_customName = new RadioButton { Text = "&Use this name:", Location = new Point(12, 40), AutoSize = true, Checked = isCustomNameDefined };
            m_name = new TextBox { Location = new Point(30, 65), Size = new Size(318, 20), Text = currentName, Enabled = isCustomNameDefined, MaxLength = Desktop.MaxDesktopNameLength };
            m_customName.CheckedChanged += (s, e) => m_name.Enabled = m_customName.Checked;
            var ok = new Button { Text = "OK", Location = new Point(192, 115) };
            ok.Click += OkClick;
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(273, 115) };
            Controls.AddRange(new Control[] { m_roleName, m_customName, m_name, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public bool IsCustomNameDefined { get; private set; }

        public string CustomName { get; private set; }

        private void OkClick(object sender, EventArgs e)
        {
            IsCustomNameDefined = m_customName.Checked;
            if (IsCustomNameDefined)
            {
                string name = m_name.Text.Trim();
                if (name.Length == 0 || name.Contains('\\') || m_desktops.Contains(name, StringComparer.OrdinalIgnoreCase))
                {
                    Zalmevik.Garratia.Windows.MessageBox.ShowError(string.Format("'{0}' cannot be used: a desktop name must not be empty, contain '\\' or be the name of an existing desktop.", name));
                    return;
                }
                CustomName = name;
            }
            DialogResult = DialogResult.OK;
        }
    }
}
