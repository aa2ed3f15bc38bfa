/*
 * Console diagnostics check that asks the config service, through ConfigClient, to test the RADIUS
 * connection, then prints a pass line or a failure line with the reason.
 */
using Zalmevik.DirectAuthorize.Agent.Client;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Mfa
{
    public class DiagnosticsCheckRadiusConnection : IDiagnosticsDisplay
    {
        private const string SUCCESS_STRING = "The RADIUS server can be communicated.";
        private const string CONNECT_PROBLEM_STRING = "The connection to '{0}' RADIUS server has failed.";

        public const string TITLE_STRING = "RADIUS Connectivity Check";
        public string Title => TITLE_STRING;

        public DiagnosticsCheckRadiusConnection()
        {
        }

        public void AddContext(DiagnosticsRunContext context)
        {
        }

        /// <summary>
        /// The cancellation check runs only after the blocking service call returns, so a cancel
        /// during that call takes effect afterwards.
        /// </summary>
        public DiagnosticsTestResult RunTest(DiagnosticsRunContext context, ConsoleWriter writer, ICancellationToken cancellationToken = null)
        {
            bool hasFailure = false;
            DiagnosticsCheckHelper.WriteCheckStart(writer);

            DiagnosticsData.RadiusConnection data = ConfigClient.CheckRadiusConnection();

            DiagnosticsCheckHelper.ThrowIfCancel(cancellationToken);

            hasFailure = WriteReport(writer, data);

            return hasFailure ? DiagnosticsTestResult.Failure : DiagnosticsTestResult.Success;
        }

        private static bool WriteReport(ConsoleWriter writer,
            in DiagnosticsData.RadiusConnection data)
        {
            bool hasFailure = false;

            if (data.Result)
            {
                writer.WriteLine(1, SUCCESS_STRING);
            } 
            else
            {
                // The server address in this message comes from local AgentSettings, not from the
                // service's reply.
                writer.WriteLine(1, CONNECT_PROBLEM_STRING, AgentSettings.RadiusServerIP);

                // A reason line at indent 2 appears only when the reply carries a non-blank
                // message.
                if (!string.IsNullOrWhiteSpace(data.Message))
                {
                    writer.WriteLine(2, "Reason: {0}", data.Message);
                }

                hasFailure = true;
            }

            writer.WriteLine();

            return hasFailure;
        }
    }
}
