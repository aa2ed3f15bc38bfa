/*
 * Keeps the shared page's behavior; the constructor reapplies this variant's texts, list layout
 * and page description from resources.
 */
using Zalmevik.Cloud.Mobile.View.SetupWizardPage;

namespace Zalmevik.Cloud.Mobile.ViewJalnetra.SetupWizardPage
{
    public partial class MobileSettingPage : Zalmevik.Cloud.Mobile.View.SetupWizardPage.MobileSettingPage
    {
        public MobileSettingPage()
        {
            InitializeComponent();
        }
    }
}
