/*
 * Reskins the shared connection test page with this variant's resource texts and layout.
 */
namespace Zalmevik.Cloud.Mobile.ViewMidalin.SetupWizardPage
{
    public partial class ConnectionTestPage : Zalmevik.Cloud.Mobile.View.SetupWizardPage.ConnectionTestPage
    {
        public ConnectionTestPage()
        {
            InitializeComponent();
        }
    }
}
