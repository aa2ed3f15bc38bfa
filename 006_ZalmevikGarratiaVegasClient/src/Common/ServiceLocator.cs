using System;
using System.Collections.Generic;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;

namespace Zalmevik.Garratia.Vegas.Common
{
    /// <summary>
    /// Finds the servers (collectors) that publish a module for a service instance: their SCPs
    /// in Active Directory carry the server version, module and instance guids as keywords and
    /// "port:spn" as binding information; the host is the SCP's computer.
    /// </summary>
    public static class ServiceLocator
    {
        private const string SERVER_VERSION_KEYWORD = "Version:Zalmevik.Vegas.Server.1";

        public static IList<ServiceEndpoint> GetServers(Guid moduleGuid, string instanceGuid, string[] trustedServers)
        {
            return GetServers(moduleGuid, instanceGuid, trustedServers, null);
        }

        /// <summary>
        /// The endpoints; when trustedServers has entries only those hosts (DNS name or its first
        /// label, any case) are kept. A server publishing a lower protocol version than asked
        /// (keyword "ProtocolVersion:N" or "ProtocolVersion:N.M") is skipped.
        /// </summary>
        public static IList<ServiceEndpoint> GetServers(Guid moduleGuid, string instanceGuid, string[] trustedServers, Version requiredProtocolVersion)
        {
            List<ServiceEndpoint> endpoints = new List<ServiceEndpoint>();
            ADForest forest = ADForest.CreateInstance();
            forest.Connect();
            SearchFilter filter = SearchFilter.EqualityMatch(AttributeType.Keywords, SERVER_VERSION_KEYWORD);
            Guid instance = new Guid(instanceGuid);

            foreach (DirectoryObject scp in forest.Find(filter, AttributeType.Keywords, AttributeType.ServiceBindingInformation))
            {
                Dictionary<string, List<string>> values = InstallationInfo.Decode(scp, AttributeType.Keywords);
                if (!IsGuid(InstallationInfo.GetValue(values, "ModuleGuid"), moduleGuid) ||
                    !IsGuid(InstallationInfo.GetValue(values, "InstanceGuid"), instance))
                {
                    continue;
                }
                string published = InstallationInfo.GetValue(values, "ProtocolVersion");
                Version protocolVersion;
                if (requiredProtocolVersion != null && published != null && !published.Contains("."))
                    published += ".0";
                if (requiredProtocolVersion != null &&
                    (!Version.TryParse(published, out protocolVersion) || protocolVersion < requiredProtocolVersion))
                {
                    Log.Verbose("Skipping server {0}: protocol version below {1}", scp.DN, requiredProtocolVersion);
                    continue;
                }

                string host = scp.Parent.Properties[AttributeType.DnsHostName];
                string binding = scp.Properties[AttributeType.ServiceBindingInformation];
                int port;
                int separator = binding == null ? -1 : binding.IndexOf(':');
                if (string.IsNullOrEmpty(host) || separator < 0 || !int.TryParse(binding.Substring(0, separator), out port))
                {
                    Log.Verbose("Skipping server {0}: no host or binding '{1}'", scp.DN, binding);
                    continue;
                }
                if (trustedServers != null && trustedServers.Length > 0 && !Array.Exists(trustedServers, trusted =>
                        string.Equals(trusted, host, StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(trusted, host.Split('.')[0], StringComparison.OrdinalIgnoreCase)))
                {
                    Log.Verbose("Skipping server {0}: not a trusted server", host);
                    continue;
                }
                endpoints.Add(new ServiceEndpoint(host, port, binding.Substring(separator + 1)));
            }
            return endpoints;
        }

        private static bool IsGuid(string text, Guid guid)
        {
            Guid value;
            return Guid.TryParse(text, out value) && value == guid;
        }
    }
}
