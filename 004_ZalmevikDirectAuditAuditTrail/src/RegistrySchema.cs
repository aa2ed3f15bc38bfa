/*
 * Registry key paths, value names and defaults that Helper uses to read audit trail settings.
 * Paths are built with Path.Combine, which joins parts with a backslash on Windows, matching
 * registry path syntax. Static readonly fields initialize in textual order, so each combined path
 * must stay below the fields it depends on.
 */
using System.IO;
using Microsoft.Win32;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAudit.AuditTrail
{
    class RegistrySchema
    {
        public static readonly string PRODUCT_PRODUCTNAME = "DirectAudit";
        public static readonly string PRODUCT_AGENTNAME = "Agent";

        public static readonly string POLICIES = "Policies";
        /// <summary>
        /// The company key under the software root; the policy variant below inserts Policies
        /// between those two parts.
        /// </summary>
        public static readonly string DIRECT_AUDIT_REG_KEY = Path.Combine(
                                    ZalmevikCommonSettings.SOFTWARE,
                                    ZalmevikCommonSettings.COMPANY_NAME);
        public static readonly string DIRECT_AUDIT_TEMPKEY = Path.Combine(DIRECT_AUDIT_REG_KEY, PRODUCT_PRODUCTNAME);
        public static readonly string DIRECT_AUDIT_FULLKEY = Path.Combine(DIRECT_AUDIT_TEMPKEY, PRODUCT_AGENTNAME);

        public static readonly string DIRECT_AUDIT_POLICYTEMPKEY = Path.Combine(ZalmevikCommonSettings.SOFTWARE, POLICIES);
        public static readonly string DIRECT_AUDIT_POLICYREG_KEY = Path.Combine(DIRECT_AUDIT_POLICYTEMPKEY, ZalmevikCommonSettings.COMPANY_NAME);

        #region AUDIT_TRAIL_SETTINGS
        internal class AUDITTRAILSETTINGS
        {
            public static readonly string AUDITTRAIL_KEY = @"AuditTrail";
            public static readonly string AUDITTRAIL_TARGETS = "AuditTrailTargets";
            public static readonly string AUDITTRAIL_TARGETS_OVERRIDES = "Overrides";
            /// <summary>
            /// A mask of 0 selects no targets. It is also the default for Overrides, so a product
            /// with no overrides inherits every global bit.
            /// </summary>
            public static readonly int AUDITTRAIL_TARGETS_DEFAULT = 0;
            public static readonly bool AUDITTRAIL_TARGETS_GP = true;
            public static readonly string AUDITTRAIL_POLICYAUDITTRAILFULLKEY = Path.Combine(DIRECT_AUDIT_POLICYREG_KEY, AUDITTRAIL_KEY);
            public static readonly string AUDITTRAIL_AUDITTRAILKEY = Path.Combine(DIRECT_AUDIT_REG_KEY, AUDITTRAIL_KEY);
            public static readonly string LOG_LEVEL = "LogLevel";
            public static readonly bool LOG_LEVEL_GP = true;
            public static readonly string LOG_LEVEL_DEFAULT = "Information";
            public static readonly string AD_CACHE_TTL = "ADCacheTimeToLive";
            public static readonly int AD_CACHE_TTL_DEFAULT = 30;
        }
        #endregion

        #region AGENT_SETTINGS
        internal class Agent
        {
            /// <summary>
            /// The relative path DirectAudit\Agent, built from the two product name fields above.
            /// </summary>
            public static readonly string AGENT_KEY = Path.Combine(RegistrySchema.PRODUCT_PRODUCTNAME, RegistrySchema.PRODUCT_AGENTNAME);
            public static readonly string PORT = "PortNumber";
        }
        #endregion
    }
}
