/*
 * Reskins the shared progress page base with this variant's header texts and help flags.
 */
namespace Zalmevik.Cloud.Mobile.ViewQuavilor.SetupWizardPage
{
    public partial class ProgressPageBase : Zalmevik.Cloud.Mobile.View.SetupWizardPage.ProgressPageBase
    {
        public ProgressPageBase()
        {
            InitializeComponent();
        }
    }
}
