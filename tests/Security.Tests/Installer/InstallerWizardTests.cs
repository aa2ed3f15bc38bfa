using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BurnHost;
using InstallerBootstrapperUI;
using InstallerBootstrapperUI.View;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Xunit;

namespace Security.Tests.Installer
{
    /// <summary>
    /// The Burn stand-in loads the bootstrapper application, which shows InstallerWizard; the tests
    /// walk the wizard's pages as a user would.
    /// </summary>
    public class InstallerWizardTests : IDisposable
    {
        private const string BundleId = "{6F0B4A52-3C1D-4E8B-9A77-2D5E1B0C9F31}";
        private readonly string m_state = Path.Combine(Path.GetTempPath(), "burnstate-" + Guid.NewGuid().ToString("N"));
        private readonly AppDomain m_domain;
        private readonly WizardDriver m_wizard;

        public InstallerWizardTests()
        {
            // Burn's managed host runs the bootstrapper application in an AppDomain set up from BootstrapperCore.config.
            var folder = Path.GetDirectoryName(new Uri(typeof(InstallerWizardTests).Assembly.CodeBase).LocalPath);
            m_domain = AppDomain.CreateDomain("BootstrapperApplication", null, new AppDomainSetup
            {
                ApplicationBase = folder,
                ConfigurationFile = Path.Combine(folder, "BootstrapperCore.config"),
            });
            m_wizard = (WizardDriver)m_domain.CreateInstanceAndUnwrap(typeof(WizardDriver).Assembly.FullName, typeof(WizardDriver).FullName);
        }

        public void Dispose()
        {
            Directory.Delete(m_state, true);
        }

        private string Registration
        {
            get { return Path.Combine(m_state, BundleId + ".xml"); }
        }

        private string Log
        {
            get { return File.ReadAllText(Path.Combine(m_state, "Security.log")); }
        }

        [Fact]
        public void FreshInstall_WalksFromWelcomeToFinish()
        {
            m_wizard.Start(m_state, LaunchAction.Install);

            m_wizard.WaitForPage("WelcomePage", nextEnabled: true);
            Assert.Equal("Welcome to the Security Setup Wizard", m_wizard.Title);
            m_wizard.ClickNext();

            m_wizard.WaitForPage("LicensePage", nextEnabled: false);
            m_wizard.Click("m_cbAgree");
            m_wizard.WaitForPage("LicensePage", nextEnabled: true);
            m_wizard.ClickNext();

            m_wizard.WaitForPage("LocationPage", nextEnabled: true);
            m_wizard.ClickNext();

            m_wizard.WaitForPage("ReadyPage", nextEnabled: true);
            Assert.Equal("Ready to install Security", m_wizard.Title);
            m_wizard.ClickNext();

            m_wizard.WaitForPage("FinishPage", nextEnabled: true);
            Assert.Equal("Completed the Security Setup Wizard", m_wizard.Title);
            m_wizard.ClickNext();

            Assert.Equal(0, m_wizard.WaitForExit());
            Assert.Contains("Plan begin, action: Install", Log);
            var registration = File.ReadAllText(Registration);
            Assert.Contains("\"Core\"", registration);
            Assert.Contains("\"Tools\"", registration);
        }

        [Theory]
        [InlineData("m_btnRepair", "Repair", "Ready to repair Security", true)]
        [InlineData("m_btnRemove", "Uninstall", "Ready to remove Security", false)]
        [InlineData("m_btnChange", "Modify", "Ready to change Security", true)]
        public void InstalledProduct_MaintenancePageGivesLaunchAction(string button, string action, string readyTitle, bool stillInstalled)
        {
            Directory.CreateDirectory(m_state);
            File.WriteAllText(Registration, "<Registration Version=\"1.0.0.0\" InstallFolder=\"/opt/Security\"><Feature Id=\"Core\" /></Registration>");
            m_wizard.Start(m_state, LaunchAction.Install);

            m_wizard.WaitForPage("WelcomePage", nextEnabled: true);
            Assert.Contains("change the way Security features are installed", m_wizard.Description);
            m_wizard.ClickNext();

            m_wizard.WaitForPage("MaintenanceTypePage", nextEnabled: false);
            m_wizard.Click(button);
            if (action == "Modify")
            {
                // Change goes through the feature selection first.
                m_wizard.WaitForPage("CustomSetupPage", nextEnabled: true);
                m_wizard.ClickNext();
            }

            m_wizard.WaitForPage("ReadyPage", nextEnabled: true);
            Assert.Equal(readyTitle, m_wizard.Title);
            m_wizard.ClickNext();

            m_wizard.WaitForPage("FinishPage", nextEnabled: true);
            m_wizard.ClickNext();

            Assert.Equal(0, m_wizard.WaitForExit());
            Assert.Contains("Plan begin, action: " + action, Log);
            Assert.Equal(stillInstalled, File.Exists(Registration));
        }

        [Fact]
        public void OlderVersionInstalled_UpdatesWithoutLicense()
        {
            Directory.CreateDirectory(m_state);
            File.WriteAllText(Registration, "<Registration Version=\"0.9.0.0\" InstallFolder=\"/opt/Security\"><Feature Id=\"Core\" /></Registration>");
            m_wizard.Start(m_state, LaunchAction.Install);

            m_wizard.WaitForPage("WelcomePage", nextEnabled: true);
            Assert.Contains("will update Security", m_wizard.Description);
            m_wizard.ClickNext();

            // The bundle offers Change, so an update goes through feature selection.
            m_wizard.WaitForPage("CustomSetupPage", nextEnabled: true);
            m_wizard.ClickNext();

            m_wizard.WaitForPage("ReadyPage", nextEnabled: true);
            Assert.Equal("Ready to update Security", m_wizard.Title);
            m_wizard.ClickNext();

            m_wizard.WaitForPage("FinishPage", nextEnabled: true);
            m_wizard.ClickNext();

            Assert.Equal(0, m_wizard.WaitForExit());
            Assert.Contains("1.0.0.0", File.ReadAllText(Registration));
        }
    }

    /// <summary>
    /// Runs Burn and the wizard in the bootstrapper application's AppDomain and works the wizard's controls
    /// on its UI thread.
    /// </summary>
    public class WizardDriver : MarshalByRefObject
    {
        private Thread m_engine;
        private int m_exitCode = -1;

        public void Start(string stateFolder, LaunchAction action)
        {
            var burn = new Burn(AppDomain.CurrentDomain.BaseDirectory, stateFolder);
            m_engine = new Thread(() => m_exitCode = burn.Run(action)) { IsBackground = true };
            m_engine.Start();
        }

        public string Title
        {
            get { return OnUi(page => (string)page.GetType().GetProperty("Title").GetValue(page, null)); }
        }

        public string Description
        {
            get { return OnUi(page => (string)page.GetType().GetProperty("Description").GetValue(page, null)); }
        }

        public void WaitForPage(string name, bool nextEnabled)
        {
            var timeout = DateTime.Now.AddSeconds(30);
            while (Application.OpenForms.Count == 0 || !OnUi(page => page.GetType().Name == name && page.NextButton.Enabled == nextEnabled))
            {
                if (DateTime.Now > timeout)
                {
                    throw new TimeoutException("Waiting for " + name + ", showing " + OnUi(page => page.GetType().Name));
                }
                Thread.Sleep(100);
            }
        }

        public void ClickNext()
        {
            OnUi(page => { page.NextButton.PerformClick(); return 0; });
        }

        public void Click(string control)
        {
            OnUi(page =>
            {
                var found = page.Controls.Find(control, true).Single();
                if (found is CheckBox)
                {
                    ((CheckBox)found).Checked = !((CheckBox)found).Checked;
                }
                else
                {
                    ((Button)found).PerformClick();
                }
                return 0;
            });
        }

        public int WaitForExit()
        {
            Assert.True(m_engine.Join(TimeSpan.FromSeconds(30)), "Burn did not quit");
            return m_exitCode;
        }

        private T OnUi<T>(Func<PageBase, T> work)
        {
            if (Application.OpenForms.Count == 0)
            {
                return default(T);
            }
            var wizard = (InstallerWizard)Application.OpenForms[0];
            return (T)wizard.Invoke(new Func<T>(() => work(wizard.Controls.OfType<PageBase>().FirstOrDefault())));
        }
    }
}
