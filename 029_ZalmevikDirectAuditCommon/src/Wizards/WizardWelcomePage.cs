/*
 * Welcome wizard page that shows the shared banner bitmap; a second constructor also sets its
 * title and description text.
 */
using System.Windows.Forms;

using Zalmevik.DirectAudit.Common.Properties;

namespace Zalmevik.DirectAudit.Common.Wizards
{
    public partial class WizardWelcomePage : Zalmevik.Garratia.Windows.Wizard.WizardWelcomePage
    {
        public WizardWelcomePage()
        {
            InitializeComponent();
            pictureBox1.BackgroundImage = Resources.WizardWelcomePageBannerBitmap;
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the banner is set before the title and
        /// description text.
        /// </summary>
        public WizardWelcomePage(string title, string description)
            :this()
        {
            m_title.Text = title;
            m_description.Text = description;
        }
    }
}
