/*
 * Keeps the shared finish page's behavior; the constructor only reapplies this variant's title,
 * description and help settings from resources.
 */
using Zalmevik.Cloud.Mobile.Properties;
using Zalmevik.Cloud.Mobile.View.SetupWizardPage;
using System.Windows.Forms;

namespace Zalmevik.Cloud.Mobile.ViewJalnetra.SetupWizardPage
{
    public partial class FinishPage : Zalmevik.Cloud.Mobile.View.SetupWizardPage.FinishPage
    {
        public FinishPage()
        {
            InitializeComponent();
        }
    }
}
