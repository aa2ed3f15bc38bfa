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
    public class Common029eTests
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
            string folder = Path.Combine(Path.GetTempPath(), "029e-export-" + Guid.NewGuid().ToString("N"));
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
        /// The scheduling page's interval and unit, as the wizard reads them into the reporting
        /// configuration data, reach the management database's ReportingSyncFrequencySet call the
        /// task makes: minutes typed in by hand are stored as unit 1, the default 24 hours as 0.
        /// </summary>
        [Fact]
        public void Scheduling_IntervalAndUnitReachTheReportingConfiguration()
        {
            ReportingConfigurationData minutes = new ReportingConfigurationData();
            ReportingConfigurationData hours = new ReportingConfigurationData();
            using (Form host = new Form())
            {
                SchedulingPage page = new SchedulingPage { Dock = DockStyle.Fill };
                host.Controls.Add(page);
                host.Show();
                Application.DoEvents();

                int interval;
                ReportingSyncIntervalUnitType unit;
                page.GetSyncFrequency(out interval, out unit);
                hours.SyncInterval = interval;
                hours.SyncIntervalUnit = unit;
                hours.SyncSchedule = page.SyncStartSchedule;

                Field<ComboBox>(page, "m_frequencyUnit").SelectedIndex = 1;
                ComboBox frequency = Field<ComboBox>(page, "m_frequency");
                frequency.SelectedIndex = -1;                           // typing leaves the list
                frequency.Text = "45";
                Assert.True(page.IsValid);
                page.GetSyncFrequency(out interval, out unit);
                minutes.SyncInterval = interval;
                minutes.SyncIntervalUnit = unit;
                minutes.SyncSchedule = page.SyncStartSchedule;
            }

            Assert.Equal(new object[] { 24, ReportingSyncIntervalUnitType.Hours, -1 }, new object[] { hours.SyncInterval, hours.SyncIntervalUnit, hours.SyncSchedule });
            Assert.Equal(new object[] { 45, ReportingSyncIntervalUnitType.Minutes }, new object[] { minutes.SyncInterval, minutes.SyncIntervalUnit });

            SqlCommand command = GatewayCall<SyncSet, SyncSet.Input, SyncSet.Output, SyncSet.Variables>
                .Command(new SyncSet.Input(minutes.SyncInterval, (int)minutes.SyncIntervalUnit, minutes.SyncSchedule));
            Assert.Equal("ReportingSyncFrequencySet", command.CommandText);
            Assert.Equal(new object[] { 45, 1, -1 }, new[] { "@interval", "@intervalUnit", "@schedule" }.Select(n => command.Parameters[n].Value).ToArray());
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
            string bin = Path.Combine(Path.GetTempPath(), "029e-bin-" + Guid.NewGuid().ToString("N"));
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
