/*
 * Reskins the shared welcome page with this variant's title, description and help settings.
 */
namespace Zalmevik.Cloud.Mobile.ViewQuavilor.SetupWizardPage
{
    public partial class WelcomePage : Zalmevik.Cloud.Mobile.View.SetupWizardPage.WelcomePage
    {
        public WelcomePage()
        {
            InitializeComponent();
        }
    }
}
