/*
 * Reskins the shared web proxy page with this variant's proxy option resources.
 */
namespace Zalmevik.Cloud.Mobile.ViewQuavilor.SetupWizardPage
{
    public partial class WebProxyPage : Zalmevik.Cloud.Mobile.View.SetupWizardPage.WebProxyPage
    {
        public WebProxyPage()
        {
            InitializeComponent();
        }
    }
}
