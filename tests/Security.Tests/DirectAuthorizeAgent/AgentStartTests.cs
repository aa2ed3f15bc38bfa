using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml;
using Microsoft.Win32;
using Xunit;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Agent.Service;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.Garratia;

namespace Security.Tests.DirectAuthorizeAgent
{
    /// <summary>
    /// The agent (058) as AgentServer.Start builds it once past its LocalSystem check: the role
    /// source from the settings, then AgentCore, whose start sets the state from the join settings.
    /// Each test has its own Mono registry key and cache folder.
    /// </summary>
    [Collection("Registry")]
    public class AgentStartTests : IDisposable
    {
        private const string AgentKey = @"Software\Zalmevik\DirectAuthorize\Agent";
        private const string RoleFile = @"<root><zones><zone>
  <name>Lab</name>
  <description>Test zone</description>
  <roleDefinitions><roleDefinition>
    <name>Console Admins</name>
    <logonType>Console</logonType>
    <rights><rightReference>Run Notepad/Lab</rightReference></rights>
  </roleDefinition></roleDefinitions>
  <rightDefinitions><rightDefinition type='application'>
    <name>Run Notepad</name>
    <runAs type='self' />
    <application>notepad.exe</application>
  </rightDefinition></rightDefinitions>
  <roleAssignments><roleAssignment>
    <upn type='group'>AllWindows</upn>
    <roleReference>Console Admins/Lab</roleReference>
  </roleAssignment></roleAssignments>
</zone></zones></root>";

        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "dzagent-start-" + Guid.NewGuid().ToString("N"));
        private readonly string m_cacheDirectory;
        private string m_roleFile;

        public AgentStartTests()
        {
            DeleteAgentKey();
            m_cacheDirectory = Path.Combine(m_dir, "cache");
            Directory.CreateDirectory(m_dir);
            AgentSettings.CacheDirectory = m_cacheDirectory;
        }

        public void Dispose()
        {
            DeleteAgentKey();
            Directory.Delete(m_dir, true);
        }

        // Mono's registry can take a key that another thread closes at that moment for one marked
        // for deletion; the delete is then tried once more.
        private static void DeleteAgentKey()
        {
            try
            {
                Registry.LocalMachine.DeleteSubKeyTree(AgentKey, false);
            }
            catch (IOException)
            {
                Registry.LocalMachine.DeleteSubKeyTree(AgentKey, false);
            }
        }

        [Fact]
        public void AnUnjoinedAgentIsNotJoinedToAZone()
        {
            using (AgentCore core = StartAgent())
            {
                Assert.Equal(AgentState.NotJoinedToZone, core.GetAgentState());
                var ex = Assert.Throws<TargetInvocationException>(() => Dispatch(core, "ProcessAdminMessage", new DumpCacheRequest()));
                Assert.IsType<NotJoinedException>(ex.InnerException);
            }
        }

        [Fact]
        public void TheRoleFileSettingRunsTheAgentOnItsZone()
        {
            JoinTheRoleFileZone();
            using (AgentCore core = StartAgent())
            {
                Assert.Equal(AgentState.Connected, core.GetAgentState());
                var dump = (DumpCacheReply)Dispatch(core, "ProcessAdminMessage", new DumpCacheRequest());
                Assert.Equal("Lab", dump.ZoneHierarchy[0].Name);
                Assert.Equal("Console Admins/Lab", dump.LocalRoleAssignmentsList[0][0].RoleHandle);
                Assert.True(((IsLogonPermittedReply)Dispatch(core, "ProcessSystemMessage", SystemLogon())).IsPermitted);
            }
        }

        [Fact]
        public void DzdumpReadsTheCachesTheAgentWrote()
        {
            JoinTheRoleFileZone();
            using (AgentCore core = StartAgent())
            {
                Dispatch(core, "ProcessSystemMessage", SystemLogon());
                core.Stop();
            }

            string output;
            Assert.Equal(0, ConsoleToolsTests.Run("dzdump.exe", "/d=" + m_cacheDirectory + " /r /i", out output));
            Assert.DoesNotContain("File not found", output);
            Assert.Contains("Logon Permitted:    Console", output);
        }

        [Fact]
        public void ARoleFileKeepsTheLogonTypeAndTimesOfARole()
        {
            Assert.Equal(LogonType.Console, RoleFileSource(RoleFile.Replace(">Console<", ">console<"))
                .GetRoleDefinition("Console Admins/Lab").PermittedLogonTypes);
            var timed = RoleFileSource(RoleFile.Replace("<logonType>", "<availableTimes>FFFFFF</availableTimes><logonType>"));
            Assert.ThrowsAny<Exception>(() => timed.GetRoleDefinition("Console Admins/Lab"));
        }

        private void JoinTheRoleFileZone()
        {
            string path = Path.Combine(m_dir, "roles.xml");
            File.WriteAllText(path, RoleFile);
            AgentSettings.XmlRoleStubFilePath = path;
            AgentSettings.Zone = "Lab";
            m_roleFile = path;
        }

        /// <summary>
        /// The role source and agent as AgentServer.Start makes them, waited on until the start has
        /// set the state. XmlRoleSource's constructor asks the Windows ADSystemInfo COM object for
        /// the domain; where there is none, the source is made over the same document as the
        /// constructor would, with no domain. Mono has no ole32, and creating the COM object there
        /// aborts the process instead of throwing, so on Unix a role file is read that way at once.
        /// Mono's registry can lose a value that two threads read at once (one thread's close of
        /// the key drops the other's), and the start reads settings on several threads: the role
        /// file is the one this test set, and a joined agent that did not connect checks its zone
        /// once more, as it does after the zone check interval.
        /// </summary>
        private AgentCore StartAgent()
        {
            IRoleSource roleSource;
            string roleFile = m_roleFile;
            try
            {
                roleSource = !string.IsNullOrEmpty(roleFile) && Environment.OSVersion.Platform == PlatformID.Unix
                    ? RoleFileSource(File.ReadAllText(roleFile))
                    : (IRoleSource)typeof(AgentServer).GetMethod("CreateRoleSource", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            }
            catch (TargetInvocationException e) when (e.InnerException.StackTrace.Contains("XmlRoleSource..ctor"))
            {
                roleSource = RoleFileSource(File.ReadAllText(roleFile));
            }
            var core = new AgentCore(roleSource ?? new AdRoleSource());
            for (int i = 0; i < 300 && core.GetAgentState() == AgentState.Initializing; i++)
                Thread.Sleep(100);
            if (roleFile != null && core.GetAgentState() != AgentState.Connected)
            {
                core.CheckZoneConfiguration();
                for (int i = 0; i < 300 && core.GetAgentState() != AgentState.Connected; i++)
                    Thread.Sleep(100);
            }
            return core;
        }

        private static XmlRoleSource RoleFileSource(string xml)
        {
            var document = new XmlDocument();
            document.LoadXml(xml);
            var roleSource = (XmlRoleSource)FormatterServices.GetUninitializedObject(typeof(XmlRoleSource));
            SetField(roleSource, "m_roleDocument", document);
            SetField(roleSource, "m_domain", string.Empty);
            SetField(roleSource, "m_machine", Environment.MachineName);
            SetField(roleSource, "m_localhost", Dns.GetHostName().ToLower());
            SetField(roleSource, "m_currentUser", string.Empty);
            return roleSource;
        }

        private static void SetField(object target, string name, object value)
        {
            typeof(XmlRoleSource).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
        }

        /// <summary>
        /// A request handed to the dispatch of one of the agent's pipes, as the pipe does.
        /// </summary>
        private static AgentMessage Dispatch(AgentCore core, string dispatcher, AgentMessage request)
        {
            return (AgentMessage)typeof(AgentCore).GetMethod(dispatcher, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(core, new object[] { new ClientContext(), request });
        }

        /// <summary>
        /// A console logon of the local system account, whose all-users group is AllWindows.
        /// </summary>
        private static IsLogonPermittedRequest SystemLogon()
        {
            return new IsLogonPermittedRequest
            {
                UserName = "SYSTEM",
                UserSid = new SerializableSid("S-1-5-18"),
                GroupSids = new List<SidAndAttributes>(),
                LogonType = LogonType.Console
            };
        }
    }
}
