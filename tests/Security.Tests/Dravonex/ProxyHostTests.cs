using System;
using System.Collections.Generic;
using System.IO;
using Xunit;
using Zalmevik.Dravonex.ServiceModel.Hosting;
using Zalmevik.Dravonex.ServiceModel.Service;

namespace Security.Tests.Dravonex
{
    /// <summary>
    /// A plug-in as 077 ProxyHost loads them from its ServicePlugins folder.
    /// </summary>
    public class RecordingPlugin : ICfw2Service
    {
        public static readonly List<string> Events = new List<string>();

        public void Start(string[] args) { lock (Events) Events.Add("Start " + string.Join(",", args)); }
        public void Stop() { lock (Events) Events.Add("Stop"); }
        public void Pause() { lock (Events) Events.Add("Pause"); }
        public void Continue() { lock (Events) Events.Add("Continue"); }
        public void Shutdown() { lock (Events) Events.Add("Shutdown"); }
        public bool PowerEvent(PowerChangeEvent powerEvent) { lock (Events) Events.Add("Power " + powerEvent); return true; }
        public void SessionChange(SessionChangeEvent changeEvent, int sessionId) { lock (Events) Events.Add("Session " + changeEvent); }
        public void WebEvent(WebEvent eventType, object sender, EventArgs args) { }
    }

    public class FailingPlugin : ICfw2Service
    {
        public void Start(string[] args) => throw new InvalidOperationException("cannot start");
        public void Stop() { }
        public void Pause() { }
        public void Continue() { }
        public void Shutdown() { }
        public bool PowerEvent(PowerChangeEvent powerEvent) => false;
        public void SessionChange(SessionChangeEvent changeEvent, int sessionId) { }
        public void WebEvent(WebEvent eventType, object sender, EventArgs args) { }
    }

    /// <summary>
    /// 014 Cfw2ServiceHost (the body of 077 ProxyHost): finds the ICfw2Service plug-ins of its
    /// plug-in folders through PluginFactory and passes them the service's life-cycle events.
    /// </summary>
    public class ProxyHostTests
    {
        private static Cfw2ServiceHost NewHost()
        {
            var host = new Cfw2ServiceHost { ServiceName = "adproxy-test", AutoConfigureLog4Net = false };
            host.AddPluginDirectory(Path.GetDirectoryName(typeof(RecordingPlugin).Assembly.Location));
            host.AddPluginDirectory(Path.Combine(Path.GetTempPath(), "no-such-plugin-folder"));
            return host;
        }

        [Fact]
        public void Host_StartsAndStopsEveryPluginInItsFolder()
        {
            lock (RecordingPlugin.Events) RecordingPlugin.Events.Clear();
            var host = NewHost();

            host.Start(new[] { "startMode=Direct" });

            Assert.Contains(typeof(RecordingPlugin).FullName, host.LoadedPlugins);
            Assert.Contains(typeof(FailingPlugin).FullName, host.LoadedPlugins);
            Assert.Contains("Start startMode=Direct", RecordingPlugin.Events);

            host.Stop();
            Assert.Equal("Stop", RecordingPlugin.Events[RecordingPlugin.Events.Count - 1]);
        }

        [Fact]
        public void Host_FailingPlugin_StopsStartOnlyWhenAskedTo()
        {
            var host = NewHost();
            Assert.Throws<InvalidOperationException>(() => host.Start(new string[0], true));

            var tolerant = NewHost();
            tolerant.Start(new string[0], false);
            Assert.Equal(2, tolerant.Services.Count);
            tolerant.Stop();
        }
    }
}
