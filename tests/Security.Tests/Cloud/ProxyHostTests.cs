using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

namespace Security.Tests.Cloud
{
    /// <summary>
    /// ProxyHost, started as its README says, loads and starts the plug-ins laid out in its
    /// ServicePlugins folder (the plug-in projects copy themselves there as they build).
    /// </summary>
    public class ProxyHostTests
    {
        internal static string RepoRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Security.sln")))
                dir = dir.Parent;
            return dir.FullName;
        }

        [Fact]
        public void StartsTheConnectorPluginsFromItsFolder()
        {
            string bin = Path.Combine(RepoRoot(), "077_ProxyHost", "bin", "Debug", "net48");
            var output = new StringBuilder();
            var started = new ManualResetEvent(false);
            var host = new Process
            {
                StartInfo = new ProcessStartInfo("mono", "ProxyHost.exe startMode=Direct")
                {
                    WorkingDirectory = bin,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    RedirectStandardInput = true
                }
            };
            host.OutputDataReceived += (s, e) =>
            {
                lock (output) output.AppendLine(e.Data);
                if (e.Data != null && e.Data.Contains("DsService is disabled in non-AD environment"))
                    started.Set();
            };
            host.Start();
            host.BeginOutputReadLine();
            try
            {
                started.WaitOne(TimeSpan.FromSeconds(60));
            }
            finally
            {
                host.Kill();
                host.WaitForExit();
            }

            string log;
            lock (output) log = output.ToString();
            foreach (var service in new[] { "Zalmevik.Cloud.Core.ADProxy.ADService", "Zalmevik.Cloud.Core.DsService.DsService", "Zalmevik.Cloud.Core.ProxySignalR.ProxyPlugin", "Zalmevik.Cloud.Saas.ProxyPlugin.ProxyPlugin", "Zalmevik.Cloud.iOS.Proxy.iOSProxyService" })
            {
                Assert.Contains("Starting service " + service, log);
            }
            Assert.Contains("ADService Start", log);
            // The mobile plug-in (082) is started and stays off outside a domain.
            Assert.Contains("Mobile service is disabled in non-AD environment", log);
            Assert.Contains(Path.Combine("ServicePlugins", "Zalmevik.Cloud.Core.ADProxy.dll"), log);
        }
    }
}
