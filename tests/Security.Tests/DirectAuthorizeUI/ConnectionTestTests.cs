using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using Xunit;
using Zalmevik.Cloud.Tools.ConnectionTest;
using Zalmevik.Cloud.Tools.ConnectionTest.Gui;

namespace Security.Tests.DirectAuthorizeUI
{
    /// <summary>
    /// 057's checks against an HTTP server on loopback, written to the XML log as /o does.
    /// </summary>
    public class ConnectionTestTests
    {
        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Answers every request on the port with the given status until disposed.
        /// </summary>
        private sealed class Server : IDisposable
        {
            private readonly HttpListener m_listener = new HttpListener();
            public readonly Uri Url;

            public Server(int status)
            {
                Url = new Uri("http://localhost:" + FreePort() + "/");
                m_listener.Prefixes.Add(Url.ToString());
                m_listener.Start();
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            var ctx = m_listener.GetContext();
                            ctx.Response.StatusCode = status;
                            ctx.Response.Close();
                        }
                    }
                    catch (Exception) { }
                }) { IsBackground = true }.Start();
            }

            public void Dispose()
            {
                m_listener.Close();
            }
        }

        private static XElement RunToLog(Uri url)
        {
            var file = Path.GetTempFileName();
            try
            {
                var form = new MainForm(file);
                form.SetController(new CheckController(url));
                form.Run();
                return XElement.Load(file);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Theory]
        [InlineData(200)]
        [InlineData(503)]
        public void ChecksReachTheServiceAndWriteTheLog(int status)
        {
            using (var server = new Server(status))
            {
                var log = RunToLog(server.Url);
                var routines = log.Elements("Routine").ToList();
                Assert.Equal(3, routines.Count);
                var http = routines.Single(r => r.Element("Name").Value.StartsWith("Connect"));
                Assert.Equal("true", http.Element("Success").Value);
                Assert.Contains(http.Elements("Log"), l => l.Element("Message").Value.StartsWith("HTTP " + status));
                // The proxy check is skipped on loopback, which makes the run a warning.
                Assert.Equal("Warning", log.Element("Success").Value);
            }
        }

        [Fact]
        public void UnreachableServiceFailsTheRun()
        {
            var url = new Uri("http://localhost:" + FreePort() + "/");
            var log = RunToLog(url);
            var http = log.Elements("Routine").Single(r => r.Element("Name").Value.StartsWith("Connect"));
            Assert.Equal("false", http.Element("Success").Value);
            Assert.Contains(http.Elements("Log"), l => l.Element("Level").Value == ((int)ProgressLevel.Error).ToString());
            Assert.Equal("Fail", log.Element("Success").Value);
            Assert.StartsWith("Connect to the cloud service", log.Element("Result").Value);
        }

        [Theory]
        [InlineData(new[] { "/u", "/o", "out.xml" }, true, "out.xml")]
        [InlineData(new[] { "--user", "-output", "out.xml" }, true, "out.xml")]
        [InlineData(new[] { "/o" }, false, null)]
        public void SwitchesAndTheirValues(string[] args, bool user, string output)
        {
            Options.ParseArguments(args);
            Assert.Equal(user, Options.HasArgument(new[] { "user", "u" }));
            Assert.Equal(output, Options.GetArgument(new[] { "output", "o" }));
        }

        [Fact]
        public void ProgressWithTheSameIdSharesALine()
        {
            var panel = new RoutinePanel();
            panel.SetProgress("a", ProgressLevel.Info, "x");
            panel.SetProgress("a", ProgressLevel.Info, "y");
            panel.SetProgress("b", ProgressLevel.Info, "z");
            Assert.Equal("x y" + Environment.NewLine + "z", panel.ProgressHistory);
        }
    }
}
