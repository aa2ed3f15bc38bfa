using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security;
using Microsoft.Win32;
using Xunit;
using Xunit.Abstractions;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Agent.Service;
using Zalmevik.DirectAuthorize.Common;
using CloudConfig = Zalmevik.DirectAuthorize.Mfa.CloudConfig;
using Zalmevik.Garratia;

namespace Security.Tests.DirectAuthorizeAgent
{
    /// <summary>
    /// The agent (058) created as AgentServer.Start creates it (past its LocalSystem check), handed
    /// the requests the agent client (038) sends, through their wire form, on the pipe the client
    /// sends them on. (Under Mono a pipe client's token cannot be read, so the client context
    /// carries none; the pipes themselves stop at WaitForPipeDrain.)
    /// </summary>
    [Collection("Registry")]
    public class AgentRequestTests : IDisposable
    {
        private const string AgentKey = @"Software\Zalmevik\DirectAuthorize\Agent";
        private readonly string m_cacheDirectory = Path.Combine(Path.GetTempPath(), "dzagent-cache-" + Guid.NewGuid().ToString("N"));
        private readonly ITestOutputHelper m_output;
        private readonly AgentCore m_agent;

        public AgentRequestTests(ITestOutputHelper output)
        {
            m_output = output;
            Registry.LocalMachine.DeleteSubKeyTree(AgentKey, false);
            AgentSettings.CacheDirectory = m_cacheDirectory;
            m_agent = new AgentCore(new ZoneSource("zoneA", "zoneB"));
        }

        public void Dispose()
        {
            m_agent.Stop();
            m_agent.Dispose();
            Registry.LocalMachine.DeleteSubKeyTree(AgentKey, false);
            if (Directory.Exists(m_cacheDirectory))
                Directory.Delete(m_cacheDirectory, true);
        }

        /// <summary>
        /// One request on the named pipe (User, Admin or System) and its reply, through their wire
        /// form.
        /// </summary>
        private AgentMessage Exchange(string pipe, AgentMessage request)
        {
            var processor = (Func<ClientContext, AgentMessage, AgentMessage>)Delegate.CreateDelegate(
                typeof(Func<ClientContext, AgentMessage, AgentMessage>), m_agent,
                typeof(AgentCore).GetMethod("Process" + pipe + "Message", BindingFlags.Instance | BindingFlags.NonPublic));
            AgentMessage received = AgentMessage.DeserializeMessage(new MemoryStream(request.ToByteArray()));
            AgentMessage reply = m_agent.ProcessMessage(new ClientContext { ProcessId = 4242, ThreadId = 7, SessionId = 1 }, received, processor);
            return AgentMessage.DeserializeMessage(new MemoryStream(reply.ToByteArray()));
        }

        private static bool IsUnexpected(AgentMessage reply)
        {
            var error = reply as AgentErrorReply;
            return error != null && error.ShortMessage.StartsWith("Unexpected request");
        }

        [Fact]
        public void EveryRequestTheClientSendsIsAnswered()
        {
            var requests = new List<Tuple<string, AgentMessage>>
            {
                Tuple.Create<string, AgentMessage>("User", new StartPrivilegeElevationRequest { Type = PrivilegeType.Application, Application = @"C:\Windows\notepad.exe", Arguments = string.Empty, DesktopName = "Default" }),
                Tuple.Create<string, AgentMessage>("User", new GetRolesForApplicationExRequest { Application = @"C:\Windows\notepad.exe", Arguments = string.Empty, RoleArgument = "admins/zoneA", NetworkRoleArguments = new List<string>(), DesktopName = "Default" }),
                Tuple.Create<string, AgentMessage>("User", new ElevatePrivilegeRequest { Application = @"C:\Windows\notepad.exe", Arguments = string.Empty, StartIn = @"C:\", RoleReference = new RoleReference("admins/zoneA"), NetworkRoleReferences = new List<RoleReference>(), DesktopName = "Default", StdinPipeName = string.Empty, StdoutPipeName = string.Empty, StderrPipeName = string.Empty }),
                Tuple.Create<string, AgentMessage>("User", new ResumeApplicationRequest { ThreadId = 7 }),
                Tuple.Create<string, AgentMessage>("User", new EndRunApplicationRequest { ProcessId = 4243 }),
                Tuple.Create<string, AgentMessage>("User", new RunAsRoleGracePeriodStatusRequest()),
                Tuple.Create<string, AgentMessage>("User", new RunAsRoleSuspendGracePeriodRequest { MFACategory = true, WindowsAuthCategory = true }),
                Tuple.Create<string, AgentMessage>("User", new AdvanceAuthenticationRequest { SessionId = Guid.NewGuid().ToString(), MechanismName = "OTP", AdvanceAuthentication = new RestPost.AdvanceAuthentication { Action = RestPost.AdvanceAuthentication.ANSWER } }),
                Tuple.Create<string, AgentMessage>("User", new GetMfaOfflineInfoRequest()),
                Tuple.Create<string, AgentMessage>("User", new RunAuthorizationCenterRequest { DesktopName = "Default" }),
                Tuple.Create<string, AgentMessage>("User", new NotifyZoneChangeRequest { ChangeType = ZoneChangeType.Unknown }),
                Tuple.Create<string, AgentMessage>("User", new NotifyTenantChangeRequest()),
                Tuple.Create<string, AgentMessage>("User", new NotifyPersonalizeChangeRequest { Hostname = "tenant.example", IssuerCert = new byte[] { 1, 2, 3 } }),
                Tuple.Create<string, AgentMessage>("User", new NotifyUnpersonalizeChangeRequest { Disconnected = true }),
                Tuple.Create<string, AgentMessage>("User", new NotifyUnpersonalizeDeviceRequest()),
                Tuple.Create<string, AgentMessage>("Admin", new SaveRadiusSharedSecretRequest { EncryptedSecret = string.Empty }),
            };
            foreach (var request in requests)
            {
                AgentMessage reply = Exchange(request.Item1, request.Item2);
                m_output.WriteLine("{0} -> {1}{2}", request.Item2.GetType().Name, reply.GetType().Name, reply);
                Assert.False(IsUnexpected(reply), request.Item2.GetType().Name);
            }
        }

        [Fact]
        public void AZoneChangeLoadsTheZoneTheJoinSettingsName()
        {
            AgentSettings.Zone = "zoneA";
            Assert.Equal(string.Empty, ((NotifyZoneChangeReply)Exchange("User", new NotifyZoneChangeRequest { ChangeType = ZoneChangeType.JoinZone })).ErrorMessage);
            Assert.Equal("zoneA", Assert.Single(ZoneHierarchy()).ZoneHandle);

            AgentSettings.Zone = "zoneB";
            Assert.Equal(string.Empty, ((NotifyZoneChangeReply)Exchange("User", new NotifyZoneChangeRequest { ChangeType = ZoneChangeType.ChangeZone })).ErrorMessage);
            Assert.Equal("zoneB", Assert.Single(ZoneHierarchy()).ZoneHandle);
            Assert.Equal(AgentState.Connected, AgentSettings.CurrentState);

            // A zone the source does not know is reported back.
            AgentSettings.Zone = "zoneC";
            Assert.Contains("zoneC", ((NotifyZoneChangeReply)Exchange("User", new NotifyZoneChangeRequest { ChangeType = ZoneChangeType.ChangeZone })).ErrorMessage);

            // After a leave the settings name no zone.
            AgentSettings.Zone = string.Empty;
            Assert.Equal(string.Empty, ((NotifyZoneChangeReply)Exchange("User", new NotifyZoneChangeRequest { ChangeType = ZoneChangeType.Leave })).ErrorMessage);
            Assert.Equal(AgentState.NotJoinedToZone, AgentSettings.CurrentState);
        }

        private List<Zone> ZoneHierarchy()
        {
            var provider = (IRoleProvider)typeof(AgentCore).GetField("m_roleProvider", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(m_agent);
            return provider.GetZoneHierarchy();
        }

        [Fact]
        public void TheRadiusSecretIsStoredWhereTheMfaCodeReadsItFromTheAdminPipeOnly()
        {
            string encrypted;
            using (var secret = new SecureString())
            {
                secret.ReadFrom("s3cret");
                encrypted = DPAPICrypt.Encrypt(DPAPICrypt.KeyType.LocalMachine, secret, DPAPICrypt.Entropy, DPAPICrypt.Entropy);
            }

            Assert.True(IsUnexpected(Exchange("User", new SaveRadiusSharedSecretRequest { EncryptedSecret = encrypted })));
            Assert.Equal(string.Empty, CloudConfig.ReadRadiusSharedSecret());

            Assert.IsType<SaveRadiusSharedSecretReply>(Exchange("Admin", new SaveRadiusSharedSecretRequest { EncryptedSecret = encrypted }));
            Assert.Equal("s3cret", CloudConfig.ReadRadiusSharedSecret());
        }

        [Fact]
        public void TheDirectAuditSessionIdIsTheOneOfTheSessionAsked()
        {
            const string auditKey = @"Software\Zalmevik\DirectAudit\Agent";
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(auditKey))
                key.SetValue("CurrentActiveSesssions", new[] { "11:audit-11", "1:audit-1" }, RegistryValueKind.MultiString);
            try
            {
                Assert.Equal("audit-1", ServerAudit.GetDASessionID(1));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(auditKey, false);
            }
        }

        /// <summary>
        /// Zones with no parent and no role assignments.
        /// </summary>
        private class ZoneSource : IRoleSource
        {
            private readonly HashSet<string> m_zones;

            public ZoneSource(params string[] zones) { m_zones = new HashSet<string>(zones); }

            public Zone GetZone(string zoneHandle) { return m_zones.Contains(zoneHandle) ? new Zone { Name = zoneHandle, ZoneHandle = zoneHandle } : null; }
            public RoleAssignmentList GetAllAssignments(string zoneHandle) { return new RoleAssignmentList(); }
            public IEnumerable<Result<SerializableSid, RoleAssignmentList>> GetRoleAssignments(IEnumerable<SerializableSid> sids) { throw new InvalidOperationException(); }
            public IEnumerable<Result<string, Assignee>> GetAssignees(string zoneHandle, IEnumerable<string> assigneeHandles) { throw new InvalidOperationException(); }
            public IEnumerable<Result<string, RoleDefinition>> GetRoleDefinitions(IEnumerable<string> roleHandles) { throw new InvalidOperationException(); }
            public IEnumerable<Result<string, Right>> GetRights(IEnumerable<string> rightHandles) { throw new InvalidOperationException(); }
        }
    }
}
