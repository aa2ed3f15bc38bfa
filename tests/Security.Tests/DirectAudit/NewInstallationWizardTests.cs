using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Security.Tests.Windows;
using Xunit;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.Dialogs;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Logic.Api.AD;
using Zalmevik.DirectAudit.Common.Wizards.NewInstallation;
using Zalmevik.Garratia.Windows.Wizard;
using DatabaseType = Zalmevik.DirectAudit.Common.Logic.Api.DB.DatabaseType;
using NewInstallationWizard = Zalmevik.DirectAudit.Common.Wizards.NewInstallation.Wizard;
using Session = Zalmevik.DirectAudit.Common.Session;
using Wizard = Zalmevik.Garratia.Windows.Wizard.Wizard;

namespace Security.Tests.DirectAudit
{
    /// <summary>
    /// 029's new-installation pages and database browse dialog, opened under xvfb as the
    /// DirectAudit consoles open them (there is no console in the tree) and driven by a timer that
    /// plays the user.
    /// </summary>
    [Collection("UI")]
    public class NewInstallationWizardTests
    {
        private static bool IsMessageBox(Form f)
        {
            return f.GetType().Name == "MessageBoxForm";
        }

        /// <summary>
        /// Create an installation: the licence page of the new-installation wizard takes no key
        /// that fails the licence check: a warning is shown, the key stays out of the list and,
        /// with no valid licence key, the page stays invalid and the wizard's Next stays off.
        /// </summary>
        [Fact]
        public void LicensePage_RefusesAKeyThatIsNoLicenceAndKeepsNextOff()
        {
            LicensePage page = new LicensePage();
            Wizard wizard = new Wizard("New Installation Wizard");
            wizard.FirstWizardPage = page;
            string warning = null;
            int keys = -1;
            bool nextEnabled = true, addEnabled = false;

            ModalDriver.Drive(f => f == wizard, f =>
            {
                ModalDriver.Find<TextBox>(page, "m_key").Text = "  ABCDE-12345-FGHIJ-67890  ";
                Button add = ModalDriver.Find<Button>(page, "m_addButton");
                addEnabled = add.Enabled;
                ModalDriver.Drive(IsMessageBox, m => { warning = ModalDriver.All(m).OfType<Label>().Select(l => l.Text).FirstOrDefault(t => t.Length > 0) ?? m.Text; m.Close(); });
                add.PerformClick();
                keys = ModalDriver.Find<ListView>(page, "m_keyList").Items.Count;
                nextEnabled = ModalDriver.Find<Button>(f, "m_nextButton").Enabled;
                f.Close();
            });
            wizard.ShowWizardDialog();

            Assert.True(addEnabled);
            Assert.NotNull(warning);
            Assert.Equal(0, keys);
            Assert.Empty(page.LicenseKeys);
            Assert.False(page.IsValid);
            Assert.False(nextEnabled);
        }

        /// <summary>
        /// Create an installation: the new-installation wizard opens on its general page (the
        /// name search in Active Directory fails here: no forest, and its error is shown and
        /// dismissed). Next stays off until a name is typed; a name over 64 characters is refused at
        /// Next with a warning and the wizard stays on the page; Cancel closes it.
        /// </summary>
        [Fact]
        public void NewInstallationWizard_RefusesANameOverSixtyFourCharacters()
        {
            Session session = new Session(new Provider(), null);
            NewInstallationWizard wizard = new NewInstallationWizard(session);
            string searchError = null, warning = null;
            bool nextBeforeName = true, nextWithName = false;
            WizardPage before = null, after = null;
            int ticks = 0;
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                Form other = Application.OpenForms.Cast<Form>().LastOrDefault(f => f != wizard && f.Visible);
                if (searchError == null && other == null && ++ticks < 150)
                {
                    return;
                }
                timer.Stop();
                if (other != null)
                {
                    searchError = other.GetType().Name;
                    other.Close();
                }
                TextBox name = ModalDriver.Find<TextBox>(wizard, "m_name");
                Button next = ModalDriver.Find<Button>(wizard, "m_nextButton");
                name.Text = string.Empty;
                nextBeforeName = next.Enabled;
                name.Text = new string('n', 65);
                nextWithName = next.Enabled;
                before = wizard.CurrentWizardPage;
                ModalDriver.Drive(IsMessageBox, m => { warning = m.Text; m.Close(); });
                next.PerformClick();
                after = wizard.CurrentWizardPage;
                ModalDriver.Find<Button>(wizard, "m_cancelButton").PerformClick();
            };
            timer.Start();

            DialogResult result = wizard.ShowWizardDialog();

            Assert.NotNull(searchError);
            Assert.False(nextBeforeName);
            Assert.True(nextWithName);
            Assert.NotNull(warning);
            Assert.IsType<GeneralPage>(before);
            Assert.Same(before, after);
            Assert.Equal(DialogResult.Cancel, result);
        }

        /// <summary>
        /// License usage check: the warnings the console shows for a usage level. With no licence
        /// marker from the licensing server (its stand-in reports none) the "licensing server must
        /// be set up" warning always comes first; 90-100% adds the warning the user can turn off,
        /// and with it off nothing more is shown; no licence at all adds the no-licence warning.
        /// </summary>
        [Theory]
        [InlineData(LicenseUsageLevel.Level1, true, "MessageBoxForm")]
        [InlineData(LicenseUsageLevel.Level2, true, "MessageBoxForm,LicenseWarningDialog")]
        [InlineData(LicenseUsageLevel.Level2, false, "MessageBoxForm")]
        [InlineData(LicenseUsageLevel.Level6, true, "MessageBoxForm,MessageBoxForm")]
        public void LicenseChecker_ShowsTheWarningsOfTheUsageLevel(LicenseUsageLevel level, bool usageWarningOn, string expected)
        {
            CommonSettings.ShowLicenseUsageWarning = usageWarningOn;
            List<string> shown = new List<string>();
            int ticks = 0;
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
                if (form != null)
                {
                    shown.Add(form.GetType().Name);
                    form.Close();
                }
                else if (++ticks > 300)
                {
                    timer.Stop();
                }
            };
            timer.Start();

            LicenseChecker.ShowLicenseUsageWarning(level, false, null, 0);
            timer.Stop();

            Assert.Equal(expected, string.Join(",", shown));
        }

        /// <summary>
        /// Browse databases of a server that does not answer (a closed port on this machine): the
        /// load error is shown, the "retrieving" row goes and the list is usable again, and OK stays
        /// off because no database can be chosen.
        /// </summary>
        [Fact]
        public void BrowseDatabaseDialog_ServerThatDoesNotAnswer_ShowsTheErrorAndLeavesNothingToChoose()
        {
            BrowseDatabaseDialog dialog = new BrowseDatabaseDialog(null, "127.0.0.1,1", null, DatabaseType.ManagementDatabase,
                false, false, false, false);
            string shown = null;
            int rows = -1;
            bool listEnabled = false, okEnabled = true;
            string selected = null, firstRow = null;

            // Mono's SqlClient retries the closed port until its connect timeout, so the error can
            // take longer than the driver's own limit: this timer waits up to a minute.
            int ticks = 0;
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                Form error = Application.OpenForms.Cast<Form>().LastOrDefault(f => f != dialog && f.Visible && !(f is Wizard));
                if (error == null && ++ticks < 300)
                {
                    return;
                }
                timer.Stop();
                shown = error == null ? null : error.GetType().Name;
                if (error != null)
                {
                    error.Close();
                }
                ListView list = ModalDriver.Find<ListView>(dialog, "m_databases");
                rows = list.Items.Count;
                firstRow = rows > 0 ? list.Items[0].Text + "|" + list.Items[0].Name : null;
                listEnabled = list.Enabled;
                okEnabled = ModalDriver.Find<Button>(dialog, "m_okButton").Enabled;
                selected = dialog.SelectedDatabase;
                dialog.Close();
            };
            timer.Start();
            dialog.ShowDialog();

            Assert.NotNull(shown);
            Assert.True(rows == 0, shown + ": " + firstRow);
            Assert.True(listEnabled);
            Assert.False(okEnabled);
            Assert.Equal(string.Empty, selected);
        }

        /// <summary>
        /// The database page's default name: the characters SQL Server names can't hold and spaces
        /// are dropped, and the name is cut to the page's 123 characters.
        /// </summary>
        [Theory]
        [InlineData("Audit Mgmt: A/B", "AuditMgmtAB")]
        [InlineData(null, null)]
        public void DatabasePage_DefaultNameDropsInvalidCharactersAndFitsTheField(string name, string expected)
        {
            using (DatabasePage page = new DatabasePage(new Provider(), DatabaseType.ManagementDatabase))
            {
                name = name ?? new string('x', 130);
                expected = expected ?? new string('x', 123);

                page.SetDefaultDatabaseName(name);

                Assert.Equal(expected, page.DatabaseName);
            }
        }
    }
}
