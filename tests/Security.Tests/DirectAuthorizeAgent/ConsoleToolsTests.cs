using System;
using System.Diagnostics;
using System.IO;
using Xunit;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;

namespace Security.Tests.DirectAuthorizeAgent
{
    /// <summary>
    /// The DirectAuthorize console tools (dzdiag, dzdump, dzinfo, dzflush, dzrefresh, dzleave), each run
    /// from its Main in a process of its own, as an admin runs them.
    /// The tools read the agent settings from the registry, so they run apart from the tests
    /// that write them.
    /// </summary>
    [Collection("Registry")]
    public class ConsoleToolsTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "dzdump-" + Guid.NewGuid().ToString("N"));

        public ConsoleToolsTests()
        {
            Directory.CreateDirectory(m_dir);
        }

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        internal static int Run(string exe, string arguments, out string output)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe);
            bool mono = Type.GetType("Mono.Runtime") != null;
            var startInfo = new ProcessStartInfo(mono ? "mono" : path, mono ? "\"" + path + "\" " + arguments : arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(startInfo))
            {
                output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        [Theory]
        [InlineData("dzdiag.exe", "Usage: dzdiag")]
        [InlineData("dzdump.exe", "Usage: dzdump")]
        [InlineData("dzinfo.exe", "Usage: dzinfo")]
        [InlineData("dzflush.exe", "Usage: dzflush")]
        [InlineData("dzrefresh.exe", "Usage: dzrefresh")]
        [InlineData("dzleave.exe", "Usage: dzleave")]
        public void HelpPrintsUsageAndBadSwitchFails(string exe, string usage)
        {
            string output;
            Assert.Equal(0, Run(exe, "/h", out output));
            Assert.StartsWith(usage, output.TrimStart());

            Assert.Equal(1, Run(exe, "/q", out output));
            Assert.Contains(usage, output);
        }

        [Fact]
        public void DzdumpReadsTheCacheFiles()
        {
            int prefix = AgentSettings.CacheKeyPrefixLength;
            using (var sids = new SerializedBTree<SamName>(new BTree(Path.Combine(m_dir, FileNames.Sids), FileMode.Create, prefix)))
            {
                sids["S-1-5-21-1-2-3-1001"] = new SamName(@"ACME\alice");
                sids.AddException("S-1-5-21-1-2-3-1002", new Error(new InvalidOperationException("no such account")));
                sids.Commit();
            }
            using (var names = new SerializedBTree<SerializableSid>(new BTree(Path.Combine(m_dir, FileNames.Names), FileMode.Create, prefix)))
            {
                names["acme\\alice"] = new SerializableSid("S-1-5-21-1-2-3-1001");
                names.Commit();
            }

            string output;
            Assert.Equal(0, Run("dzdump.exe", "/d=" + m_dir + " /s /n", out output));
            Assert.Contains("S-1-5-21-1-2-3-1001", output);
            Assert.Contains(@"ACME\alice", output);
            Assert.Contains("no such account", output);
            Assert.Contains(@"acme\alice", output);
        }

        [Fact]
        public void DzdumpRefusesAWidthWithoutValue()
        {
            string output;
            Assert.Equal(1, Run("dzdump.exe", "/w", out output));
            Assert.Contains("Invalid option - '/w'", output);
        }

        [Fact]
        public void DzdumpRefusesAMissingCacheDirectory()
        {
            string output;
            Assert.Equal(1, Run("dzdump.exe", "/d=" + Path.Combine(m_dir, "nothing"), out output));
            Assert.Contains("Specified cache directory doesn't exist", output);
        }

        [Theory]
        [InlineData("dzflush.exe", "", "Unable to flush the cache data")]
        [InlineData("dzrefresh.exe", "", "Unable to refresh the cache data")]
        [InlineData("dzleave.exe", "/f", "Agent has not joined to any zone")]
        public void ToolReportsAnAgentItCannotReach(string exe, string arguments, string message)
        {
            string output;
            Assert.Equal(1, Run(exe, arguments, out output));
            Assert.Contains(message, output);
        }
    }
}
