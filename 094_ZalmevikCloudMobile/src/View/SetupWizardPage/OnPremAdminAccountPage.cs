/*
 * Wizard page that collects the connector administrator user, password and service address, plus a
 * strong-encryption choice. The text boxes are loaded from and written back to the page model,
 * while the encryption flag skips the model and goes to the registry through MainForm.
 */
using System;
using System.Windows.Forms;
using Zalmevik.Garratia.Windows.Wizard;
using Zalmevik.Cloud.Mobile.Model;


namespace Zalmevik.Cloud.Mobile.View.SetupWizardPage
{
    public partial class OnPremAdminAccountPage : PageBase
    {
        public OnPremAdminAccountPage()
        {
            InitializeComponent();
        }

        public override Boolean IsValid
        {
            get
            {
                // The page counts as valid only when all three boxes hold non-whitespace text; the
                // checkbox plays no part here.
                return !(String.IsNullOrWhiteSpace(m_adminUser.Text) || String.IsNullOrWhiteSpace(m_adminPass.Text) || String.IsNullOrWhiteSpace(m_cloudService.Text));
            }
        }

        private IOnPremAdminAccountPageModel MyModel
        {
            get { return this.Model as IOnPremAdminAccountPageModel; }
        }

        #region Wizard.IEvents
        public override void OnNext(object sender, Wizard.WizardEventArgs e)
        {
            base.OnNext(sender, e);
            // With no model of the expected type nothing is saved, and the registry write below is
            // skipped as well.
            if (MyModel == null) return;

            // User and address are trimmed before they are stored; the password is stored exactly
            // as typed.
            MyModel.adminUser = m_adminUser.Text.Trim();
            MyModel.adminPassword = m_adminPass.Text;
            MyModel.ServiceUrl = m_cloudService.Text.Trim();

            MainForm.SetStrongEncryptionFlagInRegistry(m_cbEnableStrongEncryption.Checked );
        }
        #endregion

        #region Model binding
        protected override void InitializeFromModel()
        {
            if (MyModel == null) return;

            UI.SetValue(m_adminUser, MyModel.adminUser);
            UI.SetValue(m_adminPass, MyModel.adminPassword);
            UI.SetValue(m_cloudService, MyModel.ServiceUrl);

            // Setting Checked here raises CheckedChanged when the value differs, which writes the
            // same flag straight back to the registry.
            m_cbEnableStrongEncryption.Checked = MainForm.GetStrongEncryptionFlagFromRegistry();
        }
        protected override void ModelPropertyChanged(string propertyName)
        {
            if (MyModel == null) return;
            MyModel.HandlePropertyChanged(propertyName, m => m.adminUser, v => UI.SetValue(m_adminUser, v));
            MyModel.HandlePropertyChanged(propertyName, m => m.adminPassword, v => UI.SetValue(m_adminPass, v));
            MyModel.HandlePropertyChanged(propertyName, m => m.ServiceUrl, v => UI.SetValue(m_cloudService, v));
        }
        #endregion

        #region event handler
        private void m_adminUser_TextChanged(object sender, EventArgs e)
        {
            this.StateChangedHandler(sender, e);
        }
        private void m_adminPass_TextChanged(object sender, EventArgs e)
        {
            this.StateChangedHandler(sender, e);
        }
        private void m_cloudService_TextChanged(object sender, EventArgs e)
        {
            this.StateChangedHandler(sender, e);
        }

        /// <summary>
        /// Writes on every toggle, so the registry changes even if the user never presses Next;
        /// OnNext writes the final state once more.
        /// </summary>
        private void m_cbEnableStrongEncryption_CheckedChanged(object sender, EventArgs e)
        {
            MainForm.SetStrongEncryptionFlagInRegistry(m_cbEnableStrongEncryption.Checked);
        }
        #endregion
    }
}
