/*
 * Welcome page of the setup wizard: it passes its title and description to the base page, then
 * sets its own banner image.
 */
using Zalmevik.Garratia.Windows.Wizard;
using Zalmevik.WinAgent.Config.Properties;

namespace Zalmevik.WinAgent.Config
{
	internal class WelcomePage : WizardWelcomePage
	{
		public WelcomePage(string title, string description)
			: base(title, description)
		{
			pictureBox1.BackgroundImage = Resources.WizardWelcomePageBannerBitmap;
		}

	}
}
