/*
 * Checks whether this machine's RADIUS client is usable and prints either the first problem found
 * or the active configuration. PerformTest runs checks in a fixed order (domain join, RADIUS
 * enabled, server IP, shared secret) and stops at the first that fails, recording a private Result
 * code in a Data object. Any exception while reading settings becomes ExceptionFail with its
 * message kept as Detail. WriteReport turns the code into text, and RunTest maps Supported to
 * Success and every other code to Warning.
 */
using System;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using Zalmevik.DirectAuthorize.Agent.Client;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Mfa
{
    /// <summary>
    /// This class represents the RADIUS configuration Diagnostic test.
    /// </summary>
    public class DiagnosticsCheckRadiusConfiguration : IDiagnosticsDisplay
    {
        /// <summary>
        /// One message per Result code except ExceptionFail, whose text is built inline in
        /// WriteReport.
        /// </summary>
        private const string SUPPORTED_STRING = @"RADIUS is supported and compiles with the configuration.";
        private const string RADIUS_DISABLE_STRING = @"RADIUS authentication is disabled either locally or through Group Policy.";
        private const string MISSING_SERVER_STRING = @"RADIUS server has not been configured. Please configure the server in settings";
        private const string MISSING_SECRET_STRING = @"RADIUS shared secret has not been configured. Please configure the secret in settings or through PowerShell Cmdlet Set-RadiusSecret";
        private const string DOMAIN_NOT_JOINED_STRING = @"The machine is not joined into the domain under the zone configuration.";

        /// <summary>
        /// Public format strings for the configuration listing printed on Supported; each {0} is
        /// filled from AgentSettings in WriteReport.
        /// </summary>
        public const string CONFIGURATION_STRING = @"RADIUS Client Configuration :";
        public const string ENABLED_STRING = @"Enabled : {0}";
        public const string SERVER_IP_STRING = @"Server IP: {0}";
        public const string SERVER_PORT_STRING = @"Server Port : {0}";
        public const string SHARD_SECRET_STRING = @"Shared secret : {0}";
        public const string RECEIVE_TIMEOUT_STRING = @"Receive timeout : {0}";

        /// <summary>
        /// Title of the test.
        /// </summary>
        public const string TITLE_STRING = @"RADIUS Configuration Check";

        /// <summary>
        /// Get the title of the test.
        /// </summary>
        public string Title { get { return TITLE_STRING; } }

        /// <summary>
        /// Construct the object.
        /// </summary>
        public DiagnosticsCheckRadiusConfiguration()
        {
        }

        /// <summary>
        /// Add context to the diagnostic run context object.
        /// </summary>
        /// <param name="context">The run context object.</param>
        public void AddContext(DiagnosticsRunContext context)
        {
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
            DiagnosticsCheckHelper.WriteCheckStart(writer);

            Data data = PerformTest();

            DiagnosticsCheckHelper.ThrowIfCancel(cancellationToken);

            bool foundError = WriteReport(writer, data);

            // The outcome comes from the Result code alone: only Supported gives Success, and
            // every other code, ExceptionFail included, gives Warning.
            return (data.ResultValue == Result.Supported) ? DiagnosticsTestResult.Success : DiagnosticsTestResult.Warning;
        }

        private Data PerformTest()
        {
            Data data = new Data();

            // The try covers the domain check and every settings read, so any exception from them
            // ends as ExceptionFail.
            try
            {
                // Check if domain joined.                
                if (ADForest.IsJoined())
                {
                    // The do/while(false) body runs once; each break skips the remaining checks,
                    // so only the first failing check sets the result.
                    do
                    {
                        if (!AgentSettings.RadiusEnabled)
                        {
                            data.ResultValue = Result.RadiusDisabled;
                            break;
                        }

                        // For example, with RADIUS enabled and a server IP of "  ", the result is
                        // ServerMissing and the shared secret is never checked.
                        if (string.IsNullOrWhiteSpace(AgentSettings.RadiusServerIP))
                        {
                            data.ResultValue = Result.ServerMissing;
                            break;
                        }

                        // The secret is checked last, only once RADIUS is enabled and a server IP
                        // is present.
                        if (!ConfigClient.CheckSharedSecret())
                        {
                            data.ResultValue = Result.SecretMissing;
                            break;
                        }

                        // No more issues found
                        data.ResultValue = Result.Supported;
                    } while (false);
                }
                else
                {
                    // not domained joined
                    data.ResultValue = Result.DomainNotJoined;
                }
            }
            catch (Exception ex)
            {
                data.ResultValue = Result.ExceptionFail;
                // The exception message is kept so WriteReport can print it after the generic
                // error text.
                data.Detail = ex.Message;
            }

            return data;
        }

        private static bool WriteReport(ConsoleWriter writer, Data data)
        {
            bool foundError = false;

            switch (data.ResultValue)
            {
                case Result.DomainNotJoined:
                    writer.WriteLine(1, DOMAIN_NOT_JOINED_STRING);
                    foundError = true;
                    break;
                case Result.RadiusDisabled:
                    writer.WriteLine(1, RADIUS_DISABLE_STRING);
                    foundError = true;
                    break;
                case Result.SecretMissing:
                    writer.WriteLine(1, MISSING_SECRET_STRING);
                    foundError = true;
                    break;
                case Result.ServerMissing:
                    writer.WriteLine(1, MISSING_SERVER_STRING);
                    foundError = true;
                    break;
                case Result.Supported:
                    writer.WriteLine(1, SUPPORTED_STRING);
                    writer.WriteLine(0, CONFIGURATION_STRING);
                    // Enabled is printed as a fixed yes, because Supported is reached only after
                    // the RadiusEnabled check passed.
                    writer.WriteLine(1, ENABLED_STRING, ConsoleWriter.GetYesNo(true));
                    // These values are read again from AgentSettings at print time, not taken from
                    // Data.
                    writer.WriteLine(1, SERVER_IP_STRING, AgentSettings.RadiusServerIP);
                    writer.WriteLine(1, SERVER_PORT_STRING, AgentSettings.RadiusServerPort);
                    // The secret itself is never printed, only a fixed marker that one is
                    // configured.
                    writer.WriteLine(1, SHARD_SECRET_STRING, "<Configured>");
                    writer.WriteLine(1, RECEIVE_TIMEOUT_STRING, AgentSettings.RadiusReceiveTimeout);
                    writer.WriteLine();
                    break;
                case Result.ExceptionFail:
                    writer.WriteLine(1, "An unspecified error occurred : {0}", data.Detail);
                    foundError = true;
                    break;
            }
            writer.WriteLine();

            return foundError;
        }

        // Store the test data
        private class Data
        {
            // Result of test.
            public Result ResultValue { get; set; }

            // Detail of a failure.
            public string Detail { get; set; }
        }

        // Enum to show a test result.
        private enum Result
        {
            /// <summary>
            /// DomainNotJoined is the enum's zero value, so a new Data holds it until PerformTest
            /// assigns a result.
            /// </summary>
            DomainNotJoined,            // Domain not joined
            Supported,                  // RADIUS is supported.
            RadiusDisabled,             // RADIUS is disabled.
            SecretMissing,              // RADIUS secret is missing.
            ServerMissing,              // RADIUS server is missing.
            ExceptionFail               // Exception failure.
        }
    }
}
