extern alias audit;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Xunit;
using Zalmevik.DirectAudit;
using Zalmevik.DirectAudit.AuditTrail;
using Zalmevik.DirectAudit.Common.Dz;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.Vegas.Client;
using Zalmevik.Garratia.Vegas.Common;

namespace Security.Tests.DirectAudit
{
    /// <summary>
    /// The agent service (wdad, 104). Under Mono, Wdad.Start stops at its LocalSystem check
    /// (WindowsIdentity.User is not implemented), so these tests run what its initialization timer
    /// runs next: LoadModules (broker, wash and audit-trail modules) and ConnectDZAgent (the agent
    /// pipe), with the spool folder in a temporary place and no collector reachable; Stop ends it.
    /// </summary>
    [Collection("AgentRegistry")]
    public class WdadTests : IDisposable
    {
        private static readonly Guid AUDIT_TRAIL_MODULE = new Guid("{9EB91FEA-BE61-45e7-A13D-0A0F8DD0D366}");

        private readonly string m_spool = Path.Combine(Path.GetTempPath(), "wdad-" + Guid.NewGuid().ToString("N"));
        private readonly List<System.Diagnostics.TraceListener> m_listeners = Log.Listeners.Cast<System.Diagnostics.TraceListener>().ToList();
        private readonly Wdad m_wdad;

        public WdadTests()
        {
            AgentSettings.Delete();
            RegistryWriter.WriteMachineString(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.SPOOL_DIR, m_spool);
            m_wdad = new Wdad();
            Call("LoadModules");
            Call("ConnectDZAgent");
        }

        public void Dispose()
        {
            Call("Stop");
            m_wdad.Dispose();
            // Wdad adds its mail-slot listener to the process-wide log.
            foreach (var added in Log.Listeners.Cast<System.Diagnostics.TraceListener>().Except(m_listeners).ToList())
            {
                Log.Listeners.Remove(added);
            }
            AgentSettings.Delete();
        }

        private void Call(string method)
        {
            typeof(Wdad).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(m_wdad, null);
        }

        private IWdadModule Module(ModuleTyes type)
        {
            var modules = (Dictionary<ModuleTyes, IWdadModule>)typeof(Wdad).GetField("m_modules", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(m_wdad);
            return modules[type];
        }

        /// <summary>
        /// The client side of the audit trail library's agent target (AuditTrailTargetDb): version
        /// handshake, then one event with its fields in the order the agent reads them.
        /// </summary>
        private static int SendEvent(int port, string product, int eventId)
        {
            using (var connection = new TcpConnection(new TcpClient("localhost", port)))
            {
                connection.Write((byte)AuditTrailMessage.VersionExchange);
                connection.Write(1);
                connection.WriteFlush();
                int agentVersion = connection.ReadInt();

                connection.Write((byte)AuditTrailMessage.AddAuditTrail);
                connection.Write(product);
                connection.Write("DirectAudit - Windows");
                connection.Write(eventId);
                connection.Write(DateTime.UtcNow);
                connection.Write("host.example.test");
                connection.Write("alice@example.test");
                connection.Write("S-1-5-21-1-2-3-1001");
                connection.Write("");
                connection.Write(0);
                connection.Write("param".PadRight(100));
                connection.WriteFlush();
                return agentVersion;
            }
        }

        private List<byte[]> SpooledPackets()
        {
            for (int i = 0; i < 100; i++)
            {
                string file = Directory.GetFiles(Path.Combine(m_spool, "wash"), "*" + DBQ_Manager.FILE_EXTENSION).FirstOrDefault();
                if (file != null)
                {
                    // A copy to read (and dequeue) while the module may still write the original.
                    Directory.CreateDirectory(Path.Combine(m_spool, "copy"));
                    string copy = Path.Combine(m_spool, "copy", Path.GetFileName(file));
                    File.Copy(file, copy, true);
                    var packets = new List<byte[]>();
                    using (var queue = new DBQ_Manager(new SortedList<string, string> { { Path.GetFileName(copy), copy } }, DBQ_FIFO_MODE.ReadOnly))
                    {
                        byte[] descriptor = queue.GetDescriptor();
                        Assert.Equal(AUDIT_TRAIL_MODULE, new Guid(new MemoryReader(descriptor, 0, descriptor.Length, false).GetBytes()));
                        for (byte[] head = queue.GetHead(); head != null; head = queue.GetHead())
                        {
                            packets.Add(head);
                            queue.Dequeue();
                        }
                    }
                    if (packets.Count >= 2)
                    {
                        return packets;
                    }
                }
                Thread.Sleep(100);
            }
            return new List<byte[]>();
        }

        // The audit trail library finds the agent through the port in the registry; the agent
        // answers the handshake with its module version and spools the event for the collector.
        [Fact]
        public void AuditTrailPort_AnswersTheHandshakeAndSpoolsTheEventForTheCollector()
        {
            Assert.NotEqual(0, AgentSettings.CurrentPort);

            Assert.Equal(1, SendEvent(AgentSettings.CurrentPort, "Zalmevik Suite", 42));

            List<byte[]> packets = SpooledPackets();
            Assert.True(packets.Count >= 2, "the session opening and the event are spooled");
            Assert.Equal(1, packets[0][0]);
            var evt = new MemoryReader(packets[1], 0, packets[1].Length, true);
            Assert.Equal(2, evt.GetByte());
            Assert.Equal("Zalmevik Suite", evt.GetString());
            Assert.Equal("DirectAudit - Windows", evt.GetString());
            Assert.Equal(42, evt.GetInt32());
        }

        // An event argument the caller leaves null joins the parameter string as an empty value
        // instead of losing the event.
        [Fact]
        public void AuditTrailParameters_NullArgumentJoinsAsAnEmptyValue()
        {
            Assert.Equal(@"alice,,a\,b", AuditTrailUtil.ConvertToString("alice", null, "a,b"));
        }

        // Low disk space: the port is withdrawn from the registry and new connections are refused
        // until the space comes back.
        [Fact]
        public void LowDiskSpace_WithdrawsThePortAndRefusesClientsUntilSpaceReturns()
        {
            int port = AgentSettings.CurrentPort;
            // What Wdad.DiskSpaceCheck raises to every module (its disk query is Windows-only).
            IWdadModule auditTrail = Module(ModuleTyes.EAuditTrail);
            auditTrail.DiskSpaceCheckUpdate(this, new DiskSpaceCheckUpdateEventArgs(true, "low"));
            Assert.Equal(0, AgentSettings.CurrentPort);
            Assert.ThrowsAny<IOException>(() => SendEvent(port, "Zalmevik Suite", 1));

            auditTrail.DiskSpaceCheckUpdate(this, new DiskSpaceCheckUpdateEventArgs(false, "ok"));
            Assert.Equal(port, AgentSettings.CurrentPort);
            Assert.Equal(1, SendEvent(port, "Zalmevik Suite", 1));
        }

        // A pipe request the agent does not serve comes back as an error reply, not a failure of
        // the pipe server.
        [Fact]
        public void ProcessMessage_AnswersAnUnknownRequestWithAnErrorReply()
        {
            var reply = Assert.IsType<WdadErrorReply>(m_wdad.ProcessMessage(new UpdateAuditStateReply()));
            Assert.Contains("Don't know about request type", reply.ShortMessage);
        }

        // Requests from the DirectAuthorize agent about a session the agent does not audit: its
        // desktop list is acknowledged (and left out), a desktop switch is refused, and group
        // policy has no say on the session.
        [Fact]
        public void DzRequests_ForASessionTheAgentDoesNotAudit()
        {
            var desktop = new DesktopAuditInfo { DesktopName = "Default", DesktopGuid = Guid.NewGuid(), AlwaysAudit = true };
            var session = new SessionAuditInfo { SessionId = 7, SamName = new SamName(@"EXAMPLE\alice"), AlwaysAudit = true, DesktopAuditInfoList = new List<DesktopAuditInfo> { desktop } };

            Assert.IsType<UpdateAuditStateReply>(m_wdad.ProcessMessage(new UpdateAuditStateRequest { AuditState = new List<SessionAuditInfo> { session } }));
            var refused = Assert.IsType<WdadErrorReply>(m_wdad.ProcessMessage(new SwitchDesktopRequest { SessionId = 7, DesktopName = "Default", DesktopGuid = desktop.DesktopGuid }));
            Assert.Equal("Session 7 is not audited", refused.ShortMessage);
            var gp = Assert.IsType<GetGpAuditInfoReply>(m_wdad.ProcessMessage(new GetGpAuditInfoRequest { SessionId = 7 }));
            Assert.False(gp.IsGpOverrideAudit);
        }

        // With no installation configured (neither group policy nor locally), the broker gets no
        // collector and the agent reports "installation not configured" where 002 and the
        // DirectAuthorize agent read its state.
        [Fact]
        public void GetServers_WithoutAnInstallationReportsInstallationNotConfigured()
        {
            Assert.Empty(m_wdad.GetServers());
            Assert.Equal(audit::Zalmevik.DirectAudit.AuditDatabase.AgentState.InstallationNotConfigured, AgentSettings.CurrentState);
            Assert.Equal("The Agent has not been configured with an installation", AgentSettings.CurrentStateDescription);
        }

        // The newest session ping names type 4, the type a collector that does not know it
        // refuses ("Unknown application message type: '4'"), which makes the agent step down.
        [Fact]
        public void NewestSessionPing_CarriesTheTypeTheStepDownExpects()
        {
            var ping = new SessionPingMessage4(TimeSpan.FromMinutes(5), default(audit::Zalmevik.DirectAudit.AuditDatabase.AgentState), "", 0, 0, "1.0", "", null, null, null, null, null, null, null, null);
            Assert.Equal((byte)ApplicationMessageType.SessionPingExtended5, ping.ToArray()[0]);
            Assert.Equal((byte)ApplicationMessageType.SessionPing3, (byte)ApplicationMessageType.SessionPingExtended4);
        }
    }
}
