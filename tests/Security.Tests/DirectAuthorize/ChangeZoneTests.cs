using System;
using System.Security.Principal;
using Microsoft.Win32;
using Xunit;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.Garratia.DirectoryServices;

namespace Security.Tests.DirectAuthorize
{
    /// <summary>
    /// ChangeZone's rules that hold before any directory is contacted: which zone a join or leave
    /// needs, how a zone is named, and a local leave, which only clears this computer's settings.
    /// </summary>
    [Collection("Registry")]
    public class ChangeZoneTests : IDisposable
    {
        private const string AgentKey = @"Software\Zalmevik\DirectAuthorize\Agent";
        private static readonly AdGuid Zone = new AdGuid("contoso.test/3f2504e0-4f89-11d3-9a0c-0305e82c3301");

        public ChangeZoneTests()
        {
            Registry.LocalMachine.DeleteSubKeyTree(AgentKey, false);
        }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(AgentKey, false);
        }

        [Theory]
        [InlineData(false, false, false, false)]
        [InlineData(true, false, false, true)]
        [InlineData(false, true, true, false)]
        public void ChangeWithoutTheZoneItNeedsIsRefused(bool join, bool leave, bool haveNew, bool haveOld)
        {
            var change = new ChangeZone { NewZoneGuid = haveNew ? Zone : null, OldZoneGuid = haveOld ? Zone : null, IsLocalLeave = true };
            Assert.Throws<ArgumentException>(() => change.Validate(join, leave, null, null));
            Assert.Throws<ArgumentException>(() => change.Run(join, leave, null, null));
        }

        [Fact]
        public void ZoneIsNamedByCanonicalNameNotByPlainName()
        {
            // (a distinguished name goes through DsCrackNames, ntdsapi.dll: Windows only)
            Assert.Equal("contoso.test/Zones/Global", ChangeZone.GetZoneCanonicalName("contoso.test/Zones/Global", null).ToString());
            Assert.Throws<ArgumentException>(() => ChangeZone.GetZoneCanonicalName("Global", null));
        }

        [Fact]
        public void LocalLeaveClearsTheZoneSettingsOnly()
        {
            AgentSettings.Zone = Zone.ToString();
            AgentSettings.ZoneCanonicalName = "contoso.test/Zones/Global";
            AgentSettings.ComputerScp = new AdGuid("contoso.test/9a0c0305-4f89-11d3-9a0c-0305e82c3301");
            var change = new ChangeZone
            {
                OldZoneGuid = new AdGuid(AgentSettings.Zone),
                IsLocalLeave = true,
                UserSid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null),
                AlternateUser = true
            };

            change.Validate(false, true, null, "dc.invalid");
            var error = Record.Exception(() => Assert.Equal(ChangeZoneResult.Success, change.Run(false, true, null, "dc.invalid")));
            // The audit trail names the current Windows user (WindowsIdentity.User), which Mono
            // does not implement; on Windows the leave returns Success.
            if (error != null)
                Assert.IsType<NotImplementedException>(error);

            Assert.Equal(string.Empty, AgentSettings.Zone);
            Assert.Null(AgentSettings.ComputerScp);
            Assert.True(string.IsNullOrEmpty(AgentSettings.ZoneCanonicalName));
        }

        [Fact]
        public void CancelledChangeLeavesTheSettings()
        {
            AgentSettings.Zone = Zone.ToString();
            var change = new ChangeZone { OldZoneGuid = Zone, IsLocalLeave = true };
            Assert.Throws<OperationCanceledException>(() => change.Run(false, true, new Cancelled(), null));
            Assert.Equal(Zone.ToString(), AgentSettings.Zone);
        }

        private class Cancelled : ICancellationToken
        {
            public void ThrowIfCancellationRequested()
            {
                throw new OperationCanceledException();
            }
        }
    }
}
