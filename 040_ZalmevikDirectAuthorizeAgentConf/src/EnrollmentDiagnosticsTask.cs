/*
 * Runs a single identity service certificate test as an enrollment diagnostics task, through the
 * AbstractTestCaseTask interface. The host asks for tests by index, and each RunningTask runs one
 * display against a DiagnosticsRunContext that all tests share. Output goes through a
 * ConsoleWriter and EventWriter to the host's writeMesg callback. OnStart and OnStop start and
 * stop the shared context around the runs. Failures become ZalmevikException, except the inner
 * exception of a CancellationException, which is rethrown as it is.
 */
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Agent.Client;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Mfa;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Zalmevik.DirectAuthorize.Agent.Config
{
    public class EnrollmentDiagnosticsTask : AbstractTestCaseTask
    {
        private readonly List<IDiagnosticsDisplay> m_displays = new List<IDiagnosticsDisplay>();
        private readonly DiagnosticsRunContext m_context = new DiagnosticsRunContext();
        private readonly string m_tenant = null;
        private readonly bool m_ignoreIwaCertError;
        private readonly string m_proxyUrl;
        private readonly string m_proxyUsername;
        private readonly string m_proxyEncryptedPassword;

        public EnrollmentDiagnosticsTask(string tenant, bool ignoreIwaCertError, string proxyUrl, string proxyUsername, string proxyEncryptedPassword)
        {
            // The fields are assigned before AddTests, because AddTests reads them. Calling it
            // earlier would build the test with null or false settings.
            m_tenant = tenant;
            m_ignoreIwaCertError = ignoreIwaCertError;
            m_proxyUrl = proxyUrl;
            m_proxyUsername = proxyUsername;
            m_proxyEncryptedPassword = proxyEncryptedPassword;
            AddTests();
            // Every display gets the same context object, so tests can share state through it
            // during a run.
            foreach (var diag in m_displays)
            {
                diag.AddContext(m_context);
            }
        }

        private void AddTests()
        {
            // The tenant, the IWA certificate-error flag and the proxy settings are passed
            // straight through to the certificate check.
            m_displays.Add(new DiagnosticsCheckIdentityServiceCertificate(true, m_ignoreIwaCertError, true, m_tenant, null, m_proxyUrl, m_proxyUsername, m_proxyEncryptedPassword));
        }

        public override string ProgessTitle => "Please wait while we check your environment.";

        public override string Title => "Enrollment Diagnostics Tool";

        public override string SuccessMesg => "All tests have completed and passed.";

        public override string FailureMesg => "Error: One or more validations have a problem. This environment might not be configured appropriately and some features might not be functioning properly.";

        public override string WarningMesg => "Warning: One or more validations have a problem. This environment might not be configured appropriately and some features might not be functioning properly.";

        public override string AbortMesg => "Terminating diagnostics tests.";

        public override bool HasExport => false;

        public override int TestCount => m_displays.Count;

        /// <summary>
        /// An index at or past the end returns the placeholder title instead of throwing.
        /// </summary>
        public override string GetTitle(int index) => index >= m_displays.Count ? "<none>" : m_displays[index].Title;

        #region Override/Implement

        public override RunningTask GetRunningTask(int index)
        {
            if (index >= m_displays.Count) return null;
            // The lambda captures index, so each RunningTask stays bound to the display at that
            // position when it runs later.
            return new RunningTask((cancellationToken, writeMesg) => Run(cancellationToken, writeMesg, m_displays[index]));
        }

        public override void OnStart()
        {
            m_context.Start();
        }

        public override void OnStop()
        {
            m_context.Stop();
        }

        #endregion

        private DiagnosticsTestResult Run(ICancellationToken cancellationToken, Action<string> writeMesg, IDiagnosticsDisplay diagnostics)
        {
            try
            {
                // Stays Unknown when no display is given.
                DiagnosticsTestResult result = DiagnosticsTestResult.Unknown;
                if (diagnostics != null)
                {
                    // A new writer is made for each run, so output goes to the writeMesg callback
                    // of that particular task.
                    var display = new ConsoleWriter(new EventWriter(writeMesg));
                    result = diagnostics.RunTest(m_context, display, cancellationToken);
                }
                return result;
            }
            catch (CancellationException ex)
            {
                // Unwraps the cancellation wrapper and rethrows its inner exception, so this path
                // skips logging and the situation checker.
                throw ex.InnerException;
            }
            catch (Exception ex)
            {
                // The full exception, including its stack trace, goes only to the verbose log. The
                // thrown exception keeps just the message.
                Log.Verbose("Problem in troubleshooting tool: {0}", ex);
                try
                {
                    // Specially deal with some extreme situations and warn user/logs.
                    DiagnosticsExtremeSituationChecker.CheckAll(ex);
                }
                catch (Exception ex2)
                {
                    // A message from the checker replaces the original one in the thrown
                    // ZalmevikException.
                    ex = ex2;
                }

                throw new ZalmevikException(SafeFormat.Format("Problem in troubleshooting tool -- {0}", ex.Message));
            }
        }

        /// <summary>
        /// Wrapper with an empty message; only its InnerException matters to the catch in Run.
        /// </summary>
        private class CancellationException : DirectAuthorizeException
        {
            public CancellationException(Exception inner) : base(string.Empty, inner)
            {
            }
        }
    }
}
