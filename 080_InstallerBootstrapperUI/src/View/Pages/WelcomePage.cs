/*
 * Sets only the title and description text; everything else comes from SidePanelPage.
 */
using System.Windows.Forms;

namespace InstallerBootstrapperUI.View.Pages
{
    public class WelcomePage : SidePanelPage
    {
        public WelcomePage()
        {
            this.Title = "PrepareDlgTitle";
            this.Description = "PrepareDlgDescription";
        }
    }
}
