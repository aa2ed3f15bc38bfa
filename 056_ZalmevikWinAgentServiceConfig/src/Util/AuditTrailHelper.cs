using System;
using Zalmevik.Garratia;

namespace Zalmevik.WinAgent.ServiceConfig.Util
{
    /// <summary>
    /// Records the configuration changes made here in the program's log.
    /// </summary>
    public static class AuditTrailHelper
    {
        public static void LogEnableIdentityServicePlatformEvent(string tenant, bool failed, string reason)
        {
            if (failed)
            {
                Log.Error("Failed to enable the Identity Services platform with tenant {0}: {1}", tenant, reason);
            }
            else
            {
                Log.Information("The Identity Services platform is enabled with tenant {0}", tenant);
            }
        }
    }
}
