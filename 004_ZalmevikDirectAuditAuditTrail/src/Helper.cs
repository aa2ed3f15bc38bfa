/*
 * Reads audit trail settings from the machine registry through RegistryReader and logs each value
 * at verbose level. GetTargets combines a global target bitmask with per-product values. For each
 * product subkey, the bits set in its Overrides value take the product's own AuditTrailTargets
 * bits, and all other bits come from the global mask. The bits follow AuditTrailTargetType, where
 * 1 is Auditdb and 2 is EventsViewer.
 */
using System;
using System.Net.Sockets;
using Zalmevik.Garratia;
using System.Collections.Generic;
using System.Linq;

namespace Zalmevik.DirectAudit.AuditTrail
{
    internal class Helper
    {
        public static uint AuditTrailTargets
        {
            get
            {
                // Reads AuditTrailTargets from the AuditTrail key; the default of 0 selects no
                // target.
                uint targets = (uint)RegistryReader.GetMachineInt(
                    RegistrySchema.AUDITTRAILSETTINGS.AUDITTRAIL_KEY,
                    RegistrySchema.AUDITTRAILSETTINGS.AUDITTRAIL_TARGETS,
                    RegistrySchema.AUDITTRAILSETTINGS.AUDITTRAIL_TARGETS_GP,
                    RegistrySchema.AUDITTRAILSETTINGS.AUDITTRAIL_TARGETS_DEFAULT);

                Log.Verbose("Global targets: {0}", targets);
                return targets;
            }
        }

        /// <summary>
        /// Returns 0 when no port value is stored.
        /// </summary>
        public static int CurrentAgentPort
        {
            get
            {
                // No GP is set for TCP port number.
                int port = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.PORT, false, 0);
                Log.Verbose("Current audit trail port: {0}", port);
                return port;
            }
        }

        public static LoggingLevel LoggingLevel
        {
            get
            {
                // read group policy
                string level = RegistryReader.GetMachineString(
                                    RegistrySchema.AUDITTRAILSETTINGS.AUDITTRAIL_KEY,
                                    RegistrySchema.AUDITTRAILSETTINGS.LOG_LEVEL,
                                    RegistrySchema.AUDITTRAILSETTINGS.LOG_LEVEL_GP,
                                    RegistrySchema.AUDITTRAILSETTINGS.LOG_LEVEL_DEFAULT);
                Log.Verbose("Get Audit Server log level: {0}", level);

                // The stored string, "Information" by default, is converted to a LoggingLevel by
                // Log.StringToLoggingLevel.
                return Log.StringToLoggingLevel(level);
            }
        }

        /// <summary>
        /// Returns a map in which the AuditTrailTargets entry holds the global mask and every other
        /// entry is keyed by a product subkey name.
        /// </summary>
        public static Dictionary<String, uint> GetTargets()
        {
            // get global target
            uint globalTarget = 0;
            globalTarget = AuditTrailTargets;

            // Create result
            Dictionary<String, uint> result = new Dictionary<string, uint>();

            // Set global target
            result[RegistrySchema.AUDITTRAILSETTINGS.AUDITTRAIL_TARGETS] = globalTarget;

            // read groupe policy
            string trailKey = RegistrySchema.AUDITTRAILSETTINGS.AUDITTRAIL_KEY;

            // read all product names
            List<String> products = new List<String>();

            // Subkey names come from two reads that differ only in the boolean flag, logged as
            // group-policy and local products; either read may return null.
            string[] gpProducts = RegistryReader.GetMachineSubkeys(
                            trailKey,
                            true,
                            null);
            if (null != gpProducts)
            {
                products.AddRange(gpProducts);
                Log.Verbose("Products loaded with GP key: {0}", string.Join(";", gpProducts));
            }
            string[] localProducts = RegistryReader.GetMachineSubkeys(
                            trailKey,
                            false,
                            null);
            if (null != localProducts)
            {
                products.AddRange(localProducts);
                Log.Verbose("Products loaded in local key: {0}", string.Join(";", localProducts));
            }

            // Distinct keeps one copy of a name found by both reads; the comparison is
            // case-sensitive.
            String[] result_products = products.Distinct().ToArray();
            Log.Verbose("Total products loaded: {0}", string.Join(";", result_products));

            // read all local key and level key from group policy key
            if (result_products.Count() > 0)
            {
                foreach (String nd in result_products)
                {
                    // Each product is read from its own subkey under AuditTrail. As an example of
                    // the merge: global 1, product targets 2 and overrides 3 give (3 & 2) | (~3 &
                    // 1) = 2, so only EventsViewer is set; with overrides 0 the product inherits
                    // the global 1.
                    String product = trailKey + "\\" + nd;

                    // read targets of the product
                    uint subTarget = (uint)RegistryReader.GetMachineInt(
                        product,
                        RegistrySchema.AUDITTRAILSETTINGS.AUDITTRAIL_TARGETS,
                        RegistrySchema.AUDITTRAILSETTINGS.AUDITTRAIL_TARGETS_GP,
                        RegistrySchema.AUDITTRAILSETTINGS.AUDITTRAIL_TARGETS_DEFAULT);

                    // read overrides
                    uint overrideTarget = (uint)RegistryReader.GetMachineInt(
                        product,
                        RegistrySchema.AUDITTRAILSETTINGS.AUDITTRAIL_TARGETS_OVERRIDES,
                        RegistrySchema.AUDITTRAILSETTINGS.AUDITTRAIL_TARGETS_GP,
                        RegistrySchema.AUDITTRAILSETTINGS.AUDITTRAIL_TARGETS_DEFAULT);

                    // GlobalTargets & ~OverrideTargets --> targets not overridden
                    // SubTargets & OverrideTargets --> Override
                    result[nd] = (overrideTarget & subTarget) | ((~overrideTarget) & globalTarget);

                    Log.Verbose("Category {0} targets: {1} overrides: {2} effective: {3}", nd, subTarget, overrideTarget, result[nd]);
                }
            }
            return result;
        }

        /// <summary>
        /// Reads ADCacheTimeToLive from the AuditTrail key with a default of 30 and returns the
        /// value as stored, with no unit conversion.
        /// </summary>
        public static int ADCacheTTL
        {
            get
            {
                int days = RegistryReader.GetMachineInt(
                    RegistrySchema.AUDITTRAILSETTINGS.AUDITTRAIL_KEY,
                    RegistrySchema.AUDITTRAILSETTINGS.AD_CACHE_TTL,
                    false,
                    RegistrySchema.AUDITTRAILSETTINGS.AD_CACHE_TTL_DEFAULT);

                Log.Verbose("AD Cache time to live: {0} minutes", days);
                return days;
            }
        }
    }
}
