extern alias audit;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using Zalmevik.DirectAudit.Common.Dz;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.Garratia;
using AgentState = audit::Zalmevik.DirectAudit.AuditDatabase.AgentState;

namespace Security.Tests.DirectAudit
{
    /// <summary>
    /// The agent settings and messages that the agent configuration (001), diagnostics (002)
    /// and agent service (104) rest on. Settings live in Mono's machine registry.
    /// </summary>
    [Collection("AgentRegistry")]
    public class AgentLogicTests : IDisposable
    {
        public AgentLogicTests()
        {
            AgentSettings.Delete();
        }

        public void Dispose()
        {
            AgentSettings.Delete();
        }

        private static void SetAgentValue(string name, string value)
        {
            RegistryWriter.WriteMachineString(RegistrySchema.Agent.AGENT_KEY, name, value);
        }

        [Fact]
        public void InstallationId_RoundTrips_EmptyIsUnset_AndDeleteClearsIt()
        {
            Guid id = Guid.NewGuid();
            AgentSettings.InstallationId = id;
            Assert.Equal(id, AgentSettings.InstallationId);

            AgentSettings.InstallationId = Guid.Empty;
            Assert.Equal(Guid.Empty, AgentSettings.InstallationId);

            // /unconfigure: Delete removes the whole agent key.
            AgentSettings.InstallationId = id;
            AgentSettings.Delete();
            Assert.Equal(Guid.Empty, AgentSettings.InstallationId);
        }

        [Fact]
        public void InstallationId_NotAGuid_Throws()
        {
            SetAgentValue(RegistrySchema.Agent.INSTALLATION_ID, "not-a-guid");
            Assert.Throws<FormatException>(() => AgentSettings.InstallationId);
        }

        [Fact]
        public void Export_ListsInstallationIdWithItsValue()
        {
            Guid id = Guid.NewGuid();
            AgentSettings.InstallationId = id;
            string export = AgentSettings.Export();
            Assert.Contains(RegistrySchema.Agent.AGENT_KEY + ":" + RegistrySchema.Agent.INSTALLATION_ID + ":" + id, export);
        }

        [Fact]
        public void GetMaxFormatString_NamesEachStoredColourDepth()
        {
            var names = new HashSet<string>();
            foreach (int format in new[] { 0, 1, 2, 4 })
            {
                Assert.False(string.IsNullOrEmpty(AgentSettings.GetMaxFormatString(format)));
                names.Add(AgentSettings.GetMaxFormatString(format));
            }
            Assert.Equal(4, names.Count);
            // The old stored value 3 still reads as 16 bpp; an unknown value has no name.
            Assert.Equal(AgentSettings.GetMaxFormatString(2), AgentSettings.GetMaxFormatString(3));
            Assert.Equal(string.Empty, AgentSettings.GetMaxFormatString(99));
        }

        /// <summary>
        /// Without group policy (none applies on this machine) the local audit and no-audit lists
        /// decide; a session whose token holds none of the listed SIDs is audited unless only an
        /// audit list is set.
        /// </summary>
        [Theory]
        [InlineData(null, null, true)]
        [InlineData("S-1-5-21-1-2-3-1001", null, false)]
        [InlineData(null, "S-1-5-21-1-2-3-1001", true)]
        [InlineData("not-a-sid", null, true)]
        public void UserIsAudited_FollowsTheLocalLists(string auditList, string noAuditList, bool expected)
        {
            if (auditList != null) SetAgentValue(RegistrySchema.Agent.AUDIT_LIST, auditList);
            if (noAuditList != null) SetAgentValue(RegistrySchema.Agent.NO_AUDIT_LIST, noAuditList);
            Assert.Equal(expected, new AuditedUserHelper().UserIsAudited(null));
        }

        /// <summary>
        /// The agent counts the machine as cloud-joined only when an enrollment id is stored; an
        /// empty one, quoted or not, is no enrollment.
        /// </summary>
        [Theory]
        [InlineData("", false)]
        [InlineData("\"\"", false)]
        [InlineData("\"client-1\"", true)]
        public void IsCJoined_NeedsANonEmptyEnrollmentId(string enrollmentId, bool joined)
        {
            RegistryWriter.WriteMachineString(RegistrySchema.ZalmevikClient.AGENT_KEY, RegistrySchema.ZalmevikClient.OauthClientID, enrollmentId);
            try
            {
                Assert.Equal(joined, ZalmevikClientHelper.IsCJoined);
            }
            finally
            {
                RegistryWriter.WriteMachineString(RegistrySchema.ZalmevikClient.AGENT_KEY, RegistrySchema.ZalmevikClient.OauthClientID, null);
            }
        }

        [Fact]
        public void SessionPing_RoundTrips_WholeSecondsOnly()
        {
            DateTime started = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            var ping = new SessionPingMessage(TimeSpan.FromSeconds(90.7), AgentState.Running, "ok", started);
            var back = (SessionPingMessage)ApplicationMessage.CreateApplicationMessage(ping.ToArray());
            Assert.Equal(TimeSpan.FromSeconds(90), back.ExpirationInterval);
            Assert.Equal(AgentState.Running, back.AgentState);
            Assert.Equal("ok", back.AgentStateDescription);
        }

        [Fact]
        public void ApplicationMessage_UnknownType_Throws()
        {
            Assert.Throws<InvalidDataException>(() => ApplicationMessage.CreateApplicationMessage(new byte[] { 0xEE }));
        }

        [Fact]
        public void WdadMessage_ReplyRoundTrips_UnknownIdThrows()
        {
            var reply = new GetGpAuditInfoReply { IsGpOverrideAudit = true, IsGpAudited = false };
            var back = (GetGpAuditInfoReply)WdadMessage.DeserializeMessage(new MemoryStream(Serializable.Serialize(reply)));
            Assert.True(back.IsGpOverrideAudit);
            Assert.False(back.IsGpAudited);

            Assert.ThrowsAny<Exception>(() => WdadMessage.DeserializeMessage(new MemoryStream(new byte[] { 0x99, 0x00 })));
        }

        [Fact]
        public void DesktopList_KeepsTheNewListAndHandsBackOnlyTheDesktopsItDidNotKnow()
        {
            Guid a = Guid.NewGuid(), b = Guid.NewGuid();
            var first = new Dictionary<Guid, DesktopInfo> { { a, new DesktopInfo(a, "Default") } };
            var list = new DesktopList(first);
            var second = new Dictionary<Guid, DesktopInfo> { { a, new DesktopInfo(a, "Default") }, { b, new DesktopInfo(b, "Secure") } };
            Dictionary<Guid, DesktopInfo> added = null;
            Assert.True(list.UpdateDesktopList(second, ref added));
            Assert.Equal(new[] { b }, added.Keys.ToArray());
            Assert.Equal("Secure", added[b].Name);
            Assert.NotSame(second[b], added[b]);

            // The second list is now the known one: updating with it again finds nothing new.
            Dictionary<Guid, DesktopInfo> addedAgain = null;
            Assert.True(list.UpdateDesktopList(second, ref addedAgain));
            Assert.Empty(addedAgain);
        }
    }
}
