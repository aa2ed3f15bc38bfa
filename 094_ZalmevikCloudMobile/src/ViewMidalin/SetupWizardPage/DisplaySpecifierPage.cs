using Zalmevik.Cloud.Mobile.View.SetupWizardPage;

namespace Zalmevik.Cloud.Mobile.ViewMidalin.SetupWizardPage
{
    /// <summary>
    /// User interface for specifying which extra information items to display in the description field
    /// </summary>
    public partial class DisplaySpecifierPage : Zalmevik.Cloud.Mobile.View.SetupWizardPage.DisplaySpecifierPage
    {
        /// <summary>
        /// Ctor for DisplaySpecifierPage
        /// </summary>
        public DisplaySpecifierPage()
        {
            InitializeComponent();
            // Must follow InitializeComponent, so resources applied there run first and this
            // localized description is the value that remains.
            Description = Zalmevik.Cloud.Mobile.Properties.ResourcesMidalin.WIZARD_DisplaySpecifierPage_DESCRIPTION;
        }
    }
}
