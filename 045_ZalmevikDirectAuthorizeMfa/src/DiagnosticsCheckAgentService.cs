/*
 * Checks whether the local agent service answers and is ready to perform MFA, then prints one
 * verdict line. RunTest calls PerformTest, which first sends a zone-change notification through
 * PerformConnectivity and, only if that call returns, maps AgentSettings.CurrentState onto the
 * private Result enum. WriteReport turns that Result into a text line and reports whether it is a
 * failure, and RunTest converts that into Success or Failure. Nothing is kept between runs; each
 * call builds a fresh Data.
 */
using System;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Agent.Client;

namespace Zalmevik.DirectAuthorize.Mfa
{
    public class DiagnosticsCheckAgentService : IDiagnosticsDisplay
    {
        /// <summary>
        /// Outcome of one probe: the mapped Result and, only for ExceptionFail, the exception
        /// message that the report prints.
        /// </summary>
        private class Data
        {
            public Result ResultValue { get; set; }
            public string Detail { get; set; }
        }

        private enum Result
        {
            NotRunning,
            NotInService,
            Connected,
            NotJoined,
            NotConnected,
            RescueMode,
            ExceptionFail
        }

        private const string TextNotJoined = "Test passed (zone not joined).";
        private const string TextConnected = "Test passed (zone joined).";
        private const string TextNotRunning = "The agent is not running.";
        private const string TextNotInService = "The agent is either starting or stopping. It is not ready to preform the MFA.";
        private const string TextRescueMode = "The agent is in rescue mode. It is not ready to preform the MFA.";
        private const string TextNotConnected = "The agent is not connected to the zone.";

        public string Title => "Agent Service Connectivity Check";

        public void AddContext(DiagnosticsRunContext context)
        {
            // no contexts need for this check
        }

        public DiagnosticsTestResult RunTest(DiagnosticsRunContext context, ConsoleWriter writer, ICancellationToken cancellationToken = null)
        {
            DiagnosticsCheckHelper.WriteCheckStart(writer);

            Data data = PerformTest();
            // Cancellation is checked only after the probe has finished, so a cancel request does
            // not interrupt the agent calls; it only stops the report from being written.
            DiagnosticsCheckHelper.ThrowIfCancel(cancellationToken);
            // WriteReport returns true for a failure, so true maps to Failure and false maps to
            // Success.
            return WriteReport(writer, data) ? DiagnosticsTestResult.Failure : DiagnosticsTestResult.Success;
        }

        private static Data PerformTest()
        {
            Data data = new Data();
            try
            {
                // If the probe throws, the agent could not be reached, and the agent state is not
                // read at all.
                bool hasRun = PerformConnectivity();
                if (!hasRun)
                {
                    data.ResultValue = Result.NotRunning;
                    return data;
                }

                switch (AgentSettings.CurrentState)
                {
                    case Common.AgentState.Joined:
                        data.ResultValue = Result.Connected;
                        break;
                    // Connected passes only when there is no ComputerScp, which is reported as
                    // NotJoined; with an SCP present it is reported as NotConnected, and
                    // WriteReport treats that as a failure.
                    case Common.AgentState.Connected:
                        data.ResultValue = AgentSettings.ComputerScp == null ? Result.NotJoined : Result.NotConnected;
                        break;
                    case Common.AgentState.Rescue:
                        data.ResultValue = Result.RescueMode;
                        break;
                    case Common.AgentState.Initialized:
                        data.ResultValue = Result.NotConnected;
                        break;
                    // Every state not listed above is reported as not in service.
                    default:
                        data.ResultValue = Result.NotInService;
                        break;
                }
            }
            catch (Exception ex)
            {
                data.ResultValue = Result.ExceptionFail;
                data.Detail = ex.Message;
            }

            return data;
        }

        // just to check the connectivity
        private static bool PerformConnectivity()
        {
            // The notification with ZoneChangeType.Unknown serves only as a round trip to the
            // agent; the result depends only on whether the call throws.
            try
            {
                Agent.Client.Client.NotifyChangeZone(Agent.Common.ZoneChangeType.Unknown);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes one indented line for each Result and returns true for a failure. Only NotJoined
        /// and Connected pass, and a blank line follows in every case.
        /// </summary>
        private static bool WriteReport(ConsoleWriter writer, Data data)
        {
            bool checkFail = false;
            switch (data.ResultValue)
            {
                case Result.NotJoined:
                    writer.WriteLine(1, TextNotJoined);
                    break;
                case Result.Connected:
                    writer.WriteLine(1, TextConnected);
                    break;
                case Result.RescueMode:
                    writer.WriteLine(1, TextRescueMode);
                    checkFail = true;
                    break;
                case Result.NotRunning:
                    writer.WriteLine(1, TextNotRunning);
                    checkFail = true;
                    break;
                case Result.NotInService:
                    writer.WriteLine(1, TextNotInService);
                    checkFail = true;
                    break;
                case Result.NotConnected:
                    writer.WriteLine(1, TextNotConnected);
                    checkFail = true;
                    break;
                case Result.ExceptionFail:
                    writer.WriteLine(1, "An unspecified error occurred : {0}", data.Detail);
                    checkFail = true;
                    break;
                default:
                    break;
            }

            writer.WriteLine();
            return checkFail;
        }
    }
}
