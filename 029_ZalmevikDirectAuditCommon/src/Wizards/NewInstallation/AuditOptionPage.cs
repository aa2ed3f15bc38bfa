/*
 * Wizard page that exposes three audit option checkboxes as read/write bool properties, so the
 * wizard can preset and read them, and opens the page's help topic when F1 is pressed.
 */
using System.Windows.Forms;

namespace Zalmevik.DirectAudit.Common.Wizards.NewInstallation
{
    /// <summary>
    /// This wizard page allows users to select the generate audit options.
    /// </summary>
    public partial class AuditOptionPage : Zalmevik.Garratia.Windows.Wizard.WizardPage
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public AuditOptionPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Unchecked by default, as is DisableSelfDelete; the value lives only in the checkbox.
        /// </summary>
        public bool DisableSelfReview
        {
            get { return DisableSelfReviewCheckBox.Checked; }
            set { DisableSelfReviewCheckBox.Checked = value; }
        }

        public bool DisableSelfDelete
        {
            get { return DisableSelfDeleteCheckBox.Checked; }
            set { DisableSelfDeleteCheckBox.Checked = value; }
        }

        /// <summary>
        /// Returns true unless cleared, since the checkbox starts checked.
        /// </summary>
        public bool EnableVideoAudit
        {
            get { return EnableVideoAuditCheckBox.Checked; }
            set { EnableVideoAuditCheckBox.Checked = value; }
        }

        private void AuditOptionPage_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            HelpUtils.ShowHelp(this, "Audit_Mgr_W_Options.html");
        }
    }
}
