extern alias gateway;

using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Security.Tests.Windows;
using Xunit;
using Zalmevik.DirectAudit.Common.Logic.Api;
using Zalmevik.DirectAudit.Common.Logic.Api.DB;
using Zalmevik.DirectAudit.Common.Wizards.EnableReporting;
using Zalmevik.Garratia.Windows.Wizard;
using ExportWizard = Zalmevik.DirectAudit.Common.Wizards.ExportDatabaseTrace.Wizard;
using GatewayType = gateway::Zalmevik.DirectAudit.GatewayDatabase.DatabaseType;
using SyncSet = gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.ReportingSyncFrequencySet;

namespace Security.Tests.DirectAudit
{
    /// <summary>
    /// 029's export-database-trace wizard and task, and the enable-reporting wizard's pages, run
    /// as the DirectAudit console would open them (the console is not in the tree). No SQL Server
    /// runs here: the management database connection points at a closed port on this machine.
    /// </summary>
    [Collection("UI")]
    public class ExportTraceAndEnableReportingWizardTests
    {
        private static T Field<T>(object owner, string name)
        {
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null)
                {
                    return (T)field.GetValue(owner);
                }
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        private static ExportWizard.SelectedDatabase Database(GatewayType type, string name)
        {
            return new ExportWizard.SelectedDatabase { Id = 1, AuditStoreId = 2, DatabaseType = type, DatabaseName = name };
        }

        private static void Pump(Func<bool> done)
        {
            DateTime until = DateTime.Now.AddSeconds(60);
            while (!done() && DateTime.Now < until)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// A management database's trace: criteria, incoming users, folder, summary, then the
        /// export runs on its worker and the wizard always moves on to the final page; with no
        /// management database reachable the final page reports the failure.
        /// </summary>
        [Fact]
        public void ExportTrace_ManagementDatabase_RunsTheExportAndEndsOnTheFinalPage()
        {
            string folder = Path.Combine(Path.GetTempPath(), "export-trace-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Connection connection = new Connection("127.0.0.1,1", "DAManagement");
            List<string> walked = new List<string>();
            string summary = null, final = null;
            using (ExportWizard wizard = new ExportWizard(null, connection, new[] { Database(GatewayType.Management, "DAManagement") }))
            {
                wizard.CurrentWizardPage = wizard.FirstWizardPage;
                wizard.Show();
                Button next = ModalDriver.Find<Button>(wizard, "m_nextButton");
                Application.DoEvents();
                walked.Add(wizard.CurrentWizardPage.GetType().Name);
                next.PerformClick();                                    // incoming users
                walked.Add(wizard.CurrentWizardPage.GetType().Name);
                next.PerformClick();                                    // folder
                walked.Add(wizard.CurrentWizardPage.GetType().Name);
                Field<TextBox>(wizard.CurrentWizardPage, "m_filePath").Text = folder;
                next.PerformClick();                                    // summary
                walked.Add(wizard.CurrentWizardPage.GetType().Name);
                summary = ((Zalmevik.DirectAudit.Common.Wizards.SummaryPage)wizard.CurrentWizardPage).Summary;
                next.PerformClick();                                    // progress: the export starts
                Pump(() => wizard.IsFinished);
                walked.Add(wizard.CurrentWizardPage.GetType().Name);
                final = ((WizardFinalPage)wizard.CurrentWizardPage).Summary;
                wizard.Close();
            }

            Assert.Equal(new[] { "CriteriaPage", "IncomingUserPage", "FilePathPage", "SummaryPage", "WizardFinalPage" }, walked.ToArray());
            Assert.Contains(Path.Combine(folder, "DAManagement.csv"), summary);
            Assert.StartsWith("Export trace final failed: ", final);
            Assert.Empty(Directory.GetFiles(folder));
        }

        /// <summary>
        /// The filter pages follow the type the selected databases share: an audit store's trace
        /// is filtered by the incoming collectors and audit server computers; a mixed selection
        /// goes straight to the folder.
        /// </summary>
        [Theory]
        [InlineData(new[] { GatewayType.Audit }, "IncomingCollectorPage,IncomingDatabasePage,FilePathPage")]
        [InlineData(new[] { GatewayType.Audit, GatewayType.Management }, "FilePathPage")]
        public void ExportTrace_FilterPagesFollowTheSelectedDatabaseType(GatewayType[] types, string chain)
        {
            Connection connection = new Connection("127.0.0.1,1", "DAManagement");
            using (ExportWizard wizard = new ExportWizard(null, connection, types.Select((t, i) => Database(t, "db" + i)).ToList()))
            {
                List<string> pages = new List<string>();
                for (WizardPage page = wizard.FirstWizardPage.NextPage; page != null && page.GetType().Name != "SummaryPage"; page = page.NextPage)
                {
                    pages.Add(page.GetType().Name);
                }
                Assert.Equal(chain, string.Join(",", pages));
            }
        }

        private class GatewayCall<P, I, O, V> : gateway::Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<P, I, O, V>
            where I : struct where O : struct where V : struct
        {
            public static SqlCommand Command(I input)
            {
                return CreateCommand(new SqlConnection(), input);
            }
        }

        /// <summary>
        /// The enable-reporting wizard from its scheduling page (the pages before it need Active
        /// Directory and a SQL Server): minutes typed in by hand and a 10 pm start go through the
        /// detect step into the reporting configuration the commit step hands the task, and from
        /// there into the management database's ReportingSyncFrequencySet call (unit 1 =
        /// minutes). The commit then fails on the unreachable management database and the wizard
        /// ends on its final page saying so.
        /// </summary>
        [Fact]
        public void EnableReporting_SchedulingReachesTheReportingConfigurationAndTheCommitEnds()
        {
            Connection connection = new Connection("127.0.0.1,1", "DAManagement");
            List<string> walked = new List<string>();
            ReportingConfigurationData data;
            string final;
            using (Zalmevik.DirectAudit.Common.Wizards.EnableReporting.Wizard wizard = new Zalmevik.DirectAudit.Common.Wizards.EnableReporting.Wizard(null, connection))
            {
                SchedulingPage page = Field<SchedulingPage>(wizard, "m_schedulingPage");
                wizard.CurrentWizardPage = page;
                wizard.Show();
                Application.DoEvents();
                Field<ComboBox>(page, "m_frequencyUnit").SelectedIndex = 1;
                ComboBox frequency = Field<ComboBox>(page, "m_frequency");
                frequency.SelectedIndex = -1;                           // typing leaves the list
                frequency.Text = "45";
                Field<CheckBox>(page, "m_setSchedule").Checked = true;
                Field<ComboBox>(page, "m_schedule").SelectedIndex = 9;  // 10
                Field<ComboBox>(page, "m_scheduleUnit").SelectedIndex = 1;  // pm
                Button next = ModalDriver.Find<Button>(wizard, "m_nextButton");
                next.PerformClick();                                    // detect
                Pump(() => wizard.CurrentWizardPage is Zalmevik.DirectAudit.Common.Wizards.EnableReporting.SummaryPage);
                walked.Add(wizard.CurrentWizardPage.GetType().Name);
                data = Field<object>(wizard, "m_detectResult").GetType().GetField("ReportingConfiguration").GetValue(Field<object>(wizard, "m_detectResult")) as ReportingConfigurationData;
                next.PerformClick();                                    // progress: the commit starts
                Pump(() => wizard.CurrentWizardPage is WizardFinalPage);
                walked.Add(wizard.CurrentWizardPage.GetType().Name);
                final = ((WizardFinalPage)wizard.CurrentWizardPage).Summary;
                wizard.Close();
            }

            Assert.Equal(new[] { "SummaryPage", "WizardFinalPage" }, walked.ToArray());
            Assert.Equal(new object[] { ReportingOperationMode.ConfigureReporting, 45, ReportingSyncIntervalUnitType.Minutes, 22 },
                new object[] { data.Mode, data.SyncInterval, data.SyncIntervalUnit, data.SyncSchedule });
            Assert.StartsWith("Enable reporting final failed: ", final);

            SqlCommand command = GatewayCall<SyncSet, SyncSet.Input, SyncSet.Output, SyncSet.Variables>
                .Command(new SyncSet.Input(data.SyncInterval, (int)data.SyncIntervalUnit, data.SyncSchedule));
            Assert.Equal("ReportingSyncFrequencySet", command.CommandText);
            Assert.Equal(new object[] { 45, 1, 22 }, new[] { "@interval", "@intervalUnit", "@schedule" }.Select(n => command.Parameters[n].Value).ToArray());
        }

        /// <summary>
        /// The sync start hour: 12 am is hour 0, 12 pm is hour 12, any other pm hour adds 12.
        /// </summary>
        [Theory]
        [InlineData(12, 0, 0)]
        [InlineData(12, 1, 12)]
        [InlineData(10, 1, 22)]
        [InlineData(7, 0, 7)]
        public void Scheduling_StartHourFromHourAndHalfOfDay(int hour, int half, int expected)
        {
            using (Form host = new Form())
            {
                SchedulingPage page = new SchedulingPage();
                host.Controls.Add(page);
                host.Show();
                Application.DoEvents();
                Field<CheckBox>(page, "m_setSchedule").Checked = true;
                Field<ComboBox>(page, "m_schedule").SelectedIndex = hour - 1;
                Field<ComboBox>(page, "m_scheduleUnit").SelectedIndex = half;
                Assert.Equal(expected, page.SyncStartSchedule);
            }
        }

        /// <summary>
        /// The enable-reporting summary page's "show scripts": both reporting setup scripts are
        /// written to the user's documents folder (server script, then the database script that
        /// grants the chosen reporting engine) and opened in Notepad, here a stand-in on the PATH
        /// that records what it was asked to open. Moving the Notepad window is a user32 call,
        /// where Mono stops.
        /// </summary>
        [Fact]
        public void Summary_ShowScripts_WritesAndOpensBothReportingScripts()
        {
            string bin = Path.Combine(Path.GetTempPath(), "show-scripts-bin-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(bin);
            string opened = Path.Combine(bin, "opened.txt");
            string notepad = Path.Combine(bin, "notepad.exe");
            File.WriteAllText(notepad, "#!/bin/sh\necho \"$1\" >> '" + opened + "'\n");
            System.Diagnostics.Process.Start("chmod", "+x " + notepad).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + path);
            string serverScript = null, databaseScript = null;
            Exception windowMove;
            try
            {
                using (Form host = new Form())
                {
                    Zalmevik.DirectAudit.Common.Wizards.EnableReporting.SummaryPage page = new Zalmevik.DirectAudit.Common.Wizards.EnableReporting.SummaryPage();
                    page.DatabaseName = "DirectAuditReport";
                    page.ReportingEngine = @"CORP\REPORTS01$";
                    page.ButtonVisible = true;
                    host.Controls.Add(page);
                    host.Show();
                    Application.DoEvents();
                    windowMove = Record.Exception(() => Field<Button>(page, "m_button").PerformClick());
                    serverScript = Field<string>(page, "m_serverScriptFile");
                    databaseScript = Field<string>(page, "m_databaseScriptFile");
                }
                Pump(() => File.Exists(opened) && File.ReadAllLines(opened).Length == 2);

                Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Path.GetDirectoryName(serverScript));
                Assert.StartsWith("Script1_Reporting_Setup_Server_", Path.GetFileName(serverScript));
                Assert.StartsWith("Script2_Reporting_Database_", Path.GetFileName(databaseScript));
                Assert.Contains("DirectAuditReport", File.ReadAllText(serverScript));
                Assert.Contains(@"CORP\REPORTS01$", File.ReadAllText(databaseScript));
                Assert.Equal(new[] { serverScript, databaseScript }, File.ReadAllLines(opened));
                Assert.True(windowMove == null || windowMove is DllNotFoundException || windowMove is EntryPointNotFoundException, windowMove?.ToString());
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                foreach (string script in new[] { serverScript, databaseScript })
                {
                    if (script != null && File.Exists(script)) File.Delete(script);
                }
            }
        }
    }
}
