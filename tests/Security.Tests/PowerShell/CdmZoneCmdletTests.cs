using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Xunit;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.PowerShell;
using Zalmevik.Garratia;

namespace Security.Tests.PowerShell
{
    /// <summary>
    /// Plays the PowerShell host's part for the DirectAuthorize module's Exit-CdmZone: binds the
    /// parameters and calls BeginProcessing, as the pipeline does first. PowerShellStandard.Library's
    /// reference ErrorRecord keeps no exception, so a terminating error shows here as the steps the
    /// cmdlet logged before it (the audit library is unloaded on the way out).
    /// </summary>
    [Collection("Registry")]
    public class CdmZoneCmdletTests : IDisposable
    {
        private readonly StringWriter m_log = new StringWriter();
        private readonly TextWriterTraceListener m_listener;
        private readonly LoggingLevel m_level = Log.LoggingLevel;
        private readonly LoggingLevel m_agentLevel = AgentSettings.LoggingLevel;
        // Raw handlers that other parts loaded into this test process hook onto Log (and reset its level).
        private static readonly FieldInfo s_rawField = typeof(Log).GetField("RawTraceListeners", BindingFlags.Static | BindingFlags.NonPublic);
        private readonly object m_raw = s_rawField.GetValue(null);

        public CdmZoneCmdletTests()
        {
            m_listener = new TextWriterTraceListener(m_log);
            Log.Listeners.Add(m_listener);
            s_rawField.SetValue(null, null);
            // The cmdlet takes its log level from the agent settings; verbose shows the steps it takes.
            AgentSettings.LoggingLevel = LoggingLevel.Verbose | LoggingLevel.Information | LoggingLevel.Warning | LoggingLevel.Error;
        }

        public void Dispose()
        {
            Log.Listeners.Remove(m_listener);
            AgentSettings.LoggingLevel = m_agentLevel;
            Log.LoggingLevel = m_level;
            s_rawField.SetValue(null, m_raw);
        }

        /// <summary>
        /// A terminating error ends the command; PowerShellStandard.Library's reference cmdlet
        /// ends it in an exception of its own.
        /// </summary>
        private static void BeginProcessing(ExitCdmZoneCmdlet cmdlet)
        {
            try
            {
                typeof(ExitCdmZoneCmdlet).GetMethod("BeginProcessing", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(cmdlet, null);
            }
            catch (TargetInvocationException)
            {
            }
        }

        [Fact]
        public void ExitCdmZoneOnAComputerInNoZoneEndsInATerminatingError()
        {
            BeginProcessing(new ExitCdmZoneCmdlet());

            m_listener.Flush();
            string log = m_log.ToString();
            Assert.Contains("Configuring leave zone information...", log);
            Assert.Contains("Unloading audit trail library...", log);
            Assert.Contains("ThrowTerminatingError", log);
        }
    }
}
