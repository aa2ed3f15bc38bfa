using System;
using Microsoft.Win32;
using Xunit;
using Zalmevik.DirectAuthorize.Common;

namespace Security.Tests.DirectAuthorize
{
    /// <summary>
    /// Agent settings read from the registry (Mono's registry here) through RegistrySchema: the
    /// agent key, the group-policy key that overrides it, and the defaults.
    /// </summary>
    [Collection("Registry")]
    public class AgentSettingsTests : IDisposable
    {
        private const string AgentKey = @"Software\Zalmevik\DirectAuthorize\Agent";
        private const string PolicyKey = @"Software\Policies\Zalmevik\DirectAuthorize\Agent";

        public AgentSettingsTests()
        {
            Cleanup();
        }

        public void Dispose()
        {
            Cleanup();
        }

        private static void Cleanup()
        {
            Registry.LocalMachine.DeleteSubKeyTree(AgentKey, false);
            Registry.LocalMachine.DeleteSubKeyTree(PolicyKey, false);
        }

        private static void Set(string key, string name, object value)
        {
            using (var k = Registry.LocalMachine.CreateSubKey(key))
            {
                k.SetValue(name, value);
            }
        }

        [Fact]
        public void SettingIsReadFromTheAgentKey()
        {
            Assert.Equal(TimeSpan.FromSeconds(RegistrySchema.Agent.CONNECT_AGENT_TIMEOUT_DEFAULT), AgentSettings.ConnectAgentTimeout);
            Set(AgentKey, RegistrySchema.Agent.CONNECT_AGENT_TIMEOUT, 7);
            Assert.Equal(TimeSpan.FromSeconds(7), AgentSettings.ConnectAgentTimeout);
        }

        [Fact]
        public void GroupPolicyValueOverridesTheLocalValue()
        {
            Set(AgentKey, RegistrySchema.Agent.CONNECT_AGENT_TIMEOUT, 7);
            Set(PolicyKey, RegistrySchema.Agent.CONNECT_AGENT_TIMEOUT, 30);
            Assert.Equal(TimeSpan.FromSeconds(30), AgentSettings.ConnectAgentTimeout);
        }

        [Theory]
        [InlineData(null, OfflineMfaState.Optional)]
        [InlineData("disabled", OfflineMfaState.Disabled)]
        [InlineData("MfaNotAllowed", OfflineMfaState.MfaNotAllowed)]
        [InlineData("sometimes", OfflineMfaState.Optional)]
        public void OfflineMfaModeIsParsedByName(string stored, OfflineMfaState expected)
        {
            if (stored != null)
                Set(AgentKey, RegistrySchema.Agent.OFFLINE_MFA_MODE, stored);
            Assert.Equal(expected, AgentSettings.OfflineMfaModeLogin);
        }

        [Fact]
        public void DefaultCacheDirectoryIsExpanded()
        {
            string programData = Environment.GetEnvironmentVariable("ProgramData");
            Environment.SetEnvironmentVariable("ProgramData", programData ?? "/tmp/programdata");
            try
            {
                Assert.StartsWith(Environment.GetEnvironmentVariable("ProgramData"), AgentSettings.CacheDirectory);
                Assert.DoesNotContain("%", AgentSettings.CacheDirectory);
            }
            finally
            {
                Environment.SetEnvironmentVariable("ProgramData", programData);
            }
        }

        [Fact]
        public void AnalyticsSettingsFallBackToTheirDefaults()
        {
            Assert.Equal(RegistrySchema.Agent.ANALYITICS_AVAILABILITY_DEFAULT, AgentSettings.AnalyticsAvailability);
            Assert.Equal(RegistrySchema.Agent.HIDE_ANALYTICS_CMD_ARGUMENTS_DEFAULT, AgentSettings.HideAnalyticsCmdArguments);
        }

        [Fact]
        public void WrittenSettingIsReadBack()
        {
            AgentSettings.Zone = "contoso.test/3f2504e0-4f89-11d3-9a0c-0305e82c3301";
            using (var k = Registry.LocalMachine.OpenSubKey(AgentKey))
            {
                Assert.Equal("contoso.test/3f2504e0-4f89-11d3-9a0c-0305e82c3301", k.GetValue(RegistrySchema.Agent.ZONE));
            }
        }
    }
}
