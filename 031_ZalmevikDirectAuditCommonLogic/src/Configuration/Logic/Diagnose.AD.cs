using System;
using System.Collections.Generic;
using System.Text;

using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.DirectAudit.Common.Logic.Api;
using Zalmevik.DirectAudit.Common.Logic.Api.AD;

namespace Zalmevik.DirectAudit.Configuration.Logic
{
    /// <summary>
    /// The diagnose checks that read the installation's publication in Active Directory.
    /// </summary>
    public partial class Diagnose
    {
        /// <summary>
        /// Whether the installation id is published just once in the forest, so that the agent and
        /// the collectors read the same installation.
        /// </summary>
        public static bool CheckInstallationInSyncByInstallationId(Provider provider, Guid installationId)
        {
            int count = 0;
            foreach (Installation installation in provider.FindInstallations(installationId))
            {
                count++;
            }
            Log.Verbose("Installation {0} is published at {1} location(s)", installationId, count);
            return count == 1;
        }

        /// <summary>
        /// Whether a machine is trusted by a list of host names (DNS name or its first label); an
        /// empty list trusts every machine.
        /// </summary>
        public static bool IsTrustedMachine(Provider provider, string[] trustedHosts, DirectoryObject machine)
        {
            if (trustedHosts == null || trustedHosts.Length == 0)
            {
                return true;
            }
            if (machine == null)
            {
                return false;
            }
            string host = Convert.ToString((object)machine.Properties[AttributeType.DnsHostName]);
            if (string.IsNullOrEmpty(host))
            {
                return false;
            }
            return Array.Exists(trustedHosts, trusted =>
                string.Equals(trusted, host, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(trusted, host.Split('.')[0], StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The names of sites or subnets, comma separated.
        /// </summary>
        public static string CombineSites(IEnumerable<Site> sites)
        {
            List<string> names = new List<string>();
            foreach (Site site in sites)
            {
                names.Add(site.Name);
            }
            return string.Join(", ", names.ToArray());
        }

        /// <summary>
        /// The names of trusted computers and groups, comma separated.
        /// </summary>
        public static string CombineTrustedComputer(IEnumerable<TrustedComputer> computers)
        {
            List<string> names = new List<string>();
            foreach (TrustedComputer computer in computers)
            {
                names.Add(computer.Name);
            }
            return string.Join(", ", names.ToArray());
        }
    }
}
