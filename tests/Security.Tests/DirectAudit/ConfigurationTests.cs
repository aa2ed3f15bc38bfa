using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Logic.Api.DB;
using Zalmevik.DirectAudit.Configuration.Dialogs;
using Zalmevik.DirectAudit.Configuration.Logic;
using Zalmevik.Garratia;
using Account = Zalmevik.DirectAudit.Common.Logic.Api.DB.Account;

namespace Security.Tests.DirectAudit
{
    /// <summary>
    /// What the agent diagnostics (002) report of the agent's offline storage and
    /// spool drive, and the validation rules the configuration consoles apply before they write.
    /// The agent settings live in Mono's machine registry.
    /// </summary>
    [Collection("AgentRegistry")]
    public class ConfigurationTests : IDisposable
    {
        private readonly string m_spool = Path.Combine(Path.GetTempPath(), "da-spool-" + Guid.NewGuid().ToString("N"));

        public ConfigurationTests()
        {
            AgentSettings.Delete();
            Directory.CreateDirectory(Path.Combine(m_spool, "sessions"));
            RegistryWriter.WriteMachineString(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.SPOOL_DIR, m_spool);
        }

        public void Dispose()
        {
            AgentSettings.Delete();
            Directory.Delete(m_spool, true);
        }

        [Fact]
        public void Diagnose_ReportsTheSpoolFolderAsOfflineStorage()
        {
            File.WriteAllBytes(Path.Combine(m_spool, "a.spl"), new byte[3072]);
            File.WriteAllBytes(Path.Combine(m_spool, "sessions", "b.spl"), new byte[1024]);

            Assert.Equal(4.0, Diagnose.OfflineStorageSizeInKB);
            Assert.Equal(string.Format("{0:N0} KB", 4.0), Diagnose.OffLineStorageSize);
        }

        [Theory]
        [InlineData(0, false)]
        [InlineData(100, true)]
        public void Diagnose_SpoolDriveIsOverThresholdOnlyBelowTheAgentsFreeSpaceShare(int thresholdPercent, bool over)
        {
            RegistryWriter.WriteMachineInt(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.DISK_CHECK_THRESHOLD, thresholdPercent);

            Assert.Equal(over, Diagnose.DriveOverFreeSpaceThreshold);
        }

        [Theory]
        [InlineData(10, AlertProcessingIntervalUnitType.Minutes, true)]
        [InlineData(9, AlertProcessingIntervalUnitType.Minutes, false)]
        [InlineData(1, AlertProcessingIntervalUnitType.Hours, true)]
        [InlineData(0, AlertProcessingIntervalUnitType.Days, false)]
        public void AlertProcessingInterval_NeedsTenMinutesOrOneOfALargerUnit(int interval, AlertProcessingIntervalUnitType unit, bool valid)
        {
            Exception error = Record.Exception(() => Validation.ValidateAlertProcessingInterval(interval, unit));

            Assert.Equal(valid, error == null);
            if (!valid)
            {
                Assert.IsType<DirectAuditException>(error);
            }
        }

        /// <summary>
        /// A diagnostics window opened while another one holds its pipe opens and shows that the
        /// diagnostics already run.
        /// </summary>
        [Theory]
        [InlineData(typeof(DiagnoseCollector), "DIAGNOSE_PIPE_NAME_COLLECTOR", "DIAGNOSE_COLLECTOR_PROGRAM_IS_RUNNING")]
        [InlineData(typeof(DiagnoseAuditManagementServer), "DIAGNOSE_PIPE_NAME_AMS", "DIAGNOSE_AMS_PROGRAM_IS_RUNNING")]
        public void DiagnoseDialog_PipeAlreadyHeld_OpensAndShowsTheError(Type dialogType, string pipeName, string message)
        {
            var resources = new ResourceManager("Zalmevik.DirectAudit.Configuration.Properties.Resources", dialogType.Assembly);
            string shown = null;
            using (new NamedPipeServerStream(resources.GetString(pipeName), PipeDirection.InOut, 1))
            {
                var ui = new Thread(() =>
                {
                    using (var dialog = (Form)Activator.CreateInstance(dialogType))
                    {
                        dialog.Show();
                        TextBox result = dialog.Controls.OfType<TextBox>().Single();
                        for (int i = 0; i < 200 && result.Text.Length == 0; i++)
                        {
                            Application.DoEvents();
                            Thread.Sleep(50);
                        }
                        shown = result.Text;
                    }
                });
                ui.IsBackground = true;
                ui.SetApartmentState(ApartmentState.STA);
                ui.Start();

                Assert.True(ui.Join(TimeSpan.FromSeconds(30)), "the dialog hangs while it loads");
            }
            Assert.Contains(resources.GetString(message), shown);
        }

        /// <summary>
        /// Accounts are grouped by name (the create-script task keys its blocks by account), and
        /// a name differing only in case is the same account.
        /// </summary>
        [Fact]
        public void Account_NameDifferingOnlyInCaseIsOneKey()
        {
            var accounts = new HashSet<Account> { new Account(@"DOMAIN\auditor", true, false), new Account(@"domain\AUDITOR", true, false) };

            Assert.Single(accounts);
        }

        [Fact]
        public void ValidateSubnet_GivesTheSubnetItsMaskSpans()
        {
            var subnet = Validation.ValidateSubnet("192.168.10.0", "255.255.255.0");

            Assert.Equal(24, subnet.Contains(IPAddress.Parse("192.168.10.77")));
            Assert.Equal(0, subnet.Contains(IPAddress.Parse("192.168.11.1")));
        }
    }
}
