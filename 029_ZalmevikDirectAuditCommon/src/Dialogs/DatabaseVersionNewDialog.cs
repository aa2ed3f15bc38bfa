/*
 * Shows a caller-given message, and OK stores the inverse of the "don't show" checkbox in the
 * shared warning setting.
 */
using System;

namespace Zalmevik.DirectAudit.Common.Dialogs
{
    public partial class DatabaseVersionNewDialog : System.Windows.Forms.Form
    {
        public DatabaseVersionNewDialog(string message)
        {
            InitializeComponent();
            label1.Text = message;
        }

        private void m_okButton_Click(object sender, EventArgs e)
        {
            Logic.CommonSettings.ShowDatabaseVersionNewWarning = !m_notShowOption.Checked;
        }
    }
}
