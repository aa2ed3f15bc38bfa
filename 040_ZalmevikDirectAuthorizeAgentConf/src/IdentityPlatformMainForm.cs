using System;
using System.Drawing;
using System.Windows.Forms;
using Zalmevik.DirectAuthorize.Agent.Config.UserControls;

namespace Zalmevik.DirectAuthorize.Agent.Config
{
    /// <summary>
    /// The identity platform control panel (/instanceplatform): the cloud instance and proxy
    /// server, the identity features (multi-factor authentication and its sources), and the
    /// troubleshooting panel, all over one IdentityPlatformModel.
    /// </summary>
    class IdentityPlatformMainForm : MainForm
    {
        public IdentityPlatformMainForm() : base(new IdentityPlatformModel())
        {
            Text = "Zalmevik Identity Platform Control Panel";
        }

        private IdentityPlatformModel PlatformModel => (IdentityPlatformModel)Model;

        protected override TabPage CreateMainPage()
        {
            var page = new TabPage("Settings") { Padding = new Padding(8) };
            var settings = new IdentityPlatformSettingsUserControl { Location = new Point(8, 8), Width = 400 };
            settings.PlatformModel = PlatformModel;
            var features = new IdentityPlatformFeatureUserControl { Location = new Point(8, 70), Size = new Size(400, 260) };
            features.PlatformModel = PlatformModel;
            page.Controls.Add(settings);
            page.Controls.Add(features);
            return page;
        }

        protected override TabPage CreateTroubleshootingPage()
        {
            var page = new TabPage("Troubleshooting") { Padding = new Padding(8) };
            page.Controls.Add(new IdentityPlatformSettingsTroubleshootingUserControl { Model = Model, Dock = DockStyle.Fill });
            return page;
        }

        protected override void UpdateControls()
        {
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            PlatformModel.CancelAsync();
            base.OnFormClosing(e);
        }
    }
}
