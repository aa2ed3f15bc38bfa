using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using Security.Tests.Windows;
using Zalmevik.DirectAuthorize.Agent.Common.Logic.Proxy;
using Zalmevik.DirectAuthorize.Agent.Config;
using Zalmevik.DirectAuthorize.Agent.Config.UserControls;
using Zalmevik.DirectAuthorize.Mfa.AlternativeMFASource;

namespace Security.Tests.AgentConfig
{
    /// <summary>
    /// 040, the agent control panel.
    /// </summary>
    [Collection("UI")]
    public class AgentControlPanelTests
    {
        /// <summary>
        /// /troubleshootingzone opens the diagnostics window, which asks the agent for its
        /// diagnostics at once; with no agent on this machine the window says so.
        /// </summary>
        [Fact]
        public void TroubleshootingZone_WithoutTheAgent_ReportsThatTheAgentGaveNoDiagnostics()
        {
            using (var form = new DiagnosticsForm())
            {
                form.Show();
                var text = ModalDriver.All(form).OfType<TextBox>().Single();
                var clock = Stopwatch.StartNew();
                while (!text.Text.Contains("error:") && clock.Elapsed < TimeSpan.FromSeconds(30))
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(20);
                }
                form.Close();

                Assert.Contains("Diagnose the Zalmevik Agent for Windows error:", text.Text);
                Assert.Contains("Unable to retrieve diagnostic information from the Zalmevik Agent for Windows", text.Text);
            }
        }

        /// <summary>
        /// The proxy server page gives back the proxy URL made of the address and port typed in.
        /// </summary>
        [Fact]
        public void ProxyServer_Confirm_GivesTheProxyUrlOfAddressAndPort()
        {
            var model = new ProxyServerModel();
            using (var control = new ProxyServerUserControl(model))
            {
                model.SetProxyPath(false, "http://proxy.example.test:3128");

                Assert.Equal("http://proxy.example.test:3128", control.Confirm());
            }
        }

        /// <summary>
        /// An address that is no host name is refused with an error box, and nothing is saved.
        /// </summary>
        [Fact]
        public void ProxyServer_Confirm_RefusesAnAddressThatIsNoHost()
        {
            var model = new ProxyServerModel();
            using (var control = new ProxyServerUserControl(model))
            {
                model.ProxyAddress = "proxy server/with path";
                string shown = null;
                ModalDriver.Drive(f => f.GetType().Name == "MessageBoxForm", f => { shown = f.Text; f.Close(); });

                Assert.Null(control.Confirm());
                Assert.NotNull(shown);
            }
        }

        /// <summary>
        /// With no proxy address the page confirms "no proxy" (an empty URL).
        /// </summary>
        [Fact]
        public void ProxyServer_Confirm_WithoutAnAddressMeansNoProxy()
        {
            using (var control = new ProxyServerUserControl(new ProxyServerModel()))
            {
                Assert.Equal(string.Empty, control.Confirm());
            }
        }

        /// <summary>
        /// RADIUS off and nothing set by policy, the settings loaded again as Cancel does: checking
        /// Enabled opens the RADIUS fields for editing.
        /// </summary>
        [Fact]
        public void Radius_CheckingEnabledAfterAReload_OpensTheFieldsWhenNoPolicyLocksThem()
        {
            using (var form = new Form())
            {
                var control = new RadiusSettingUserControl();
                form.Controls.Add(control);
                form.Show();
                for (int load = 0; load < 2; load++)
                {
                    control.UpdateValue("IP", "10.0.0.1");
                    control.UpdateValue("Port", 1812);
                    control.UpdateValue("Enabled", false);
                    control.UpdateValue("ReceiveTimeout", 30);
                    control.RefreshGPEnabled();
                }

                ModalDriver.All(control).OfType<CheckBox>().Single().Checked = true;

                Assert.True(ModalDriver.All(control).OfType<MaskedTextBox>().Single().Enabled);
                form.Close();
            }
        }
    }
}
