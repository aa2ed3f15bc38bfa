using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using Microsoft.Win32;
using Xunit;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Agent.Service;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;

namespace Security.Tests.DirectAuthorizeAgent
{
    /// <summary>
    /// The agent's (058) role provider: a logon permission request names exactly one of console
    /// and remote (PowerShell remoting apart) before any zone data is read; the cached MFA check
    /// counts the user's groups.
    /// </summary>
    [Collection("Registry")]
    public class AgentRoleProviderTests : IDisposable
    {
        private const string AgentKey = @"Software\Zalmevik\DirectAuthorize\Agent";
        private readonly string m_cacheDirectory = Path.Combine(Path.GetTempPath(), "dzagent-cache-" + Guid.NewGuid().ToString("N"));

        public AgentRoleProviderTests()
        {
            Registry.LocalMachine.DeleteSubKeyTree(AgentKey, false);
            AgentSettings.CacheDirectory = m_cacheDirectory;
        }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(AgentKey, false);
            if (Directory.Exists(m_cacheDirectory))
                Directory.Delete(m_cacheDirectory, true);
        }

        [Theory]
        [InlineData(LogonType.NotSet)]
        [InlineData(LogonType.Console | LogonType.Remote)]
        public void IsLogonPermittedRefusesALogonTypeThatIsNotExactlyConsoleOrRemote(LogonType logonType)
        {
            using (var provider = new MemoryRoleProvider(new UnusedRoleSource()))
            {
                RoleReference role;
                bool shouldAudit;
                var sid = new SecurityIdentifier("S-1-5-21-1-2-3-1001");
                var ex = Assert.Throws<ArgumentException>(() =>
                    provider.IsLogonPermitted(1, sid, new List<SecurityIdentifier>(), logonType, false, out role, out shouldAudit));
                Assert.Equal("logonType", ex.ParamName);
            }
        }

        /// <summary>
        /// MFA is asked of the members of a group named in the zoneless MFA list: on a cache miss
        /// the cached check takes the user's groups from the token info, as the logon check does.
        /// </summary>
        [Fact]
        public void IsMfaRequiredForLogonFromCacheCountsTheUsersGroups()
        {
            var userSid = new SecurityIdentifier("S-1-5-21-1-2-3-1001");
            var groupSid = new SecurityIdentifier("S-1-5-21-1-2-3-2001");
            using (var key = Registry.LocalMachine.CreateSubKey(AgentKey))
            {
                key.SetValue(RegistrySchema.Agent.ZONELESS_MFA_ENABLED, "true");
                key.SetValue(RegistrySchema.Agent.ZONELESS_MFA_SIDS, groupSid.Value);
            }
            using (var provider = new MemoryRoleProvider(new UnusedRoleSource()))
            {
                // The token info as the agent keeps it for a user whose domain it cannot reach.
                var tokens = (CacheDictionary<string, AccessTokenInfo>)typeof(MemoryRoleProvider)
                    .GetField("m_accessTokenInfoNonExpiring", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(provider);
                tokens[userSid.Value] = new AccessTokenInfo
                {
                    PrimarySid = new SerializableSid(userSid),
                    SamName = new SamName("EXAMPLE", "user1"),
                    GroupSids = new List<SidAndAttributes> { new SidAndAttributes { Sid = new SerializableSid(groupSid) } }
                };

                Assert.True(provider.IsMfaRequiredForLogonFromCache(userSid));
                Assert.True(provider.IsMfaRequiredForLogonFromCache(userSid));
            }
        }

        /// <summary>
        /// The checks above come before any read of the role source.
        /// </summary>
        private class UnusedRoleSource : IRoleSource
        {
            public Zone GetZone(string zoneHandle) { throw new InvalidOperationException(); }
            public IEnumerable<Result<SerializableSid, RoleAssignmentList>> GetRoleAssignments(IEnumerable<SerializableSid> sids) { throw new InvalidOperationException(); }
            public RoleAssignmentList GetAllAssignments(string zoneHandle) { throw new InvalidOperationException(); }
            public IEnumerable<Result<string, Assignee>> GetAssignees(string zoneHandle, IEnumerable<string> assigneeHandles) { throw new InvalidOperationException(); }
            public IEnumerable<Result<string, RoleDefinition>> GetRoleDefinitions(IEnumerable<string> roleHandles) { throw new InvalidOperationException(); }
            public IEnumerable<Result<string, Right>> GetRights(IEnumerable<string> rightHandles) { throw new InvalidOperationException(); }
        }
    }
}
