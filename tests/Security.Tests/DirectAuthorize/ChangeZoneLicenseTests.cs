using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.Reflection;
using Microsoft.Win32;
using Xunit;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.PowerShell;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;

namespace Security.Tests.DirectAuthorize
{
    /// <summary>
    /// A join asks the licensing service for this computer's licence before any directory is
    /// contacted; the service's stand-in finds none, so every join is refused and nothing changes.
    /// </summary>
    [Collection("Registry")]
    public class ChangeZoneLicenseTests : IDisposable
    {
        private const string AgentKey = @"Software\Zalmevik\DirectAuthorize\Agent";
        private static readonly AdGuid Old = new AdGuid("contoso.test/3f2504e0-4f89-11d3-9a0c-0305e82c3301");
        private static readonly AdGuid New = new AdGuid("contoso.test/6b29fc40-ca47-1067-b31d-00dd010662da");
        private static readonly AdGuid Scp = new AdGuid("contoso.test/9a0c0305-4f89-11d3-9a0c-0305e82c3301");
        private readonly LoggingLevel m_level = Log.LoggingLevel;

        public ChangeZoneLicenseTests()
        {
            Registry.LocalMachine.DeleteSubKeyTree(AgentKey, false);
        }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(AgentKey, false);
            Log.LoggingLevel = m_level;
        }

        [Fact]
        public void JoinWithoutALicenceIsRefusedAndChangesNothing()
        {
            AgentSettings.Zone = Old.ToString();
            AgentSettings.ZoneCanonicalName = "contoso.test/Zones/Global";
            AgentSettings.ComputerScp = Scp;

            // A move to another zone, as 040's dialog and 055's wizard run it: refused before the
            // old zone is left.
            var change = new ChangeZone { OldZoneGuid = Old, NewZoneGuid = New };
            Assert.Throws<NoLicenseException>(() => change.Validate(true, true, null, "dc.invalid"));
            Assert.Throws<NoLicenseException>(() => change.Run(true, true, null, "dc.invalid"));

            // Join-CdmZone, with PowerShell's part played: the pipeline's three steps.
            var cmdlet = new JoinCdmZone { CanonicalName = "contoso.test/Zones/Other", DomainController = "dc.invalid" };
            foreach (string step in new[] { "BeginProcessing", "ProcessRecord", "EndProcessing" })
                typeof(JoinCdmZoneCmdlet).GetMethod(step, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(cmdlet, null);

            Assert.Equal(1, cmdlet.Errors);
            Assert.Equal("Failed to join to the zone.", cmdlet.Warnings[0]);
            Assert.StartsWith("Valid Zalmevik license information for this computer was not found.", cmdlet.Warnings[1]);
            Assert.Equal(Old.ToString(), AgentSettings.Zone);
            Assert.Equal("contoso.test/Zones/Global", AgentSettings.ZoneCanonicalName);
            Assert.Equal(Scp.ToString(), AgentSettings.ComputerScp.ToString());
        }

        /// <summary>
        /// The host's streams. PowerShellStandard.Library's reference ErrorRecord keeps no
        /// exception, so an error is only counted.
        /// </summary>
        private class JoinCdmZone : JoinCdmZoneCmdlet
        {
            public readonly List<string> Warnings = new List<string>();
            public int Errors;

            protected override void WriteWarning(string text)
            {
                Warnings.Add(text);
            }

            protected override void WriteError(ErrorRecord errorRecord)
            {
                Errors++;
            }
        }
    }
}
