/*
 * Runs a fixed list of environment diagnostic checks for the agent configuration tool, picking the
 * set from the configured MFA source when constructed. Every check shares one
 * DiagnosticsRunContext, which the host starts through OnStart and stops through OnStop. Between
 * those calls, the host asks for each check by index through GetRunningTask. Each check runs
 * inside Run, which sends its output to the host's message callback and turns failures into a
 * ZalmevikException carrying only the message.
 */
using Cfw = Zalmevik.Garratia;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Zalmevik.DirectAuthorize.Agent.Client;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Mfa;
using AlternativeMFASource = Zalmevik.DirectAuthorize.Mfa.AlternativeMFASource;

namespace Zalmevik.DirectAuthorize.Agent.Config
{
    public class GenericDiagnosticsTask : AbstractTestCaseTask
    {
        public GenericDiagnosticsTask()
        {
            // The list must be filled by AddTests before the loop below, so that every selected
            // check receives the shared context.
            m_displays = new List<IDiagnosticsDisplay>();
            m_context = new DiagnosticsRunContext();

            this.AddTests();

            foreach (var d in m_displays)
            {
                d.AddContext(m_context);
            }
        }

        private void AddTests()
        {
            // The setting is cast straight to the enum, so any value other than Radius, including
            // unknown ones, selects the Zalmevik check set.
            switch ((AlternativeMFASource.MfaSourceId)AgentSettings.MfaSource)
            {
                case AlternativeMFASource.MfaSourceId.Radius:
                    this.AddRadiusTests();
                    break;
                case AlternativeMFASource.MfaSourceId.Zalmevik:
                default:
                    this.AddZalmevikMfaTests();
                    break;
            }
        }

        private void AddZalmevikMfaTests()
        {
            // Seven checks in this order; TestCount then reports 7.
            m_displays.Add(new DiagnosticsCheckAgentService());
            m_displays.Add(new DiagnosticsCheckMfaConfiguration());
            m_displays.Add(new DiagnosticsCheckIdentityServiceCertificate(true, false, false, null, null, null, null, null));
            m_displays.Add(new DiagnosticsCheckIdentityServiceConnection());
            m_displays.Add(new DiagnosticsCheckRolePermission());
            m_displays.Add(new DiagnosticsCheckConnector());
            m_displays.Add(new DiagnosticsCheckOfflineMfaProvisioning());
        }

        private void AddRadiusTests()
        {
            // The agent service check is shared with the Zalmevik set; this branch gives a
            // TestCount of 3.
            m_displays.Add(new DiagnosticsCheckAgentService());
            m_displays.Add(new DiagnosticsCheckRadiusConfiguration());
            m_displays.Add(new DiagnosticsCheckRadiusConnection());
        }

        public override string ProgessTitle { get { return "Please wait while we check your environment."; } }
        public override string Title { get { return "Diagnostics Tool"; } }
        public override string SuccessMesg { get { return "All tests have completed and passed."; } }
        public override string FailureMesg { get { return "Error: One or more validations have a problem. " +
                                                          "This environment might not be configured appropriately and some features might not be functioning properly."; } }
        public override string WarningMesg { get { return "Warning: One or more validations have a problem. " +
                                                          "This environment might not be configured appropriately and some features might not be functioning properly."; } }
        public override string AbortMesg { get { return "Terminating diagnostics tests."; } }
        public override bool HasExport { get { return true; } }
        public override int TestCount { get { return m_displays.Count; } }
        public override string GetTitle(int index)
        {
            // An index at or past the end gives the placeholder title instead of throwing.
            return index < m_displays.Count ? m_displays[index].Title : "<none>";
        }

        public override RunningTask GetRunningTask(int index)
        {
            // The returned delegate captures the index and binds the display at call time; an
            // index past the end yields null rather than a task.
            return index >= m_displays.Count ? null : (e, s) => Run(e, s, this.m_displays[index]);
        }

        public override void OnStart()
        {
            // Starts the context that every check's RunTest receives.
            m_context.Start();
        }

        public override void OnStop()
        {
            m_context.Stop();
        }

        public override void OnHelpRequested(Control parent)
        {
            HelpUtils.ShowHelp(parent, "DZ_WinAgent_D_MFA_Diagnostic.html");
        }

        private DiagnosticsTestResult Run(ICancellationToken cancellationToken, Action<string> writeMesg, IDiagnosticsDisplay diagnostics)
        {
            // Catch all exceptions, including output exceptions, to ensure that the
            // behaviour does not terminate when writing to the console fails
            try
            {
                // Stays CheckFailed when no display is given.
                DiagnosticsTestResult r = DiagnosticsTestResult.CheckFailed;
                if (diagnostics != null)
                {
                    // Check output goes through a ConsoleWriter wrapping an EventWriter, so each
                    // written line reaches the host's writeMesg callback.
                    ConsoleWriter console = new ConsoleWriter(new EventWriter(writeMesg));
                    r = diagnostics.RunTest(m_context, console, cancellationToken);
                }
                return r;
            }
            catch (CancellationException e)
            {
                // Rethrows the wrapped inner exception, so the caller sees the original
                // cancellation cause instead of this wrapper.
                throw e.InnerException;
            }
            catch (Exception e)
            {
                Zalmevik.Garratia.Log.Verbose("Problem in troubleshooting tool: {0}", e);

                // CheckAll may throw a more specific exception for known situations; that
                // exception then replaces e, so its message is the one reported.
                try
                {
                    // Some exceptions translate to the message itself, so handle them here
                    Agent.Common.DiagnosticsExtremeSituationChecker.CheckAll(e);
                }
                catch (Exception e2)
                {
                    e = e2;
                }

                // Every non-cancellation failure surfaces as a ZalmevikException carrying only the
                // message text; the full exception is logged at verbose level above.
                throw new Cfw.ZalmevikException(Cfw.SafeFormat.Format("Problem in troubleshooting tool -- {0}", e.Message));
            }
        }

        /// <summary>
        /// Carries another exception with an empty message of its own; Run unwraps it and rethrows
        /// the inner exception.
        /// </summary>
        private class CancellationException : DirectAuthorizeException
        {
            public CancellationException(Exception inner) : base(string.Empty, inner)
            {
            }
        }

        /// <summary>
        /// Filled once in the constructor; its index order is the order the host sees for titles
        /// and tasks.
        /// </summary>
        private readonly List<IDiagnosticsDisplay> m_displays;
        /// <summary>
        /// A single context shared by all checks for the whole run.
        /// </summary>
        private readonly DiagnosticsRunContext m_context;
    }
}
