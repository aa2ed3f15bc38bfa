extern alias gateway;
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using Zalmevik.Garratia;
using ReportingEngineState = gateway::Zalmevik.DirectAudit.GatewayDatabase.ReportingEngineState;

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

        /// <summary>
        /// The name of the audit management server (reporting) service.
        /// </summary>
        public static string ReportingServiceName
        {
            get { return "DirectAudit Audit Management Server"; }
        }

        /// <summary>
        /// The secured installation guid string (null: not a secured installation); shared with
        /// the other components under the common key.
        /// </summary>
        public static string SecuredInstallation
        {
            get { return CollectorSettings.SecuredInstallation; }
        }

        /// <summary>
        /// The installation the audit management server is configured for (Guid.Empty: none).
        /// </summary>
        public static Guid InstallationId
        {
            get
            {
                string installationId = RegistryReader.GetMachineString(
                    RegistrySchema.AuditServer.AUDITSERVER_KEY,
                    RegistrySchema.AuditServer.INSTALLATION_ID,
                    RegistrySchema.AuditServer.INSTALLATION_ID_GP,
                    RegistrySchema.AuditServer.INSTALLATION_ID_DEFAULT);
                Log.Verbose("Get audit management server installation id: {0}", installationId);
                return string.IsNullOrEmpty(installationId) ? Guid.Empty : new Guid(installationId);
            }

            set
            {
                string installationId = value == Guid.Empty ? null : value.ToString();
                Log.Verbose("Set audit management server installation id: {0}", installationId);
                CollectorSettings.WriteMachineString(
                    RegistrySchema.AuditServer.AUDITSERVER_KEY,
                    RegistrySchema.AuditServer.INSTALLATION_ID,
                    installationId);
            }
        }

        /// <summary>
        /// Whether the audit management server signs in to SQL Server with a SQL login.
        /// </summary>
        public static bool IsUseSqlAuthentication
        {
            get
            {
                bool useSqlAuthentication = RegistryReader.GetMachineBool(
                    RegistrySchema.AuditServer.AUDITSERVER_KEY,
                    RegistrySchema.AuditServer.USE_SQL_AUTHEN,
                    RegistrySchema.AuditServer.USE_SQL_AUTHEN_GP,
                    RegistrySchema.AuditServer.USE_SQL_AUTHEN_DEFAULT);
                Log.Verbose("Get audit management server use sql server authentication: {0}", useSqlAuthentication);
                return useSqlAuthentication;
            }

            set
            {
                Log.Verbose("Set audit management server use sql server authentication: {0}", value);
                CollectorSettings.WriteMachineBool(
                    RegistrySchema.AuditServer.AUDITSERVER_KEY,
                    RegistrySchema.AuditServer.USE_SQL_AUTHEN,
                    value);
                if (value)
                {
                    RegistryWriter.CreateSecureKey(RegistrySchema.AuditServer.SQL_AUTHEN_KEY);
                }
                else
                {
                    RegistryWriter.DeleteMachineKey(RegistrySchema.AuditServer.SQL_AUTHEN_KEY);
                }
            }
        }

        /// <summary>
        /// The SQL login name (stored encrypted; empty while SQL authentication is off).
        /// </summary>
        public static string SqlLoginName
        {
            get
            {
                string sqlLogin = string.Empty;
                if (IsUseSqlAuthentication)
                {
                    byte[] buffer = RegistryReader.GetMachineBinary(
                        RegistrySchema.AuditServer.SQL_AUTHEN_KEY,
                        RegistrySchema.AuditServer.SQL_USERNAME,
                        RegistrySchema.AuditServer.SQL_USERNAME_GP,
                        null);
                    if (buffer != null)
                    {
                        sqlLogin = DataProtector.MachineDecrypt(buffer);
                    }
                }
                Log.Verbose("Get audit management server sql login: {0}", sqlLogin);
                return sqlLogin;
            }

            set
            {
                Log.Verbose("Set audit management server sql login name: {0}", value);
                CollectorSettings.WriteMachineBinary(
                    RegistrySchema.AuditServer.SQL_AUTHEN_KEY,
                    RegistrySchema.AuditServer.SQL_USERNAME,
                    value == null ? null : DataProtector.MachineEncrypt(value));
            }
        }

        /// <summary>
        /// The SQL login password (stored encrypted; null while SQL authentication is off or none is stored).
        /// </summary>
        public static SecureString SqlPassword
        {
            get
            {
                SecureString password = null;
                if (IsUseSqlAuthentication)
                {
                    byte[] buffer = RegistryReader.GetMachineBinary(
                        RegistrySchema.AuditServer.SQL_AUTHEN_KEY,
                        RegistrySchema.AuditServer.SQL_PASSWORD,
                        RegistrySchema.AuditServer.SQL_PASSWORD_GP,
                        null);
                    if (buffer != null)
                    {
                        password = new SecureString();
                        foreach (char c in DataProtector.MachineDecrypt(buffer))
                        {
                            password.AppendChar(c);
                        }
                        password.MakeReadOnly();
                    }
                }
                return password;
            }

            set
            {
                byte[] buffer = null;
                if (value != null)
                {
                    IntPtr ptr = Marshal.SecureStringToGlobalAllocUnicode(value);
                    try
                    {
                        buffer = DataProtector.MachineEncrypt(Marshal.PtrToStringUni(ptr));
                    }
                    finally
                    {
                        Marshal.ZeroFreeGlobalAllocUnicode(ptr);
                    }
                }
                CollectorSettings.WriteMachineBinary(
                    RegistrySchema.AuditServer.SQL_AUTHEN_KEY,
                    RegistrySchema.AuditServer.SQL_PASSWORD,
                    buffer);
            }
        }

        /// <summary>
        /// The state the audit management server last recorded for itself.
        /// </summary>
        public static ReportingEngineState CurrentReportingEngineState
        {
            get
            {
                ReportingEngineState state = (ReportingEngineState)(byte)RegistryReader.GetMachineInt(
                    RegistrySchema.AuditServer.AUDITSERVER_KEY,
                    RegistrySchema.AuditServer.CURRENT_REPORTING_ENGINE_STATE,
                    RegistrySchema.AuditServer.CURRENT_REPORTING_ENGINE_STATE_GP,
                    RegistrySchema.AuditServer.CURRENT_REPORTING_ENGINE_STATE_DEFAULT);
                Log.Verbose("Get current audit management server state: {0}", state);
                return state;
            }
        }

        /// <summary>
        /// The description of the state the audit management server last recorded.
        /// </summary>
        public static string CurrentReportingEngineStateDescription
        {
            get
            {
                return RegistryReader.GetMachineString(
                    RegistrySchema.AuditServer.AUDITSERVER_KEY,
                    RegistrySchema.AuditServer.CURRENT_REPORTING_ENGINE_STATE_DESCRIPTION,
                    RegistrySchema.AuditServer.CURRENT_REPORTING_ENGINE_STATE_DESCRIPTION_GP,
                    RegistrySchema.AuditServer.CURRENT_REPORTING_ENGINE_STATE_DESCRIPTION_DEFAULT);
            }
        }

        /// <summary>
        /// The installation the running audit management server works for.
        /// </summary>
        public static string CurrentInstallation
        {
            get
            {
                return RegistryReader.GetMachineString(
                    RegistrySchema.AuditServer.AUDITSERVER_KEY,
                    RegistrySchema.AuditServer.CURRENT_INSTALLATION,
                    RegistrySchema.AuditServer.CURRENT_INSTALLATION_GP,
                    RegistrySchema.AuditServer.CURRENT_INSTALLATION_DEFAULT);
            }
        }

        /// <summary>
        /// The server of the database the running audit management server works on.
        /// </summary>
        public static string CurrentReportingDatabaseServer
        {
            get
            {
                return RegistryReader.GetMachineString(
                    RegistrySchema.AuditServer.AUDITSERVER_KEY,
                    RegistrySchema.AuditServer.CURRENT_REPORTING_DATABASE_SERVER,
                    RegistrySchema.AuditServer.CURRENT_REPORTING_DATABASE_SERVER_GP,
                    RegistrySchema.AuditServer.CURRENT_REPORTING_DATABASE_SERVER_DEFAULT);
            }
        }

        /// <summary>
        /// The name of the database the running audit management server works on.
        /// </summary>
        public static string CurrentReportingDatabaseName
        {
            get
            {
                return RegistryReader.GetMachineString(
                    RegistrySchema.AuditServer.AUDITSERVER_KEY,
                    RegistrySchema.AuditServer.CURRENT_REPORTING_DATABASE_NAME,
                    RegistrySchema.AuditServer.CURRENT_REPORTING_DATABASE_NAME_GP,
                    RegistrySchema.AuditServer.CURRENT_REPORTING_DATABASE_NAME_DEFAULT);
            }
        }

        /// <summary>
        /// When the audit management server last synchronized ("Never" until it has).
        /// </summary>
        public static string LastSynced
        {
            get
            {
                return RegistryReader.GetMachineString(
                    RegistrySchema.AuditServer.AUDITSERVER_KEY,
                    RegistrySchema.AuditServer.LAST_SYNCED,
                    RegistrySchema.AuditServer.LAST_SYNCED_GP,
                    RegistrySchema.AuditServer.LAST_SYNCED_DEFAULT);
            }
        }

        /// <summary>
        /// The audit management server's settings as registry export text.
        /// </summary>
        public static string Export()
        {
            StringBuilder exportFileBuilder = new StringBuilder();
            exportFileBuilder.AppendLine(RegistrySetting.ExportValue(
                RegistrySchema.Common.COMMON_KEY,
                RegistrySchema.Common.INSTALLATION_GUID,
                true));
            RegistrySetting.Export(ref exportFileBuilder, RegistrySchema.AuditServer.AUDITSERVER_KEY,
                RegistrySchema.AuditServer.INSTALLATION_ID, RegistrySchema.AuditServer.INSTALLATION_ID_GP);
            RegistrySetting.Export(ref exportFileBuilder, RegistrySchema.AuditServer.AUDITSERVER_KEY,
                RegistrySchema.AuditServer.LOG_LEVEL, RegistrySchema.AuditServer.LOG_LEVEL_GP);
            RegistrySetting.Export(ref exportFileBuilder, RegistrySchema.AuditServer.AUDITSERVER_KEY,
                RegistrySchema.AuditServer.USE_SQL_AUTHEN, RegistrySchema.AuditServer.USE_SQL_AUTHEN_GP);
            RegistrySetting.Export(ref exportFileBuilder, RegistrySchema.AuditServer.SQL_AUTHEN_KEY,
                RegistrySchema.AuditServer.SQL_USERNAME, RegistrySchema.AuditServer.SQL_USERNAME_GP);
            RegistrySetting.Export(ref exportFileBuilder, RegistrySchema.AuditServer.SQL_AUTHEN_KEY,
                RegistrySchema.AuditServer.SQL_PASSWORD, RegistrySchema.AuditServer.SQL_PASSWORD_GP);
            RegistrySetting.Export(ref exportFileBuilder, RegistrySchema.AuditServer.AUDITSERVER_KEY,
                RegistrySchema.AuditServer.CURRENT_INSTALLATION, RegistrySchema.AuditServer.CURRENT_INSTALLATION_GP);
            RegistrySetting.Export(ref exportFileBuilder, RegistrySchema.AuditServer.AUDITSERVER_KEY,
                RegistrySchema.AuditServer.CURRENT_REPORTING_DATABASE_SERVER, RegistrySchema.AuditServer.CURRENT_REPORTING_DATABASE_SERVER_GP);
            RegistrySetting.Export(ref exportFileBuilder, RegistrySchema.AuditServer.AUDITSERVER_KEY,
                RegistrySchema.AuditServer.CURRENT_REPORTING_DATABASE_NAME, RegistrySchema.AuditServer.CURRENT_REPORTING_DATABASE_NAME_GP);
            RegistrySetting.Export(ref exportFileBuilder, RegistrySchema.AuditServer.AUDITSERVER_KEY,
                RegistrySchema.AuditServer.LAST_SYNCED, RegistrySchema.AuditServer.LAST_SYNCED_GP);
            return exportFileBuilder.ToString();
        }
    }
}
