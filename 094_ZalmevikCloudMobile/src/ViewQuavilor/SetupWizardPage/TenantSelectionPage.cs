/*
 * Reskins the shared tenant selection page with this variant's description, title and help flags.
 */
namespace Zalmevik.Cloud.Mobile.ViewQuavilor.SetupWizardPage
{
    public partial class TenantSelectionPage : Zalmevik.Cloud.Mobile.View.SetupWizardPage.TenantSelectionPage
    {
        public TenantSelectionPage()
        {
            InitializeComponent();
        }
    }
}
