/*
 * Final wizard page that, after designer setup, shows the shared welcome banner bitmap behind the
 * base page's picture box.
 */
using System.Windows.Forms;
using Cfw = Zalmevik.Garratia;

namespace Zalmevik.DirectAudit.Common.Wizards
{
    public partial class WizardFinalPage : Cfw.Windows.Wizard.WizardFinalPage
    {
        public WizardFinalPage()
        {
            InitializeComponent();
            pictureBox1.BackgroundImage = Zalmevik.DirectAudit.Common.Properties.Resources.WizardWelcomePageBannerBitmap;
        }
    }
}
