/*
 * Builds the RADIUS settings page by creating one model and one user control and handing both to a
 * RadiusSettingsController, so all three work on the same instances.
 */
using System.Windows.Forms;

namespace Zalmevik.DirectAuthorize.Mfa.AlternativeMFASource
{
    public class RadiusSettingsUI:SettingUI
    {
        public RadiusSettingsUI()
            : base()
        {
            var model = new RadiusSettingsModel();
            var usercontrol = new RadiusSettingUserControl();

            Model = model;
            UserContorl = usercontrol;
            Controller = new RadiusSettingsController(model, usercontrol);
        }
    }
}
