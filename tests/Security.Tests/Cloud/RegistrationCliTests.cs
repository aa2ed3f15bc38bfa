using System.Diagnostics;
using System.IO;
using Xunit;

namespace Security.Tests.Cloud
{
    /// <summary>
    /// The registration tool checks its arguments before it goes to the cloud.
    /// </summary>
    public class RegistrationCliTests
    {
        private static string Run(string args)
        {
            string exe = Path.Combine(ProxyHostTests.RepoRoot(), "086_CliRegistration", "bin", "Debug", "net48", "Zalmevik.Cloud.ProxyRegisterCli.exe");
            var p = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + args) { UseShellExecute = false, RedirectStandardOutput = true });
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output;
        }

        [Theory]
        [InlineData("user=admin pass=secret", "You must supply a value for URL")]
        [InlineData("url=https://127.0.0.1/ user=admin pass=secret cloudlocation=mars", "Error: Invalid cloudlocation value 'mars'")]
        public void RefusesIncompleteArguments(string args, string message)
        {
            string output = Run(args);

            Assert.Contains(message, output);
            Assert.Contains("ValidateAndSetArgs failed, cannot continue.", output);
        }
    }
}
