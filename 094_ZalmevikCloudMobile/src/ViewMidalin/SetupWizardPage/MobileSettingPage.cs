/*
 * Subclasses two wizard pages from the base View namespace, giving each its own designer layout
 * and a Description read from ResourcesMidalin; the reservation-code page also replaces its
 * register link's click handler.
 */
using Zalmevik.Cloud.Mobile.Properties;
using System.Windows.Forms;

namespace Zalmevik.Cloud.Mobile.ViewMidalin.SetupWizardPage
{

    /// <summary>
    /// Enroll Phone
    /// </summary>
    public partial class MobileSettingPage : Zalmevik.Cloud.Mobile.View.SetupWizardPage.MobileSettingPage
    {
        public MobileSettingPage() : base()
        {
            this.InitializeComponent();
            // Must follow InitializeComponent, which assigns a fixed Description literal, so the
            // resource text is the final value.
            this.Description = ResourcesMidalin.WIZARD_MobileSettingPage_DESCRIPTION;
        }
    }

    /// <summary>
    /// Reservation Code
    /// </summary>
    public partial class ReservationCodePage : Zalmevik.Cloud.Mobile.View.SetupWizardPage.ReservationCodePage
    {
        public ReservationCodePage() : base()
        {
            this.InitializeComponent();
            this.Description = ResourcesMidalin.WIZARD_ReservationCodePage_DESCRIPTION;
        }

        /// <summary>
        /// Passes a fixed registration address to the base class's static LaunchBrowser.
        /// </summary>
        protected override void m_register_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            View.SetupWizardPage.ReservationCodePage.LaunchBrowser("https://www.partner-portal.example/user/register");
        }
    }
}
