extern alias gateway;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Xunit;
using Security.Tests.Windows;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.Controls;
using Zalmevik.DirectAudit.Common.PropertyPages.Options;
using Zalmevik.DirectAudit.Common.Logic.Api;
using Zalmevik.Garratia.Windows.MMCLib;
using Zalmevik.Garratia.Windows.PropertyPage;
using AddAuditStoreWizard = Zalmevik.DirectAudit.Common.Wizards.AddAuditStore.Wizard;
using AttachV1Wizard = Zalmevik.DirectAudit.Common.Wizards.AttachV1DirectAuditDatabase.Wizard;
using ReportItem = Zalmevik.DirectAudit.Common.ReportItem;
using Menu = Zalmevik.DirectAudit.Common.Menu;
using AffinityType = gateway::Zalmevik.DirectAudit.GatewayDatabase.AffinityType;

namespace Security.Tests.DirectAudit
{
    /// <summary>
    /// 029's SMTP options page, add-audit-store wizard and report node, opened the way the
    /// DirectAudit consoles (not in the tree) open them: the page in a property sheet, the wizard
    /// from its first pages, the node played as MMC plays a snap-in's node.
    /// </summary>
    [Collection("UI")]
    public class ConsolePagesAndReportNodeTests
    {
        /// <summary>
        /// The console's property sheet; Apply plays the OK button.
        /// </summary>
        private class ConsoleSheet : PropertySheet
        {
            public bool Apply()
            {
                return SendApplyToAll();
            }
        }

        private static ConsoleSheet OpenSmtpPage(out SmtpConfigControl control)
        {
            ConsoleSheet sheet = new ConsoleSheet();
            SmtpConfigPage page = new SmtpConfigPage(null);
            sheet.AddPage(page);
            sheet.Show(null);
            Application.DoEvents();
            control = ModalDriver.Find<SmtpConfigControl>(page, "m_smtpConfig");
            return sheet;
        }

        [Fact]
        public void SmtpPage_OK_SavesTheSettingsAndTheNextPageLoadsThem()
        {
            SmtpConfigControl control;
            ConsoleSheet sheet = OpenSmtpPage(out control);
            control.SenderName = "Audit console";
            control.SenderEmail = "audit@corp.example";
            control.RecipientEmail = "reviewer@corp.example";
            control.SmtpServer = "localhost";
            control.SmtpPort = 2525;
            control.IsAuthenticate = true;
            control.AuthName = "mailer";
            control.IsEnabledSsl = true;

            Assert.True(sheet.Apply());
            sheet.Close();

            Assert.Equal("localhost", SmtpConfig.Server);
            Assert.Equal(2525, SmtpConfig.Port);
            Assert.Equal("Re:  List sessions to be reviewed", SmtpConfig.Subject);
            Assert.True(SmtpConfig.IsAuthenticate);
            Assert.True(SmtpConfig.IsEnableAuthSsl);

            sheet = OpenSmtpPage(out control);
            Assert.Equal("reviewer@corp.example", control.RecipientEmail);
            Assert.Equal("mailer", control.AuthName);
            Assert.True(control.IsEnabledSsl);

            // Turning authentication off clears the stored log-on name, which is what marks it off.
            control.IsAuthenticate = false;
            Assert.True(sheet.Apply());
            sheet.Close();
            Assert.False(SmtpConfig.IsAuthenticate);
        }

        [Theory]
        [InlineData("audit-at-corp", "reviewer@corp.example", "localhost")]
        [InlineData("audit@corp.example", "", "localhost")]
        [InlineData("audit@corp.example", "reviewer@corp.example", "")]
        public void SmtpPage_OK_RefusesIncompleteSettingsAndStoresNothing(string sender, string recipient, string server)
        {
            SmtpConfig.Server = "mail.corp.example";
            SmtpConfigControl control;
            ConsoleSheet sheet = OpenSmtpPage(out control);
            control.SenderEmail = sender;
            control.RecipientEmail = recipient;
            control.SmtpServer = server;

            string error = null;
            ModalDriver.Drive(f => f.GetType().Name.Contains("MessageBox"), f => { error = f.Text; f.Close(); });
            Assert.False(sheet.Apply());
            sheet.Close();

            Assert.NotNull(error);
            Assert.Equal("mail.corp.example", SmtpConfig.Server);
        }

        [Fact]
        public void AddAuditStoreWizard_HandsTheSitesAndAffinityToTheSiteCheck()
        {
            // The management database: a loopback port nobody listens on, so the site check the
            // wizard hands its data to fails the way an unreachable server does.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Connection connection = new Connection("localhost," + port, "DirectAudit", null, "sa", "secret");
            // The console's connection carries the forest it found; the site page only holds it here.
            connection.ADForest = Zalmevik.Garratia.DirectoryServices.ActiveDirectory.ADForest.CreateInstance("localhost");

            AddAuditStoreWizard wizard = new AddAuditStoreWizard(connection, data => { },
                new[] { "corp.example/Head-Office" }, new[] { "10.1.0.0/16", "10.1.0.0/16" });
            var affinityPage = (Zalmevik.Garratia.Windows.Wizard.WizardPage)typeof(AddAuditStoreWizard)
                .GetField("m_affinityPage", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(wizard);
            var sitePage = (Zalmevik.DirectAudit.Common.Wizards.AddAuditStore.SitePage)typeof(AddAuditStoreWizard)
                .GetField("m_sitePage", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(wizard);

            // The general page needs the management database to suggest and check a name, so the
            // wizard is opened on the page after it.
            wizard.ShowWizard(affinityPage, false);
            Application.DoEvents();
            ModalDriver.Find<RadioButton>(affinityPage, "m_winRadioBtn").Checked = true;
            Button next = ModalDriver.Find<Button>(wizard, "m_nextButton");
            next.PerformClick();
            Application.DoEvents();

            Assert.Same(sitePage, wizard.CurrentWizardPage);
            Assert.Equal(AffinityType.Windows, sitePage.Affinity);
            Assert.Equal(new[] { "corp.example/Head-Office" }, sitePage.ADSites);
            Assert.Equal(new[] { "10.1.0.0/16" }, sitePage.Subnets);
            Assert.True(sitePage.IsValid);

            string warning = null;
            ModalDriver.Drive(f => f.GetType().Name == "MessageBoxForm", f => { warning = f.Text; f.Close(); });
            next.PerformClick();
            Application.DoEvents();

            // The check could not reach the database: the warning is shown and the wizard stays.
            Assert.NotNull(warning);
            Assert.Same(sitePage, wizard.CurrentWizardPage);
            wizard.Close();
        }

        [Fact]
        public void AttachV1Wizard_HandsTheTypedDatabaseToItsCheckAndStaysWhenTheServerIsUnreachable()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Connection connection = new Connection("localhost," + port, "DirectAudit", null, "sa", "secret");

            AttachV1Wizard wizard = new AttachV1Wizard(new Zalmevik.DirectAudit.Common.Logic.Api.AD.Provider(), connection, 1, data => { });
            var databasePage = (Zalmevik.DirectAudit.Common.Wizards.AttachV1DirectAuditDatabase.DatabasePage)typeof(AttachV1Wizard)
                .GetField("m_databasePage", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(wizard);

            // The general page needs the management database to suggest a name, so the wizard is
            // opened on the database page; the directory search of version-1 installations finds
            // none without a forest.
            wizard.ShowWizard(databasePage, false);
            Application.DoEvents();
            ModalDriver.Find<RadioButton>(databasePage, "m_selectOption").Checked = true;
            ModalDriver.All(ModalDriver.Find<Control>(databasePage, "m_server")).OfType<ComboBox>().First().Text = "localhost," + port;
            ModalDriver.All(ModalDriver.Find<Control>(databasePage, "m_database")).OfType<ComboBox>().First().Text = "DirectAuditV1";
            Assert.Equal("DirectAuditV1", databasePage.DatabaseName);

            string error = null;
            ModalDriver.Drive(f => f.GetType().Name == "MessageBoxForm", f => { error = f.Text; f.Close(); });
            ModalDriver.Find<Button>(wizard, "m_nextButton").PerformClick();
            Application.DoEvents();

            Assert.NotNull(error);
            Assert.Same(databasePage, wizard.CurrentWizardPage);
            Assert.False(databasePage.HasPermission);
            wizard.Close();
        }

        private class TestSnapin : SnapinBase
        {
        }

        private class Row : ReportItem
        {
            public Row(ReportNode node, string name) : base(node) { Name = name; }
            public string Name { get; private set; }
            public override object GetKey() { return Name; }
            public override object Clone() { return new Row(Node, Name); }
        }

        private class StoresNode : ReportNode<TestSnapin>
        {
            public readonly List<string> Ran = new List<string>();

            public StoresNode(TestSnapin snapin) : base(snapin)
            {
                DisplayName = "Audit Stores";
                Columns.Add("Name", (column, value) => ((Row)value).Name);
                Columns.Add("Kind", (column, value) => value is Row ? "Audit Store" : "Node");
                Menus.Add("Add Audit Store...", "Adds an audit store", () => Ran.Add("add"));
                Menu refresh = Menus.Add("Refresh", "Reads the stores again", () => Ran.Add("refresh"));
                refresh.Enabled = false;
                Menu view = Menus.Add("View", "View options", null);
                view.Submenus.Add("Details", "Shows details", () => Ran.Add("details"));
                Menus.DefaultMenu = Menus["Add Audit Store..."];
                Verbs.Add(MMC_CONSOLE_VERB.REFRESH);
                Verbs.Add(MMC_CONSOLE_VERB.DELETE).Enabled = false;
                Verbs.DefaultVerb = MMC_CONSOLE_VERB.REFRESH;
                ResultPaneOptions = 3;
            }

            public IList<CONTEXTMENUITEM> ScopeMenu(uint insertionAllowed)
            {
                return GetScopeMenus(insertionAllowed).Cast<CONTEXTMENUITEM>().ToList();
            }
        }

        private class VerbBar : IConsoleVerb
        {
            public readonly Dictionary<MMC_CONSOLE_VERB, MMC_BUTTON_STATE> States = new Dictionary<MMC_CONSOLE_VERB, MMC_BUTTON_STATE>();
            public MMC_CONSOLE_VERB Default;
            public void GetVerbState(MMC_CONSOLE_VERB eCmdID, MMC_BUTTON_STATE nState, out int pState) { pState = 0; }
            public void SetVerbState(MMC_CONSOLE_VERB eCmdID, MMC_BUTTON_STATE nState, int bState) { States[eCmdID] = nState; }
            public void SetDefaultVerb(MMC_CONSOLE_VERB eCmdID) { Default = eCmdID; }
            public void GetDefaultVerb(out MMC_CONSOLE_VERB peCmdID) { peCmdID = Default; }
        }

        private static string Text(StoresNode node, IntPtr lParam, int column)
        {
            RESULTDATAITEM rdi = new RESULTDATAITEM { mask = (uint)RDI.STR, lParam = lParam, nCol = column };
            node.GetDisplayInfo(ref rdi);
            // Like MMC, the test reads the text and leaves it to the node, which owns it.
            return Marshal.PtrToStringUni(rdi.str);
        }

        [Fact]
        public void ReportNode_PlayedAsMmc_ShowsItsRowsMenusAndVerbs()
        {
            StoresNode node = new StoresNode(new TestSnapin());
            ReportItem row = (ReportItem)node.ResultAdd(new Row(node, "Head Office"));

            // Row text comes from the node's columns, by the console's column index.
            Assert.Equal("Head Office", Text(node, row.Cookie, 0));
            Assert.Equal("Audit Store", Text(node, row.Cookie, 1));

            // The context menu: the disabled item is grayed, the one with submenus a popup, the
            // default one flagged; each command id runs its own handler.
            IList<CONTEXTMENUITEM> menu = node.ScopeMenu((uint)CONTEXTMENU_INSERTIONPOINTS.TOP);
            Assert.Equal(new[] { "Add Audit Store...", "Refresh", "View", "Details" }, menu.Select(m => m.strName));
            Assert.Equal((int)CONTEXTMENU_SPECIAL_FLAGS.DEFAULTITEM, menu[0].fSpecialFlags);
            Assert.Equal((int)CONTEXTMENU_FLAGS.GRAYED, menu[1].fFlags);
            Assert.Equal((int)CONTEXTMENU_FLAGS.POPUP, menu[2].fFlags);
            Assert.Equal((uint)menu[2].lCommandID, menu[3].lInsertionPointID);
            node.Command(menu[3].lCommandID);
            node.Command(menu[0].lCommandID);
            Assert.Equal(new[] { "details", "add" }, node.Ran);

            // A console that allows no top items gets none.
            Assert.Empty(node.ScopeMenu(0));

            // Selecting the node sets its verbs: a disabled verb is indeterminate, not enabled.
            VerbBar bar = new VerbBar();
            node.OnSelectScope(bar);
            Assert.Equal(MMC_BUTTON_STATE.ENABLED, bar.States[MMC_CONSOLE_VERB.REFRESH]);
            Assert.Equal(MMC_BUTTON_STATE.INDETERMINATE, bar.States[MMC_CONSOLE_VERB.DELETE]);
            Assert.Equal(MMC_CONSOLE_VERB.REFRESH, bar.Default);

            int options = 0;
            Assert.Equal(string.Empty, node.GetResultViewType(ref options));
            Assert.Equal(3, options);
        }
    }
}
