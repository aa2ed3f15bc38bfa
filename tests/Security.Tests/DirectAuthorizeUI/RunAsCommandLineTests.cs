using System;
using System.IO;
using System.Reflection;
using Xunit;
using Zalmevik.DirectAuthorize.Common;

namespace Security.Tests.DirectAuthorizeUI
{
    /// <summary>
    /// How runasrole (048) and run with alternate account (049) take the application and
    /// its arguments from their command line (042 CommandLine). The launch itself goes through
    /// the agent on a domain-joined Windows computer.
    /// </summary>
    public class RunAsCommandLineTests
    {
        private static string Raw(string commandLine, int index)
        {
            var method = typeof(CommandLine).GetMethod("ExtractRawArguments", BindingFlags.Static | BindingFlags.NonPublic, null, new[] { typeof(string), typeof(int) }, null);
            return (string)method.Invoke(null, new object[] { commandLine, index });
        }

        [Theory]
        // runasrole /role:r/z app args: the arguments start at token 3, as typed
        [InlineData("runasrole.exe /role:r1/z1 cmd.exe /k  \"dir  c:\\\"", 3, "/k  \"dir  c:\\\"")]
        [InlineData("\"C:\\Program Files\\dz\\runasrole.exe\" /wait \"my app.exe\" a b ", 3, "a b ")]
        [InlineData("runasalternateaccount.exe /account:svc app.exe", 3, "")]
        public void TheApplicationArgumentsAreKeptAsTyped(string commandLine, int index, string expected)
        {
            Assert.Equal(expected, Raw(commandLine, index));
        }

        [Fact]
        public void ABareApplicationNameIsFoundWithThePathExtensions()
        {
            string dir = Path.Combine(Path.GetTempPath(), "runas-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string pathExt = Environment.GetEnvironmentVariable("PATHEXT");
            try
            {
                File.WriteAllText(Path.Combine(dir, "tool.CMD"), "@echo off");
                Environment.SetEnvironmentVariable("PATHEXT", ".EXE;.CMD");
                string args = "/x", cwd = dir, full;

                CommandLine.ExtractFullPathApplicationAndArguments("tool", out full, ref args, ref cwd);
                Assert.Equal(Path.Combine(dir, "tool.CMD"), full);
                Assert.Equal("/x", args);

                Assert.Throws<FileNotFoundException>(() => CommandLine.ExtractFullPathApplicationAndArguments("missing-tool", out full, ref args, ref cwd));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATHEXT", pathExt);
                Directory.Delete(dir, true);
            }
        }
    }
}
