/*
 * Reports whether a user has offline MFA set up by fetching that user's offline-MFA entries.
 * AddContext registers the config-client context and, when no user was given, the current-user
 * context; RunTest resolves the user, wraps the Sid in a SerializableSid, fetches entries, checks
 * cancellation and writes the report. GetOfflineMfaDiagnoticsData asks the agent client first and
 * falls back to ConfigClient only when that call throws. A null list means the entries could not
 * be obtained (Failure), an empty list means nothing is set up (NotApplicable), and any entries
 * mean Success.
 */
using System;
using System.Collections.Generic;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Agent.Client;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Mfa
{
    /// <summary>
    /// This class represents the Diagnostic test for Offline Mfa user key status.
    /// </summary>
    public class DiagnosticsCheckOfflineMfaProvisioning : IDiagnosticsDisplay
    {
        /// <summary>
        /// One message per outcome: entries present, empty list, and null list.
        /// </summary>
        private const string TextSuccess = "You have already set up the offline MFA.";
        private const string TextFailure = "You have not set up the offline MFA.";
        private const string TextException = "There is a problem getting offline MFA provisioning information.";
        /// <summary>
        /// Explicit user to check; when null, the current-user context from AddContext supplies it.
        /// </summary>
        private readonly ICisUser m_user;

        /// <summary>
        /// Title of the test.
        /// </summary>
        public const string TitleMesg = @"Offline MFA Provisioning Check";

        /// <summary>
        /// Get the title of the test.
        /// </summary>
        public string Title { get { return TitleMesg; } }

        /// <summary>
        /// Construct the object with a given user.
        /// </summary>
        /// <param name="user">The user</param>
        public DiagnosticsCheckOfflineMfaProvisioning(ICisUser user = null)
        {
            m_user = user;
        }

        /// <summary>
        /// Add context to the diagnostic run context object.
        /// </summary>
        /// <param name="context">The run context object.</param>
        public void AddContext(DiagnosticsRunContext context)
        {
            context.AddUnique<DiagnosticsTestContextConfigClient>();

            if (m_user == null)
            {
                context.AddUnique<DiagnosticsTestContextCurrentUser>();
            }
        }

        /// <summary>
        /// Run the test implementation.
        /// </summary>
        /// <param name="context">Context in the run context object.</param>
        /// <param name="writer">Writer written to.</param>
        /// <param name="cancellationToken">Global cancel token.</param>
        /// <returns>Test result</returns>
        public DiagnosticsTestResult RunTest(DiagnosticsRunContext context, ConsoleWriter writer, ICancellationToken cancellationToken = null)
        {
            bool foundError = false;

            DiagnosticsCheckHelper.WriteCheckStart(writer);

            // Depends on AddContext having registered the current-user context when no user was
            // given.
            ICisUser user = m_user ?? context.Get<DiagnosticsTestContextCurrentUser>().CurrentUser;
            SerializableSid userSid = new SerializableSid(user.Sid);

            List<OfflineMfaDiagnostics.EntryData> data = GetOfflineMfaDiagnoticsData(userSid);

            DiagnosticsCheckHelper.ThrowIfCancel(cancellationToken);

            foundError = WriteReport(writer, data);
            // WriteReport has already printed the problem text for null; this split keeps null
            // (Failure) apart from an empty list, which foundError turns into NotApplicable.
            if (data == null)
            {
                return DiagnosticsTestResult.Failure;
            }

            return foundError ? DiagnosticsTestResult.NotApplicable : DiagnosticsTestResult.Success;
        }

        private List<OfflineMfaDiagnostics.EntryData> GetOfflineMfaDiagnoticsData(SerializableSid sid)
        {
            List<OfflineMfaDiagnostics.EntryData> data = null;

            try
            {
                OfflineMfaDiagnostics offlineMfaDiagnostics;
                // A false return gives null at once, without the ConfigClient fallback; only an
                // exception triggers the fallback.
                bool retvalue = Agent.Client.Client.GetOfflineMfaDiagnostics(sid, out offlineMfaDiagnostics);
                if (!retvalue)
                {
                    return null;
                }

                data = offlineMfaDiagnostics.Entries;
            }
            catch (Exception)
            {
                try
                {
                    // If this fallback also throws, the error is logged and data stays null, so
                    // the caller reports Failure.
                    data = ConfigClient.GetOfflineMfaDiagnosticsData(sid);
                }
                catch (Exception ex)
                {
                    Log.Error("Cannot gather offline mfa provisioning information :{0}", ex);
                }
            }

            return data;
        }

        private static bool WriteReport(ConsoleWriter writer, List<OfflineMfaDiagnostics.EntryData> data)
        {
            bool foundError = false;

            // The null test must come before Count, which would throw on a null list.
            if (data == null)
            {
                foundError = true;
                writer.WriteLine(1, TextException);

            }
            else if (data.Count == 0)
            {
                foundError = true;
                writer.WriteLine(1, TextFailure);
            }
            else
            {
                writer.WriteLine(1, TextSuccess);
            }
            writer.WriteLine();

            return foundError;
        }
    }
}
