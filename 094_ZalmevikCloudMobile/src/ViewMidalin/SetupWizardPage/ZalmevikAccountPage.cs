using System.Windows.Forms;
using Zalmevik.Cloud.Mobile.Properties;

namespace Zalmevik.Cloud.Mobile.ViewMidalin.SetupWizardPage
{
    /// <summary>
    /// User interface for specifying a user credential with which to access the directory service
    /// </summary>
    public partial class ZalmevikAccountPage : Zalmevik.Cloud.Mobile.View.SetupWizardPage.ZalmevikAccountPage
    {
        /// <summary>
        /// Ctor for ZalmevikAccountPage
        /// </summary>
        public ZalmevikAccountPage()
        {
            InitializeComponent();
            // Assigned after InitializeComponent, so resource values applied there to this page
            // cannot overwrite the localized description.
            Description = ResourcesMidalin.WIZARD_ZalmevikAccountPage_DESCRIPTION;
        }
    }
}
