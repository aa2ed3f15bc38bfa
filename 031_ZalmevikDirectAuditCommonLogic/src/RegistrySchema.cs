/*
 * Gathers the registry key paths, value names, default values and _GP flags that the product's
 * components share, with one nested class per component and every member a static field. Key paths
 * come from Path.Combine over PRODUCT_NAME and the software, policies, company and common-key
 * names of the shared settings class. A _KEY field holds the relative form, which starts at
 * PRODUCT_NAME or the company name, and a _REG_KEY adds the software or policies root. Most
 * settings are a triple: a value-name string, a typed _DEFAULT and a boolean _GP flag, though some
 * defaults stand alone with no value name. Nothing here reads or writes the registry, and each
 * class's fields are set once, in textual order, when that class's type initializer runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Core;
using Zalmevik.DirectAudit.Wash.WashContract;

namespace Zalmevik.DirectAudit.Common.Logic
{
    /// <summary>
    /// Store the registry key or value in the one Schema.
    /// </summary>
    public class RegistrySchema
    {
        /// <summary>
        /// Most paths below start from this name, so changing it moves every _KEY and _REG_KEY
        /// built from it. It does not move the spool and log-directory defaults in Agent and
        /// Console, which spell their folder out in literal strings.
        /// </summary>
        public static readonly string PRODUCT_NAME = "DirectAudit";
        /// <summary>
        /// Gives COMPANY_NAME + separator + PRODUCT_NAME, a relative path. Static readonly fields
        /// initialize in textual order, so moving this below a field that uses it would pass null
        /// to Path.Combine, which throws ArgumentNullException.
        /// </summary>
        public static readonly string DIRECT_AUDIT_KEY = Path.Combine(ZalmevikCommonSettings.COMPANY_NAME, PRODUCT_NAME);
        /// <summary>
        /// Symbolically SOFTWARE\COMPANY_NAME\PRODUCT_NAME. COLLECTOR_REG_KEY, ANALYTICS_REG_KEY,
        /// AUDITTRAIL_REG_KEY, AGENT_REG_KEY and AUDITSERVER_REG_KEY all add one component name to
        /// this path.
        /// </summary>
        public static readonly string DIRECT_AUDIT_REG_KEY = Path.Combine(ZalmevikCommonSettings.SOFTWARE, DIRECT_AUDIT_KEY);
        /// <summary>
        /// The same tail under the policies root. Agent.AGENT_POLICIES_REG_KEY and
        /// Common.COMMON_POLICIES_REG_KEY each add their own component name to it.
        /// </summary>
        public static readonly string DIRECT_AUDIT_POLICIES_REG_KEY = Path.Combine(ZalmevikCommonSettings.POLICIES, DIRECT_AUDIT_KEY);

        /// <summary>
        /// The collector's settings. Because the class reads PRODUCT_NAME and DIRECT_AUDIT_REG_KEY,
        /// the outer type's initializer runs before these fields are built.
        /// </summary>
        public class Collector
        {
            public static readonly string COLLECTOR_NAME = "Collector";
            /// <summary>
            /// Symbolically PRODUCT_NAME\Collector, with no company or software part;
            /// COLLECTOR_REG_KEY below is the full form. This field has to stay below
            /// COLLECTOR_NAME because fields initialize in textual order.
            /// </summary>
            public static readonly string COLLECTOR_KEY = Path.Combine(PRODUCT_NAME, COLLECTOR_NAME);
            public static readonly string CERTIFICATE = "Certificate";
            public static readonly string COLLECTOR_REG_KEY = Path.Combine(DIRECT_AUDIT_REG_KEY, COLLECTOR_NAME);
            
            /// <summary>
            /// Collector, Agent and AuditServer all use the value name "InstallationId" with an
            /// empty default, but each reads it from its own key.
            /// </summary>
            public static readonly string INSTALLATION_ID = "InstallationId";
            public static readonly string INSTALLATION_ID_DEFAULT = string.Empty;
            public static readonly bool INSTALLATION_ID_GP = false;

            /// <summary>
            /// The value name is "Port" here, while the agent's port value is "PortNumber", so the
            /// two must not be treated as the same setting.
            /// </summary>
            public static readonly string PORT_NUMBER = "Port";
            public static readonly int PORT_NUMBER_DEFAULT = 5063;
            public static readonly bool PORT_NUMBER_GP = false;

            public static readonly string LOG_LEVEL = "LogLevel";
            public static readonly bool LOG_LEVEL_GP = true;
            /// <summary>
            /// Log levels are stored as strings, with the default differing by component:
            /// "Information" here, in SDK and in AuditServer, "Off" in Agent, "Verbose" in
            /// SmokeTest and MirageMon. Console alone uses a SourceLevels enum.
            /// </summary>
            public static readonly string LOG_LEVEL_DEFAULT = "Information";

            public static readonly string STATUS_UPDATE_INTERVAL = "StatusUpdateInterval";
            public static readonly int STATUS_UPDATE_INTERVAL_DEFAULT = 60;
            public static readonly bool STATUS_UPDATE_INTERVAL_GP = true;

            public static readonly string START_TIMEOUT = "StartTimeout";
            public static readonly int START_TIMEOUT_DEFAULT = 60;
            public static readonly bool START_TIMEOUT_GP = true;

            public static readonly string STOP_TIMEOUT = "StopTimeout";
            public static readonly int STOP_TIMEOUT_DEFAULT = 60;
            public static readonly bool STOP_TIMEOUT_GP = true;

            public static readonly string AUDITSTORE_DISK_LOW_THRESHOLD = "AuditStoreDiskSpaceLowThreshold";
            public static readonly int AUDITSTORE_DISK_LOW_THRESHOLD_DEFAULT = 1024;
            public static readonly bool AUDITSTORE_DISK_LOW_THRESHOLD_GP = true;

            public static readonly string AUDITSTORE_FULL_THRESHOLD = "AuditStoreFullThreshold";
            /// <summary>
            /// 1024*64 = 65536, which is sixty-four times the disk-low default of 1024 above, in
            /// whatever unit the reader applies to both.
            /// </summary>
            public static readonly int AUDITSTORE_FULL_THRESHOLD_DEFAULT = 1024*64;
            public static readonly bool AUDITSTORE_FULL_THRESHOLD_GP = true;

            public static readonly string USE_SQL_AUTHEN = "UseSqlAuthentication";
            public static readonly bool USE_SQL_AUTHEN_GP = false;
            public static readonly bool USE_SQL_AUTHEN_DEFAULT = false;

            /// <summary>
            /// Symbolically PRODUCT_NAME\Collector\SqlAuthentication, a relative path like
            /// COLLECTOR_KEY. AuditServer.SQL_AUTHEN_KEY follows the same pattern under the
            /// AuditServer key.
            /// </summary>
            public static readonly string SQL_AUTHEN_KEY = Path.Combine(COLLECTOR_KEY, "SqlAuthentication");
            /// <summary>
            /// SqlUsername and SqlPassword have no _DEFAULT field, so this schema gives no fallback
            /// when either value is missing.
            /// </summary>
            public static readonly string SQL_USERNAME = "SqlUsername";
            public static readonly bool SQL_USERNAME_GP = false;
            public static readonly string SQL_PASSWORD = "SqlPassword";
            public static readonly bool SQL_PASSWORD_GP = false;

            public static readonly string SESSION_STALE_MINUTES = "SessionStaleMinutes";
            public static readonly int SESSION_STALE_MINUTES_DEFAULT = 5;
            public static readonly bool SESSION_STALE_MINUTES_GP = true;

            public static readonly string UNIX_FRAME_RATE = "UnixFrameRate";
            public static readonly int UNIX_FRAME_RATE_DEFAULT = 1000;
            public static readonly bool UNIX_FRAME_RATE_GP = true;

            public static readonly string SNAPSHOT_MAX_SIZE = "SnapshotMaxSize";
            public static readonly int SNAPSHOT_MAX_SIZE_DEFAULT = 500000;
            public static readonly bool SNAPSHOT_MAX_SIZE_GP = true;

            public static readonly string RESOLVED_NAME_PAD_LENGTH = "ResolvedNamePadLength";
            public static readonly int RESOLVED_NAME_PAD_LENGTH_DEFAULT = 64;
            public static readonly bool RESOLVED_NAME_PAD_LENGTH_GP = true;

            /// <summary>
            /// The Current* group all have _GP false, and their defaults are 0 or string.Empty
            /// rather than the defaults of the matching configured settings. For example,
            /// CurrentPortNumber defaults to 0 while Port defaults to 5063.
            /// </summary>
            public static readonly string CURRENT_STATE = "CurrentState";
            public static readonly bool CURRENT_STATE_GP = false;
            public static readonly int CURRENT_STATE_DEFAULT = 0;

            public static readonly string CURRENT_STATE_DESCRIPTION = "CurrentStateDescription";
            public static readonly bool CURRENT_STATE_DESCRIPTION_GP = false;
            public static readonly string CURRENT_STATE_DESCRIPTION_DEFAULT = string.Empty;

            public static readonly string CURRENT_INSTALLATION_SECURED = "CurrentInstallationSecured";
            public static readonly bool CURRENT_INSTALLATION_SECURED_DEFAULT = false;
            public static readonly bool CURRENT_INSTALLATION_SECURED_GP = false;

            public static readonly string CURRENT_INSTALLATION = "CurrentInstallation";
            public static readonly bool CURRENT_INSTALLATION_GP = false;
            public static readonly string CURRENT_INSTALLATION_DEFAULT = string.Empty;

            public static readonly string SKIP_RECOGNIZE_COMMAND_BY_PROMPT = "SkipRecognizeCommandByPrompt";
            public static readonly bool SKIP_RECOGNIZE_COMMAND_BY_PROMPT_GP = false;
            public static readonly bool SKIP_RECOGNIZE_COMMAND_BY_PROMPT_DEFAULT = false;

            /// <summary>
            /// The field is CURRENT_AUDITSTORE here but CURRENT_AUDIT_STORE in Agent. Both hold the
            /// value name "CurrentAuditStore".
            /// </summary>
            public static readonly string CURRENT_AUDITSTORE = "CurrentAuditStore";
            public static readonly bool CURRENT_AUDITSTORE_GP = false;
            public static readonly string CURRENT_AUDITSTORE_DEFAULT = string.Empty;

            /// <summary>
            /// The value name is "CurrentDatabase" here, while AuditServer splits the same idea
            /// into "CurrentDatabaseName" and "CurrentDatabaseServer".
            /// </summary>
            public static readonly string CURRENT_DATABASE = "CurrentDatabase";
            public static readonly bool CURRENT_DATABASE_GP = false;
            public static readonly string CURRENT_DATABASE_DEFAULT = string.Empty;

            public static readonly string CURRENT_PORT_NUMBER = "CurrentPortNumber";
            public static readonly int CURRENT_PORT_NUMBER_DEFAULT = 0;
            public static readonly bool CURRENT_PORT_NUMBER_GP = false;

            /// <summary>
            /// The value name is "SSLPort", kept apart from "Port". Their defaults, 5064 and 5063,
            /// differ by one.
            /// </summary>
            public static readonly string SSL_PORT_NUMBER = "SSLPort";
            public static readonly int SSL_PORT_NUMBER_DEFAULT = 5064;
            public static readonly bool SSL_PORT_NUMBER_GP = false;

            public static readonly string CURRENT_SSL_PORT_NUMBER = "CurrentSSLPortNumber";
            public static readonly int CURRENT_SSL_PORT_NUMBER_DEFAULT = 0;
            public static readonly bool CURRENT_SSL_PORT_NUMBER_GP = false;

            public static readonly string ALLOW_SSL_TRAFFIC = "AllowSSLTraffic";
            public static readonly bool ALLOW_SSL_TRAFFIC_DEFAULT = false;
            public static readonly bool ALLOW_SSL_TRAFFIC_GP = true;

            /// <summary>
            /// These defaults have no value name or _GP flag, so nothing in this schema ties them
            /// to a registry value. WDAD_COMPRESSION_DEFAULT is repeated as a separate field in
            /// Agent, and changing one does not change the other.
            /// </summary>
            public static readonly int COMPRESSION_LEVEL_DEFAULT = 6;
            public static readonly int QUEUE_CAPACITY_DEFAULT = 10;
            public static readonly bool WDAD_COMPRESSION_DEFAULT = true;
            public static readonly int INITIALIZATION_INTERVAL_DEFAULT = 5;
            public static readonly int UPDATE_CONFIGURATION_INTERVAL_DEFAULT = 29;
            public static readonly int SHORT_RETRY_INTERVAL_DEFAULT = 10;

            /// <summary>
            /// The pattern defaults to an empty string, and MAX_NUM_ROLE_TICKET_DETECTION below
            /// defaults to 10.
            /// </summary>
            public static readonly string ROLE_TICKET_PATTERN = "RoleTicketPattern";
            public static readonly string ROLE_TICKET_PATTERN_DEFAULT = string.Empty;
            public static readonly bool ROLE_TICKET_PATTERN_GP = true;

            public static readonly string MAX_NUM_ROLE_TICKET_DETECTION = "MaxNumRoleTicketDetection";
            public static readonly int MAX_NUM_ROLE_TICKET_DETECTION_DEFAULT = 10;
            public static readonly bool MAX_NUM_ROLE_TICKET_DETECTION_GP = true;

            public static readonly string MAX_POOL_SIZE = "MaxPoolSize";
            public static readonly int MAX_POOL_SIZE_DEFAULT = 1000;
            public static readonly bool MAX_POOL_SIZE_GP = false;

            public static readonly string COMMAND_PROMPT = "Prompt";
            public static readonly string COMMAND_PROMPT_DEFAULT = string.Empty;
            public static readonly bool COMMAND_PROMPT_GP = true;

            /// <summary>
            /// Stored under "StripCommandPrompt" and defaulting to true, while the Prompt value
            /// above defaults to empty.
            /// </summary>
            public static readonly string STRIP_COMMAND_PROMPT = "StripCommandPrompt";
            public static readonly bool STRIP_COMMAND_PROMPT_GP = false; // hidden key-value, so don't need GP support
            public static readonly bool STRIP_COMMAND_PROMPT_DEFAULT = true;

            /// <summary>
            /// The value name puts the words in a different order
            /// ("CommandBlackListCacheUpdateInterval") from the field name, so a registry search
            /// has to use the value name.
            /// </summary>
            public static readonly string BLACKLIST_COMMAND_CACHE_UPDATE_INTERVAL = "CommandBlackListCacheUpdateInterval";
            public static readonly int BLACKLIST_COMMAND_CACHE_UPDATE_INTERVAL_DEFAULT = 30;
            public static readonly bool BLACKLIST_COMMAND_CACHE_UPDATE_INTERVAL_GP = true;

            public static readonly string MIN_AGENT_UPDATE_INTERVAL = "MinimumAgentUpdateInterval";
            public static readonly int MIN_AGENT_UPDATE_INTERVAL_DEFAULT = 300;
            public static readonly bool MIN_AGENT_UPDATE_INTERVAL_GP = false; // hidden key-value, so don't need GP support

            /// <summary>
            /// Stored as "SQLConnectionTimeout" with a default of 30 and _GP false.
            /// </summary>
            public static readonly string SQL_CONNECTION_TIMEOUT = "SQLConnectionTimeout";
            public static readonly int SQL_CONNECTION_TIMEOUT_DEFAULT = 30;
            public static readonly bool SQL_CONNECTION_TIMEOUT_GP = false;
        }

        /// <summary>
        /// The analytics audit-trail file writer's settings, "DirectAudit\Analytics". The
        /// file writer is off unless enabled; size is in bytes, the write-time update in
        /// milliseconds, and a lost-event threshold of -1 turns the tolerance check off.
        /// </summary>
        public class Analytics
        {
            public static readonly string ANALYTICS_NAME = "Analytics";
            /// <summary>
            /// Symbolically PRODUCT_NAME\Analytics; ANALYTICS_REG_KEY below adds the software root
            /// and company name.
            /// </summary>
            public static readonly string ANALYTICS_KEY = Path.Combine(PRODUCT_NAME, ANALYTICS_NAME);
            public static readonly string ANALYTICS_REG_KEY = Path.Combine(DIRECT_AUDIT_REG_KEY, ANALYTICS_NAME);

            public static readonly string AUDIT_TRAIL_ENABLED = "AuditTrailEnabled";
            public static readonly bool AUDIT_TRAIL_ENABLED_DEFAULT = false;
            public static readonly bool AUDIT_TRAIL_ENABLED_GP = true;

            public static readonly string AUDIT_TRAIL_FILE_DIRECTORY = "AuditTrailFileDirectory";
            /// <summary>
            /// Three nested two-argument Path.Combine calls build
            /// CommonApplicationData\COMPANY_NAME\PRODUCT_NAME\Analytics. If the common application
            /// data folder is C:\ProgramData, the result is
            /// C:\ProgramData\COMPANY_NAME\PRODUCT_NAME\Analytics. The folder is looked up once,
            /// during type initialization.
            /// </summary>
            public static readonly string AUDIT_TRAIL_FILE_DIRECTORY_DEFAULT = Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ZalmevikCommonSettings.COMPANY_NAME), PRODUCT_NAME), ANALYTICS_NAME);
            public static readonly bool AUDIT_TRAIL_FILE_DIRECTORY_GP = true;

            public static readonly string AUDIT_TRAIL_FILE_MAX_SIZE = "AuditTrailFileMaxSize";
            /// <summary>
            /// 10 * 1024 * 1024 = 10,485,760 bytes, which fits easily in an int.
            /// </summary>
            public static readonly int AUDIT_TRAIL_FILE_MAX_SIZE_DEFAULT = 10 * 1024 * 1024;
            public static readonly bool AUDIT_TRAIL_FILE_MAX_SIZE_GP = true;

            public static readonly string AUDIT_TRAIL_FILE_MAX_COUNT = "AuditTrailFileMaxCount";
            /// <summary>
            /// Defaults to 10 files and, like the other analytics values, has its _GP flag set.
            /// </summary>
            public static readonly int AUDIT_TRAIL_FILE_MAX_COUNT_DEFAULT = 10;
            public static readonly bool AUDIT_TRAIL_FILE_MAX_COUNT_GP = true;

            public static readonly string AUDIT_TRAIL_FILE_WRITE_TIME_UPDATE = "AuditTrailFileWriteTimeUpdate";
            public static readonly int AUDIT_TRAIL_FILE_WRITE_TIME_UPDATE_DEFAULT = 0;
            public static readonly bool AUDIT_TRAIL_FILE_WRITE_TIME_UPDATE_GP = true;

            public static readonly string AUDIT_TRAIL_EVENT_LOST_THRESHOLD = "AuditTrailEventLostThreshold";
            public static readonly int AUDIT_TRAIL_EVENT_LOST_THRESHOLD_DEFAULT = -1;
            public static readonly bool AUDIT_TRAIL_EVENT_LOST_THRESHOLD_GP = true;
        }

        /// <summary>
        /// The Zalmevik Agent Logger service (090) keeps its settings under the common settings
        /// key, in a subkey named after the service; these are its value names and default.
        /// </summary>
        public class ZalmevikAgentLogger
        {
            /// <summary>
            /// Symbolically SOFTWARE\ZALMEVIK_COMMON_KEY plus a subkey named for the logger
            /// service, so this key sits outside PRODUCT_NAME. It is a complete path with no
            /// separate relative _KEY form.
            /// </summary>
            public static readonly string AGENT_DA_REG_KEY = Path.Combine(Path.Combine(ZalmevikCommonSettings.SOFTWARE, ZalmevikCommonSettings.ZALMEVIK_COMMON_KEY), "Zalmevik Agent Logger");
            public static readonly string LOG_FILE = "LogFile";
            public static readonly string LOG_DIRECTORY = "LogDirectory";
            /// <summary>
            /// CommonApplicationData\COMPANY_NAME\Logs, resolved once at type initialization.
            /// LOG_FILE above has no default.
            /// </summary>
            public static readonly string LOG_DIRECTORY_DEFAULT = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ZalmevikCommonSettings.COMPANY_NAME), "Logs");
        }

        /// <summary>
        /// The SDK's settings. Despite their AUDITTRAIL_ prefix, AUDITTRAIL_KEY and
        /// AUDITTRAIL_REG_KEY are the SDK key itself, PRODUCT_NAME\SDK, and its full form.
        /// </summary>
        public class SDK
        {
            public static readonly string SDKMODULE = "SDK";
            public static readonly string AUDITTRAIL_KEY = Path.Combine(PRODUCT_NAME, SDKMODULE);
            public static readonly string AUDITTRAIL_REG_KEY = Path.Combine(DIRECT_AUDIT_REG_KEY, SDKMODULE);
            public static readonly string LOG_LEVEL = "LogLevel";
            public static readonly bool LOG_LEVEL_GP = true;
            public static readonly string LOG_LEVEL_DEFAULT = "Information";
            public static readonly string AUDITTRAIL_TARGETS = "AuditTrailTargets";
            /// <summary>
            /// AuditTrailTargets is an int that defaults to 0 and has _GP false.
            /// </summary>
            public static readonly int AUDITTRAIL_TARGETS_DEFAULT = 0;
            public static readonly bool AUDITTRAIL_TARGETS_GP = false;
        }

        /// <summary>
        /// The agent is the only component here with its own policy key, AGENT_POLICIES_REG_KEY,
        /// built on the same product policy root.
        /// </summary>
        /// <summary>
        /// The Zalmevik client agent's settings (its enrollment with the cloud).
        /// </summary>
        public class ZalmevikClient
        {
            /// <summary>
            /// Symbolically COMPANY_NAME\Cloud, which sits beside the PRODUCT_NAME key rather than
            /// under it. Agent has a field with the same name AGENT_KEY and a different value, so
            /// always qualify it with the class.
            /// </summary>
            public static readonly string AGENT_KEY = Path.Combine(ZalmevikCommonSettings.COMPANY_NAME, "Cloud");
            public static readonly string OauthClientID = "OauthClientID";
        }

        /// <summary>
        /// The audit agent's settings. The agent's key gives a full path under both the software
        /// root and the policies root.
        /// </summary>
        public class Agent
        {
            public static readonly string AGENT_NAME = "Agent";
            /// <summary>
            /// Symbolically PRODUCT_NAME\Agent, the relative form of AGENT_REG_KEY.
            /// </summary>
            public static readonly string AGENT_KEY = Path.Combine(PRODUCT_NAME, AGENT_NAME);
            public static readonly string CERTIFICATE = "Certificate";
            public static readonly string AGENT_REG_KEY = Path.Combine(DIRECT_AUDIT_REG_KEY, AGENT_NAME);
            /// <summary>
            /// POLICIES\COMPANY_NAME\PRODUCT_NAME\Agent, which pairs with AGENT_REG_KEY under the
            /// software root.
            /// </summary>
            public static readonly string AGENT_POLICIES_REG_KEY = Path.Combine(DIRECT_AUDIT_POLICIES_REG_KEY, AGENT_NAME);

            /// <summary>
            /// The value name is just "Version", with no default.
            /// </summary>
            public static readonly string INSTALLED_VERSION = "Version";
            public static readonly bool INSTALLED_VERSION_GP = false;

            /// <summary>
            /// Two listener counts: NamedPipeListenerCount defaults to 5 and
            /// WashSessionNamedPipeListenerCount to 10.
            /// </summary>
            public static readonly string NAMED_PIPE_LISTENER_COUNT = "NamedPipeListenerCount";
            public static readonly bool NAMED_PIPE_LISTENER_COUNT_GP = true;
            public static readonly int NAMED_PIPE_LISTENER_COUNT_DEFAULT = 5;

            public static readonly string WASH_SESSION_NAMED_PIPE_LISTENER_COUNT = "WashSessionNamedPipeListenerCount";
            public static readonly bool WASH_SESSION_NAMED_PIPE_LISTENER_COUNT_GP = true;
            public static readonly int WASH_SESSION_NAMED_PIPE_LISTENER_COUNT_DEFAULT = 10;

            // the following values represent the installation ID and port of the installation to which the agent assigns itself.
            public static readonly string INSTALLATION_ID = "InstallationId"; 
            public static readonly string INSTALLATION_ID_DEFAULT = string.Empty;
            public static readonly bool INSTALLATION_ID_GP = false;
            
            public static readonly string MAX_FORMAT = "MaxFormat";
            /// <summary>
            /// The default is a CaptureContract.PixelFormat enum member rather than a string or
            /// int, so a stored value must be converted to that enum before it can replace this
            /// default.
            /// </summary>
            public static readonly CaptureContract.PixelFormat MAX_FORMAT_DEFAULT = CaptureContract.PixelFormat.Format16bppRgb565;
            public static readonly bool MAX_FORMAT_GP = true;

            public static readonly string SPOOL_DIR = "SpoolDir";
            /// <summary>
            /// Joins the common application data folder with a literal relative path. That path
            /// repeats the company and product folder names instead of building them from the
            /// constants, so renaming those constants leaves this path unchanged.
            /// </summary>
            public static readonly string SPOOL_DIR_DEFAULT = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Zalmevik\\DirectAudit\\Spool");
            public static readonly bool SPOOL_DIR_GP = false;

            public static readonly string LOG_LEVEL = "LogLevel";
            /// <summary>
            /// The agent's log level defaults to "Off" and, unlike the collector's, has _GP false.
            /// </summary>
            public static readonly string LOG_LEVEL_DEFAULT = "Off";
            public static readonly bool LOG_LEVEL_GP = false;

            /// <summary>
            /// All three lists default to null rather than string.Empty, so code using these
            /// defaults has to handle null as distinct from an empty list.
            /// </summary>
            public static readonly string AUDIT_LIST = "AuditList";
            public static readonly bool AUDIT_LIST_GP = true;
            public static readonly string AUDIT_LIST_DEFAULT = null;
            public static readonly string NO_AUDIT_LIST = "NoAuditList";
            public static readonly bool NO_AUDIT_LIST_GP = true;
            public static readonly string NO_AUDIT_LIST_DEFAULT = null;
            public static readonly string STOP_AGENT_LIST = "StopAgentList";
            public static readonly bool STOP_AGENT_LIST_GP = true;
            public static readonly string STOP_AGENT_LIST_DEFAULT = null;

            /// <summary>
            /// DiskCheckInterval defaults to 15 and DiskCheckThreshold below to 10, both with _GP
            /// set.
            /// </summary>
            public static readonly string DISK_CHECK_INTERVAL = "DiskCheckInterval";
            public static readonly int DISK_CHECK_INTERVAL_DEFAULT = 15;
            public static readonly bool DISK_CHECK_INTERVAL_GP = true;

            public static readonly string DISK_CHECK_THRESHOLD = "DiskCheckThreshold";
            public static readonly int DISK_CHECK_THRESHOLD_DEFAULT = 10;
            public static readonly bool DISK_CHECK_THRESHOLD_GP = true;

            public static readonly string WASH_SCREEN_SAVER_TIMEOUT = "WashScreenSaverTimeout";
            public static readonly int WASH_SCREEN_SAVER_TIMEOUT_DEFAULT = 15;
            public static readonly bool WASH_SCREEN_SAVER_TIMEOUT_GP = true;

            public static readonly string WASH_SCREEN_SAVER_DISMISSED_TIMER = "ScreensaverDismissedTimer";
            public static readonly int WASH_SCREEN_SAVER_DISMISSED_TIMER_DEFAULT = 5;
            public static readonly bool WASH_SCREEN_SAVER_DISMISSED_TIMER_GP = true;

            /// <summary>
            /// Defaults to 65000, which is close to but not equal to 64 * 1024 = 65536.
            /// </summary>
            public static readonly string WASH_MSG_QUEUE_THRESHOLD = "WashMsgQueueThreshold";
            public static readonly int WASH_MSG_QUEUE_THRESHOLD_DEFAULT = 65000;
            public static readonly bool WASH_MSG_QUEUE_THRESHOLD_GP = true;

            public static readonly string WASH_FILTER_LARGE_RECTS = "WashFilterLargeRects";
            public static readonly bool WASH_FILTER_LARGE_RECTS_GP = true;
            /// <summary>
            /// Takes the value of WindowsApi.isWindowsXP once, at type initialization, so the
            /// default is true on that OS and false elsewhere.
            /// </summary>
            public static readonly bool WASH_FILTER_LARGE_RECTS_DEFAULT = WindowsApi.isWindowsXP;

            public static readonly string WASH_MEM_SEGMENTS = "WashMemSegments";
            public static readonly bool WASH_MEM_SEGMENTS_GP = true;
            /// <summary>
            /// Chosen by the same check: 1 segment when isWindowsXP is true, otherwise 8.
            /// </summary>
            public static readonly int WASH_MEM_SEGMENTS_DEFAULT = WindowsApi.isWindowsXP ? 1 : 8;

            public static readonly string WASH_USE_CAPTUREBLT = "WashUseCaptureBlt";
            public static readonly bool WASH_USE_CAPTUREBLT_GP = true;
            public static readonly bool WASH_USE_CAPTUREBLT_DEFAULT = true;

            /// <summary>
            /// ForceRebindInterval defaults to 120, the same number as BindingCheckInterval further
            /// down.
            /// </summary>
            public static readonly string FORCE_REBIND_INTERVAL = "ForceRebindInterval";
            public static readonly bool FORCE_REBIND_INTERVAL_GP = true;
            public static readonly int FORCE_REBIND_INTERVAL_DEFAULT = 120;

            public static readonly string RECONFIGURE_INTERVAL = "ReconfigureInterval";
            public static readonly int RECONFIGURE_INTERVAL_DEFAULT = 30;
            public static readonly bool RECONFIGURE_INTERVAL_GP = true;


            public static readonly string SESSION_PING_INTERVAL = "SessionPingInterval";
            public static readonly int SESSION_PING_INTERVAL_DEFAULT = 300;
            public static readonly bool SESSION_PING_INTERVAL_GP = true;
            
            public static readonly string AUDIT_SESSION_POLL_INTERVAL = "AuditSessionPollInterval";
            public static readonly int AUDIT_SESSION_POLL_INTERVAL_DEFAULT = 5;
            public static readonly bool AUDIT_SESSION_POLL_INTERVAL_GP = true;
            /// <summary>
            /// WashPipeTimeout defaults to 60, and its flag is declared as WASH_PIPE_TIMEOUTL_GP.
            /// </summary>
            public static readonly string WASH_PIPE_TIMEOUT = "WashPipeTimeout";
            public static readonly int WASH_PIPE_TIMEOUT_DEFAULT = 60;
            public static readonly bool WASH_PIPE_TIMEOUTL_GP = true;
            public static readonly string DZAGENT_PIPE_TIMEOUT = "DzAgentPipeTimeout";
            public static readonly int DZAGENT_PIPE_TIMEOUT_DEFAULT = 15;
            public static readonly bool DZAGENT_PIPE_TIMEOUT_GP = true;

            public static readonly string READ_TIMEOUT = "ReadTimeout";
            public static readonly int READ_TIMEOUT_DEFAULT = 120;
            public static readonly bool READ_TIMEOUT_GP = true;
            // Read by wdad (104).
            public static readonly string PREFERRED_AUDIT_STORE = "PreferredAuditStore";
            /// <summary>
            /// From here to VideoCaptureState, none of the values has a _GP flag. ResolveHostName
            /// and VideoCaptureState have no default either.
            /// </summary>
            public static readonly string AGENT_PING_TOLERANCE = "AgentPingTolerance";
            public static readonly int AGENT_PING_TOLERANCE_DEFAULT = 0;
            public static readonly string RESOLVE_HOST_NAME = "ResolveHostName";
            public static readonly string BINDING_CHECK_INTERVAL = "BindingCheckInterval";
            public static readonly int BINDING_CHECK_INTERVAL_DEFAULT = 120;
            /// <summary>
            /// Stored as "MaxFilesToDespoolInSingleBatch", defaulting to 100.
            /// </summary>
            public static readonly string MAX_FILES_TO_DESPOOL = "MaxFilesToDespoolInSingleBatch";
            public static readonly int MAX_FILES_TO_DESPOOL_DEFAULT = 100;
            public static readonly string VIDEO_CAPTURE_STATE = "VideoCaptureState";
            
            public static readonly string APPLICATION_MESSAGE_TIMEOUT = "ApplicationMessageTimeout";
            public static readonly int APPLICATION_MESSAGE_TIMEOUT_DEFAULT = 120;
            public static readonly bool APPLICATION_MESSAGE_TIMEOUT_GP = true;

            public static readonly string CONTROL_CHANNEL_TIMEOUT = "ControlChannelTimeout";
            public static readonly int CONTROL_CHANNEL_TIMEOUT_DEFAULT = 30;
            public static readonly bool CONTROL_CHANNEL_TIMEOUT_GP = true;

            /// <summary>
            /// The Current* values reuse the collector's value names, such as "CurrentState". They
            /// do not collide because each is read from its own component key.
            /// </summary>
            public static readonly string CURRENT_STATE = "CurrentState";
            public static readonly bool CURRENT_STATE_GP = false;
            public static readonly int CURRENT_STATE_DEFAULT = 0;

            public static readonly string CURRENT_STATE_DESCRIPTION = "CurrentStateDescription";
            public static readonly bool CURRENT_STATE_DESCRIPTION_GP = false;
            public static readonly string CURRENT_STATE_DESCRIPTION_DEFAULT = string.Empty;

            public static readonly string CURRENT_INSTALLATION_SECURED = "CurrentInstallationSecured";
            public static readonly bool CURRENT_INSTALLATION_SECURED_DEFAULT = false;
            public static readonly bool CURRENT_INSTALLATION_SECURED_GP = false;

            //This element will store empty string if Agent machine is not belong to any installiation,
            //store a no-empty string if Agent machine is already belong to an installiation;
            public static readonly string CURRENT_INSTALLATION = "CurrentInstallation";
            public static readonly string CURRENT_INSTALLATION_DEFAULT = string.Empty;
            public static readonly bool CURRENT_INSTALLATION_GP = false;

            //This element will store empty string if Agent machine is not belong to anything,
            //store a no-empty string if Agent machine is already store it's AuditStore, it should not change anymore.
            public static readonly string CURRENT_AUDIT_STORE = "CurrentAuditStore";
            public static readonly string CURRENT_AUDIT_STORE_DEFAULT = string.Empty;
            public static readonly bool CURRENT_AUDIT_STORE_GP = false;

            //This element will store empty string if Agent machine is not belong to anything,
            //store a no-empty string if Agent machine is already store it's Collector, it should not change anymore.
            public static readonly string CURRENT_COLLECTOR = "CurrentCollector";
            public static readonly string CURRENT_COLLECTOR_DEFAULT = string.Empty;
            public static readonly bool CURRENT_COLLECTOR_GP = false;

            /// <summary>
            /// These Wash defaults have no value name or _GP flag, except WashStewInterval. There
            /// the default is declared before its name, which is harmless because none of these
            /// fields reads another.
            /// </summary>
            public static readonly bool WASH_HOOK_MOUSE_DEFAULT = false;

            public static readonly int WASH_STEW_INTERVAL_DEFAULT = 30;
            public static readonly string WASH_STEW_INTERVAL = "WashStewInterval";
            public static readonly bool WASH_STEW_INTERVAL_GP = true;

            public static readonly bool WASH_STEW_CURSOR_DEFAULT = true;
            public static readonly bool WASH_CAPTURE_EVENTS_DEFAULT = true;
            public static readonly int WASH_POLL_INTERVAL_DEFAULT = 100;
            public static readonly bool WASH_POLL_MOUSE_DEFAULT = true;
            public static readonly bool WASH_FAST_SAMPLE_DEFAULT = true;
            public static readonly bool WASH_POLL_CONSOLES_DEFAULT = true;
            public static readonly bool WASH_ENABLE_COPY_RECT_DEFAULT = true;
            public static readonly int WASH_DIFF_METHOD_DEFAULT = 2;
            public static readonly int FRAME_INTERVAL_DEFAULT = 50;
            public static readonly bool WDAD_COMPRESSION_DEFAULT = true;

            /// <summary>
            /// Two value names, "PortNumber" and "WashPortNumber", share the one default of 0 and
            /// the one PORT_GP flag.
            /// </summary>
            public static readonly string PORT = "PortNumber";
            public static readonly string WashPORT = "WashPortNumber";
            public static readonly int PORT_DEFAULT = 0;
            public static readonly bool PORT_GP = false;
        }

        /// <summary>
        /// AuditConsole is the console application for session query and display use. We need store
        /// session live view related value here which is read/write by the Cosole.
        /// </summary>
        public class Console
        {
            /// <summary>
            /// CONSOLE_KEY is PRODUCT_NAME itself, and SessionDiag and WdadSim use the same key, so
            /// value names must stay distinct across those three classes. As shown they do, and
            /// WdadSim prefixes every one of its names with "WdadSim".
            /// </summary>
            public static readonly string CONSOLE_KEY = PRODUCT_NAME;

            public static readonly string LOG_LEVEL = "LogLevel";
            /// <summary>
            /// Unlike the string log levels elsewhere, this default is a System.Diagnostics
            /// SourceLevels value; Warning includes the Critical and Error levels.
            /// </summary>
            public static readonly SourceLevels LOG_LEVEL_DEFAULT = SourceLevels.Warning;
            public static readonly bool LOG_LEVEL_GP = false; // this is controlled via CFW registry policy

            public static readonly string LOG_DIRECTORY = "LogDirectory";
            /// <summary>
            /// Uses the per-user ApplicationData folder, unlike the machine-wide
            /// CommonApplicationData used elsewhere. It is resolved for whichever user's process
            /// first initializes this class.
            /// </summary>
            public static readonly string LOG_DIRECTORY_DEFAULT = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Zalmevik\\DirectAudit\\Log");
            public static readonly bool LOG_DIRECTORY_GP = false;

            public static readonly string DOMAIN_CONTROLLER = "DomainController";
            public static readonly string DOMAIN_CONTROLLER_DEFAULT = string.Empty;
            public static readonly bool DOMAIN_CONTROLLER_GP = false;

            /// <summary>
            /// The same value names, "DatabaseName" and "ServerName", appear in Common. Common's
            /// sit under PRODUCT_NAME\Common, while the console's sit directly under PRODUCT_NAME.
            /// </summary>
            public static readonly string DATABASE_NAME = "DatabaseName";
            public static readonly string DATABASE_NAME_DEFAULT = string.Empty;
            public static readonly bool DATABASE_NAME_GP = false;

            public static readonly string SERVER_NAME = "ServerName";
            public static readonly string SERVER_NAME_DEFAULT = string.Empty;
            public static readonly bool SERVER_NAME_GP = false;

            public static readonly string UPDATE_INTERVAL = "UpdateInterval";
            public static readonly int UPDATE_INTERVAL_DEFAULT = 50;
            public static readonly bool UPDATE_INTERVAL_GP = true;

            public static readonly string FRAME_BUFFER_SIZE = "FrameBufferSize";
            public static readonly int FRAME_BUFFER_SIZE_DEFAULT = 2000;
            public static readonly bool FRAME_BUFFER_SIZE_GP = true;

            /// <summary>
            /// Stored as "FrameBufferSizeWindows" with a default of 1300 and no _GP flag, beside
            /// FrameBufferSize's default of 2000.
            /// </summary>
            public static readonly string FRAME_BUFFER_SIZE_WIN = "FrameBufferSizeWindows";
            public static readonly int FRAME_BUFFER_SIZE_WIN_DEFAULT = 1300;


            public static readonly string MARK_EXCEPTIONS_HANDLED = "MarkExceptionsHandled";
            public static readonly bool MARK_EXCEPTIONS_HANDLED_DEFAULT = true;
            public static readonly bool MARK_EXCEPTIONS_HANDLED_GP = true;

            /// <summary>
            /// These four fields are not readonly, so an assignment anywhere in the process changes
            /// that name or default for every later reader.
            /// </summary>
            public static string FINDSESSIONS_INSTALLATION_NAME_DEFAULT = string.Empty;
            public static readonly bool INSTALLATION_NAME_GP = false;
            /// <summary>
            /// The value name is "FindsessionsInstallation". Its flag is INSTALLATION_NAME_GP and
            /// its default is FINDSESSIONS_INSTALLATION_NAME_DEFAULT, so the fields of this triple
            /// do not share a prefix.
            /// </summary>
            public static string INSTALLATION_NAME = "FindsessionsInstallation";
            public static string MAXCOUNT_NAME = "MaxDisplayCount";
            public static int MAXCOUNT_DEFAULT = 10000;
            public static readonly bool MAXCOUNT_GP = false;

            public static readonly string VNCVIEWER_PATH = "VNCViewerPath";
            /// <summary>
            /// Joins the ProgramFiles folder with a literal relative path. In a 32-bit process on
            /// 64-bit Windows, that folder resolves to the x86 Program Files directory.
            /// </summary>
            public static readonly string VNCVIEWER_PATH_DEFAULT = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "RealVnc\\VNC Viewer\\vncviewer.exe");
            public static readonly bool VNCVIEWER_PATH_GP = false;

            /// <summary>
            /// Defaults to 0 with _GP false.
            /// </summary>
            public static readonly string QUERY_RESULT_THREAD_SWITCH_INTERVAL = "QueryResultThreadSwitchInterval";
            public static readonly int QUERY_RESULT_THREAD_SWITCH_INTERVAL_DEFAULT = 0;
            public static readonly bool QUERY_RESULT_THREAD_SWITCH_INTERVAL_GP = false;

            public static readonly string DISPLAY_TOTAL_LOGON_TIME = "DisplayTotalLogonTime";
            public static readonly bool DISPLAY_TOTAL_LOGON_TIME_DEFAULT = false;
            public static readonly bool DISPLAY_TOTAL_LOGON_TIME_GP = false;
        }

        public class ZalmevikCommon
        {
            public static readonly string COMMON_DA = "Zalmevik DA";
            public static readonly string COMMON_DA_KEY = Path.Combine(ZalmevikCommonSettings.ZALMEVIK_COMMON_KEY, COMMON_DA);
            /// <summary>
            /// Symbolically SOFTWARE\ZALMEVIK_COMMON_KEY plus COMMON_DA, so, like the logger key,
            /// it lies outside PRODUCT_NAME.
            /// </summary>
            public static readonly string COMMON_DA_REG_KEY = Path.Combine(ZalmevikCommonSettings.SOFTWARE, COMMON_DA_KEY);

            public static readonly string LOG_FILE = "LogFile";
            public static readonly string LOG_FILE_DEFAULT = string.Empty;
            public static readonly bool LOG_FILE_GP = false;

            public static readonly string LOG_DIRECTORY = "LogDirectory";
            /// <summary>
            /// A fixed absolute path in a verbatim string. Unlike the other log-directory defaults,
            /// it does not depend on any special folder.
            /// </summary>
            public static readonly string LOG_DIRECTORY_DEFAULT = @"c:\Logs";
            public static readonly bool LOG_DIRECTORY_GP = false;
        }

        public class Common
        {
            public static readonly string COMMON_NAME = "Common";
            public static readonly string AUDITCONSOLE_NAME = "AuditConsole";

            /// <summary>
            /// COMMON_KEY is PRODUCT_NAME\Common. AUDIT_KEY is PRODUCT_NAME\AuditConsole, which is
            /// the same path SessionPlayer.SESSIONPLAYER_KEY builds.
            /// </summary>
            public static readonly string COMMON_KEY = Path.Combine(PRODUCT_NAME, COMMON_NAME);
            public static readonly string AUDIT_KEY = Path.Combine(PRODUCT_NAME, AUDITCONSOLE_NAME);
            /// <summary>
            /// POLICIES\COMPANY_NAME\PRODUCT_NAME\Common; COMMON_KEY above has no matching full
            /// _REG_KEY under the software root.
            /// </summary>
            public static readonly string COMMON_POLICIES_REG_KEY = Path.Combine(DIRECT_AUDIT_POLICIES_REG_KEY, COMMON_NAME);

            public static readonly string SCP_LOCATION = "ScpLocation";
            public static readonly string SCP_LOCATION_DEFAULT = string.Empty;
            public static readonly bool SCP_LOCATION_GP = false;

            public static readonly string DATABASE_NAME = "DatabaseName";
            public static readonly string DATABASE_NAME_DEFAULT = string.Empty;
            public static readonly bool DATABASE_NAME_GP = false;

            public static readonly string SERVER_NAME = "ServerName";
            public static readonly string SERVER_NAME_DEFAULT = string.Empty;
            public static readonly bool SERVER_NAME_GP = false;

            // we use installation GUID for multi-site purposes
            public static readonly string INSTALLATION_GUID = "InstallationGuid";
            /// <summary>
            /// Defaults to null rather than string.Empty, unlike the other string defaults in this
            /// class.
            /// </summary>
            public static readonly string INSTALLATION_GUID_DEFAULT = null;
            public static readonly bool INSTALLATION_GUID_GP = true;

            public static readonly string COMMAND_TIMEOUT = "CommandTimeout";
            public static readonly int COMMAND_TIMEOUT_DEFAULT = 0; //means no timeout
            public static readonly bool COMMAND_TIMEOUT_GP = true;

            /// <summary>
            /// The three warning switches, ShowLicenseUsageWarning, ShowNonFipsLicenseWarning and
            /// ShowDatabaseVersionNewWarning, all default to true and have _GP false.
            /// </summary>
            public static readonly string SHOW_LICENSE_USAGE_WARNING = "ShowLicenseUsageWarning";
            public static readonly bool SHOW_LICENSE_USAGE_WARNING_DEFAULT = true;
            public static readonly bool SHOW_LICENSE_USAGE_WARNING_GP = false;

            public static readonly string SHOW_NON_FIPS_LICENSE_WARNING = "ShowNonFipsLicenseWarning";
            public static readonly bool SHOW_NON_FIPS_LICENSE_WARNING_DEFAULT = true;
            public static readonly bool SHOW_NON_FIPS_LICENSE_WARNING_GP = false;

            public static readonly string INSTALL_DIR = "InstallDir";
            public static readonly string INSTALL_DIR_DEFAULT = string.Empty;
            public static readonly bool INSTALL_DIR_GP = false;

            public static readonly string SHOW_DATABASE_VERSION_NEW_WARNING = "ShowDatabaseVersionNewWarning";
            public static readonly bool SHOW_DATABASE_VERSION_NEW_WARNING_DEFAULT = true;
            public static readonly bool SHOW_DATABASE_VERSION_NEW_WARNING_GP = false;
        }

        public class SmokeTest
        {
            public static readonly string SMOKETEST_NAME = "SmokeTest";

            /// <summary>
            /// Symbolically PRODUCT_NAME\SmokeTest, a relative path with no full _REG_KEY form.
            /// </summary>
            public static readonly string SMOKETEST_KEY = Path.Combine(PRODUCT_NAME, SMOKETEST_NAME);

            public static readonly string LOG_LEVEL = "LogLevel";
            public static readonly string LOG_LEVEL_DEFAULT = "Verbose";
            public static readonly bool LOG_LEVEL_GP = true;
            
            public static readonly string DATA_SOURCE = "DataSource";
            /// <summary>
            /// The default is a complete SqlClient connection string rather than a server name.
            /// With Integrated Security=True, the connection authenticates with the process's
            /// Windows identity.
            /// </summary>
            public static readonly string DATA_SOURCE_DEFAULT = "Data Source=sqlhost.example\\DIRECTAUDIT;Initial Catalog=DirectAudit;Integrated Security=True";
            public static readonly bool DATA_SOURCE_GP = false;
        }

        public class MirageMon
        {
            public static readonly string MIRAGEMON_NAME = "MirageMon";

            /// <summary>
            /// Symbolically PRODUCT_NAME\MirageMon, a relative path with no full _REG_KEY form.
            /// </summary>
            public static readonly string MIRAGEMON_KEY = Path.Combine(PRODUCT_NAME, MIRAGEMON_NAME);

            public static readonly string LOG_LEVEL = "LogLevel";
            public static readonly string LOG_LEVEL_DEFAULT = "Verbose";
            public static readonly bool LOG_LEVEL_GP = true;

            public static readonly string DATA_SOURCE = "DataSource";
            /// <summary>
            /// Unlike SmokeTest, MirageMon has no default connection string, only an empty one.
            /// </summary>
            public static readonly string DATA_SOURCE_DEFAULT = "";
            public static readonly bool DATA_SOURCE_GP = false;

            /// <summary>
            /// SampleInterval defaults to 15 and UpdateInterval below to 120, both with _GP false.
            /// </summary>
            public static readonly string SAMPLE_INTERVAL = "SampleInterval";
            public static readonly int SAMPLE_INTERVAL_DEFAULT = 15;
            public static readonly bool SAMPLE_INTERVAL_GP = false;

            public static readonly string UPDATE_INTERVAL = "UpdateInterval";
            public static readonly int UPDATE_INTERVAL_DEFAULT = 120;
            public static readonly bool UPDATE_INTERVAL_GP = false;

            public static readonly string COMPUTERS = "Computers";
            public static readonly string COMPUTERS_DEFAULT = string.Empty;
            public static readonly bool COMPUTERS_GP = false;
        }

        public class SessionDiag
        {
            /// <summary>
            /// The same PRODUCT_NAME key as Console and WdadSim, where this class adds only
            /// "SiteDbString".
            /// </summary>
            public static readonly string SESSION_DIAG_KEY = PRODUCT_NAME;

            public static readonly string SITE_DB = "SiteDbString";
            public static readonly string SITE_DB_DEFAULT = "";
            public static readonly bool SITE_DB_GP = false;
        }

        public class WdadSim
        {
            /// <summary>
            /// The same PRODUCT_NAME key as Console and SessionDiag; every value name here is
            /// prefixed "WdadSim".
            /// </summary>
            public static readonly string WDAD_SIM_KEY = PRODUCT_NAME;

            public static readonly string CDF_FILE = "WdadSimCdfFile";
            public static readonly string CDF_FILE_DEFAULT = "session.cdf";
            public static readonly bool CDF_FILE_GP = true;

            public static readonly string THREADS = "WdadSimThreads";
            public static readonly int THREADS_DEFAULT = 2;
            public static readonly bool THREADS_GP = true;

            public static readonly string SPOOL = "WdadSimSpool";
            /// <summary>
            /// A fixed absolute path, while CDF_FILE_DEFAULT above is a bare file name with no
            /// directory.
            /// </summary>
            public static readonly string SPOOL_DEFAULT = "c:\\spool";
            public static readonly bool SPOOL_GP = true;
        }

        public class AuditServer
        {
            public static readonly string AUDITSERVER_NAME = "AuditServer";

            /// <summary>
            /// Symbolically PRODUCT_NAME\AuditServer, and AUDITSERVER_REG_KEY below is the full
            /// path under the software root.
            /// </summary>
            public static readonly string AUDITSERVER_KEY = Path.Combine(PRODUCT_NAME, AUDITSERVER_NAME);
            public static readonly string AUDITSERVER_REG_KEY = Path.Combine(DIRECT_AUDIT_REG_KEY, AUDITSERVER_NAME);

            public static readonly string INSTALLATION_ID = "InstallationId";
            public static readonly string INSTALLATION_ID_DEFAULT = string.Empty;
            public static readonly bool INSTALLATION_ID_GP = false;

            public static readonly string LOG_LEVEL = "LogLevel";
            public static readonly bool LOG_LEVEL_GP = true;
            public static readonly string LOG_LEVEL_DEFAULT = "Information";

            public static readonly string USE_SQL_AUTHEN = "UseSqlAuthentication";
            public static readonly bool USE_SQL_AUTHEN_GP = false;
            public static readonly bool USE_SQL_AUTHEN_DEFAULT = false;

            /// <summary>
            /// Symbolically PRODUCT_NAME\AuditServer\SqlAuthentication, matching
            /// Collector.SQL_AUTHEN_KEY under the collector's key.
            /// </summary>
            public static readonly string SQL_AUTHEN_KEY = Path.Combine(AUDITSERVER_KEY, "SqlAuthentication");
            public static readonly string SQL_USERNAME = "SqlUsername";
            public static readonly bool SQL_USERNAME_GP = false;
            public static readonly string SQL_PASSWORD = "SqlPassword";
            public static readonly bool SQL_PASSWORD_GP = false;

            /// <summary>
            /// The field names carry a REPORTING_ENGINE part, but the stored value names are the
            /// plain "CurrentState" and "CurrentStateDescription", the same as in Collector and
            /// Agent.
            /// </summary>
            public static readonly string CURRENT_REPORTING_ENGINE_STATE = "CurrentState";
            public static readonly bool CURRENT_REPORTING_ENGINE_STATE_GP = false;
            public static readonly int CURRENT_REPORTING_ENGINE_STATE_DEFAULT = 0;

            public static readonly string CURRENT_REPORTING_ENGINE_STATE_DESCRIPTION = "CurrentStateDescription";
            public static readonly bool CURRENT_REPORTING_ENGINE_STATE_DESCRIPTION_GP = false;
            public static readonly string CURRENT_REPORTING_ENGINE_STATE_DESCRIPTION_DEFAULT = string.Empty;

            public static readonly string CURRENT_INSTALLATION_SECURED = "CurrentInstallationSecured";
            public static readonly bool CURRENT_INSTALLATION_SECURED_DEFAULT = false;
            public static readonly bool CURRENT_INSTALLATION_SECURED_GP = false;

            public static readonly string CURRENT_INSTALLATION = "CurrentInstallation";
            public static readonly bool CURRENT_INSTALLATION_GP = false;
            public static readonly string CURRENT_INSTALLATION_DEFAULT = string.Empty;

            /// <summary>
            /// Stored as "CurrentDatabaseName" and "CurrentDatabaseServer", unlike the collector's
            /// single "CurrentDatabase".
            /// </summary>
            public static readonly string CURRENT_REPORTING_DATABASE_NAME = "CurrentDatabaseName";
            public static readonly bool CURRENT_REPORTING_DATABASE_NAME_GP = false;
            public static readonly string CURRENT_REPORTING_DATABASE_NAME_DEFAULT = string.Empty;

            public static readonly string CURRENT_REPORTING_DATABASE_SERVER = "CurrentDatabaseServer";
            public static readonly bool CURRENT_REPORTING_DATABASE_SERVER_GP = false;
            public static readonly string CURRENT_REPORTING_DATABASE_SERVER_DEFAULT = string.Empty;

            public static readonly string MAX_SYNC_THREADS = "MaxThreads"; //the number of max threads(current processing audits) in the Reporting Engine we can deal with
            public static readonly bool MAX_SYNC_THREADS_GP = false;
            public static readonly int MAX_SYNC_THREADS_DEFAULT = 5;

            /// <summary>
            /// The default is the string "Never", not a date, so code parsing this value as a time
            /// has to allow for it.
            /// </summary>
            public static readonly string LAST_SYNCED = "LastSynced";
            public static readonly bool LAST_SYNCED_GP = false;
            public static readonly string LAST_SYNCED_DEFAULT = "Never";

            public static readonly string QUERY_READ_LIMIT = "QueryLimit"; // Limit how many rows from AD with each pass
            public static readonly bool QUERY_READ_LIMIT_GP = false;
            public static readonly int QUERY_READ_LIMIT_DEFAULT = 100;

            /// <summary>
            /// These three interval defaults have no value name or _GP flag.
            /// </summary>
            public static readonly int INITIALIZATION_INTERVAL_DEFAULT = 5;

            public static readonly int REINITIALIZATION_INTERVAL_DEFAULT = 60;

            public static readonly int SHORT_RETRY_INTERVAL_DEFAULT = 10;

            /// <summary>
            /// SyncInterval defaults to 900, and its default is declared before its name, which is
            /// harmless because no field here reads another.
            /// </summary>
            public static readonly int SYNC_INTERVAL_DEFAULT = 900;
            public static readonly string SYNC_INTERVAL = "SyncInterval";
            public static readonly bool SYNC_INTERVAL_GP = false;

            public static readonly int ALERTS_PROCESS_INTERVAL_DEFAULT = 3600; //default one hour to process all alerts in the AlertMatch table
            public static readonly string ALERTS_PROCESS_INTERVAL = "AlertsProcessInterval";
            public static readonly bool ALERTS_PROCESS_INTERVAL_GP = false;

            public static readonly int MONITOR_GROUP_INTERVAL_DEFAULT = 60;
            public static readonly string MONITOR_GROUP_INTERVAL = "MonitorGroupInterval";
            public static readonly bool MONITOR_GROUP_INTERVAL_GP = false;

            /// <summary>
            /// The value name is written "CalculateSessionsizeBatchSize", with a lowercase s in
            /// "size", and the default is 100.
            /// </summary>
            public static readonly int CALCULATE_SESSIONSIZE_BATCH_SIZE_DEFAULT = 100;
            public static readonly string CALCULATE_SESSIONSIZE_BATCH_SIZE = "CalculateSessionsizeBatchSize";
            public static readonly bool CALCULATE_SESSIONSIZE_BATCH_SIZE_GP = false;
        }

        /// <summary>
        /// SessionPlayer
        /// </summary>
        public class SessionPlayer
        {
            /// <summary>
            /// Symbolically PRODUCT_NAME\AuditConsole, the same path as Common.AUDIT_KEY. Reading
            /// Common.AUDITCONSOLE_NAME here runs Common's type initializer first.
            /// </summary>
            public static readonly string SESSIONPLAYER_KEY = Path.Combine(PRODUCT_NAME ,RegistrySchema.Common.AUDITCONSOLE_NAME);

            public static readonly string SINGLE_BYTE_FONT = "SingleByteFont";
            /// <summary>
            /// The single-byte font defaults to "Courier New" and the double-byte font below to
            /// "Arial"; neither has a _GP flag of its own.
            /// </summary>
            public static readonly string SINGLE_BYTE_FONT_DEFAULT = "Courier New";

            public static readonly string DOUBLE_BYTE_FONT = "DoubleByteFont";
            public static readonly string DOUBLE_BYTE_FONT_DEFAULT = "Arial";

            public static readonly string SKIP_OVER_TIME = "SkipOverTime";//SkipOverTime: when play if there is no interaction for some time, skip directly to next time.
            public static readonly bool SKIP_OVER_TIME_GP = false;
            public static readonly int SKIP_OVER_TIME_DEFAULT = 5;
            /// <summary>
            /// A lone _GP flag beside the two font value names, and false like theirs would be.
            /// </summary>
            public static readonly bool Font_NAME_GP = false;
        }
	}
}
