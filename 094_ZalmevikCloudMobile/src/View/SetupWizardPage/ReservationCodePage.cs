/*
 * Collects administrator credentials on a wizard page whose model comes from casting Model to
 * IReservationCodePageModel. InitializeFromModel and ModelPropertyChanged copy the model's user
 * and password into the text boxes. Edits go to StateChangedHandler, and OnNext writes the boxes
 * back into the model. The strong-encryption checkbox is sent to the registry through MainForm
 * both when it is toggled and on OnNext.
 */
namespace Zalmevik.Cloud.Mobile.View.SetupWizardPage
{
    using Zalmevik.Garratia.Windows.Wizard;
    using Zalmevik.Cloud.Core.ProxyLib;
    using System;
    using System.Diagnostics;
    using System.Windows.Forms;

    public partial class ReservationCodePage : PageBase
    {
        public ReservationCodePage()
        {
            InitializeComponent();
        }

        public override bool IsValid
        {
            get
            {
                // Both fields need a non-whitespace character, so a user name of only spaces
                // leaves the page invalid.
                return !string.IsNullOrWhiteSpace(m_adminUser.Text) &&
                    !string.IsNullOrWhiteSpace(m_adminPass.Text);
            }
        }

        private IReservationCodePageModel MyModel
        {
            get
            {
                // This is null when the model does not implement the interface, and OnNext,
                // InitializeFromModel and ModelPropertyChanged then return early.
                return this.Model as IReservationCodePageModel;
            }
        }

        public override void OnNext(object sender, Wizard.WizardEventArgs e)
        {
            base.OnNext(sender, e);
            if (MyModel == null) { return; }

            // The user name is trimmed, so " admin " is stored as "admin", but the password is
            // kept exactly as typed.
            MyModel.adminUser = m_adminUser.Text.Trim();
            MyModel.adminPassword = m_adminPass.Text;
            // The flag is written again here because the checkbox starts checked and
            // CheckedChanged fires only on a toggle, so an untouched box would otherwise never
            // reach the registry.
            MainForm.SetStrongEncryptionFlagInRegistry(m_cbEnableStrongEncryption.Checked);
        }

        protected override void InitializeFromModel()
        {
            if (MyModel == null) { return; }
            UI.SetValue(m_adminUser, MyModel.adminUser);
            UI.SetValue(m_adminPass, MyModel.adminPassword);
        }

        protected override void ModelPropertyChanged(string propertyName)
        {
            if (MyModel == null) { return; }

            MyModel.HandlePropertyChanged(propertyName, m => m.adminUser, v => UI.SetValue(m_adminUser, v));
            MyModel.HandlePropertyChanged(propertyName, m => m.adminPassword, v => UI.SetValue(m_adminPass, v));
        }

        protected static void LaunchBrowser(string link)
        {
            Process.Start(new ProcessStartInfo(link));
        }

        private void m_adminUser_TextChanged(object sender, EventArgs e)
        {
            StateChangedHandler(sender, e);
        }

        private void m_advancedButton_Click(object sender, EventArgs e)
        {
            using (var s = new AdvancedSettingsDialog())
            {
                // On OK the model's ServiceUrl takes the registration URL from Settings, and on
                // cancel the model is left as it was.
                if (s.ShowDialog() == DialogResult.OK)
                {
                    MyModel.ServiceUrl = Settings.RegistrationUrl;
                }
            }
        }

        protected virtual void m_register_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            LaunchBrowser("https://www.vendor.example/cloud/cloud-service-registration.asp");
        }

        private void m_cloudManager_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Only the host of the configured core URL is reused, and its scheme, port and path
            // are replaced. A value that is not an absolute URI makes the Uri constructor throw.
            var uri = new Uri(Settings.CoreUrl);
            LaunchBrowser(string.Format("https://{0}/manage#U2V0dGluZ3M6TGFzdExheW91dDpBcHBsaWNhdGlvbkxpc3Q=", uri.Host));
        }

        private void m_adminUserLabel_Click(object sender, EventArgs e)
        {

        }

        private void m_adminPassLabel_Click(object sender, EventArgs e)
        {

        }

        private void m_adminPass_TextChanged(object sender, EventArgs e)
        {
            StateChangedHandler(sender, e);
        }


        private void m_headerDescription_Click(object sender, EventArgs e)
        {

        }

        private void m_cbEnableStrongEncryption_CheckedChanged(object sender, EventArgs e)
        {
            MainForm.SetStrongEncryptionFlagInRegistry(m_cbEnableStrongEncryption.Checked);
        }
    }
}
