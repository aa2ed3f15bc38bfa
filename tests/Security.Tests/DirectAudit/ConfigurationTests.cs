using System;
using System.IO;
using System.Net;
using Xunit;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Logic.Api.DB;
using Zalmevik.DirectAudit.Configuration.Logic;
using Zalmevik.Garratia;

namespace Security.Tests.DirectAudit
{
    /// <summary>
    /// J02 and J07: what the agent diagnostics (002) report of the agent's offline storage and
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

        [Fact]
        public void ValidateSubnet_GivesTheSubnetItsMaskSpans()
        {
            var subnet = Validation.ValidateSubnet("192.168.10.0", "255.255.255.0");

            Assert.Equal(24, subnet.Contains(IPAddress.Parse("192.168.10.77")));
            Assert.Equal(0, subnet.Contains(IPAddress.Parse("192.168.11.1")));
        }
    }
}
