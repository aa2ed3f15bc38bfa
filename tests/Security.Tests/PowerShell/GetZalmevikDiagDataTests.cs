using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Xunit;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows.PowerShell.Commands;

namespace Security.Tests.PowerShell
{
    /// <summary>
    /// Plays the PowerShell host's part for Get-ZalmevikDiagData: binds the parameters and calls
    /// the cmdlet's ProcessRecord, as the pipeline does for one input record.
    /// </summary>
    public class GetZalmevikDiagDataTests : IDisposable
    {
        private const string COMMON_KEY = @"Software\Zalmevik Common Settings";
        private readonly string m_product = "Test" + Guid.NewGuid().ToString("N");
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "diag_" + Guid.NewGuid().ToString("N"));
        private readonly StringWriter m_log = new StringWriter();
        private readonly TextWriterTraceListener m_listener;
        private readonly LoggingLevel m_level = Log.LoggingLevel;
        // Raw handlers that other parts loaded into this test process hook onto Log (and reset its level);
        // a PowerShell process running the cmdlet has none of them.
        private static readonly FieldInfo s_rawField = typeof(Log).GetField("RawTraceListeners", BindingFlags.Static | BindingFlags.NonPublic);
        private readonly object m_raw = s_rawField.GetValue(null);

        public GetZalmevikDiagDataTests()
        {
            Directory.CreateDirectory(m_dir);
            m_listener = new TextWriterTraceListener(m_log);
            Log.Listeners.Add(m_listener);
            s_rawField.SetValue(null, null);
            // A PowerShell process has CmdletBase's levels from its first cmdlet on; other tests of this process change them.
            Log.LoggingLevel = LoggingLevel.Verbose | LoggingLevel.Information | LoggingLevel.Warning | LoggingLevel.Error;
        }

        public void Dispose()
        {
            Log.Listeners.Remove(m_listener);
            Log.LoggingLevel = m_level;
            s_rawField.SetValue(null, m_raw);
            Registry.LocalMachine.DeleteSubKeyTree(COMMON_KEY + "\\" + m_product, false);
        }

        /// <summary>
        /// A terminating error ends the record; PowerShellStandard.Library's reference
        /// ErrorRecord holds no exception, so here it ends in an exception of its own.
        /// </summary>
        private static void ProcessRecord(GetZalmevikDiagData cmdlet)
        {
            try
            {
                typeof(GetZalmevikDiagData).GetMethod("ProcessRecord", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(cmdlet, null);
            }
            catch (TargetInvocationException)
            {
            }
        }

        [Fact]
        public void CollectsTheProductLogFilesNamedInTheRegistry()
        {
            string logFile = Path.Combine(m_dir, "agent.log");
            File.WriteAllText(logFile, "agent started");
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(COMMON_KEY + "\\" + m_product))
            {
                key.SetValue("LogFile", logFile);
            }
            using (Registry.LocalMachine.CreateSubKey(COMMON_KEY + "\\" + m_product + "\\NoLog"))
            {
            }
            string destination = Path.Combine(m_dir, "out");

            ProcessRecord(new GetZalmevikDiagData { DestinationFolder = destination });

            // The product log is collected; the event log export and msinfo32 are Windows-only,
            // so under Mono the run stops with their error before the folder is zipped.
            Assert.Equal("agent started", File.ReadAllText(Path.Combine(destination, "ZalmevikLogs", "agent.log")));
            Assert.Contains("ProcessRecord", m_log.ToString());
        }

        [Fact]
        public void OnlyOneOfStartDateAndEndDate_IsRefused()
        {
            string destination = Path.Combine(m_dir, "out");

            ProcessRecord(new GetZalmevikDiagData { DestinationFolder = destination, StartDate = DateTime.Today });

            Assert.Contains("Either both EndDate and StartDate should be specified or None should be specified", m_log.ToString());
            Assert.False(Directory.Exists(destination));
        }
    }
}
