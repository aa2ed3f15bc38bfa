/*
 * Keeps the shared base page's behavior; the constructor only reapplies this variant's header
 * title, description and help settings from its resources.
 */
using System.Windows.Forms;

using Zalmevik.Cloud.Mobile.Properties;
using Zalmevik.Cloud.Mobile.View.SetupWizardPage;

namespace Zalmevik.Cloud.Mobile.ViewJalnetra.SetupWizardPage
{
    public partial class ProgressPageBase : Zalmevik.Cloud.Mobile.View.SetupWizardPage.ProgressPageBase
    {
        public ProgressPageBase()
        {
            InitializeComponent();
        }
    }
}
