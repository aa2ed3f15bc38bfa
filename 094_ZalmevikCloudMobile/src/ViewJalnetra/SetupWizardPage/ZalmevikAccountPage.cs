/*
 * Keeps the shared account page's behavior; the constructor reapplies this variant's labels,
 * fields and description from resources.
 */
using Zalmevik.Cloud.Mobile.View.SetupWizardPage;

namespace Zalmevik.Cloud.Mobile.ViewJalnetra.SetupWizardPage
{
    public partial class ZalmevikAccountPage : Zalmevik.Cloud.Mobile.View.SetupWizardPage.ZalmevikAccountPage
    {
        public ZalmevikAccountPage()
        {
            InitializeComponent();
        }
    }
}
