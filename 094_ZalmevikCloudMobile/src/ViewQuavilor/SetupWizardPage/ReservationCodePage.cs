/*
 * Reskins the shared reservation code page with this variant's resources.
 */
namespace Zalmevik.Cloud.Mobile.ViewQuavilor.SetupWizardPage
{
    public partial class ReservationCodePage : Zalmevik.Cloud.Mobile.View.SetupWizardPage.ReservationCodePage
    {
        public ReservationCodePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Overrides the base link handler so the register link opens this variant's registration
        /// page through LaunchBrowser.
        /// </summary>
        protected override void m_register_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            LaunchBrowser("https://www.devicevendor.example/user/register");
        }
    }
}
