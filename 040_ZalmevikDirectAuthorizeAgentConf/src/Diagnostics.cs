/*
 * Fetches the agent's diagnostic data through Client.Client and hands it to DisplayDiagnostics.
 * The offline MFA data is fetched too when fullVersion is set. DisplayDiagnostics writes through
 * an EventWriter into OnMessageReported, which raises MessageReported once per reported message. A
 * failure in either phase is rethrown as a ZalmevikException that carries only the message text.
 * Fetch failures are first logged verbosely and passed to DiagnosticsExtremeSituationChecker.
 */
using System;
using System.Collections.Generic;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Agent.Client;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Agent.Config
{
    class Diagnostics
    {
        /// <summary>
        /// Throws ZalmevikException when fetching or displaying fails; fullVersion false skips the
        /// offline MFA query, so offline data stays null.
        /// </summary>
        public void Run(ICancellationToken cancellationToken, bool fullVersion = true)
        {
            cancellationToken.ThrowIfCancellationRequested();
            BasicDiagnostics basicDiagnostics;
            List<LogonInfoDiagnostics> logonInfoDiagnostics;
            List<SessionDiagnostics> sessionDiagnostics;
            List<PsSessionDiagnostics> psSessionList;
            BindingDiagnostics bindingDiagnostics;
            MfaDiagnostics mfaDiagnostics;
            // Starts as null because it is only assigned when fullVersion is true. The other
            // locals need no initializer, since the out parameters of GetDiagnostics always assign
            // them before any use.
            OfflineMfaDiagnostics mfaOfflineDiagnostics = null;
            string rcDesktopGUID;
            LocalAccountManagementDiagnostics lamDiags;
            try
            {
                Client.Client.GetDiagnostics(out basicDiagnostics, out logonInfoDiagnostics,
                                             out sessionDiagnostics, out psSessionList,
                                             out bindingDiagnostics, out mfaDiagnostics, out rcDesktopGUID, out lamDiags);

                if (fullVersion)
                {
                    Client.Client.GetOfflineMfaDiagnostics(null, out mfaOfflineDiagnostics);
                }
            }
            catch (Exception ex)
            {
                Log.Verbose("Unable to retrieve diagnostic information from the Zalmevik Agent for Windows: {0}", ex);
                try
                {
                    // Specially deal with some extreme situations and warn user/logs.
                    DiagnosticsExtremeSituationChecker.CheckAll(ex);
                }
                catch (Exception ex2)
                {
                    // A ZalmevikException raised by the checker replaces the original exception,
                    // so the checker's message is the one reported.
                    ex = ex2;
                }
                
                throw new ZalmevikException(SafeFormat.Format("Unable to retrieve diagnostic information from the Zalmevik Agent for Windows: {0}", ex.Message));
            }

            // Checked again after fetching, so a cancellation during the fetch stops the run
            // before anything is displayed.
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                new DisplayDiagnostics(new EventWriter(OnMessageReported)).Display(basicDiagnostics, logonInfoDiagnostics, sessionDiagnostics,
                                                                                  psSessionList, bindingDiagnostics, mfaDiagnostics, mfaOfflineDiagnostics,
                                                                                  rcDesktopGUID, lamDiags);
            }
            catch (Exception ex)
            {
                throw new ZalmevikException(SafeFormat.Format("Problem displaying diagnostic information: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Callback for the EventWriter, turning each display message into a MessageReported event
        /// with this instance as sender.
        /// </summary>
        private void OnMessageReported(string message)
        {
            // Copies the delegate first, so the null check and the call see the same handlers even
            // if a subscriber detaches in between.
            var handle = MessageReported;
            if (handle == null) return;
            handle(this, new DiagnosticsMessageEventArgs(message));
        }

        /// <summary>
        /// Starts with an empty handler, so raising the event works with no subscribers.
        /// </summary>
        public event EventHandler<DiagnosticsMessageEventArgs> MessageReported = (s, e) => { };
    }
}
