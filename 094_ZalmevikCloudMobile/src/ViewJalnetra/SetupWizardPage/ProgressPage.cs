/*
 * Keeps the shared progress page's behavior; the constructor only reapplies this variant's header
 * title, description and help settings.
 */
using Zalmevik.Cloud.Mobile.Properties;
using Zalmevik.Cloud.Mobile.View.SetupWizardPage;

namespace Zalmevik.Cloud.Mobile.ViewJalnetra.SetupWizardPage
{
    public partial class ProgressPage : Zalmevik.Cloud.Mobile.View.SetupWizardPage.ProgressPage
    {
        public ProgressPage()
        {
            InitializeComponent();
        }
    }
}
