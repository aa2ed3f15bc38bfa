using Zalmevik.Garratia;

namespace Zalmevik.DirectAudit.Common.Logic
{
    /// <summary>
    /// Settings of the audit management server (the reporting service) in the registry.
    /// </summary>
    public static class AuditServerSettings
    {
        /// <summary>
        /// The logging level of the audit management server.
        /// </summary>
        public static LoggingLevel LoggingLevel
        {
            get
            {
                string level = RegistryReader.GetMachineString(
                    RegistrySchema.AuditServer.AUDITSERVER_KEY,
                    RegistrySchema.AuditServer.LOG_LEVEL,
                    RegistrySchema.AuditServer.LOG_LEVEL_GP,
                    RegistrySchema.AuditServer.LOG_LEVEL_DEFAULT);
                Log.Verbose("Get audit management server log level: {0}", level);
                return Log.StringToLoggingLevel(level);
            }

            set
            {
                Log.Verbose("Set audit management server log level: {0}", value.ToString());
                CollectorSettings.WriteMachineString(
                    RegistrySchema.AuditServer.AUDITSERVER_KEY,
                    RegistrySchema.AuditServer.LOG_LEVEL,
                    value.ToString());
            }
        }

        /// <summary>
        /// Whether the current user may change the audit management server's settings.
        /// </summary>
        public static bool AllowModify
        {
            get
            {
                bool allowModify = RegistryWriter.AllowModify(RegistrySchema.AuditServer.AUDITSERVER_KEY);
                if (allowModify)
                {
                    Log.Verbose("Current user has permission to modify local registry");
                }
                else
                {
                    Log.Error("Current user does not have permission to modify local registry");
                }
                return allowModify;
            }
        }
    }
}
