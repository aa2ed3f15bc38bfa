/*
 * Keeps the shared page's behavior; the constructor only reapplies this variant's texts and
 * description over the base setup.
 */
using Zalmevik.Cloud.Mobile.View.SetupWizardPage;

namespace Zalmevik.Cloud.Mobile.ViewJalnetra.SetupWizardPage
{
    public partial class DisplaySpecifierPage : Zalmevik.Cloud.Mobile.View.SetupWizardPage.DisplaySpecifierPage
    {
        public DisplaySpecifierPage()
        {
            InitializeComponent();
        }
    }
}
