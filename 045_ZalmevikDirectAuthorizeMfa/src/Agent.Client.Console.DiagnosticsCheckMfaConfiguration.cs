using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using Zalmevik.DirectAuthorize.Agent.Client;
using Zalmevik.DirectAuthorize.Common;
using System;
using System.Collections.Generic;

namespace Zalmevik.DirectAuthorize.Mfa
{
    /// <summary>
    /// This class represents the test for MFA configuration.
    /// </summary>
    public class DiagnosticsCheckMfaConfiguration : IDiagnosticsDisplay
    {
        private const string TextZoneSupported = "MFA is supported and compiles with the zone configuration.";
        private const string TextZoneNoTenant = "No tenant is specified in the zone configuration. Please specify a tenant for the multiple tenants environment.";
        private const string TextZonelessOn = "MFA is enabled (zone not joined).";
        private const string TextZonelessOff = "MFA is disabled (zone not joined).";
        private const string TextDomainNotJoined = "The machine is not joined into the domain under the zone configuration.";
        private string m_tenant;

        /// <summary>
        /// Title of the test.
        /// </summary>
        public const string TitleMesg = @"MFA Configuration Check";

        /// <summary>
        /// Get the title of the test.
        /// </summary>
        public string Title { get { return TitleMesg; } }

        /// <summary>
        /// Construct the object with a given tenant name.
        /// </summary>
        /// <param name="tenant">The tenant URL</param>
        public DiagnosticsCheckMfaConfiguration(string tenant = null)
        {
            m_tenant = tenant;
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
            // detail is always null here, so WriteReport falls back to data.Detail for an
            // exception.
            List<string> detail = null;

            DiagnosticsCheckHelper.WriteCheckStart(writer);

            Data rolePermission = PerformTest();

            DiagnosticsCheckHelper.ThrowIfCancel(cancellationToken);

            bool foundError = WriteReport(writer, rolePermission, detail);
            // ZonelessOff means MFA is simply not in use, so it reports NotApplicable instead of
            // Warning. ZonelessOn and ZoneSupported count as Success.
            return (rolePermission.ResultValue == Result.ZonelessOff) ? DiagnosticsTestResult.NotApplicable : (foundError ? DiagnosticsTestResult.Warning : DiagnosticsTestResult.Success);
        }

        /// <summary>
        /// Decides the result from settings alone, with no network call. Any exception is folded
        /// into ExceptionFail with its message, so it never escapes.
        /// </summary>
        private Data PerformTest()
        {
            Data data = new Data();

            try
            {
                // Check if Zone is established.
                if (AgentSettings.ComputerScp != null)
                {
                    // Whitespace-only overrides fall back to the configured tenant. The emptiness
                    // test below uses IsNullOrEmpty, so a whitespace configured value counts as
                    // present.
                    string tenant = string.IsNullOrWhiteSpace(m_tenant) ? AgentSettings.ConfiguredTenantUrl : m_tenant;

                    // Check if domain joined
                    if (ADForest.IsJoined())
                    {
                        data.ResultValue = string.IsNullOrEmpty(tenant) ? Result.ZoneNoTenant : Result.ZoneSupported;
                    }
                    else
                    {
                        data.ResultValue = Result.DomainNotJoined;
                    }
                }
                else
                {
                    // Zoneless MFA counts as on only when it is enabled and a SID list exists. A
                    // non-null but empty list still counts as on.
                    bool on = AgentSettings.ZonelessMfaEnabled && AgentSettings.ZonelessMfaSids != null;
                    data.ResultValue = on ? Result.ZonelessOn : Result.ZonelessOff;
                }

            }
            catch (Exception ex)
            {
                data.ResultValue = Result.ExceptionFail;
                data.Detail = ex.Message;
            }

            return data;
        }

        /// <summary>
        /// Returns true for DomainNotJoined, ZoneNoTenant and ExceptionFail. The two zoneless
        /// states print their status without counting as errors.
        /// </summary>
        private static bool WriteReport(ConsoleWriter writer, Data data, List<string> detail)
        {
            bool foundError = false;

            switch (data.ResultValue)
            {
                case Result.DomainNotJoined:
                    writer.WriteLine(1, TextDomainNotJoined);
                    foundError = true;
                    break;
                case Result.ZoneSupported:
                    writer.WriteLine(1, TextZoneSupported);
                    break;
                case Result.ZoneNoTenant:
                    writer.WriteLine(1, TextZoneNoTenant);
                    foundError = true;
                    break;
                case Result.ZonelessOn:
                    writer.WriteLine(1, TextZonelessOn);
                    break;
                case Result.ZonelessOff:
                    writer.WriteLine(1, TextZonelessOff);
                    break;
                case Result.ExceptionFail:
                    writer.WriteLine(1, "An unspecified error occurred : {0}", detail != null ? string.Join("", detail) : data.Detail);
                    foundError = true;
                    break;
            }
            writer.WriteLine();

            return foundError;
        }

        // Store the test data.
        private class Data
        {
            // Result of role and permission test.
            public Result ResultValue { get; set; }

            // Detail of a failure.
            public string Detail { get; set; }
        }

        // Enum to show a test result.
        private enum Result
        {
            DomainNotJoined,        // Domain not joined.
            ZoneNoTenant,           // Zone is configured but no tenant is configured.
            ZoneSupported,          // Zone is supported.
            ZonelessOn,             // Zoneless Mfa is configured and enabled.
            ZonelessOff,            // Zone is not configured and Zoneless Mfa is not enabled.
            ExceptionFail,          //  Exception failure.
        }
    }
}
