/*
 * Caches the forests, domains and domain controllers discovered so far, each keyed by name, so
 * that an environment can reuse them instead of querying again.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;

namespace Zalmevik.DirectControl.Util.ActiveDirectory
{
    public class TopologyCache
    {
        internal TopologyCache()
        {
            // Keys ignore case, so "CORP" and "corp" find the same entry.
            Forests = new Dictionary<string, Forest>(StringComparer.OrdinalIgnoreCase);
            Domains = new Dictionary<string, Domain>(StringComparer.OrdinalIgnoreCase);
            DomainControllers = new Dictionary<string, DomainController>(StringComparer.OrdinalIgnoreCase);
        }

        internal Dictionary<string, Forest> Forests { get; private set; }

        internal Dictionary<string, Domain> Domains { get; private set; }

        internal Dictionary<string, DomainController> DomainControllers { get; private set; }
    }
}
