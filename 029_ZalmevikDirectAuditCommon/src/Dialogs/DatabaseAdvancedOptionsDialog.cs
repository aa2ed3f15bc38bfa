/*
 * Edits advanced database options: extra connection parameters and, only when the caller allows
 * it, an integrity-check flag. The constructor seeds the controls, and the caller reads both
 * properties after closing. Empty parameter text comes back as null.
 */
namespace Zalmevik.DirectAudit.Common.Dialogs
{
    public partial class DatabaseAdvancedOptionsDialog : System.Windows.Forms.Form
    {
        private bool m_enableSettingIntegrityCheck;

        public DatabaseAdvancedOptionsDialog(string additionalConnectionParameters, bool enableSettingIntegrityCheck, bool integrityCheckEnabled)
        {
            InitializeComponent();
            if (!string.IsNullOrEmpty(additionalConnectionParameters))
            {
                m_additionalConnectionParameters.Text = additionalConnectionParameters;
            }
            m_enableSettingIntegrityCheck = enableSettingIntegrityCheck;
            if (!m_enableSettingIntegrityCheck)
            {
                // A hidden checkbox keeps its designer default rather than the passed value.
                m_integrityCheckEnabled.Visible = false;
            }
            else
            {
                m_integrityCheckEnabled.Checked = integrityCheckEnabled;
            }
        }

        private void DatabaseAdvancedOptionsDialog_HelpRequested(object sender, System.Windows.Forms.HelpEventArgs hlpevent)
        {
        }

        public string AdditionalConnectionParameters
        {
            get
            {
                return string.IsNullOrEmpty(m_additionalConnectionParameters.Text) ? null : m_additionalConnectionParameters.Text;
            }
        }

        public bool IntegrityCheckEnabled
        {
            get
            {
                // The gate makes the result false whenever setting was disallowed, whatever the
                // hidden checkbox holds.
                return m_enableSettingIntegrityCheck && m_integrityCheckEnabled.Checked;
            }
        }
    }
}
