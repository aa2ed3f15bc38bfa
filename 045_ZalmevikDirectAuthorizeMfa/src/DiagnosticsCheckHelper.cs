/*
 * Shared helpers and message texts for the diagnostic checks. They cover report formatting for
 * message lists and HTTP headers, reading detail lists by position, building an ICisUser for the
 * process's Windows identity, a domain-account test and a cancellation check that accepts null.
 * The texts with {0} and {1} placeholders are filled in by ConsoleWriter.WriteLine in the checks.
 * The helpers are static and keep no state between calls; only the nested UserInfo holds data.
 */
using System.Collections.Generic;
using System.Security.Principal;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.DirectAuthorize.Agent.Client;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Mfa
{
    internal class DiagnosticsCheckHelper
    {
        public const string StartCheckText = "The diagnostic check is running ...";

        public const string CheckPropertyText = "Property Information :";
        public const string SendDestinationText = @"Send Destination : {0}";
        public const string ProxyServerText = @"Proxy Server : {0}";

        public const string HttpResponseCodeText = @"HTTP response code : {0}";
        public const string HttpResponseKeyCountText = @"Header Count : {0}";
        public const string HttpResponseKeyValueText = @"Key='{0}', Value='{1}'";

        public const string UnexpectedErrorText = "An unspecified error occurred : {0}";

        public const string DNSProblemText = "There is a Domain Name Service resolution problem. There might be a problem with the network connection.";
        public const string CertIssueText = "The connection to '{0}' failed to establish a trust relationship for the SSL/TLS. Please check that the certificate has been installed.";
        public const string ConnectProblemText = "The connection to '{0}' has failed. Either a service is not available or the firewall does not allow the connection.";
        public const string ConnectorProblemText = "Agent failed to receive a one-time passcode from the Identity Platform via the Zalmevik connector: '{0}'.";
        public const string NetworkProblemText = "The connection has an issue. Please see below for more details.";
        public const string NoConnectorWorkText = "None of the Zalmevik connectors worked.";
        public const string ConnectorZeroText = "There are no connectors in the AD forest.";
        public const string RetrieveConnectorFailText = "There is a problem in retrieving connector information from the AD forest. There might be a problem with the network connection.";
        public const string ProxyServerProblemText = "There is a problem in the proxy server.";
        public const string ProxyAuthenticationProblemText = "The connection to the proxy server '{0}' has a credential related problem. Please make sure that the username and the password are correct for the proxy server.";

        public static void WriteCheckStart(ConsoleWriter writer)
        {
            writer.WriteLine(0, StartCheckText);
        }

        /// <summary>
        /// A null list writes nothing; each entry becomes its own line at the same indent.
        /// </summary>
        public static void WriteMessage(ConsoleWriter writer, int indent, List<string> message)
        {
            if (message == null) return;

            foreach (var mesg in message)
            {
                writer.WriteLine(indent, mesg);
            }
        }

        public static void WriteResponseHeader(ConsoleWriter writer, int indent, DiagnosticsData.HttpHeader header)
        {
            if (header == null) return;

            // Keys and values are paired by index, and only up to the shorter list. For example, 3
            // keys with 2 values print a count of 2 and two Key/Value lines. The status code is
            // printed as its integer value.
            var keyCount = System.Math.Min(header.Keys.Count, header.Values.Count);
            writer.WriteLine();
            writer.WriteLine(indent, HttpResponseCodeText, (int)header.Code);
            writer.WriteLine(indent, HttpResponseKeyCountText, keyCount);
            for (int i = 0; i < keyCount; i++)
            {
                writer.WriteLine(indent + 1, HttpResponseKeyValueText, header.Keys[i], header.Values[i]);
            }
        }

        public static string GetStringFromList(int pos, List<string> detail)
        {
            if (detail == null || pos >= detail.Count) return "<none>";
            return detail[pos];
        }

        public class UserInfo : ICisUser
        {
            /// <summary>
            /// Returns the first non-blank value of Uuid and Upn, and otherwise the string form of
            /// the SID.
            /// </summary>
            public string Id
            {
                get
                {
                    if (!string.IsNullOrWhiteSpace(Uuid))
                    {
                        return Uuid;
                    }
                    if (!string.IsNullOrWhiteSpace(Upn))
                    {
                        return Upn;
                    }
                    return Sid.ToString();
                }
            }

            public string Upn => UpnName;

            public SecurityIdentifier Sid => SidValue;

            public System.Net.CookieCollection Cookies { get; set; }

            public string Uuid { get; set; }
            public string UpnName { get; set; }
            public SecurityIdentifier SidValue { get; set; }
        }

        /// <summary>
        /// Builds a user from the current process identity. A name containing a backslash is
        /// converted to a UPN through SamName: ToUpn is tried first, and ToImplicitUpn is used when
        /// that returns null or empty. A name without a backslash is kept unchanged as the UPN.
        /// </summary>
        public static ICisUser GetDefaultUser()
        {
            SecurityIdentifier sid = null;
            string user = string.Empty;
            // The identity is disposed right after its SID and name are copied out.
            using (WindowsIdentity wi = WindowsIdentity.GetCurrent())
            {
                sid = wi.User;
                user = wi.Name;
            }

            if (user.Contains("\\"))
            {
                var samName = new SamName(user);
                user = samName.ToUpn(sid);
                if (string.IsNullOrEmpty(user))
                {
                    user = samName.ToImplicitUpn(sid);
                }
            }

            return new UserInfo() {SidValue = sid, UpnName = user};
        }

        /// <summary>
        /// Case-insensitive substring test: the account counts as a domain account unless its name
        /// contains the machine name. For example, machine PC01 with identity PC01\admin gives
        /// false.
        /// </summary>
        public static bool IsDomainUser()
        {
            var machine = System.Environment.MachineName.ToLower();

            using (var wi = WindowsIdentity.GetCurrent())
            {
                return !wi.Name.ToLower().Contains(machine);
            }
        }

        /// <summary>
        /// A null token means the caller offers no cancellation, so the method just returns.
        /// Otherwise ThrowIfCancellationRequested throws if cancellation has been requested.
        /// </summary>
        public static void ThrowIfCancel(ICancellationToken cancellationToken)
        {
            if (cancellationToken == null) return;
            cancellationToken.ThrowIfCancellationRequested();
        }
    }
}
