using System.Linq;
using System.Windows.Forms;
using Security.Tests.Windows;
using Xunit;
using Zalmevik.DirectAudit.Common.Dialogs;
using Zalmevik.DirectAudit.Common.Logic.Api.AD;
using Zalmevik.DirectAudit.Common.Wizards.NewInstallation;
using Zalmevik.Garratia.Windows.Wizard;
using DatabaseType = Zalmevik.DirectAudit.Common.Logic.Api.DB.DatabaseType;

namespace Security.Tests.DirectAudit
{
    /// <summary>
    /// 029's new-installation pages and database browse dialog, opened under xvfb as the
    /// DirectAudit consoles open them (there is no console in the tree) and driven by a timer that
    /// plays the user.
    /// </summary>
    [Collection("UI")]
    public class Common029aTests
    {
        private static bool IsMessageBox(Form f)
        {
            return f.GetType().Name == "MessageBoxForm";
        }

        /// <summary>
        /// J07 create an installation: the licence page of the new-installation wizard takes no key
        /// that fails the licence check: a warning is shown, the key stays out of the list and,
        /// with no valid licence key, the page stays invalid (the wizard cannot go on).
        /// </summary>
        [Fact]
        public void LicensePage_RefusesAKeyThatIsNoLicenceAndStaysInvalid()
        {
            LicensePage page = new LicensePage();
            Wizard wizard = new Wizard("New Installation Wizard");
            wizard.FirstWizardPage = page;
            string warning = null;
            int keys = -1;
            bool addEnabled = false;

            ModalDriver.Drive(f => f == wizard, f =>
            {
                ModalDriver.Find<TextBox>(page, "m_key").Text = "  ABCDE-12345-FGHIJ-67890  ";
                Button add = ModalDriver.Find<Button>(page, "m_addButton");
                addEnabled = add.Enabled;
                ModalDriver.Drive(IsMessageBox, m => { warning = ModalDriver.All(m).OfType<Label>().Select(l => l.Text).FirstOrDefault(t => t.Length > 0) ?? m.Text; m.Close(); });
                add.PerformClick();
                keys = ModalDriver.Find<ListView>(page, "m_keyList").Items.Count;
                f.Close();
            });
            wizard.ShowDialog();

            Assert.True(addEnabled);
            Assert.NotNull(warning);
            Assert.Equal(0, keys);
            Assert.Empty(page.LicenseKeys);
            Assert.False(page.IsValid);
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
