/*
 * Opens a modal diagnostics dialog running a GenericDiagnosticsTask, logging any exception and
 * showing its message to the user.
 */
using System;
using System.Windows.Forms;
using Zalmevik.Garratia;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectAuthorize.Agent.Config.UserControls
{
    public partial class IdentityPlatformDiagnosticsUserControl : UserControl
    {

        public IdentityPlatformDiagnosticsUserControl()
        {
            InitializeComponent();
        }

        private void m_diagnosticsButton_Click(object sender, EventArgs e)
        {
            // Cursor.Current lasts only until Windows Forms next processes messages, so it covers
            // building the dialog.
            Cursor.Current = Cursors.AppStarting;
            try
            {
                // A modal form is not disposed on close, hence the using block.
                using (DiagnosticsTestForm form =
                    new DiagnosticsTestForm(new GenericDiagnosticsTask()))
                {
                    form.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Log.Error("Show agent diagnostics error: {0}", ex);
                MessageBox.ShowError(ex.Message);
            }
        }
    }
}
