/*
 * Builds an application context that shows the feature wizard as soon as it is constructed. It
 * ends the message loop started by Application.Run when the wizard form closes, which lets the
 * process exit.
 */
using System.Windows.Forms;

namespace Zalmevik.DirectAuthorize.Wrapper.Feature.App
{
    internal sealed class ConfigureFeatures : ApplicationContext
    {
        public ConfigureFeatures()
        {
            WindowsFeatureWizard wizard = new WindowsFeatureWizard();
            wizard.FormClosed += WizardFormClosed;

            wizard.ShowWizard(false);
        }

        private void WizardFormClosed(object sender, FormClosedEventArgs e)
        {
            // Whenever the wizard form is closed, exit the thread.
            this.ExitThread();
        }
    }
}
