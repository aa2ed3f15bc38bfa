/*
 * Builds the wizard welcome banner page from its own layout and resource texts.
 */
using System.Windows.Forms;

namespace Zalmevik.Cloud.Mobile.View.SetupWizardPage
{
    public partial class WelcomePage : LeftBannerPage
    {
        public WelcomePage()
        {
            InitializeComponent();
        }
    }
}
