/*
 * Exposes the agent's configuration as typed static properties stored in the Windows registry.
 * Most getters pass RegistryReader the agent key, a plain value name, a _GP-suffixed counterpart
 * and a _DEFAULT constant, log what they got at verbose level, and convert it to a TimeSpan, enum,
 * SID, GUID, list or bool; setters log and write only the plain value name through RegistryWriter.
 * The static constructor draws one random refresh deviation per process, and five cache and
 * refresh intervals scale their configured seconds by it through GetDeviatedValue. Several
 * properties are built from others: ConfiguredTenantUrl depends on IdentityPlatformEnabled, the
 * two URL overrides, ComputerScp and the zoneless settings; WebProxyUrl prefers WebProxyUrlFromGP;
 * MfaSource depends on MfaSourceEnabled and RadiusEnabled. Apart from CurrentRefreshDeviation
 * nothing is held in memory, so every property read goes back to the registry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Microsoft.Win32;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// Get and set agent setting values in registry. Values are stored under "HKLM\Software\Zalmevik\DirectAuthorize\Agent". 
    /// </summary>
    public static partial class AgentSettings
    {
        #region const definition

        /// <summary>Name of agent service used to connect with windows service.</summary>
        public const string ServiceName = "DirectAuthorize Agent";

        /// <summary>Title that been used on many pages in agent.</summary>
        public const string ServiceTitle = "The Zalmevik Agent for Windows";

        /// <summary>Name of window system log event source name.</summary>
        public const string WindowLogEvent = "The Zalmevik Agent for Windows";

        /// <summary>Windows system, named pipe name.</summary>
        public const string SystemPipeName = "DirectAuthorizeSystem";

        /// <summary>Windows lsa, named pipe name.</summary>
        public const string LsaPipeName = "DirectAuthorizeLsa";

        /// <summary>Windows admin, named pipe name.</summary>
        public const string AdminPipeName = "DirectAuthorizeAdmin";

        /// <summary>Windows user, named pipe name.</summary>
        public const string UserPipeName = "DirectAuthorizeUser";

        /// <summary>Windows service, named pipe name.</summary>
        public const string SVCHostPipeName = "DirectAuthorizeSvcHost";

        /// <summary>
        /// It is used as an event source name for writing agent events to
        /// the Windows Vista event log.
        /// </summary>
        public const string EventProductName = "Zalmevik Suite";

        /// <summary>
        /// Event category string to use when writing agent client-server transactions
        /// to event log (event source will be ZalmevikDA).
        /// </summary>
        public const string EventCategory = "DirectAuthorize - Windows";

        /// <summary>
        /// Event category when logging MFA related information
        /// </summary>
        public const string MfaEventCategory = "MFA";

        /// <summary>
        /// Event category when logging local account management related information
        /// </summary>
        public const string LocalAccountMgmtCategory = "Local Account Management";


        /// <summary>Clsid of the Credential Provider</summary>
        public const string CredentialProviderGUID = "{6FBD1D90-9D9D-40D9-B487-C4162172F45D}";

        /// <summary>The current refresh deviation in POD</summary>
        public static int CurrentRefreshDeviation { get; private set; }

        #endregion const definition

        #region constructor

        /// <summary>
        /// Generate current refresh deviation in POD
        /// </summary>
        static AgentSettings()
        {
            // The static constructor runs once, just before the first use of any static property
            // or method of this class; constants are compiled into their callers and do not
            // trigger it. Reading RefreshDeviation here therefore costs one registry read and one
            // log line at that moment. When the configured percentage is zero or negative,
            // CurrentRefreshDeviation keeps its default of 0, and every deviated interval below
            // uses its configured value unchanged.
            if (RefreshDeviation > 0)
            {
                // Seeding from the hash of a new Guid, instead of the parameterless Random
                // constructor with its clock-based seed, gives each process its own seed even when
                // several processes start in the same clock tick. The generator is only used for
                // this single draw and is not kept afterwards.
                Random randomDeviation = new Random(Guid.NewGuid().GetHashCode());
                // Caps the percentage at 90, so the scale factor applied later stays between 0.10
                // and 1.90 of the configured value. A configured 150 is treated as 90; a
                // configured 25 is kept as 25. RefreshDeviation itself is not changed by the cap.
                int refreshDeviation = Math.Min(RefreshDeviation, 90);
                // Random.Next(n) returns 0 to n-1, so Next(2d+1) minus d is uniform over -d to +d
                // inclusive. With d = 25, Next(51) yields 0..50 and the result lies in -25..25;
                // with d = 90 it lies in -90..90. A draw of exactly 0 is possible, and then the
                // deviated getters take their plain branch as if no deviation were configured.
                CurrentRefreshDeviation = randomDeviation.Next(refreshDeviation * 2 + 1) - refreshDeviation;
            }
        }
        #endregion constructor

        #region Properties

        /// <summary>
        /// Gets max size of cached UsersSids.
        /// </summary>
        /// <returns>Max size of cached UserSids.</returns>
        public static int UserSidCacheMaxSize
        {
            // Math.Max clamps a negative configured size to 0, so a stored -5 is returned as 0
            // while positive sizes pass through unchanged. The value is read and logged on every
            // access; nothing is cached.
            get
            {
                int userSidCacheMaxSize = Math.Max(RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.USERSID_CACHE_MAX_SIZE, RegistrySchema.Agent.USERSID_CACHE_MAX_SIZE_GP, RegistrySchema.Agent.USERSID_CACHE_MAX_SIZE_DEFAULT, false), 0);
                Log.Verbose("Get UserSidMaxCacheSize: {0}", userSidCacheMaxSize);
                return userSidCacheMaxSize;
            }
        }

        /// <summary>
        /// Gets max duration of cached Usersids.
        /// </summary>
        /// <returns>Max duration days of cached UserSids.</returns>
        public static TimeSpan UserSidCacheMaxDuration
        {
            // Applies the same zero clamp as the size above, but treats the number as whole days:
            // a stored 7 becomes a seven-day TimeSpan, and a negative entry becomes TimeSpan.Zero
            // rather than a negative duration.
            get
            {
                int userSidMaxCacheDays = Math.Max(RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.USERSID_CACHE_MAX_DURATION, RegistrySchema.Agent.USERSID_CACHE_MAX_DURATION_GP, RegistrySchema.Agent.USERSID_CACHE_MAX_DURATION_DEFAULT, false), 0);
                Log.Verbose("Get UserSidMaxCacheSize: {0}", userSidMaxCacheDays);
                return TimeSpan.FromDays(userSidMaxCacheDays);
            }
        }

        /// <summary>
        /// Device type that reported to server
        /// </summary>
        /// <returns></returns>
        public static string DeviceType()
        {
            // IsWorkstation returns a nullable bool, and only a definite true is treated as a
            // workstation. Both false and null produce "Server", so the reported type is always
            // either "Windows Client" or "Windows Server".
            bool? isWorkstation = OSProductInfo.IsWorkstation();
            string result = (isWorkstation.HasValue && isWorkstation.Value) ? "Client" : "Server";
            return "Windows " + result;
        }

        /// <summary>
        /// DN of computer.
        /// </summary>
        /// <returns>DN of local computer.</returns>
        public static string ComputerDn
        {
            get
            {
                string retVal = RegistryReader.GetMachineString(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.COMPUTER_DN, RegistrySchema.Agent.COMPUTER_DN_GP,
                    RegistrySchema.Agent.COMPUTER_DN_DEFAULT);
                Log.Verbose("Get computer DN: {0}", retVal ?? "<none>");
                return retVal ?? string.Empty;
            }
            set
            {
                Log.Verbose("Set computer DN: {0}", value ?? "<none>");
                RegistryWriter.WriteMachineString(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.COMPUTER_DN,
                    value ?? string.Empty);
            }
        }

        /// <summary>
        /// Current AuditActiveSession list.
        /// </summary>
        /// <returns>Current AuditActiveSession list.</returns>
        public static string[] CurrentActiveSessions
        {
            get
            {
                // Reads a multi-string from DIRECT_AUDIT_AGENT_KEY, a different key from the rest
                // of this class. Unlike its neighbours, it passes no _GP name or default and
                // writes no log line, so whatever array or null RegistryReader returns goes
                // straight to the caller.
                return RegistryReader.GetMachineMultiString(RegistrySchema.Agent.DIRECT_AUDIT_AGENT_KEY, RegistrySchema.Agent.CURRENT_ACTIVE_SESSSIONS);
            }
        }

        /// <summary>
        /// Domain of computer.
        /// </summary>
        /// <returns>Domain of local computer.</returns>
        public static string Domain
        {
            get
            {
                // Follows the same read, log and empty-for-null rule as ComputerDn. The setter
                // writes only the plain DOMAIN value, never the _GP name.
                string retVal = RegistryReader.GetMachineString(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.DOMAIN, RegistrySchema.Agent.DOMAIN_GP,
                    RegistrySchema.Agent.DOMAIN_DEFAULT);
                Log.Verbose("Get domain: {0}", retVal ?? "<none>");
                return retVal ?? string.Empty;
            }
            set
            {
                Log.Verbose("Set domain: {0}", value ?? "<none>");
                RegistryWriter.WriteMachineString(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.DOMAIN,
                    value ?? string.Empty);
            }
        }

        /// <summary>
        /// SAM account name of computer.
        /// </summary>
        /// <returns>SAM account name of local computer.</returns>
        public static string ComputerSam
        {
            get
            {
                // Same string pattern as ComputerDn: null from the reader becomes string.Empty,
                // and the setter stores string.Empty for null.
                string retVal = RegistryReader.GetMachineString(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.COMPUTER_SAM, RegistrySchema.Agent.COMPUTER_SAM_GP,
                    RegistrySchema.Agent.COMPUTER_SAM_DEFAULT);
                Log.Verbose("Get computer SAM: {0}", retVal ?? "<none>");
                return retVal ?? string.Empty;
            }
            set
            {
                Log.Verbose("Set computer SAM: {0}", value ?? "<none>");
                RegistryWriter.WriteMachineString(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.COMPUTER_SAM,
                    value ?? string.Empty);
            }
        }

        /// <summary>
        /// SID of computer.
        /// </summary>
        /// <returns>SID of local computer, null if not set.</returns>
        public static SecurityIdentifier ComputerSid
        {
            get
            {
                // A missing or empty stored value maps to null, not to an empty SID. A non-empty
                // value is parsed by the SecurityIdentifier constructor, which throws
                // ArgumentException when the text is not a valid SDDL SID string of the form
                // "S-1-...", so a corrupted registry value surfaces as an exception from this
                // getter.
                string retVal = RegistryReader.GetMachineString(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.COMPUTER_SID, RegistrySchema.Agent.COMPUTER_SID_GP,
                    RegistrySchema.Agent.COMPUTER_SID_DEFAULT);
                Log.Verbose("Get computer SID: {0}", retVal ?? "<none>");
                return string.IsNullOrEmpty(retVal) ? null : new SecurityIdentifier(retVal);
            }
            set
            {
                Log.Verbose("Set computer SID: {0}", (value == null) ? "<none>" : value.ToString());
                // The SID is stored as the SDDL text from ToString, and null is stored as an empty
                // string. Because the getter maps an empty string back to null, both a SID and
                // null survive a write followed by a read.
                RegistryWriter.WriteMachineString(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.COMPUTER_SID,
                    (value == null) ? string.Empty : value.ToString());
            }
        }

        /// <summary>
        /// Version of agent installed.
        /// </summary>
        /// <returns>Version of agent installed.</returns>
        public static string Version
        {
            get
            {
                // Version has no setter in this class. An absent value is returned as
                // string.Empty, matching the other string properties.
                string retVal = RegistryReader.GetMachineString(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.VERSION, RegistrySchema.Agent.VERSION_GP,
                    RegistrySchema.Agent.VERSION_DEFAULT);
                Log.Verbose("Get version: {0}", retVal ?? "<none>");
                return retVal ?? string.Empty;
            }
        }

        /// <summary>
        /// Zone that agent get computer info.
        /// </summary>
        /// <returns>Current joined Zone.</returns>
        public static string Zone
        {
            get
            {
                // Same pattern as ComputerDn; the setter maps null to string.Empty so a cleared
                // zone reads back as empty, not null.
                string retVal = RegistryReader.GetMachineString(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.ZONE, RegistrySchema.Agent.ZONE_GP, RegistrySchema.Agent.ZONE_DEFAULT);
                Log.Verbose("Get zone: {0}", retVal ?? "<none>");
                return retVal ?? string.Empty;
            }
            set
            {
                Log.Verbose("Set zone: {0}", value ?? "<none>");
                RegistryWriter.WriteMachineString(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.ZONE,
                    value ?? string.Empty);
            }
        }

        /// <summary>
        /// Get Computer SCP
        /// </summary>
        /// <returns>GUID of the Cloud Computer object</returns>
        public static AdGuid ComputerScp
        {
            get
            {
                // A missing or empty value maps to null; otherwise an AdGuid is built from the
                // stored text. ConfiguredTenantUrl and IdentityPlatformEnabled test this property
                // against null to choose between the joined-computer path and the zoneless path,
                // so setting it to null, which stores an empty string, switches both decisions to
                // the zoneless rules.
                string retVal = RegistryReader.GetMachineString(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.COMPUTER_SCP, RegistrySchema.Agent.COMPUTER_SCP_GP,
                    RegistrySchema.Agent.COMPUTER_SCP_DEFAULT);
                Log.Verbose("Get computer scp: {0}", retVal ?? "<none>");
                return string.IsNullOrEmpty(retVal) ? null : new AdGuid(retVal);
            }
            set
            {
                Log.Verbose("Set computer scp: {0}", (value == null) ? "<none>" : value.ToString());
                RegistryWriter.WriteMachineString(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.COMPUTER_SCP,
                    (value == null) ? string.Empty : value.ToString());
            }
        }

        /// <summary>
        /// Returns the stored text without parsing it. An empty stored value comes back as null
        /// here, whereas ComputerDn turns null into an empty string. The setter stores string.Empty
        /// for null, so null round-trips through this property.
        /// </summary>
        public static string ComputerObjectGUID
        {
            get
            {
                string retVal = RegistryReader.GetMachineString(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.COMPUTER_OBJECT_GUID, RegistrySchema.Agent.COMPUTER_OBJECT_GUID_GP,
                    RegistrySchema.Agent.COMPUTER_OBJECT_GUID_DEFAULT);
                Log.Verbose("Get computer scp: {0}", retVal ?? "<none>");
                return string.IsNullOrEmpty(retVal) ? null : retVal;
            }
            set
            {
                Log.Verbose("Set computer scp: {0}", (value == null) ? "<none>" : value.ToString());
                RegistryWriter.WriteMachineString(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.COMPUTER_OBJECT_GUID,
                    value ?? string.Empty);
            }
        }

        /// <summary>
        /// Gets the configured zone's canonical name.
        /// </summary>
        /// <returns>Configured zone's canonical name. Null if agent not configured.</returns>
        public static string ZoneCanonicalName
        {
            get
            {
                // Returns the reader's result as-is, so null can reach callers here, unlike Zone
                // and CurrentZoneCanonicalName which substitute string.Empty. The setter also
                // passes a null value straight through to RegistryWriter.
                string retVal = RegistryReader.GetMachineString(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.ZONE_CANONICAL_NAME, RegistrySchema.Agent.ZONE_CANONICAL_NAME_GP,
                    RegistrySchema.Agent.ZONE_CANONICAL_NAME_DEFAULT);
                Log.Verbose("Get configured zone canonical name: {0}", retVal ?? "<none>");
                return retVal;
            }
            set
            {
                Log.Verbose("Set configured zone canonical name: {0}", value ?? "<none>");
                RegistryWriter.WriteMachineString(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.ZONE_CANONICAL_NAME, value);
            }
        }

        /// <summary>
        /// Local cache directory.
        /// </summary>
        /// <returns>Agent's cache directory.</returns>
        public static string CacheDirectory
        {
            get
            {
                // Environment variables inside the stored path are expanded on every read, so a
                // value such as "%ProgramData%\cache" becomes an absolute path for the current
                // environment. The setter stores the text exactly as given, so unexpanded
                // references stay in the registry. Environment.ExpandEnvironmentVariables throws
                // ArgumentNullException for null, so a null reader result would raise an exception
                // here.
                string retVal = Environment.ExpandEnvironmentVariables(RegistryReader.GetMachineString(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.CACHE_DIRECTORY, RegistrySchema.Agent.CACHE_DIRECTORY_GP,
                    RegistrySchema.Agent.CACHE_DIRECTORY_DEFAULT));
                Log.Verbose("Get cache directory: {0}", retVal);
                return retVal;
            }
            set
            {
                Log.Verbose("Set cache directory: {0}", value);
                RegistryWriter.WriteMachineString(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.CACHE_DIRECTORY,
                    value);
            }
        }

        /// <summary>
        /// Cert directory.
        /// </summary>
        /// <returns>Agent's cert directory.</returns>
        public static string CertDirectory
        {
            get
            {
                // Expanded the same way as CacheDirectory: the stored text may contain %VAR%
                // references, and the setter writes the unexpanded value.
                string retVal = Environment.ExpandEnvironmentVariables(RegistryReader.GetMachineString(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.CERT_DIRECTORY, RegistrySchema.Agent.CERT_DIRECTORY_GP,
                    RegistrySchema.Agent.CERT_DIRECTORY_DEFAULT));
                Log.Verbose("Get cert directory: {0}", retVal);
                return retVal;
            }
            set
            {
                Log.Verbose("Set cert directory: {0}", value);
                RegistryWriter.WriteMachineString(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.CERT_DIRECTORY,
                    value);
            }
        }

        /// <summary>
        /// Length of cache prefix for hashed directory.
        /// </summary>
        /// <returns>Length of cache prefix for hashed directory.</returns>
        public static int CacheKeyPrefixLength
        {
            get
            {
                // No clamp is applied, unlike UserSidCacheMaxSize, so zero or negative lengths
                // reach callers unchanged. The setter writes an integer value through
                // WriteMachineInt.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.CACHE_KEY_PREFIX_LENGTH, RegistrySchema.Agent.CACHE_KEY_PREFIX_LENGTH_GP,
                    RegistrySchema.Agent.CACHE_KEY_PREFIX_LENGTH_DEFAULT, false);
                Log.Verbose("Get cache prefix length: {0}", retVal);
                return retVal;
            }
            set
            {
                Log.Verbose("Set cache prefix length: {0}", value);
                RegistryWriter.WriteMachineInt(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.CACHE_KEY_PREFIX_LENGTH,
                    value);
            }
        }

        public static LoggingLevel LoggingLevel
        {
            get
            {
                // The level is stored as text and converted by Log.StringToLoggingLevel. The
                // setter writes the enum member's name via ToString, so a level set through this
                // property is stored under that name and read back through the same conversion.
                string retVal = RegistryReader.GetMachineString(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.LOGGING_LEVEL, RegistrySchema.Agent.LOGGING_LEVEL_GP,
                    RegistrySchema.Agent.LOGGING_LEVEL_DEFAULT);

                Log.Verbose("Get agent service logging level: {0}", retVal);

                return Log.StringToLoggingLevel(retVal);
            }
            set
            {
                Log.Verbose("Set agent service logging level: {0}", value);

                RegistryWriter.WriteMachineString(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.LOGGING_LEVEL,
                    value.ToString());
            }
        }

        /// <summary>
        /// Frequency of binding check.
        /// </summary>
        /// <returns>Frequency of binding check, in seconds.</returns>
        public static TimeSpan BindingCheckInterval
        {
            get
            {
                // The stored number is taken as seconds: 300 becomes a five-minute interval. This
                // interval is not scaled by CurrentRefreshDeviation and is not clamped.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.BINDING_CHECK_INTERVAL, RegistrySchema.Agent.BINDING_CHECK_INTERVAL_GP,
                    RegistrySchema.Agent.BINDING_CHECK_INTERVAL_DEFAULT, false);
                Log.Verbose("Get binding check interval: {0} seconds", retVal);
                return TimeSpan.FromSeconds(retVal);
            }
        }

        /// <summary>
        /// Frequency of connect with service.
        /// </summary>
        /// <returns>Frequence of connect with service, in seconds.</returns>
        public static TimeSpan ConnectInterval
        {
            get
            {
                // Seconds, like BindingCheckInterval, and likewise not deviated. Zero yields
                // TimeSpan.Zero.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.CONNECT_INTERVAL, RegistrySchema.Agent.CONNECT_INTERVAL_GP,
                    RegistrySchema.Agent.CONNECT_INTERVAL_DEFAULT, false);
                Log.Verbose("Get connect interval: {0} seconds", retVal);
                return TimeSpan.FromSeconds(retVal);
            }
        }
        /// <summary>
        /// Range of deviation for some refresh settings: [(100 - deviation) - (100 + deviation)] %
        /// </summary>
        public static int RefreshDeviation
        {
            get
            {
                // Returns the raw percentage without the 90 cap; the cap is applied only in the
                // static constructor. Changing this value does not alter CurrentRefreshDeviation
                // in a running process, because the constructor reads it only once, although each
                // later read still logs.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.REFRESH_DEVIATION,
                    RegistrySchema.Agent.REFRESH_DEVIATION_GP,
                    RegistrySchema.Agent.REFRESH_DEVIATION_DEFAULT, false);
                Log.Verbose("Get refresh deviation: {0}%", retVal);
                return retVal;
            }
        }

        /// <summary>
        /// Frequency of zone check.
        /// </summary>
        /// <returns>Frequence of zone check, in seconds.</returns>
        public static TimeSpan ZoneCheckInterval
        {
            get
            {
                // Seconds, not deviated.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.ZONE_CHECK_INTERVAL, RegistrySchema.Agent.ZONE_CHECK_INTERVAL_GP,
                    RegistrySchema.Agent.ZONE_CHECK_INTERVAL_DEFAULT, false);
                Log.Verbose("Get zone check interval: {0} seconds", retVal);
                return TimeSpan.FromSeconds(retVal);
            }
        }

        /// <summary>
        /// Upload Audit interval.
        /// </summary>
        /// <returns>Upload Audit interval.</returns>
        public static TimeSpan AuditCheckInterval
        {
            get
            {
                // Seconds, not deviated; the value name differs from the doc text but the unit
                // follows the log line.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.AUDIT_CHECK_INTERVAL, RegistrySchema.Agent.AUDIT_CHECK_INTERVAL_GP,
                    RegistrySchema.Agent.AUDIT_CHECK_INTERVAL_DEFAULT, false);
                Log.Verbose("Get audit check interval: {0} seconds", retVal);
                return TimeSpan.FromSeconds(retVal);
            }
        }

        /// <summary>
        /// Remote query server interval.
        /// </summary>
        /// <returns>Remote query interval.</returns>
        public static TimeSpan PsRemoteCheckInterval
        {
            get
            {
                // Seconds, not deviated.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.PS_REMOTE_CHECK_INTERVAL, RegistrySchema.Agent.PS_REMOTE_CHECK_INTERVAL_GP,
                    RegistrySchema.Agent.PS_REMOTE_CHECK_INTERVAL_DEFAULT, false);
                Log.Verbose("Get ps remote check interval: {0} seconds", retVal);
                return TimeSpan.FromSeconds(retVal);
            }
        }

        /// <summary>
        /// Frequency of refreshing local info.
        /// </summary>
        /// <returns>Frequency of refreshing local info, in seconds.</returns>
        public static TimeSpan RefreshLocalInfoInterval
        {
            get
            {
                // When the per-process deviation is non-zero, the configured seconds are scaled by
                // it. With a configured 3600 and a deviation of +25, GetDeviatedValue returns
                // 4500, so the interval is 75 minutes; with -50 it returns 1800. The log line then
                // shows both the scaled and the configured figure.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                                    RegistrySchema.Agent.REFRESH_LOCAL_INFO_INTERVAL, RegistrySchema.Agent.REFRESH_LOCAL_INFO_INTERVAL_GP,
                                    RegistrySchema.Agent.REFRESH_LOCAL_INFO_INTERVAL_DEFAULT, false);

                // A deviation of 0, whether never configured or drawn as 0, uses the configured
                // seconds directly with the shorter log line.
                if (CurrentRefreshDeviation != 0)
                {
                    int result = GetDeviatedValue(retVal);
                    Log.Verbose("Get refresh local info interval: {0} seconds based on configured {1} seconds", result, retVal);
                    return TimeSpan.FromSeconds(result);
                }

                Log.Verbose("Get refresh local info interval: {0} seconds", retVal);
                return TimeSpan.FromSeconds(retVal);
            }
        }

        /// <summary>
        /// Frequency of refreshing cloud info.
        /// </summary>
        /// <returns>Frequency of refreshing cloud info, in seconds.</returns>
        public static TimeSpan RefreshCloudInfoInterval
        {
            get
            {
                // Scaled by the same CurrentRefreshDeviation as RefreshLocalInfoInterval, so in
                // one process both intervals move up or down by the same percentage; the spread
                // happens between processes, not between settings.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                                    RegistrySchema.Agent.REFRESH_CLOUD_INFO_INTERVAL, RegistrySchema.Agent.REFRESH_CLOUD_INFO_INTERVAL_GP,
                                    RegistrySchema.Agent.REFRESH_CLOUD_INFO_INTERVAL_DEFAULT, false);

                if (CurrentRefreshDeviation != 0)
                {
                    int result = GetDeviatedValue(retVal);
                    Log.Verbose("Get refresh cloud info interval: {0} seconds based on configured {1} seconds", result, retVal);
                    return TimeSpan.FromSeconds(result);
                }

                Log.Verbose("Get refresh cloud info interval: {0} seconds", retVal);
                return TimeSpan.FromSeconds(retVal);
            }
        }

        /// <summary>
        /// The amount of time that cached information will be valid.
        /// </summary>
        /// <returns>Cache expiration, in seconds.</returns>
        public static TimeSpan CacheExpiration
        {
            get
            {
                // Cache expiration is also deviated, so its effective lifetime differs per
                // process. For example, a configured 600 seconds with a deviation of -25 becomes
                // 450 seconds, since the factor is exactly 0.75.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                                    RegistrySchema.Agent.CACHE_EXPIRATION, RegistrySchema.Agent.CACHE_EXPIRATION_GP,
                                    RegistrySchema.Agent.CACHE_EXPIRATION_DEFAULT, false);

                if (CurrentRefreshDeviation != 0)
                {
                    int result = GetDeviatedValue(retVal);
                    Log.Verbose("Get cache expiration: {0} seconds based on configured {1} seconds", result, retVal);
                    return TimeSpan.FromSeconds(result);
                }

                Log.Verbose("Get cache expiration: {0} seconds", retVal);
                return TimeSpan.FromSeconds(retVal);
            }
        }

        /// <summary>
        /// Cache refresh age of AccessTokenInfo.
        /// </summary>
        /// <returns>Cache refresh age, in seconds.</returns>
        public static TimeSpan AccessTokenRefreshAge
        {
            get
            {
                // Deviated the same way: a configured 7200 seconds with a deviation of +50 becomes
                // 10800 seconds.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                                    RegistrySchema.Agent.ACCESS_TOKEN_REFRESH_AGE, RegistrySchema.Agent.ACCESS_TOKEN_REFRESH_AGE_GP,
                                    RegistrySchema.Agent.ACCESS_TOKEN_REFRESH_AGE_DEFAULT, false);

                if (CurrentRefreshDeviation != 0)
                {
                    int result = GetDeviatedValue(retVal);
                    Log.Verbose("Get AccessTokenInfo refresh age: {0} seconds based on configured {1} seconds", result, retVal);
                    return TimeSpan.FromSeconds(result);
                }

                Log.Verbose("Get AccessTokenInfo refresh age: {0} seconds", retVal);
                return TimeSpan.FromSeconds(retVal);
            }
        }

        /// <summary>
        /// Cache refresh age.
        /// </summary>
        /// <returns>Cache refresh age, in seconds.</returns>
        public static TimeSpan CacheRefreshAge
        {
            get
            {
                // Deviated like the other cache ages, whereas CacheRefreshInterval below is read
                // without any deviation.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                                    RegistrySchema.Agent.CACHE_REFRESH_AGE, RegistrySchema.Agent.CACHE_REFRESH_AGE_GP,
                                    RegistrySchema.Agent.CACHE_REFRESH_AGE_DEFAULT, false);

                if (CurrentRefreshDeviation != 0)
                {
                    int result = GetDeviatedValue(retVal);
                    Log.Verbose("Get cache refresh age: {0} seconds based on configured {1}", result, retVal);
                    return TimeSpan.FromSeconds(result);
                }

                Log.Verbose("Get cache refresh age: {0} seconds", retVal);
                return TimeSpan.FromSeconds(retVal);
            }
        }

        /// <summary>
        /// Cache refresh interval.
        /// </summary>
        /// <returns>Cache refresh interval, in seconds.</returns>
        public static TimeSpan CacheRefreshInterval
        {
            get
            {
                int retVal;
                // Unlike CacheRefreshAge, this interval is never scaled by
                // CurrentRefreshDeviation; the configured seconds are used exactly.
                retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.CACHE_REFRESH_INTERVAL, RegistrySchema.Agent.CACHE_REFRESH_INTERVAL_GP,
                    RegistrySchema.Agent.CACHE_REFRESH_INTERVAL_DEFAULT, false);
                Log.Verbose("Get refresh interval: {0} seconds", retVal);
                return TimeSpan.FromSeconds(retVal);
            }
        }

        /// <summary>
        /// The amount of time after cached entries become invalid that this agent
        /// will still wait for them to be marked dirty before cleaning them out
        /// of the cache.
        /// </summary>
        /// <returns>Cache age, in minutes.</returns>
        public static TimeSpan CleanCacheAge
        {
            get
            {
                // This age is in minutes, not seconds like CacheExpiration: a stored 30 means
                // thirty minutes. Mixing the two units when comparing ages would be off by a
                // factor of 60.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.CLEAN_CACHE_AGE, RegistrySchema.Agent.CLEAN_CACHE_AGE_GP,
                    RegistrySchema.Agent.CLEAN_CACHE_AGE_DEFAULT, false);
                Log.Verbose("Get clean cache age: {0} minutes", retVal);
                return TimeSpan.FromMinutes(retVal);
            }
        }

        /// <summary>
        /// The amount of time after cached entries become invalid that this agent
        /// will still wait for them to be marked dirty before cleaning them out
        /// of the cache.
        /// </summary>
        /// <returns>Cache age, in minutes.</returns>
        public static TimeSpan CleanStaleDataAge
        {
            get
            {
                // Minutes; a stored 60 becomes one hour.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.CLEAN_STALE_DATA_AGE, RegistrySchema.Agent.CLEAN_STALE_DATA_AGE_GP,
                    RegistrySchema.Agent.CLEAN_STALE_DATA_AGE_DEFAULT, false);
                Log.Verbose("Get clean stale data age: {0} minutes", retVal);
                return TimeSpan.FromMinutes(retVal);
            }
        }

        /// <summary>
        /// Cached stale data clean-up interval.
        /// </summary>
        /// <returns>Cached stale data clean-up interval, in minutes.</returns>
        public static TimeSpan CleanStaleDataInterval
        {
            get
            {
                // Minutes, matching CleanStaleDataAge, so both can be compared directly.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.CLEAN_STALE_DATA_INTERVAL, RegistrySchema.Agent.CLEAN_STALE_DATA_INTERVAL_GP,
                    RegistrySchema.Agent.CLEAN_STALE_DATA_INTERVAL_DEFAULT, false);
                Log.Verbose("Get stale data: {0} minutes", retVal);
                return TimeSpan.FromMinutes(retVal);
            }
        }

        /// <summary>
        /// The amount of time after MFA sessions become invalid that this agent
        /// will still wait for them to be marked dirty before cleaning them out
        /// of the cache.
        /// </summary>
        /// <returns>Cache age in minutes for MFA</returns>
        public static TimeSpan CleanMfaSessionAge
        {
            get
            {
                // Minutes; no clamp, so a negative stored value yields a negative TimeSpan.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.CLEAN_MFA_SESSION_AGE, RegistrySchema.Agent.CLEAN_MFA_SESSION_AGE_GP,
                    RegistrySchema.Agent.CLEAN_MFA_SESSION_AGE_DEFAULT, false);
                Log.Verbose("Get clean MFA session age: {0} minutes", retVal);
                return TimeSpan.FromMinutes(retVal);
            }
        }

        /// <summary>
        /// Cached stale data clean-up interval.
        /// </summary>
        /// <returns>Cached MFA clean-up interval, in minutes.</returns>
        public static TimeSpan CleanMfaSessionInterval
        {
            get
            {
                // Minutes, the clean-up period that pairs with CleanMfaSessionAge.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.CLEAN_MFA_SESSION_INTERVAL, RegistrySchema.Agent.CLEAN_MFA_SESSION_INTERVAL_GP,
                    RegistrySchema.Agent.CLEAN_MFA_SESSION_INTERVAL_DEFAULT, false);
                Log.Verbose("Clean MFA session: {0} minutes", retVal);
                return TimeSpan.FromMinutes(retVal);
            }
        }

        /// <summary>
        /// The amount of time after run as RunAsSession become invalid that this agent
        /// will still wait for them to be marked dirty before cleaning them out
        /// of the cache.
        /// </summary>
        /// <returns>Cache age in minutes for Run as</returns>
        public static TimeSpan CleanRunAsSessionAge
        {
            get
            {
                // Minutes, read the same way as the MFA session age.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.CLEAN_RUN_AS_SESSION_AGE, RegistrySchema.Agent.CLEAN_RUN_AS_SESSION_AGE_GP,
                    RegistrySchema.Agent.CLEAN_RUN_AS_SESSION_AGE_DEFAULT, false);
                Log.Verbose("Get clean Run as session age: {0} minutes", retVal);
                return TimeSpan.FromMinutes(retVal);
            }
        }

        /// <summary>
        /// Cached stale data clean-up interval for cleaning run as sessions
        /// </summary>
        /// <returns>Clean-up interval for clean run as sessions, in minutes.</returns>
        public static TimeSpan CleanRunAsSessionInterval
        {
            get
            {
                // Minutes, the clean-up period that pairs with CleanRunAsSessionAge.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.CLEAN_RUN_AS_SESSION_INTERVAL, RegistrySchema.Agent.CLEAN_RUN_AS_SESSION_INTERVAL_GP,
                    RegistrySchema.Agent.CLEAN_RUN_AS_SESSION_INTERVAL_DEFAULT, false);
                Log.Verbose("Clean Run as session: {0} minutes", retVal);
                return TimeSpan.FromMinutes(retVal);
            }
        }

        /// <summary>
        /// How long any one refresh operation can take without the need to poll again.
        /// </summary>
        /// <returns>Refresh timeout, in seconds.</returns>
        public static TimeSpan RefreshTimeout
        {
            get
            {
                // Seconds; not deviated.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.REFRESH_TIMEOUT, RegistrySchema.Agent.REFRESH_TIMEOUT_GP,
                    RegistrySchema.Agent.REFRESH_TIMEOUT_DEFAULT, false);
                Log.Verbose("Get refresh timeout: {0} seconds", retVal);
                return TimeSpan.FromSeconds(retVal);
            }
        }

        /// <summary>
        /// Length of time to expire forest trusts.
        /// </summary>
        /// <returns>Forest trusts exipiration length, in minutes.</returns>
        public static TimeSpan ForestTrustsExpiration
        {
            get
            {
                // Minutes, unlike most timeouts in this class which are seconds.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.FOREST_TRUSTS_EXPIRATION, RegistrySchema.Agent.FOREST_TRUSTS_EXPIRATION_GP,
                    RegistrySchema.Agent.FOREST_TRUSTS_EXPIRATION_DEFAULT, false);
                Log.Verbose("Get forest trusts expiration: {0} minutes", retVal);
                return TimeSpan.FromMinutes(retVal);
            }
        }

        /// <summary>
        /// Timeout for the initial refresh attempt, in seconds.
        /// </summary>
        /// <returns>Initialization timeout, in seconds.</returns>
        public static TimeSpan InitializationTimeout
        {
            get
            {
                // Seconds.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.INITIALIZATION_TIMEOUT, RegistrySchema.Agent.INITIALIZATION_TIMEOUT_GP,
                    RegistrySchema.Agent.INITIALIZATION_TIMEOUT_DEFAULT, false);
                Log.Verbose("Get initialization timeout: {0} seconds", retVal);
                return TimeSpan.FromSeconds(retVal);
            }
        }

        /// <summary>
        /// Timeout for libcrypto to accept cryptropy source and load into entropy pool, in seconds.
        /// </summary>
        /// <returns>Initialization timeout, in seconds.</returns>
        public static TimeSpan DzSessionAcceptTimeout
        {
            get
            {
                // Seconds; read fresh on each access, so a changed value applies to the next
                // session without a restart of this class.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.DZ_SESSION_ACCEPT_TIMEOUT, RegistrySchema.Agent.DZ_SESSION_ACCEPT_TIMEOUT_GP,
                    RegistrySchema.Agent.DZ_SESSION_ACCEPT_TIMEOUT_DEFAULT, false);
                Log.Verbose("Get dzsession accept timeout: {0} seconds", retVal);
                return TimeSpan.FromSeconds(retVal);
            }
        }

        /// <summary>
        /// Timeout for libcrypto to accept cryptropy source and load into entropy pool, in seconds.
        /// </summary>
        /// <returns>Initialization timeout, in seconds.</returns>
        public static TimeSpan DzSessionConnectTimeout
        {
            get
            {
                // Seconds, separate from the accept timeout above.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.DZ_SESSION_CONNECT_TIMEOUT, RegistrySchema.Agent.DZ_SESSION_CONNECT_TIMEOUT_GP,
                    RegistrySchema.Agent.DZ_SESSION_CONNECT_TIMEOUT_DEFAULT, false);
                Log.Verbose("Get dzsession connect timeout: {0} seconds", retVal);
                return TimeSpan.FromSeconds(retVal);
            }
        }

        /// <summary>
        /// Maximum amount of time to wait for Active Directory to become available, in seconds.
        /// </summary>
        /// <returns>Active Directory wait timeout, in seconds.</returns>
        public static TimeSpan ActiveDirectoryWaitTimeout
        {
            get
            {
                // Seconds.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.ACTIVE_DIRECTORY_WAIT_TIMEOUT,
                    RegistrySchema.Agent.ACTIVE_DIRECTORY_WAIT_TIMEOUT_GP,
                    RegistrySchema.Agent.ACTIVE_DIRECTORY_WAIT_TIMEOUT_DEFAULT, false);
                Log.Verbose("Get Active Directory wait timeout: {0} seconds", retVal);
                return TimeSpan.FromSeconds(retVal);
            }
        }

        /// <summary>
        /// Number of listeners to maintain for the system named pipe.
        /// </summary>
        /// <returns>Number of listeners.</returns>
        public static int SystemNamedPipeListenerCount
        {
            get
            {
                // Listener counts are returned as raw integers with no lower bound, so 0 or a
                // negative value reaches the caller. The log label is the value name itself, which
                // makes the registry entry easy to find from the log.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.SYSTEM_NAMED_PIPE_LISTENER_COUNT,
                    RegistrySchema.Agent.SYSTEM_NAMED_PIPE_LISTENER_COUNT_GP,
                    RegistrySchema.Agent.SYSTEM_NAMED_PIPE_LISTENER_COUNT_DEFAULT, false);
                Log.Verbose("Get {0}: {1}", RegistrySchema.Agent.SYSTEM_NAMED_PIPE_LISTENER_COUNT, retVal);
                return retVal;
            }
        }

        /// <summary>
        /// Number of listeners to maintain for the lsa named pipe.
        /// </summary>
        /// <returns>Number of listeners.</returns>
        public static int LsaNamedPipeListenerCount
        {
            get
            {
                // Same raw-count rule as the system pipe listener count.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.LSA_NAMED_PIPE_LISTENER_COUNT,
                    RegistrySchema.Agent.LSA_NAMED_PIPE_LISTENER_COUNT_GP,
                    RegistrySchema.Agent.LSA_NAMED_PIPE_LISTENER_COUNT_DEFAULT, false);
                Log.Verbose("Get {0}: {1}", RegistrySchema.Agent.LSA_NAMED_PIPE_LISTENER_COUNT, retVal);
                return retVal;
            }
        }

        /// <summary>
        /// Number of listeners to maintain for the service named pipe.
        /// </summary>
        /// <returns>Number of listeners.</returns>
        public static int SvcHostNamedPipeListenerCount
        {
            get
            {
                // Same raw-count rule as the system pipe listener count.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.SVCHOST_NAMED_PIPE_LISTENER_COUNT,
                    RegistrySchema.Agent.SVCHOST_NAMED_PIPE_LISTENER_COUNT_GP,
                    RegistrySchema.Agent.SVCHOST_NAMED_PIPE_LISTENER_COUNT_DEFAULT, false);
                Log.Verbose("Get {0}: {1}", RegistrySchema.Agent.SVCHOST_NAMED_PIPE_LISTENER_COUNT, retVal);
                return retVal;
            }
        }

        /// <summary>
        /// Number of listeners to maintain for the admin named pipe.
        /// </summary>
        /// <returns>Number of listeners.</returns>
        public static int AdminNamedPipeListenerCount
        {
            get
            {
                // Same raw-count rule as the system pipe listener count.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.ADMIN_NAMED_PIPE_LISTENER_COUNT,
                    RegistrySchema.Agent.ADMIN_NAMED_PIPE_LISTENER_COUNT_GP,
                    RegistrySchema.Agent.ADMIN_NAMED_PIPE_LISTENER_COUNT_DEFAULT, false);
                Log.Verbose("Get {0}: {1}", RegistrySchema.Agent.ADMIN_NAMED_PIPE_LISTENER_COUNT, retVal);
                return retVal;
            }
        }

        /// <summary>
        /// Number of listeners to maintain for the user named pipe.
        /// </summary>
        /// <returns>Number of listeners.</returns>
        public static int UserNamedPipeListenerCount
        {
            get
            {
                // Same raw-count rule as the system pipe listener count.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.USER_NAMED_PIPE_LISTENER_COUNT,
                    RegistrySchema.Agent.USER_NAMED_PIPE_LISTENER_COUNT_GP,
                    RegistrySchema.Agent.USER_NAMED_PIPE_LISTENER_COUNT_DEFAULT, false);
                Log.Verbose("Get {0}: {1}", RegistrySchema.Agent.USER_NAMED_PIPE_LISTENER_COUNT, retVal);
                return retVal;
            }
        }

        /// <summary>
        /// Number of listeners to maintain for the config service admin named pipe.
        /// </summary>
        /// <returns>Number of listeners.</returns>
        public static int ConfigServiceAdminNamedPipeListenerCount
        {
            get
            {
                // Same raw-count rule; this count has no matching pipe-name constant in this
                // class.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.CONFIG_SERVICE_ADMIN_NAMED_PIPE_LISTENER_COUNT,
                    RegistrySchema.Agent.CONFIG_SERVICE_ADMIN_NAMED_PIPE_LISTENER_COUNT_GP,
                    RegistrySchema.Agent.CONFIG_SERVICE_ADMIN_NAMED_PIPE_LISTENER_COUNT_DEFAULT, false);
                Log.Verbose("Get {0}: {1}", RegistrySchema.Agent.CONFIG_SERVICE_ADMIN_NAMED_PIPE_LISTENER_COUNT, retVal);
                return retVal;
            }
        }

        /// <summary>
        /// Size of batch when running ldap searches
        /// </summary>
        /// <returns>LDAP batch size</returns>
        public static int LdapBatchSize
        {
            get
            {
                // Raw integer, not clamped.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.LDAP_BATCH_SIZE, RegistrySchema.Agent.LDAP_BATCH_SIZE_GP,
                    RegistrySchema.Agent.LDAP_BATCH_SIZE_DEFAULT, false);
                Log.Verbose("Get LDAP batch size: {0}", retVal);
                return retVal;
            }
        }

        /// <summary>
        /// Size of page when running paged ldap searches
        /// </summary>
        /// <returns>LDAP page size</returns>
        public static int LdapPageSize
        {
            get
            {
                // Raw integer, not clamped; independent of LdapBatchSize.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.LDAP_PAGE_SIZE, RegistrySchema.Agent.LDAP_PAGE_SIZE_GP,
                    RegistrySchema.Agent.LDAP_PAGE_SIZE_DEFAULT, false);
                Log.Verbose("Get LDAP page size: {0}", retVal);
                return retVal;
            }
        }

        /// <summary>
        /// List of sids of set of users who must be able to login on domain computers
        /// and maintain administrative rights at all times.
        /// </summary>
        public static IEnumerable<string> RescueUserSids
        {
            get
            {
                // The default is null, so an unset value comes back as null rather than an empty
                // sequence, and callers must test for null. Entries are split on commas with empty
                // pieces dropped, so "A,,B" gives two entries; no trimming is done, so spaces
                // around commas stay inside the SIDs, unlike ZonelessRescueUsers which trims.
                string retVal = RegistryReader.GetMachineString(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.RESCUE_USER_SIDS, RegistrySchema.Agent.RESCUE_USER_SIDS_GP, null);
                IEnumerable<string> sids = string.IsNullOrEmpty(retVal) ? null : retVal.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                // A List copy is made only to format the entries for the log; the caller receives
                // the array produced by Split.
                Log.Verbose("Get rescue user sids: {0}", sids == null ? "<none>" : new List<string>(sids).ListToString());
                return sids;
            }
            set
            {
                Log.Verbose("Set rescue user sids: {0}", value == null ? "<none>" : new List<string>(value).ListToString());
                // For a null value, sidsList stays null and is passed to the writer as null.
                // Otherwise the items are joined with commas: ["A","B"] is stored as "A,B". An
                // item that itself contains a comma would read back as two separate entries.
                string sidsList = null;
                if (value != null)
                {
                    sidsList = string.Join(",", value.ToArray<string>());
                }
                RegistryWriter.WriteMachineString(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.RESCUE_USER_SIDS, sidsList);
            }
        }

        /// <summary>
        /// List of sids of users whitch must be able to login when the machine is zoneless
        /// </summary>
        public static IEnumerable<string> ZonelessRescueUserSids
        {
            get
            {
                // Stored in the same comma-separated form as RescueUserSids, with the same
                // null-when-unset and no-trim rules.
                string retVal = RegistryReader.GetMachineString(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.ZONELESS_RESCUE_USER_SIDS, RegistrySchema.Agent.ZONELESS_RESCUE_USER_SIDS_GP, null);
                IEnumerable<string> sids = string.IsNullOrEmpty(retVal) ? null : retVal.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                Log.Verbose("Get zoneless rescue user sids: {0}", sids == null ? "<none>" : new List<string>(sids).ListToString());
                return sids;
            }
            set
            {
                Log.Verbose("Set zoneless rescue user sids: {0}", value == null ? "<none>" : new List<string>(value).ListToString());
                // Written with the same comma join as RescueUserSids; null passes through
                // unchanged.
                string sidsList = null;
                if (value != null)
                {
                    sidsList = string.Join(",", value.ToArray<string>());
                }
                RegistryWriter.WriteMachineString(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.ZONELESS_RESCUE_USER_SIDS, sidsList);
            }
        }

        /// <summary>
        /// Namelist of users whitch must be able to login when the machine is zoneless
        /// </summary>
        public static IEnumerable<string> ZonelessRescueUsers
        {
            get
            {
                string retVal = RegistryReader.GetMachineString(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.ZONELESS_RESCUE_USERS, RegistrySchema.Agent.ZONELESS_RESCUE_USERS_GP, null);
                // Split the same way as the SID lists, then trimmed.
                IEnumerable<string> names = string.IsNullOrEmpty(retVal) ? null : retVal.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (names != null)
                {
                    // Trimming and ToList turn " u1 , u2" into ["u1","u2"]. Whitespace-only pieces
                    // survive the empty-entry removal and become empty strings after trimming, so
                    // "a, ,b" yields ["a","","b"].
                    names = names.Select(s => s.Trim()).ToList();
                }
                Log.Verbose("Get zoneless rescue users: {0}", names == null ? "<none>" : new List<string>(names).ListToString());
                return names;
            }
            set
            {
                Log.Verbose("Set zoneless rescue users: {0}", value == null ? "<none>" : new List<string>(value).ListToString());
                // Written with the same comma join; names are stored as given, and the getter
                // trims them on the way back.
                string usersList = null;
                if (value != null)
                {
                    usersList = string.Join(",", value.ToArray<string>());
                }
                RegistryWriter.WriteMachineString(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.ZONELESS_RESCUE_USERS, usersList);
            }
        }

        /// <summary>
        /// Whether disable local admin rescue login.
        /// </summary>
        /// <returns>True if disable</returns>
        public static bool DisableLocalAdminRescue
        {
            // Read through the bool overload with the _GP name and default, like the other
            // switches here; there is no setter in this class.
            get
            {
                // Load from group policy override at first
                bool retVal = RegistryReader.GetMachineBool(RegistrySchema.Agent.AGENT_KEY,
                                    RegistrySchema.Agent.DISABLE_LOCAL_ADMIN_RESCUE, RegistrySchema.Agent.DISABLE_LOCAL_ADMIN_RESCUE_GP,
                                    RegistrySchema.Agent.DISABLE_LOCAL_ADMIN_RESCUE_DEFAULT);
                Log.Verbose("Get disable local admin rescue: {0}", retVal);
                return retVal;
            }
        }

        /// <summary>
        /// Number of days before the user's cert expir and should be renewed
        /// </summary>
        public static int CloudCertExpiryDays
        {
            get
            {
                // Returned as a plain day count, not a TimeSpan, and not clamped.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                                    RegistrySchema.Agent.CLOUD_CERT_EXPIRY_DAYS, RegistrySchema.Agent.CLOUD_CERT_EXPIRY_DAYS_GP,
                                    RegistrySchema.Agent.CLOUD_CERT_EXPIRY_DAYS_DEFAULT, false);
                Log.Verbose("Get cloud cert expiry days: {0}", retVal);
                return retVal;
            }
        }

        /// <summary>
        /// A raw day count from the CLOUD_CERT_RENEW_DAYS value, returned without clamping.
        /// </summary>
        public static int CloudCertManualRenewDays
        {
            get
            {
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                                    RegistrySchema.Agent.CLOUD_CERT_RENEW_DAYS, RegistrySchema.Agent.CLOUD_CERT_RENEW_DAYS_GP,
                                    RegistrySchema.Agent.CLOUD_CERT_RENEW_DAYS_DEFAULT, false);
                Log.Verbose("Get cloud cert renew days: {0}", retVal);
                return retVal;
            }
        }

        /// <summary>
        /// Mode of handling MFA operation if failure or unavailability occurred with MFA.
        /// </summary>
        public static OfflineMfaState OfflineMfaModeLogin
        {
            get
            {
                // The mode is stored as text and parsed case-insensitively, so "optional" and
                // "OPTIONAL" both give OfflineMfaState.Optional.
                string modeString = RegistryReader.GetMachineString(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.OFFLINE_MFA_MODE, RegistrySchema.Agent.OFFLINE_MFA_MODE_GP,
                    RegistrySchema.Agent.OFFLINE_MFA_MODE_DEFAULT);
                Log.Verbose("Get {0}: {1}", RegistrySchema.Agent.OFFLINE_MFA_MODE, modeString);
                // Convert it from string to enum.
                OfflineMfaState offlineMFAMode = OfflineMfaState.Optional;
                // Anything Enum.Parse rejects, including null or an empty string, throws and is
                // caught; the result then stays Optional and a warning is logged. Optional is
                // therefore the fallback whatever the _DEFAULT constant holds.
                try
                {
                    offlineMFAMode = (OfflineMfaState)Enum.Parse(typeof(OfflineMfaState), modeString, true);
                }
                catch
                {
                    Log.Warning("Invalid {0}: {1}", RegistrySchema.Agent.OFFLINE_MFA_MODE, modeString);
                }
                return offlineMFAMode;
            }
            set
            {
                Log.Verbose("Set {0}: {1}", RegistrySchema.Agent.OFFLINE_MFA_MODE, value.ToString());
                // Writes the enum member's name, which the getter parses back to the same member.
                RegistryWriter.WriteMachineString(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.OFFLINE_MFA_MODE, value.ToString());
            }
        }

        /// <summary>
        /// Mode of handling MFA operation if failure or unavailability occurred with MFA.
        /// </summary>
        public static OfflineMfaState OfflineMfaModeDzdo
        {
            get
            {
                // Same parse-with-Optional-fallback as OfflineMfaModeLogin, but from a separate
                // value, so login and the other mode can differ.
                string modeString = RegistryReader.GetMachineString(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.OFFLINE_MFA_MODE_DZDO, RegistrySchema.Agent.OFFLINE_MFA_MODE_DZDO_GP,
                    RegistrySchema.Agent.OFFLINE_MFA_MODE_DZDO_DEFAULT);
                Log.Verbose("Get {0}: {1}", RegistrySchema.Agent.OFFLINE_MFA_MODE_DZDO, modeString);
                // Convert it from string to enum.
                OfflineMfaState offlineMFAMode = OfflineMfaState.Optional;
                try
                {
                    offlineMFAMode = (OfflineMfaState)Enum.Parse(typeof(OfflineMfaState), modeString, true);
                }
                catch
                {
                    Log.Warning("Invalid {0}: {1}", RegistrySchema.Agent.OFFLINE_MFA_MODE_DZDO, modeString);
                }
                return offlineMFAMode;
            }
            set
            {
                // Writes the enum name, read back through the same case-insensitive parse.
                Log.Verbose("Set {0}: {1}", RegistrySchema.Agent.OFFLINE_MFA_MODE_DZDO, value.ToString());
                RegistryWriter.WriteMachineString(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.OFFLINE_MFA_MODE_DZDO, value.ToString());
            }
        }

        /// <summary>
        /// If this machine enable zoneless MFA
        /// This flag is from local registry, not from group policy, it could be changed by using dacontrol mfaconfig mode
        /// </summary>
        /// <returns>True if enable, for initial case, registry doesn't exist.</returns>
        public static bool ZonelessMfaEnabled
        {
            get
            {
                string ZonelessMODE = RegistryReader.GetMachineString(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.ZONELESS_MFA_ENABLED, RegistrySchema.Agent.ZONELESS_MFA_ENABLED_GP,
                    RegistrySchema.Agent.ZONELESS_MFA_ENABLED_DEFAULT);
                Log.Verbose("Get {0}: {1}", RegistrySchema.Agent.ZONELESS_MFA_ENABLED, ZonelessMODE);
                // Only the text "true" in any letter case counts as enabled; "1", "yes", null or
                // an empty value all give false.
                return string.Equals(ZonelessMODE, Boolean.TrueString.ToLower(), StringComparison.OrdinalIgnoreCase);
            }
            set
            {
                Log.Verbose("Set {0}: {1}", RegistrySchema.Agent.ZONELESS_MFA_ENABLED, value);
                // Writes lowercase "true" or "false", which the getter's case-insensitive
                // comparison reads back correctly.
                RegistryWriter.WriteMachineString(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.ZONELESS_MFA_ENABLED, value ? Boolean.TrueString.ToLower() : Boolean.FalseString.ToLower());
            }
        }

        /// <summary>
        /// if zoneless MFA configed.
        /// </summary>
        public static bool IsZonelessMfaEnabledGPConfiged
        {
            get
            {
                // Reads only through GetPolicyMachineString, with string.Empty as default, and
                // reports whether any non-empty value exists there, not what it says: a stored
                // "false" still makes this true.
                string ZonelessMODE = RegistryReader.GetPolicyMachineString(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.ZONELESS_MFA_ENABLED, string.Empty);
                Log.Verbose("Get {0} gp configed: {1}", RegistrySchema.Agent.ZONELESS_MFA_ENABLED, ZonelessMODE);
                return !string.IsNullOrEmpty(ZonelessMODE);
            }
        }

        /// <summary>
        /// SIDs of users who are allowed to do MFA on this zoneless machine
        /// </summary>
        public static IEnumerable<string> ZonelessMfaSids
        {
            get
            {
                // Comma-separated like RescueUserSids: null when unset, empty pieces dropped, no
                // trimming.
                string sids = RegistryReader.GetMachineString(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.ZONELESS_MFA_SIDS, RegistrySchema.Agent.ZONELESS_MFA_SIDS_GP,
                    null);
                IEnumerable<string> sidList = string.IsNullOrEmpty(sids) ? null : sids.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                Log.Verbose("Get {0}: {1}", RegistrySchema.Agent.ZONELESS_MFA_SIDS, sidList == null ? "<none>" : new List<string>(sidList).ListToString());
                return sidList;
            }
            set
            {
                Log.Verbose("Set {0}: {1}", RegistrySchema.Agent.ZONELESS_MFA_SIDS, value == null ? "<none>" : new List<string>(value).ListToString());
                // Joined with commas for storage; null is passed to the writer unchanged.
                string sidsList = null;
                if (value != null)
                {
                    sidsList = string.Join(",", value.ToArray<string>());
                }
                RegistryWriter.WriteMachineString(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.ZONELESS_MFA_SIDS, sidsList);
            }
        }

        /// <summary>
        /// Names of users who are allowed to do MFA on this zoneless machine
        /// </summary>
        public static IEnumerable<string> ZonelessMfaUsers
        {
            get
            {
                string usernames = RegistryReader.GetMachineString(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.ZONELESS_MFA_USERS, RegistrySchema.Agent.ZONELESS_MFA_USERS_GP,
                    null);
                // Split on commas with empty pieces dropped.
                IEnumerable<string> names = string.IsNullOrEmpty(usernames) ? null : usernames.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (names != null)
                {
                    // Trimmed and materialized like ZonelessRescueUsers, so stray spaces around
                    // commas are removed.
                    names = names.Select(s => s.Trim()).ToList();
                }
                Log.Verbose("Get {0}: {1}", RegistrySchema.Agent.ZONELESS_MFA_USERS, names == null ? "<none>" : new List<string>(names).ListToString());
                return names;
            }
            set
            {
                Log.Verbose("Set {0}: {1}", RegistrySchema.Agent.ZONELESS_MFA_USERS, value == null ? "<none>" : new List<string>(value).ListToString());
                // Stored as a comma-joined string; names keep any spaces given, which the getter
                // trims on read.
                string usernamesList = null;
                if (value != null)
                {
                    usernamesList = string.Join(",", value.ToArray<string>());
                }
                RegistryWriter.WriteMachineString(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.ZONELESS_MFA_USERS, usernamesList);
            }
        }

        /// <summary>
        /// Names of users saved in cache to do MFA on this zoneless machine
        /// </summary>
        public static IEnumerable<string> ZonelessMfaUsersForDisplay
        {
            get
            {
                string usernames = RegistryReader.GetMachineString(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.ZONELESS_MFA_USERS_FOR_DISPLAY, RegistrySchema.Agent.ZONELESS_MFA_USERS_FOR_DISPLAY_GP,
                    null);
                // Unlike ZonelessMfaUsers, these names are not trimmed, so spaces stored around
                // commas come back as part of the names.
                IEnumerable<string> names = string.IsNullOrEmpty(usernames) ? null : usernames.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                Log.Verbose("Get {0}: {1}", RegistrySchema.Agent.ZONELESS_MFA_USERS_FOR_DISPLAY, names == null ? "<none>" : new List<string>(names).ListToString());
                return names;
            }
            set
            {
                Log.Verbose("Set {0}: {1}", RegistrySchema.Agent.ZONELESS_MFA_USERS_FOR_DISPLAY, value == null ? "<none>" : new List<string>(value).ListToString());
                // Comma-joined like the other lists; null passes through unchanged.
                string usernamesList = null;
                if (value != null)
                {
                    usernamesList = string.Join(",", value.ToArray<string>());
                }
                RegistryWriter.WriteMachineString(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.ZONELESS_MFA_USERS_FOR_DISPLAY, usernamesList);
            }
        }

        /// <summary>
        /// Web proxy the zoneless computer reaches the cloud through.
        /// </summary>
        public static string ZonelessWebProxyUrl
        {
            get
            {
                // Read through an overload that takes false in place of a _GP name, with
                // string.Empty as the default; a null result is still turned into string.Empty
                // below.
                string retVal = RegistryReader.GetMachineString(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.ZONELESS_CLOUD_PROXY, false, string.Empty);
                Log.Verbose("Get {0}: {1}", RegistrySchema.Agent.ZONELESS_CLOUD_PROXY, retVal ?? "<none>");
                return retVal ?? string.Empty;
            }
            set
            {
                Log.Verbose("Set {0}: {1}", RegistrySchema.Agent.ZONELESS_CLOUD_PROXY, value ?? "<none>");
                RegistryWriter.WriteMachineString(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.ZONELESS_CLOUD_PROXY,
                    value ?? string.Empty);
            }
        }

        /// <summary>
        /// Web proxy URL from GPO.
        /// </summary>
        public static string WebProxyUrlFromGP
        {
            get
            {
                // Has three outcomes that WebProxyUrl relies on: string.Empty when the
                // proxy-disable flag reads true, the policy URL when one is present, and null when
                // neither applies, which tells the caller to fall back to the local value.
                bool disableWebProxy = RegistryReader.GetPolicyMachineBool(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.WEB_PROXY_DISABLE, RegistrySchema.Agent.WEB_PROXY_DISABLE_DEFAULT);
                Log.Verbose("Get {0}: {1}", RegistrySchema.Agent.WEB_PROXY_DISABLE, disableWebProxy);
                if (disableWebProxy)
                {
                    return string.Empty;
                }

                string retVal = RegistryReader.GetPolicyMachineString(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.WEB_PROXY_URL, null);
                Log.Verbose("Get {0}: {1}", RegistrySchema.Agent.WEB_PROXY_URL, retVal ?? "<none>");

                // An empty policy URL is treated like a missing one and becomes null, so an empty
                // string from this property can only come from the disable flag.
                if (!String.IsNullOrEmpty(retVal))
                {
                    return retVal;
                }

                return null;
            }
        }

        /// <summary>
        /// Web proxy URL
        /// </summary>
        /// <returns>Web proxy URL.</returns>
        public static string WebProxyUrl
        {
            get
            {
                // Any non-null policy result wins, including the empty string produced by the
                // disable flag, so a set disable flag hides a locally stored URL. Only when the
                // policy result is null is the local value read; with no policy and a stored local
                // URL, that URL is returned.
                string fromGP = WebProxyUrlFromGP;
                if (fromGP != null)
                {
                    return fromGP;
                }
                string retVal = RegistryReader.GetMachineString(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.WEB_PROXY_URL, false, RegistrySchema.Agent.WEB_PROXY_URL_DEFAULT);
                Log.Verbose("Get {0}: {1}", RegistrySchema.Agent.WEB_PROXY_URL, retVal ?? "<none>");
                return retVal ?? string.Empty;
            }
            set
            {
                Log.Verbose("Set {0}: {1}", RegistrySchema.Agent.WEB_PROXY_URL, value ?? "<none>");
                // Writes only the local value; it cannot change what WebProxyUrlFromGP returns, so
                // a policy result still takes precedence on the next read.
                RegistryWriter.WriteMachineString(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.WEB_PROXY_URL,
                    value ?? string.Empty);
            }
        }

        /// <summary>
        /// Web proxy URL overide.
        /// </summary>
        /// <returns>Web proxy URL.</returns>
        public static string WebProxyUrlOveride
        {
            get
            {
                // The enable flag gates the read: when it is false, the override value is not read
                // at all and WEB_PROXY_URL_OVERRIDE_DEFAULT is returned, so a stored override has
                // no effect until the flag is switched on.
                string retVal = RegistryReader.GetMachineBool(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.WEB_PROXY_URL_OVERRIDE_ENABLE, RegistrySchema.Agent.WEB_PROXY_URL_OVERRIDE_ENABLE_GP,
                    RegistrySchema.Agent.WEB_PROXY_URL_OVERRIDE_ENABLE_DEFAULT) ?
                    RegistryReader.GetMachineString(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.WEB_PROXY_URL_OVERRIDE, RegistrySchema.Agent.WEB_PROXY_URL_OVERRIDE_GP,
                    RegistrySchema.Agent.WEB_PROXY_URL_OVERRIDE_DEFAULT) : RegistrySchema.Agent.WEB_PROXY_URL_OVERRIDE_DEFAULT;
                Log.Verbose("Get {0}: {1}", RegistrySchema.Agent.WEB_PROXY_URL_OVERRIDE, retVal);
                return retVal;
            }
            set
            {
                // Writes only the override value, not the enable flag, so a value set here is
                // returned by the getter only once that flag is on.
                Log.Verbose("Set {0}: {1}", RegistrySchema.Agent.WEB_PROXY_URL_OVERRIDE, value ?? "<none>");
                RegistryWriter.WriteMachineString(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.WEB_PROXY_URL_OVERRIDE,
                    value ?? string.Empty);
            }
        }

        /// <summary>
        /// Web proxy URL
        /// </summary>
        /// <returns>Web proxy URL.</returns>
        public static string WebProxyCredentialReged
        {
            get
            {
                // Returns the reader's result unchanged, so null is possible here; the setter
                // stores string.Empty for null.
                string retVal = RegistryReader.GetMachineString(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.WEB_PROXY_CREDENTIAL_REGED, RegistrySchema.Agent.WEB_PROXY_CREDENTIAL_REGED_GP,
                    RegistrySchema.Agent.WEB_PROXY_CREDENTIAL_REGED_DEFAULT);
                Log.Verbose("Get {0}: {1}", RegistrySchema.Agent.WEB_PROXY_CREDENTIAL_REGED, retVal);
                return retVal;
            }
            set
            {
                Log.Verbose("Set {0}: {1}", RegistrySchema.Agent.WEB_PROXY_CREDENTIAL_REGED, value ?? "<none>");
                RegistryWriter.WriteMachineString(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.WEB_PROXY_CREDENTIAL_REGED,
                    value ?? string.Empty);
            }
        }

        /// <summary>
        /// Whether to disable cloud proxy.
        /// </summary>
        /// <returns>True if cloud proxy is disabled</returns>
        public static bool DisableCloudProxy
        {
            get
            {
                // Read with the _GP name and default like the other bool switches; no setter.
                bool retVal = RegistryReader.GetMachineBool(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.DISABLE_CLOUD_PROXY, RegistrySchema.Agent.DISABLE_CLOUD_PROXY_GP,
                    RegistrySchema.Agent.DISABLE_CLOUD_PROXY_DEFAULT);
                Log.Verbose("Get {0}: {1}", RegistrySchema.Agent.DISABLE_CLOUD_PROXY, retVal);
                return retVal;
            }
        }

        /// <summary>
        /// Whether to enable MFA RunAsRole grace period
        /// </summary>
        public static bool EnableMFARunasRoleGracePeriod
        {
            get
            {
                // Logged as the literal text "true" or "false".
                bool enabled = RegistryReader.GetMachineBool(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.ENABLE_MFA_RUNASROLE_GRACE_PERIOD, RegistrySchema.Agent.ENABLE_MFA_RUNASROLE_GRACE_PERIOD_GP,
                    RegistrySchema.Agent.ENABLE_MFA_RUNASROLE_GRACE_PERIOD_DEFAULT);
                Log.Verbose("Get {0}: {1}", RegistrySchema.Agent.ENABLE_MFA_RUNASROLE_GRACE_PERIOD, enabled ? "true" : "false");
                return enabled;
            }
        }

        /// <summary>
        /// RunAsRole MFA dialog box grace period
        /// </summary>
        public static TimeSpan MFARunAsRoleGracePeriod
        {
            get
            {
                // The grace period is in minutes.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                                    RegistrySchema.Agent.MFA_RUNASROLE_GRACE_PERIOD, RegistrySchema.Agent.MFA_RUNASROLE_GRACE_PERIOD_GP,
                                    RegistrySchema.Agent.MFA_RUNASROLE_GRACE_PERIOD_DEFAULT, false);
                // Negative values are clamped to zero, so a stored -15 gives TimeSpan.Zero; there
                // is no upper clamp.
                retVal = Math.Max(0, retVal);
                Log.Verbose("Get {0}: {1} minutes", RegistrySchema.Agent.MFA_RUNASROLE_GRACE_PERIOD, retVal);
                return TimeSpan.FromMinutes(retVal);
            }
        }

        /// <summary>
        /// A fixed bound that is not read from the registry. The getter above enforces only the
        /// lower bound through Math.Max; this upper limit is for callers that validate input.
        /// </summary>
        public static TimeSpan MFARunAsRoleGracePeriodMaxConfigurableValue
        {
            get
            {
                return TimeSpan.MaxValue;
            }
        }

        /// <summary>
        /// Matches the zero floor applied by the getter's Math.Max clamp.
        /// </summary>
        public static TimeSpan MFARunAsRoleGracePeriodMinConfigurableValue
        {
            get
            {
                return TimeSpan.FromMinutes(0);
            }
        }

        /// <summary>
        /// Whether to enable Windows Auth RunAsRole grace period
        /// </summary>
        public static bool EnableWindowsAuthRunasRoleGracePeriod
        {
            get
            {
                // Same shape as EnableMFARunasRoleGracePeriod, for the Windows-authentication
                // grace period.
                bool enabled = RegistryReader.GetMachineBool(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.ENABLE_WINDOWS_AUTH_RUNASROLE_GRACE_PERIOD, RegistrySchema.Agent.ENABLE_WINDOWS_AUTH_RUNASROLE_GRACE_PERIOD_GP,
                    RegistrySchema.Agent.ENABLE_WINDOWS_AUTH_RUNASROLE_GRACE_PERIOD_DEFAULT);
                Log.Verbose("Get {0}: {1}", RegistrySchema.Agent.ENABLE_WINDOWS_AUTH_RUNASROLE_GRACE_PERIOD, enabled ? "true" : "false");
                return enabled;
            }
        }

        /// <summary>
        /// RunAsRole Windows Authentication dialog box grace period
        /// </summary>
        public static TimeSpan WindowsAuthRunAsRoleGracePeriod
        {
            get
            {
                // Minutes, clamped below at zero by the next step, as for the MFA grace period.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                                    RegistrySchema.Agent.WINDOWS_AUTH_RUNASROLE_GRACE_PERIOD, RegistrySchema.Agent.WINDOWS_AUTH_RUNASROLE_GRACE_PERIOD_GP,
                                    RegistrySchema.Agent.WINDOWS_AUTH_RUNASROLE_GRACE_PERIOD_DEFAULT, false);
                retVal = Math.Max(0, retVal);
                Log.Verbose("Get {0}: {1} minutes", RegistrySchema.Agent.WINDOWS_AUTH_RUNASROLE_GRACE_PERIOD, retVal);
                return TimeSpan.FromMinutes(retVal);
            }
        }

        /// <summary>
        /// Fixed upper bound, not stored in the registry.
        /// </summary>
        public static TimeSpan WindowsAuthRunAsRoleGracePeriodMaxConfigurableValue
        {
            get
            {
                return TimeSpan.MaxValue;
            }
        }

        /// <summary>
        /// Fixed lower bound of zero minutes, matching the getter's clamp.
        /// </summary>
        public static TimeSpan WindowsAuthRunAsRoleGracePeriodMinConfigurableValue
        {
            get
            {
                return TimeSpan.FromMinutes(0);
            }
        }

        /// <summary>
        /// Whether to enable RunAsRole alternative user
        /// </summary>
        public static bool EnableRunAsRoleAlternateUser
        {
            // Read-only bool switch using the _GP name and default.
            get
            {
                // From GPO
                bool enabled = RegistryReader.GetMachineBool(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.ENABLE_RUNASROLE_ALTERNATE_USER, RegistrySchema.Agent.ENABLE_RUNASROLE_ALTERNATE_USER_GP,
                    RegistrySchema.Agent.ENABLE_RUNASROLE_ALTERNATE_USER_DEFAULT);
                Log.Verbose("Get {0}: {1}", RegistrySchema.Agent.ENABLE_RUNASROLE_ALTERNATE_USER, enabled);
                return enabled;
            }
        }

        /// <summary>
        /// Whether to enable local account management.
        /// </summary>
        /// <returns>True if enabled.</returns>
        public static bool EnableLocalAccountManage
        {
            // Read through the bool overload with the _GP name and default; the setter writes only
            // the plain value name with WriteMachineBool.
            get
            {
                // Get local account management enable option from policy / local registry.
                bool enabled = RegistryReader.GetMachineBool(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.ENABLE_LOCAL_ACCOUNT_MANAGE, RegistrySchema.Agent.ENABLE_LOCAL_ACCOUNT_MANAGE_GP,
                    RegistrySchema.Agent.ENABLE_LOCAL_ACCOUNT_MANAGE_DEFAULT);
                Log.Verbose("Get {0}: {1}", RegistrySchema.Agent.ENABLE_LOCAL_ACCOUNT_MANAGE, enabled);
                return enabled;
            }
            set
            {
                Log.Verbose("Set local account management enabled: {0}", value);
                RegistryWriter.WriteMachineBool(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.ENABLE_LOCAL_ACCOUNT_MANAGE, value);
            }
        }

        /// <summary>
        /// Whether to enforce local account management.
        /// </summary>
        /// <returns>True if enabled.</returns>
        public static bool EnforceLocalAccountManage
        {
            // Same read and write rules as EnableLocalAccountManage, for the enforce switch.
            get
            {
                // Get local account management enforce option from policy / local registry.
                bool enforced = RegistryReader.GetMachineBool(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.ENFORCE_LOCAL_ACCOUNT_MANAGE, RegistrySchema.Agent.ENFORCE_LOCAL_ACCOUNT_MANAGE_GP,
                    RegistrySchema.Agent.ENFORCE_LOCAL_ACCOUNT_MANAGE_DEFAULT);
                Log.Verbose("Get {0}: {1}", RegistrySchema.Agent.ENFORCE_LOCAL_ACCOUNT_MANAGE, enforced);
                return enforced;
            }
            set
            {
                Log.Verbose("Set local account management enforce: {0}", value);
                RegistryWriter.WriteMachineBool(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.ENFORCE_LOCAL_ACCOUNT_MANAGE, value);
            }
        }

        /// <summary>
        /// Interval to sync local account managemnt
        /// </summary>
        /// <returns>Sync local account management interval, in second.</returns>
        public static TimeSpan LocalAccountSyncInterval
        {
            // The stored number is in seconds: 3600 means an hourly sync.
            get
            {
                // Get local account management sync interval from policy / local registry.
                int intervalSecond = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.LOCAL_ACCOUNT_SYNC_INTERVAL, RegistrySchema.Agent.LOCAL_ACCOUNT_SYNC_INTERVAL_GP,
                    RegistrySchema.Agent.LOCAL_ACCOUNT_SYNC_INTERVAL_DEFAULT, false);
                Log.Verbose("Get {0}: {1}", RegistrySchema.Agent.LOCAL_ACCOUNT_SYNC_INTERVAL, intervalSecond);
                return TimeSpan.FromSeconds(intervalSecond);
            }
            set
            {
                // The cast truncates fractions, so 90.7 seconds is stored as 90 and a sub-second
                // part is lost on a write-then-read.
                Log.Verbose("Set local account management sync interval: {0}", (int)value.TotalSeconds);
                RegistryWriter.WriteMachineInt(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.LOCAL_ACCOUNT_SYNC_INTERVAL, (int)value.TotalSeconds);
            }
        }

        /// <summary>
        /// Notify command line to trigger when local account managemnt information changes
        /// </summary>
        /// <returns>command line, empty for not notification</returns>
        public static string LocalAccountNotificationCli
        {
            get
            {
                // Returned as read, so null can reach callers; the setter passes null straight to
                // the writer.
                string notificationCli = RegistryReader.GetMachineString(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.LOCAL_ACCOUNT_NOTIFICATION_CLI, RegistrySchema.Agent.LOCAL_ACCOUNT_NOTIFICATION_CLI_GP,
                    RegistrySchema.Agent.LOCAL_ACCOUNT_NOTIFICATION_CLI_DEFAULT);
                Log.Verbose("Get {0}: {1}", RegistrySchema.Agent.LOCAL_ACCOUNT_NOTIFICATION_CLI, notificationCli);
                return notificationCli;
            }
            set
            {
                Log.Verbose("Set local account notification command: {0}", value);
                RegistryWriter.WriteMachineString(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.LOCAL_ACCOUNT_NOTIFICATION_CLI, value);
            }
        }

        /// <summary>
        /// Whether to enable MFA Source
        /// </summary>
        /// <returns>True if eanbled.</returns>
        public static bool MfaSourceEnabled
        {
            get
            {
                // Uses GetPolicyMachineBool with no _GP name, unlike most bool getters here, and
                // gates whether MfaSource reads its stored value at all.
                bool enable = RegistryReader.GetPolicyMachineBool(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.MFA_SOURCE_ENABLED, RegistrySchema.Agent.MFA_SOURCE_ENABLED_DEFAULT);

                Log.Verbose("Get MFA Source enabled: {0}", enable);
                return enable;
            }
        }

        /// <summary>
        /// Get MFA Source
        /// </summary>
        public static int MfaSource
        {
            get
            {
                // The stored source is consulted only when MfaSourceEnabled is true; otherwise
                // MFA_SOURCE_DEFAULT is used without reading it.
                int mfaSource = MfaSourceEnabled
                    ? RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.MFA_SOURCE, RegistrySchema.Agent.MFA_SOURCE_GP,
                    RegistrySchema.Agent.MFA_SOURCE_DEFAULT, false)
                    : RegistrySchema.Agent.MFA_SOURCE_DEFAULT;

                // check RADIUS server first
                if (mfaSource == 1)
                {
                    // Source 1 is kept only while RadiusEnabled is true; with RADIUS off it falls
                    // back to the default. For example, MfaSourceEnabled true, stored 1 and
                    // RadiusEnabled false returns MFA_SOURCE_DEFAULT. This branch returns before
                    // the verbose log line below.
                    mfaSource = RadiusEnabled ? mfaSource : RegistrySchema.Agent.MFA_SOURCE_DEFAULT;
                    return mfaSource;
                }

                Log.Verbose("Get MFA Source: {0}", mfaSource);
                return mfaSource;
            }

            set
            {
                Log.Verbose("Set MFA Source: {0}", value);
                // Writes the plain value regardless of MfaSourceEnabled, so the written value
                // takes effect only while that flag is on.
                RegistryWriter.WriteMachineInt(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.MFA_SOURCE, value);
            }
        }

        /// <summary>
        /// Radius Server IP
        /// </summary>
        public static string RadiusServerIP
        {
            get
            {
                // Returned as read, possibly null; no format check is made on the address text.
                string svrIP = RegistryReader.GetMachineString(RegistrySchema.Agent.AGENT_KEY,
                             RegistrySchema.Agent.RADIUS_SVR_IP, RegistrySchema.Agent.RADIUS_SVR_IP_GP,
                             RegistrySchema.Agent.RADIUS_SVR_IP_DEFAULT);
                Log.Verbose("Get RADIUS Server IP: {0}", svrIP);
                return svrIP;
            }
            set
            {
                Log.Verbose("Set RADIUS Server IP: {0}", value);
                RegistryWriter.WriteMachineString(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.RADIUS_SVR_IP, value);
            }
        }

        /// <summary>
        /// Radius Server Port
        /// </summary>
        public static int RadiusServerPort
        {
            get
            {

                // Raw integer, not range-checked against valid port numbers.
                int svrPort = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                RegistrySchema.Agent.RADIUS_SVR_PORT, RegistrySchema.Agent.RADIUS_SVR_PORT_GP,
                RegistrySchema.Agent.RADIUS_SVR_PORT_DEFAULT, false);
                Log.Verbose("Get RADIUS Server Port: {0}", svrPort);
                return svrPort;
            }
            set
            {
                RegistryWriter.WriteMachineInt(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.RADIUS_SVR_PORT, value);
            }
        }

        /// <summary>
        /// Radius Server Preshared Secret
        /// </summary>
        public static string RadiusServerPreSharedSecret
        {
            get
            {
                string secret = RegistryReader.GetMachineString(RegistrySchema.Agent.AGENT_KEY,
                                RegistrySchema.Agent.RADIUS_PRESHARED_SECRET, RegistrySchema.Agent.RADIUS_PRESHARED_SECRET_GP,
                                RegistrySchema.Agent.RADIUS_PRESHARED_SECRET_DEFAULT);

                Log.Verbose("Get RADIUS Preshared Secret: {0}", string.IsNullOrEmpty(secret) ? "<none>" : "<hidden>");
                return secret;
            }
            set
            {
                Log.Verbose("Set RADIUS Preshared Secret: {0}", string.IsNullOrEmpty(value) ? "<none>" : "<hidden>");
                RegistryWriter.WriteMachineString(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.RADIUS_PRESHARED_SECRET, value);
            }
        }

        /// <summary>
        /// Radius Receive Timeout
        /// </summary>
        public static int RadiusReceiveTimeout
        {
            get
            {
                // Raw integer; the code states no unit and applies no clamp.
                int receive_timeout = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                                        RegistrySchema.Agent.RADIUS_RECEIVE_TIMEOUT, RegistrySchema.Agent.RADIUS_RECEIVE_TIMEOUT_GP,
                                        RegistrySchema.Agent.RADIUS_RECEIVE_TIMEOUT_DEFAULT, false);
                Log.Verbose("Get RADIUS Receive Timeout: {0}", receive_timeout);
                return receive_timeout;
            }

            set
            {
                RegistryWriter.WriteMachineInt(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.RADIUS_RECEIVE_TIMEOUT, value);
            }
        }

        /// <summary>
        /// Radius Enabled
        /// </summary>
        public static bool RadiusEnabled
        {
            get
            {
                // Besides being read directly, this value decides whether MfaSource may return
                // source 1.
                bool enabled = RegistryReader.GetMachineBool(RegistrySchema.Agent.AGENT_KEY,
                                RegistrySchema.Agent.RADIUS_CLIENT_ENABLED, RegistrySchema.Agent.RADIUS_CLIENT_ENABLED_GP,
                                RegistrySchema.Agent.RADIUS_CLIENT_ENABLED_DEFAULT);
                Log.Verbose("Get RADIUS Client enabled: {0}", enabled);
                return enabled;
            }
            set
            {
                Log.Verbose("Set RADIUS Client enabled: {0}", value);
                RegistryWriter.WriteMachineBool(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.RADIUS_CLIENT_ENABLED, value);
            }
        }

        /// <summary>
        /// Get current state of agent
        /// </summary>
        public static AgentState CurrentState
        {
            get
            {
                // The stored integer is cast to AgentState without validation, so a number with no
                // named member still converts and is logged as that number.
                AgentState retVal = (AgentState)RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.CURRENT_STATE, RegistrySchema.Agent.CURRENT_STATE_GP,
                    RegistrySchema.Agent.CURRENT_STATE_DEFAULT, false);
                Log.Verbose("Get current agent state: {0}", retVal);
                return retVal;
            }
            set
            {
                Log.Verbose("Set current agent state: {0}", value);
                // Stored as the enum's underlying integer, which the getter casts back.
                RegistryWriter.WriteMachineInt(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.CURRENT_STATE,
                    (int)value);
            }
        }

        /// <summary>
        /// Get current state description of the agent
        /// </summary>
        public static string CurrentStateDescription
        {
            get
            {
                // Same empty-for-null rule as ComputerDn.
                string retVal = RegistryReader.GetMachineString(Zalmevik.DirectAuthorize.Common.RegistrySchema.Agent.AGENT_KEY, Zalmevik.DirectAuthorize.Common.RegistrySchema.Agent.CURRENT_STATE_DESCRIPTION, Zalmevik.DirectAuthorize.Common.RegistrySchema.Agent.CURRENT_STATE_DESCRIPTION_GP, Zalmevik.DirectAuthorize.Common.RegistrySchema.Agent.CURRENT_STATE_DESCRIPTION_DEFAULT);
                Log.Verbose("Get current state description: {0}", retVal ?? "<none>");
                return retVal ?? string.Empty;
            }
            set
            {
                Log.Verbose("Set current state description: {0}", value ?? "<none>");
                RegistryWriter.WriteMachineString(Zalmevik.DirectAuthorize.Common.RegistrySchema.Agent.AGENT_KEY, Zalmevik.DirectAuthorize.Common.RegistrySchema.Agent.CURRENT_STATE_DESCRIPTION, value ?? string.Empty);
            }
        }

        /// <summary>
        /// Current cloud tenant url.
        /// </summary>
        /// <returns>Current tenant url.</returns>
        public static string CurrentTenantUrl
        {
            get
            {
                // Read by ConfiguredTenantUrl and IdentityPlatformEnabled; null becomes
                // string.Empty here.
                string retVal = RegistryReader.GetMachineString(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.CURRENT_TENANT_URL,
                    RegistrySchema.Agent.CURRENT_TENANT_URL_GP, RegistrySchema.Agent.CURRENT_TENANT_URL_DEFAULT);
                Log.Verbose("Get {0}: {1}", RegistrySchema.Agent.CURRENT_TENANT_URL, retVal ?? "<none>");
                return retVal ?? string.Empty;
            }
            set
            {
                Log.Verbose("Set {0}: {1}", RegistrySchema.Agent.CURRENT_TENANT_URL, value ?? "<none>");
                RegistryWriter.WriteMachineString(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.CURRENT_TENANT_URL,
                    value ?? string.Empty);
            }
        }

        /// <summary>
        /// The last access tenant url, this information is used for user to check from rescue mode</summary>
        /// <returns>Current tenant url.</returns>
        public static string LastAccessTenantUrl
        {
            get
            {
                // Same empty-for-null pattern; not used by the tenant selection in this class.
                string retVal = RegistryReader.GetMachineString(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.LAST_ACCESS_TENANT_URL,
                    RegistrySchema.Agent.LAST_ACCESS_TENANT_URL_GP, RegistrySchema.Agent.LAST_ACCESS_TENANT_URL_DEFAULT);
                Log.Verbose("Get {0}: {1}", RegistrySchema.Agent.LAST_ACCESS_TENANT_URL, retVal ?? "<none>");
                return retVal ?? string.Empty;
            }
            set
            {
                Log.Verbose("Set {0}: {1}", RegistrySchema.Agent.LAST_ACCESS_TENANT_URL, value ?? "<none>");
                RegistryWriter.WriteMachineString(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.LAST_ACCESS_TENANT_URL,
                    value ?? string.Empty);
            }
        }

        /// <summary>
        /// Cloud tenant url overide.
        /// </summary>
        /// <returns>Tenant url.</returns>
        public static string TenantUrlOveride
        {
            get
            {
                // Gated like WebProxyUrlOveride: with the enable flag false the override is not
                // read and TENANT_URL_OVERRIDE_DEFAULT is returned. ConfiguredTenantOverrideUrl
                // uses this value only when ConnectorUrlOveride is also non-empty.
                string retVal = RegistryReader.GetMachineBool(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.TENANT_URL_OVERRIDE_ENABLE, RegistrySchema.Agent.TENANT_URL_OVERRIDE_ENABLE_GP,
                    RegistrySchema.Agent.TENANT_URL_OVERRIDE_ENABLE_DEFAULT)
                    ? RegistryReader.GetMachineString(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.TENANT_URL_OVERRIDE, RegistrySchema.Agent.TENANT_URL_OVERRIDE_GP,
                    RegistrySchema.Agent.TENANT_URL_OVERRIDE_DEFAULT) : RegistrySchema.Agent.TENANT_URL_OVERRIDE_DEFAULT;
                Log.Verbose("Get {0}: {1}", RegistrySchema.Agent.TENANT_URL_OVERRIDE, retVal);
                return retVal;
            }
        }

        /// <summary>
        /// Cloud connector url override.
        /// </summary>
        /// <returns>Connector url.</returns>
        public static string ConnectorUrlOveride
        {
            get
            {
                // Gated the same way by its own enable flag; its only role in this class is as the
                // second half of the pair checked by ConfiguredTenantOverrideUrl.
                string retVal = RegistryReader.GetMachineBool(RegistrySchema.Agent.AGENT_KEY,
                            RegistrySchema.Agent.CONNECTOR_URL_OVERRIDE_ENABLE, RegistrySchema.Agent.CONNECTOR_URL_OVERRIDE_ENABLE_GP,
                            RegistrySchema.Agent.CONNECTOR_URL_OVERRIDE_ENABLE_DEFAULT)
                            ? RegistryReader.GetMachineString(RegistrySchema.Agent.AGENT_KEY,
                            RegistrySchema.Agent.CONNECTOR_URL_OVERRIDE, RegistrySchema.Agent.CONNECTOR_URL_OVERRIDE_GP,
                            RegistrySchema.Agent.CONNECTOR_URL_OVERRIDE_DEFAULT) : RegistrySchema.Agent.CONNECTOR_URL_OVERRIDE_DEFAULT;
                Log.Verbose("Get {0}: {1}", RegistrySchema.Agent.CONNECTOR_URL_OVERRIDE, retVal);
                return retVal;
            }
        }

        /// <summary>
        /// Cloud tenant id use for receiving cloud information in zoneless mode
        /// </summary>
        /// <returns>Agent's cloud tenant id.</returns>
        public static string ZonelessTenantId
        {
            get
            {
                // A non-empty tenant ID makes IdentityPlatformEnabled true on a machine without
                // ComputerScp and lets ConfiguredTenantUrl prefer CurrentTenantUrl.
                string retVal = RegistryReader.GetMachineString(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.ZONELESS_CLOUD_TENANT_ID, RegistrySchema.Agent.ZONELESS_CLOUD_TENANT_ID_GP,
                    RegistrySchema.Agent.ZONELESS_CLOUD_TENANT_ID_DEFAULT);
                Log.Verbose("Get {0}: {1}", RegistrySchema.Agent.ZONELESS_CLOUD_TENANT_ID, retVal ?? "<none>");
                return retVal ?? string.Empty;
            }
            set
            {
                Log.Verbose("Set {0}: {1}", RegistrySchema.Agent.ZONELESS_CLOUD_TENANT_ID, value ?? "<none>");
                RegistryWriter.WriteMachineString(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.ZONELESS_CLOUD_TENANT_ID,
                    value ?? string.Empty);
            }
        }

        /// <summary>
        /// Zoneless Cloud Tenant URL configured by the user.
        /// </summary>
        /// <returns>Agent's cloud tenant URL.</returns>
        public static string ZonelessTenantUrl
        {
            get
            {
                // Returned as string.Empty when absent; consulted only on the zoneless path of
                // ConfiguredTenantUrl.
                string retVal = RegistryReader.GetMachineString(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.ZONELESS_CLOUD_TENANT, RegistrySchema.Agent.ZONELESS_CLOUD_TENANT_GP,
                    RegistrySchema.Agent.ZONELESS_CLOUD_TENANT_DEFAULT);
                Log.Verbose("Get {0}: {1}", RegistrySchema.Agent.ZONELESS_CLOUD_TENANT, retVal ?? "<none>");
                return retVal ?? string.Empty;
            }
            set
            {
                Log.Verbose("Set {0}: {1}", RegistrySchema.Agent.ZONELESS_CLOUD_TENANT, value ?? "<none>");
                RegistryWriter.WriteMachineString(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.ZONELESS_CLOUD_TENANT,
                    value ?? string.Empty);
            }
        }

        /// <summary>
        /// The cloud tenant url configured for talking to.
        /// </summary>
        public static string ConfiguredTenantUrl
        {
            get
            {
                // Returns null rather than an empty string when the identity platform is off, so
                // callers can tell "off" from "on but no URL".
                if (!IdentityPlatformEnabled)
                {
                    return null;
                }
                // A complete override pair wins before any joined or zoneless rule is applied.
                string overrideTenant = ConfiguredTenantOverrideUrl;
                if (!String.IsNullOrEmpty(overrideTenant))
                {
                    return overrideTenant;
                }

                string currentTenant = CurrentTenantUrl;

                // On the joined path the current tenant URL is returned directly.
                // IdentityPlatformEnabled returned true here only because that URL is
                // non-whitespace, so in this branch it is normally non-empty.
                if (ComputerScp != null)
                {
                    return currentTenant;
                }

                // On the zoneless path a recorded current tenant URL takes precedence over the
                // configured zoneless URL only when a zoneless tenant ID is also set.
                if (!String.IsNullOrEmpty(ZonelessTenantId) && !String.IsNullOrEmpty(currentTenant))
                {
                    return currentTenant;
                }

                // For example, with no ComputerScp, no tenant ID and ZonelessTenantUrl set, that
                // URL is returned even when CurrentTenantUrl holds a different one.
                string zonelessTenant = ZonelessTenantUrl;
                if (!String.IsNullOrEmpty(zonelessTenant))
                {
                    return zonelessTenant;
                }

                // Last fallback. It can be empty: with no ComputerScp, a tenant ID set and both
                // URLs empty, IdentityPlatformEnabled is true but this returns string.Empty.
                return currentTenant;
            }
        }

        /// <summary>
        /// Cloud override tenant url which must be set by user
        /// </summary>
        public static string ConfiguredTenantOverrideUrl
        {
            get
            {
                // Both overrides must be non-empty; a tenant override without a connector override
                // yields string.Empty, never null.
                string retVal = TenantUrlOveride;
                if (!String.IsNullOrEmpty(retVal) && !String.IsNullOrEmpty(ConnectorUrlOveride))
                {
                    return retVal;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Tells whether or not identity platform features are active.
        /// </summary>
        public static bool IdentityPlatformEnabled
        {
            // Order matters: a complete override pair turns the platform on before ComputerScp is
            // even read.
            get
            {
                // Tenant url is override
                if (!String.IsNullOrEmpty(ConfiguredTenantOverrideUrl))
                {
                    return true;
                }

                if (ComputerScp == null )
                {
                    // Without ComputerScp, any one of a zoneless tenant URL, a zoneless tenant ID
                    // or zoneless MFA enabled is enough to turn the platform on.
                    return !String.IsNullOrEmpty(ZonelessTenantUrl) || !String.IsNullOrEmpty(ZonelessTenantId) || ZonelessMfaEnabled;
                }
                else
                {
                    // With ComputerScp set, zoneless settings are ignored and only the current
                    // tenant URL decides. This test uses IsNullOrWhiteSpace, so a whitespace-only
                    // URL counts as off here, while the zoneless checks above use IsNullOrEmpty.
                    return !String.IsNullOrWhiteSpace(CurrentTenantUrl);
                }
            }
        }

        /// <summary>
        /// Connector Branding described. appliance or mmc.
        /// </summary>
        /// <returns>Connector branding</returns>
        public static string ConnectorBranding
        {
            get
            {
                // Empty-for-null string; no setter.
                string retVal = RegistryReader.GetMachineString(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.CONNECTOR_BRANDING,
                    RegistrySchema.Agent.CONNECTOR_BRANDING_GP, RegistrySchema.Agent.CONNECTOR_BRANDING_DEFAULT);
                Log.Verbose("Get {0}: {1}", RegistrySchema.Agent.CONNECTOR_BRANDING, retVal ?? "<none>");
                return retVal ?? string.Empty;
            }
        }

        /// <summary>
        /// Whether to ignore invalid certificate oriented,
        /// sso appliance running IWA is using internal or self-signed certificate,
        /// we have to ignore certificate error.
        /// </summary>
        public static bool IgnoreIwaCertError
        {
            // Read-only bool switch using the _GP name and default.
            get
            {
                // From GPO
                bool enabled = RegistryReader.GetMachineBool(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.IGNORE_IWA_CERT_ERROR, RegistrySchema.Agent.IGNORE_IWA_CERT_ERROR_GP,
                    RegistrySchema.Agent.IGNORE_IWA_CERT_ERROR_DEFAULT);
                Log.Verbose("Get ignore IWA certificate error: {0}", enabled);
                return enabled;
            }
        }

        /// <summary>
        /// Frequency of cloud polling
        /// </summary>
        /// <returns>Frequency of cloud polling, in seconds.</returns>
        public static TimeSpan CloudPollingInterval
        {
            get
            {
                // Seconds; not deviated.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.CLOUD_POLLING_INTERVAL, RegistrySchema.Agent.CLOUD_POLLING_INTERVAL_GP,
                    RegistrySchema.Agent.CLOUD_POLLING_INTERVAL_DEFAULT, false);
                Log.Verbose("Get cloud polling timeout: {0} seconds", retVal);
                return TimeSpan.FromSeconds(retVal);
            }
        }

        /// <summary>
        /// One connector is selected to do persistent task, or we need reselect one for this.
        /// </summary>
        /// <returns>If after timeout, this connector hadn't do this task, someone would like to do this, in seconds.</returns>
        public static TimeSpan ConnectorPersistentTimout
        {
            get
            {
                // Seconds.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.CONNECTOR_PERSISTENT_TIMEOUT, RegistrySchema.Agent.CONNECTOR_PERSISTENT_TIMEOUT_GP,
                    RegistrySchema.Agent.CONNECTOR_PERSISTENT_TIMEOUT_DEFAULT, false);
                Log.Verbose("Get connector persistent timeout: {0} seconds", retVal);
                return TimeSpan.FromSeconds(retVal);
            }
        }

        /// <summary>
        /// If an connector fails, how long will anoter connector be selected.
        /// </summary>
        /// <returns>If an connector fails, how long will anoter connector be selected, in seconds.</returns>
        public static TimeSpan InvalidConnectorTimout
        {
            get
            {
                // Seconds.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.INVALID_CONNECTOR_TIMEOUT, RegistrySchema.Agent.INVALID_CONNECTOR_TIMEOUT_GP,
                    RegistrySchema.Agent.INVALID_CONNECTOR_TIMEOUT_DEFAULT, false);
                Log.Verbose("Get invalid connector timeout: {0} seconds", retVal);
                return TimeSpan.FromSeconds(retVal);
            }
        }

        /// <summary>
        /// Setting the ConnectionLimit property is essentially a throttling mechanism which limits the amount of outgoing connections
        /// a particular ServicePoint has. If you try to exceed this limit, the entire connection request goes into a queue for this Service Point.
        /// </summary>
        /// <returns>The maximum number of concurrent connections allowed by a ServicePoint object.</returns>
        public static int ServicePointConnectionLimit
        {
            get
            {
                // Raw integer, not clamped.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.SERVICE_POINT_CONNECTION_LIMIT, RegistrySchema.Agent.SERVICE_POINT_CONNECTION_LIMIT_GP,
                    RegistrySchema.Agent.SERVICE_POINT_CONNECTION_LIMIT_DEFAULT, false);
                Log.Verbose("Get ServicePoint connection limit: {0}", retVal);
                return retVal;
            }
        }

        /// <summary>
        /// GUID of the active computer cloud object
        /// </summary>
        public static AdGuid CurrentComputerScp
        {
            get
            {
                // Parsed like ComputerScp, but from a separate value; ConfiguredTenantUrl and
                // IdentityPlatformEnabled consult ComputerScp, not this one.
                string retVal = RegistryReader.GetMachineString(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.CURRENT_COMPUTER_SCP, RegistrySchema.Agent.CURRENT_COMPUTER_SCP_GP,
                    RegistrySchema.Agent.CURRENT_COMPUTER_SCP_DEFAULT);
                Log.Verbose("Get current computer scp: {0}", retVal ?? "<none>");
                return string.IsNullOrEmpty(retVal) ? null : new AdGuid(retVal);
            }
            set
            {
                Log.Verbose("Set current computer scp: {0}", (value == null) ? "<none>" : value.ToString());
                RegistryWriter.WriteMachineString(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.CURRENT_COMPUTER_SCP,
                    (value == null) ? string.Empty : value.ToString());
            }
        }

        /// <summary>
        /// The canonical name of the zone provided by the last AD computer lookup.
        /// </summary>
        public static string CurrentZoneCanonicalName
        {
            get
            {
                // Returns string.Empty for a missing value, unlike ZoneCanonicalName which can
                // return null.
                string retVal = RegistryReader.GetMachineString(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.CURRENT_ZONE_CANONICAL_NAME, RegistrySchema.Agent.CURRENT_ZONE_CANONICAL_NAME_GP,
                    RegistrySchema.Agent.CURRENT_ZONE_CANONICAL_NAME_DEFAULT);
                Log.Verbose("Get current zone canonical name: {0}", retVal ?? "<none>");
                return retVal ?? string.Empty;
            }
            set
            {
                Log.Verbose("Set current zone canonical name: {0}", value ?? "<none>");
                RegistryWriter.WriteMachineString(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.CURRENT_ZONE_CANONICAL_NAME, value ?? string.Empty);
            }
        }
        /// <summary>
        /// List of ignored domains.
        /// </summary>
        public static string[] IgnoredDomains
        {
            get
            {
                string[] domains = null;
                try
                {
                    // Two storage forms are accepted: a comma-separated string is tried first, and
                    // only if it is null or empty is the same value name read as a multi-string.
                    string comma = RegistryReader.GetMachineString(RegistrySchema.Agent.AGENT_KEY,
                       RegistrySchema.Agent.IGNORE_DOMAINS, RegistrySchema.Agent.IGNORE_DOMAINS_GP,
                       null);
                    IEnumerable<string> items = string.IsNullOrEmpty(comma) ? null : comma.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    if (items != null)
                    {
                        // Entries are trimmed; as with the rescue user lists, a whitespace-only
                        // piece survives the empty-entry removal and becomes an empty string.
                        domains = items.Select(s => s.Trim()).ToArray();
                        Log.Verbose("Get comma-string ignored domains: {0}", new List<string>(domains).ListToString());
                    }
                    else
                    {
                        string[] multiDomains = RegistryReader.GetMachineMultiString(RegistrySchema.Agent.AGENT_KEY,
                           RegistrySchema.Agent.IGNORE_DOMAINS, RegistrySchema.Agent.IGNORE_DOMAINS_GP,
                           null);
                        // An empty multi-string array leaves domains null, so callers get null
                        // both for "not configured" and for an empty list.
                        if (multiDomains != null && multiDomains.Length > 0)
                        {
                            domains = multiDomains.Select(s => s.Trim()).ToArray();
                            Log.Verbose("Get multi-string ignored domains: {0}", new List<string>(domains).ListToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the reads or the parsing is logged and swallowed; domains
                    // is normally still null at that point, so callers see the same result as for
                    // no configuration.
                    Log.Error("Failed to get ignored domains: {0}", ex);
                }
                return domains;
            }
        }

        /// <summary>
        /// List of allowed to connect domains,
        /// all other domains will be refused to connect to agent when it's not null or empty.
        /// </summary>
        public static string[] AllowedDomains
        {
            get
            {
                string[] domains = null;
                try
                {
                    // Read and parsed exactly like IgnoredDomains: comma string first, then a
                    // multi-string fallback, with trimming.
                    string comma = RegistryReader.GetMachineString(RegistrySchema.Agent.AGENT_KEY,
                       RegistrySchema.Agent.ALLOWED_DOMAINS, RegistrySchema.Agent.ALLOWED_DOMAINS_GP, null);
                    IEnumerable<string> items = string.IsNullOrEmpty(comma) ? null : comma.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    if (items != null)
                    {
                        domains = items.Select(s => s.Trim()).ToArray();
                        Log.Verbose("Get comma-string allowed domains: {0}", new List<string>(domains).ListToString());
                    }
                    else
                    {
                        string[] multiDomains = RegistryReader.GetMachineMultiString(RegistrySchema.Agent.AGENT_KEY,
                           RegistrySchema.Agent.ALLOWED_DOMAINS, RegistrySchema.Agent.ALLOWED_DOMAINS_GP, null);
                        // An empty array again leaves the result null, which the doc comment
                        // treats as no domain restriction.
                        if (multiDomains != null && multiDomains.Length > 0)
                        {
                            domains = multiDomains.Select(s => s.Trim()).ToArray();
                            Log.Verbose("Get multi-string allowed domains: {0}", new List<string>(domains).ListToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are swallowed here too, so a failed read yields null, the same value
                    // that means no restriction.
                    Log.Error("Failed to get allowed domains: {0}", ex);
                }
                return domains;
            }
        }

        /// <summary>
        /// Timeout for connecting to the agent service, in seconds.\
        /// </summary>
        /// <returns>Connect agent timeout, in seconds.</returns>
        public static TimeSpan ConnectAgentTimeout
        {
            get
            {
                // The default is assigned first, though both paths below overwrite it.
                int retVal = RegistrySchema.Agent.CONNECT_AGENT_TIMEOUT_DEFAULT;
                try
                {
                    // Only a SecurityException from the machine read triggers the fallback; any
                    // other exception propagates to the caller.
                    retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                        RegistrySchema.Agent.CONNECT_AGENT_TIMEOUT, RegistrySchema.Agent.CONNECT_AGENT_TIMEOUT_GP,
                        RegistrySchema.Agent.CONNECT_AGENT_TIMEOUT_DEFAULT, false);
                }
                catch (System.Security.SecurityException ex)
                {
                    // For dzssh app, since it's running as user context, this might be only place registry will fail.
                    Log.Verbose("Failed to get connect agent timeout: {0}", ex.Message);
                    // Falls back to GetUserInt with the same names and default, so a process
                    // without rights to the machine value still gets a timeout.
                    retVal = RegistryReader.GetUserInt(RegistrySchema.Agent.AGENT_KEY,
                        RegistrySchema.Agent.CONNECT_AGENT_TIMEOUT, RegistrySchema.Agent.CONNECT_AGENT_TIMEOUT_GP,
                        RegistrySchema.Agent.CONNECT_AGENT_TIMEOUT_DEFAULT);
                }
                Log.Verbose("Get connect agent timeout: {0} seconds", retVal);
                return TimeSpan.FromSeconds(retVal);
            }
        }

        /// <summary>
        /// Timeout for connecting to the LSA, in seconds.
        /// </summary>
        /// <returns>Lsa connect agent timeout, in seconds.</returns>
        public static TimeSpan LsaConnectAgentTimeout
        {
            get
            {
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.LSA_CONNECT_AGENT_TIMEOUT, RegistrySchema.Agent.LSA_CONNECT_AGENT_TIMEOUT_GP,
                    RegistrySchema.Agent.LSA_CONNECT_AGENT_TIMEOUT_DEFAULT, false);
                Log.Verbose("Get lsa connect agent timeout: {0} seconds", retVal);
                return TimeSpan.FromSeconds(retVal);
            }
        }

        /// <summary>
        /// Hostnames allowed for net logon service.
        /// </summary>
        /// <returns>Hostnames allowed for net logon service.</returns>
        public static string[] BackConnectionHostNames
        {
            get
            {
                string[] retVal = null;
                // Reads HKLM directly through Microsoft.Win32 rather than through RegistryReader,
                // so no _GP name or default applies; a missing key leaves the result null, and the
                // using block disposes the key.
                using (RegistryKey lsaNtlmKey = Registry.LocalMachine.OpenSubKey(RegistrySchema.Agent.LSA_NTLM_KEY))
                {
                    if (lsaNtlmKey != null)
                    {
                        // The as cast yields an array only for a multi-string value; a plain
                        // string or a missing value gives null.
                        retVal = lsaNtlmKey.GetValue(RegistrySchema.Agent.BACK_CONNECTION_HOST_NAMES) as string[];
                    }
                }

                Log.Verbose("Get back connection host names: {0}", retVal == null ? "<none>" : new List<string>(retVal).ListToString());
                return retVal;
            }
        }

        /// <summary>
        /// Whether to disable loopback check.
        /// </summary>
        /// <returns>True if disable.</returns>
        public static bool DisableLoopbackCheck
        {
            get
            {
                bool disable = false;
                // Also a direct HKLM read that bypasses RegistryReader.
                using (RegistryKey lsaKey = Registry.LocalMachine.OpenSubKey(RegistrySchema.Agent.LSA_KEY))
                {
                    if (lsaKey != null)
                    {
                        object value = lsaKey.GetValue(RegistrySchema.Agent.DISABLE_LOOPBACK_CHECK);
                        // Only a DWORD, which arrives boxed as Int32, is considered; a string "1"
                        // is not an Int32 and leaves the result false.
                        if (value is Int32)
                        {
                            // A positive DWORD means disabled: 1 gives true and 0 gives false. A
                            // DWORD of 0xFFFFFFFF is returned as -1 and so also gives false.
                            disable = (Int32)value > 0;
                        }
                    }
                }

                Log.Verbose("Get disable loop back check: {0}", disable);
                return disable;
            }
        }

        /// <summary>
        /// Whether to enable netlogon service for smart card logon.
        /// </summary>
        /// <returns>True if enable.</returns>
        public static bool SmartCardOnly
        {
            get
            {
                // Read-only bool switch using the _GP name and default.
                bool retVal = RegistryReader.GetMachineBool(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.ENABLE_SMARTCARD_ONLY, RegistrySchema.Agent.ENABLE_SMARTCARD_ONLY_GP,
                    RegistrySchema.Agent.ENABLE_SMARTCARD_ONLY_DEFAULT);
                Log.Verbose("Get enable smart card only: {0}", retVal);
                return retVal;
            }
        }

        /// <summary>
        /// Whether to skip certificate authentication.
        /// </summary>
        /// <returns>True if to skip, for initial case, registry doesn't exist.</returns>
        public static bool SkipCertAuth
        {
            get
            {
                // Read-only bool switch; the doc comment describes the unset case.
                bool retVal = RegistryReader.GetMachineBool(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.SKIP_CERT_AUTH, RegistrySchema.Agent.SKIP_CERT_AUTH_GP,
                    RegistrySchema.Agent.SKIP_CERT_AUTH_DEFAULT);
                Log.Verbose("Get SkipCertAuth: {0}", retVal);
                return retVal;
            }
        }

        /// <summary>
        /// Whether to skip negative cache.
        /// </summary>
        /// <returns>True if skip, for initial case, registry doesn't exist.</returns>
        public static bool SkipNegativeCache
        {
            get
            {
                // Read-only bool switch.
                bool retVal = RegistryReader.GetMachineBool(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.SKIP_NEGATIVE_CACHE, RegistrySchema.Agent.SKIP_NEGATIVE_CACHE_GP,
                    RegistrySchema.Agent.SKIP_NEGATIVE_CACHE_DEFAULT);
                Log.Verbose("Get SkipNegativeCache: {0}", retVal);
                return retVal;
            }
        }

        /// <summary>
        /// Whether to disable certificae pinning.
        /// </summary>
        /// <returns>True if disable.</returns>
        public static bool DisableCertPinning
        {
            get
            {
                // Read-only bool switch.
                bool retVal = RegistryReader.GetMachineBool(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.DISABLE_CERT_PINNING, RegistrySchema.Agent.DISABLE_CERT_PINNING_GP,
                    RegistrySchema.Agent.DISABLE_CERT_PINNING_DEFAULT);
                Log.Verbose("Get DisableCertPinning: {0}", retVal);
                return retVal;
            }
        }

        /// <summary>
        /// Run in cert pinning test mode.
        /// </summary>
        /// <returns>True if test mode.</returns>
        public static bool CertPinningTestMode
        {
            get
            {
                // Read-only bool switch, independent of DisableCertPinning in this class.
                bool retVal = RegistryReader.GetMachineBool(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.CERT_PINNING_TEST_MODE, RegistrySchema.Agent.CERT_PINNING_TEST_MODE_GP,
                    RegistrySchema.Agent.CERT_PINNING_TEST_MODE_DEFAULT);
                Log.Verbose("Get CertPinningTestMode: {0}", retVal);
                return retVal;
            }
        }

        /// <summary>
        /// Whether to enable Sys Logon and Unix Operation Audit
        /// </summary>
        /// <returns>True if enabling</returns>
        public static bool TestAnalytics
        {
            get
            {
                // Read-only bool switch; the value name uses the spelling defined in
                // RegistrySchema.
                bool retVal = RegistryReader.GetMachineBool(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.TEST_ANALYITICS, RegistrySchema.Agent.TEST_ANALYITICS_GP,
                    RegistrySchema.Agent.TEST_ANALYITICS_DEFAULT);

                Log.Verbose("Get TestAnalytics: {0}", retVal);
                return retVal;
            }
        }

        /// <summary>
        /// Whether to enable Sys Logon and UNix Operation Audit
        /// </summary>
        public static bool AnalyticsAvailability
        {
            get
            {
                // Unlike TestAnalytics, this switch has a setter that writes the plain value with
                // WriteMachineBool.
                bool retVal = RegistryReader.GetMachineBool(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.ANALYITICS_AVAILABILITY, RegistrySchema.Agent.ANALYITICS_AVAILABILITY_GP, RegistrySchema.Agent.ANALYITICS_AVAILABILITY_DEFAULT);
                Log.Verbose("Get AnalyticsAvailability: {0}", retVal);
                return retVal;
            }
            set
            {
                Log.Verbose("Set AnalyticsAvailability: {0}", value);
                RegistryWriter.WriteMachineBool(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.ANALYITICS_AVAILABILITY, value);
            }
        }

        /// <summary>
        /// Whether to Hide arguments in Sys Logon and Unix Operation Audit
        /// </summary>
        public static bool HideAnalyticsCmdArguments
        {
            get
            {
                // Bool switch with a setter writing the plain value only.
                bool retVal = RegistryReader.GetMachineBool(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.HIDE_ANALYTICS_CMD_ARGUMENTS, RegistrySchema.Agent.HIDE_ANALYTICS_CMD_ARGUMENTS_GP, RegistrySchema.Agent.HIDE_ANALYTICS_CMD_ARGUMENTS_DEFAULT);
                Log.Verbose("Get HideAnalyticsCmdArguments: {0}", retVal);
                return retVal;
            }
            set
            {
                Log.Verbose("Set HideAnalyticsCmdArguments: {0}", value);
                RegistryWriter.WriteMachineBool(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.HIDE_ANALYTICS_CMD_ARGUMENTS, value);
            }
        }

        /// <summary>
        /// Whether to force to enter explicit UPN.
        /// </summary>
        /// <returns>True if force user to enter.</returns>
        public static bool ForceToEnterExplicitUPN
        {
            get
            {
                // Read-only bool switch.
                bool retVal = RegistryReader.GetMachineBool(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.FORCE_EXPLICIT_UPN, RegistrySchema.Agent.FORCE_EXPLICIT_UPN_GP,
                    RegistrySchema.Agent.FORCE_EXPLICIT_UPN_DEFAULT);
                Log.Verbose("Get ForceToEnterExplicitUPN: {0}", retVal);
                return retVal;
            }
        }

        /// <summary>
        /// Timeout for http requests.
        /// </summary>
        /// <returns>Http timeout.</returns>
        public static TimeSpan HttpTimeout
        {
            get
            {
                // Seconds.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.HTTP_TIMEOUT, RegistrySchema.Agent.HTTP_TIMEOUT_GP,
                    RegistrySchema.Agent.HTTP_TIMEOUT_DEFAULT, false);
                Log.Verbose("Get http timeout: {0} seconds", retVal);
                return TimeSpan.FromSeconds(retVal);
            }
        }

        /// <summary>
        /// Timeout for the install cache lock, in seconds.
        /// </summary>
        /// <returns>Install cache timeout, in seconds.</returns>
        public static TimeSpan InstallCacheTimeout
        {
            get
            {
                // Seconds.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.INSTALL_CACHE_TIMEOUT, RegistrySchema.Agent.INSTALL_CACHE_TIMEOUT_GP,
                    RegistrySchema.Agent.INSTALL_CACHE_TIMEOUT_DEFAULT, false);
                Log.Verbose("Get install cache timeout: {0} seconds", retVal);
                return TimeSpan.FromSeconds(retVal);
            }
        }

        /// <summary>
        /// Xml role stub file path.
        /// </summary>
        /// <returns>Xml role stub file path.</returns>
        public static string XmlRoleStubFilePath
        {
            get
            {
                // No environment-variable expansion is done here, unlike CacheDirectory, so %VAR%
                // text is returned literally.
                string retVal = RegistryReader.GetMachineString(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.XML_ROLE_STUB_FILE_PATH, RegistrySchema.Agent.XML_ROLE_STUB_FILE_PATH_GP,
                    RegistrySchema.Agent.XML_ROLE_STUB_FILE_PATH_DEFAULT);
                Log.Verbose("Get xml role stub file path: {0}", retVal ?? "<none>");
                return retVal ?? string.Empty;
            }
            set
            {
                Log.Verbose("Set xml role stub file path: {0}", value ?? "<none>");
                RegistryWriter.WriteMachineString(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.XML_ROLE_STUB_FILE_PATH, value ?? string.Empty);
            }
        }

        /// <summary>
        /// Get computer host name in ZT mode and register with computer DNS domain suffix.
        /// /var/adm/config-update will update agent's host name from linux side.
        /// </summary>
        public static string HostName
        {
            get
            {
                // Empty-for-null string; the setter stores string.Empty for null.
                string retVal = RegistryReader.GetMachineString(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.HOST_NAME, RegistrySchema.Agent.HOST_NAME_GP,
                    RegistrySchema.Agent.HOST_NAME_DEFAULT);
                Log.Verbose("Get host name: {0}", retVal ?? "<none>");
                return retVal ?? string.Empty;
            }
            set
            {
                Log.Verbose("Set host name: {0}", value ?? "<none>");
                RegistryWriter.WriteMachineString(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.HOST_NAME,
                    value ?? string.Empty);
            }
        }

        /// <summary>
        /// Whether to bypass the cpdll hooks.
        /// </summary>
        public static bool BypassHooks
        {
            get
            {
                // The setter writes the plain value only, with WriteMachineBool.
                bool retVal = RegistryReader.GetMachineBool(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.BYPASS_HOOKS, RegistrySchema.Agent.BYPASS_HOOKS_GP,
                    RegistrySchema.Agent.BYPASS_HOOKS_DEFAULT);
                Log.Verbose("Get bypass hooks: {0}", retVal);
                return retVal;
            }
            set
            {
                Log.Verbose("Set bypass hooks: {0}", value);
                RegistryWriter.WriteMachineBool(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.BYPASS_HOOKS, value);
            }
        }

        /// <summary>
        /// Whether to fail when corrupt cache detected.
        /// </summary>
        public static bool FailOnCorruptCache
        {
            get
            {
                // Same bool read and write pattern as BypassHooks.
                bool retVal = RegistryReader.GetMachineBool(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.FAIL_ON_CORRUPT_CACHE, RegistrySchema.Agent.FAIL_ON_CORRUPT_CACHE_GP,
                    RegistrySchema.Agent.FAIL_ON_CORRUPT_CACHE_DEFAULT);
                Log.Verbose("Get fail on corrupt cache: {0}", retVal);
                return retVal;
            }
            set
            {
                Log.Verbose("Set fail on corrupt cache: {0}", value);
                RegistryWriter.WriteMachineBool(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.FAIL_ON_CORRUPT_CACHE, value);
            }
        }

        /// <summary>
        /// Corrupt cache file directory.
        /// </summary>
        /// <returns>Cache directory.</returns>
        public static string CorruptCacheDirectory
        {
            get
            {
                // Expanded like CacheDirectory; the setter stores the raw text, and a null reader
                // result would make the expansion throw.
                string retVal = Environment.ExpandEnvironmentVariables(RegistryReader.GetMachineString(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.CORRUPT_CACHE_DIRECTORY, RegistrySchema.Agent.CORRUPT_CACHE_DIRECTORY_GP,
                    RegistrySchema.Agent.CORRUPT_CACHE_DIRECTORY_DEFAULT));
                Log.Verbose("Get corrupt cache directory: {0}", retVal);
                return retVal;
            }
            set
            {
                Log.Verbose("Set corrupt cache directory: {0}", value);
                RegistryWriter.WriteMachineString(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.CORRUPT_CACHE_DIRECTORY, value);
            }
        }

        /// <summary>
        /// Whether to enable offline notification
        /// </summary>
        public static bool EnableOfflinePasscodeNotification
        {
            get
            {
                // Read-only bool switch, using fully qualified schema names that resolve to the
                // same RegistrySchema class as elsewhere.
                bool retVal = RegistryReader.GetMachineBool(Zalmevik.DirectAuthorize.Common.RegistrySchema.Agent.AGENT_KEY, Zalmevik.DirectAuthorize.Common.RegistrySchema.Agent.ENABLE_OFFLINE_NOTIFICATION, Zalmevik.DirectAuthorize.Common.RegistrySchema.Agent.ENABLE_OFFLINE_NOTIFICATION_GP, Zalmevik.DirectAuthorize.Common.RegistrySchema.Agent.ENABLE_OFFLINE_NOTIFICATION_DEFAULT);
                Log.Verbose("Get EnableOfflinePasscodeNotification: {0}", retVal);
                return retVal;
            }
        }

        /// <summary>
        /// Customized notification when insert offline passcode
        /// </summary>
        public static string OfflinePasscodeNotificationText
        {
            get
            {
                // Empty-for-null text.
                string retVal = RegistryReader.GetMachineString(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.OFFLINE_NOTIFICATION_TEXT, RegistrySchema.Agent.OFFLINE_NOTIFICATION_TEXT_GP,
                    RegistrySchema.Agent.OFFLINE_NOTIFICATION_TEXT_DEFAULT);
                Log.Verbose("Get OfflinePasscodeNotificationText: {0}", retVal ?? "<none>");
                return retVal ?? string.Empty;
            }
        }

        /// <summary>
        /// Whether to ShowDZSession and systray.
        /// </summary>
        /// <returns>True if able to show, for initial case, registry doesn't exist.</returns>
        public static bool ShowDZSessonAndSystray
        {
            get
            {
                // The policy location is checked before the local machine location. The value read
                // is a "disabled" flag, so the property returns the opposite of what it finds.
                List<DesktopSettings.RegistryClassType> orderList = new List<DesktopSettings.RegistryClassType>();
                orderList.Add(DesktopSettings.RegistryClassType.LocalMachinePolicy);
                orderList.Add(DesktopSettings.RegistryClassType.LocalMachine);

                foreach (DesktopSettings.RegistryClassType classType in orderList)
                {
                    bool retVal = false;
                    if (classType == DesktopSettings.RegistryClassType.LocalMachine)
                    {
                        // The local machine read passes false as the third argument; both reads
                        // default to false.
                        retVal = RegistryReader.GetMachineBool(RegistrySchema.Desktop.DZ_SESSION_AND_SYSTEM_TRAY_KEY, RegistrySchema.Desktop.DZ_SESSION_PRIVILEGE_DESKTOP_DISABLED, false, false);
                    }
                    else if (classType == DesktopSettings.RegistryClassType.LocalMachinePolicy)
                    {
                        // The policy read passes true as the third argument; it runs first because
                        // of the list order.
                        retVal = RegistryReader.GetMachineBool(RegistrySchema.Desktop.DZ_SESSION_AND_SYSTEM_TRAY_KEY, RegistrySchema.Desktop.DZ_SESSION_PRIVILEGE_DESKTOP_DISABLED, true, false);
                    }

                    // The first read that returns true ends the loop with false. With policy false
                    // and machine true the result is false; with both false the loop finishes and
                    // the negated default is returned.
                    if (retVal == true)
                    {
                        return !retVal;
                    }
                }

                return !RegistrySchema.Desktop.DZ_SESSION_PRIVILEGE_DESKTOP_DISABLED_DEFAULT;
            }
        }

        /// <summary>
        /// Whether to enable MFA lock screen grace period
        /// </summary>
        /// <returns>True if enable.</returns>
        public static bool EnableMFALockScreenGracePeriod
        {
            get
            {
                // Reads the same always-show switch as IsAlwaysShowMFAChallengesBeforeFailure.
                bool alwaysShowMFAChallenges = RegistryReader.GetMachineBool(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.ALWAYS_SHOW_MFA_CHALLENGES, RegistrySchema.Agent.ALWAYS_SHOW_MFA_CHALLENGES_GP,
                    RegistrySchema.Agent.ALWAYS_SHOW_MFA_CHALLENGES_DEFAULT);
                bool enabled = RegistryReader.GetMachineBool(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.ENABLE_MFA_LOCKSCREEN_GRACE_PERIOD, RegistrySchema.Agent.ENABLE_MFA_LOCKSCREEN_GRACE_PERIOD_GP,
                    RegistrySchema.Agent.ENABLE_MFA_LOCKSCREEN_GRACE_PERIOD_DEFAULT);

                // The grace period is on only when enabled and always-show is off. With enabled
                // true and always-show true the result is false, and the log adds the conflict
                // note; with enabled false the result is false and no note is added.
                bool retVal = !alwaysShowMFAChallenges && enabled;
                Log.Verbose("Enable MFA Grace Period for Lock Screen: {0}{1}", retVal ? "true" : "false", (alwaysShowMFAChallenges && enabled) ? " (disabled due to incompatiable policy)" : "");
                return retVal;
            }
        }

        /// <summary>
        /// MFA lock screen grace period
        /// </summary>
        /// <returns>Grace period, in minutes.</returns>
        public static TimeSpan MFALockScreenGracePeriod
        {
            get
            {
                // Minutes. There is no Math.Max clamp here, unlike the run-as grace periods, so a
                // negative stored value yields a negative TimeSpan.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.MFA_LOCKSCREEN_GRACE_PERIOD, RegistrySchema.Agent.MFA_LOCKSCREEN_GRACE_PERIOD_GP,
                    RegistrySchema.Agent.MFA_LOCKSCREEN_GRACE_PERIOD_DEFAULT, false);
                Log.Verbose("MFA Lock Screen Grace Period: {0} minutes", retVal);
                return TimeSpan.FromMinutes(retVal);
            }
        }

        /// <summary>
        /// Fixed upper bound, not read from the registry.
        /// </summary>
        public static TimeSpan MFALockScreenGracePeriodMaxConfigurableValue
        {
            get
            {
                return TimeSpan.MaxValue;
            }
        }

        /// <summary>
        /// Fixed lower bound of zero minutes; the getter itself does not apply it.
        /// </summary>
        public static TimeSpan MFALockScreenGracePeriodMinConfigurableValue
        {
            get
            {
                return TimeSpan.FromMinutes(0);
            }
        }

        /// <summary>
        /// Whether to enable offline passcode
        /// </summary>
        /// <returns>True if enable.</returns>
        public static bool EnableOfflinePasscode
        {
            get
            {
                // Read-only bool switch.
                bool retVal = RegistryReader.GetMachineBool(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.ENABLE_OFFLINE_PASSCODE, RegistrySchema.Agent.ENABLE_OFFLINE_PASSCODE_GP,
                    RegistrySchema.Agent.ENABLE_OFFLINE_PASSCODE_DEFAULT);
                Log.Verbose("Get EnableOfflinePasscode: {0}", retVal);
                return retVal;
            }
        }

        /// <summary>
        /// Whether to allow user modify registry
        /// </summary>
        /// <returns>True if able to modify.</returns>
        public static bool AllowModify
        {
            get
            {
                // Delegates the permission check on AGENT_KEY to RegistryWriter.AllowModify. A
                // false result is logged at error level on every read, so polling this property
                // repeats that entry.
                bool result = RegistryWriter.AllowModify(RegistrySchema.Agent.AGENT_KEY);
                if (result)
                {
                    Log.Verbose("Current user has permission to modify local registry");
                    return result;
                }
                Log.Error("Current user does not have permission to modify local registry");
                return result;
            }
        }

        /// <summary>
        /// Whether to send user's UUID for cloud MFA information
        /// </summary>
        /// <returns>True if yes.</returns>
        public static bool SendUuid
        {
            get
            {
                // Read-only bool switch.
                bool retVal = RegistryReader.GetMachineBool(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.SEND_UUID_FOR_CLOUD, RegistrySchema.Agent.SEND_UUID_FOR_CLOUD_GP,
                    RegistrySchema.Agent.SEND_UUID_FOR_CLOUD_DEFAULT);
                Log.Verbose("Get SendUuidForCloudAuthentication: {0}", retVal);
                return retVal;
            }
        }

        /// <summary>
        /// Always Show MFA Challenges Before Failure setting
        /// If we should show MFA Challenge even noMFAChallenge. mean if there is evasiveFactor.
        /// </summary>
        public static bool IsAlwaysShowMFAChallengesBeforeFailure
        {
            get
            {
                // The same value that EnableMFALockScreenGracePeriod reads to turn off the
                // lock-screen grace period.
                bool retVal = RegistryReader.GetMachineBool(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.ALWAYS_SHOW_MFA_CHALLENGES, RegistrySchema.Agent.ALWAYS_SHOW_MFA_CHALLENGES_GP,
                    RegistrySchema.Agent.ALWAYS_SHOW_MFA_CHALLENGES_DEFAULT);
                Log.Verbose("Get AlwaysShowMFAChallenges: {0}", retVal);
                return retVal;
            }
        }

        /// <summary>
        /// Get deviated value in POD, "val" should be time count eg: hour, min, sec
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        private static int GetDeviatedValue(int val)
        {
            // Multiplies by 1 plus the deviation percentage and truncates toward zero. With val =
            // 3600 and deviation +25 the factor is 1.25 and the result 4500; with -50 it is 0.5
            // and the result 1800. The constructor's cap keeps the factor between 0.10 and 1.90.
            return (int)(val * (CurrentRefreshDeviation / 100.0f + 1));
        }

        /// <summary>
        /// Number of ms in which the DNS resole must be completed otherwise the connection fails.
        /// </summary>
        public static TimeSpan DNSResovleTimeout
        {
            get
            {
                // Milliseconds, clamped below at zero: a stored -1 becomes TimeSpan.Zero. The
                // {1:c} format logs the constant form, so 2500 appears as 00:00:02.5000000.
                TimeSpan retVal = TimeSpan.FromMilliseconds(Math.Max(0,
                    RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                        RegistrySchema.Agent.DNS_RESOLVE_TIMEOUT, RegistrySchema.Agent.DNS_RESOLVE_TIMEOUT_GP,
                        RegistrySchema.Agent.DNS_RESOVLE_TIMEOUT_DEFAULT, false)));
                Log.Verbose("Get {0}: {1:c}", RegistrySchema.Agent.DNS_RESOLVE_TIMEOUT, retVal);
                return retVal;
            }
        }

        /// <summary>
        /// Timespan of waiting to firce refresh connectore ip
        /// </summary>
        public static TimeSpan ConnectorIPForceRefreshPeriod
        {
            get
            {
                // Seconds, with the same zero clamp and constant-format log as the DNS timeout.
                TimeSpan retVal = TimeSpan.FromSeconds(Math.Max(0,
                    RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                        RegistrySchema.Agent.CONNECTOR_IP_FORCE_REFRESH_PERIOD, RegistrySchema.Agent.CONNECTOR_IP_FORCE_REFRESH_PERIOD_GP,
                        RegistrySchema.Agent.CONNECTOR_IP_FORCE_REFRESH_PERIOD_DEFAULT, false)));
                Log.Verbose("Get {0}: {1:c}", RegistrySchema.Agent.CONNECTOR_IP_FORCE_REFRESH_PERIOD, retVal);
                return retVal;
            }
        }

        /// <summary>
        /// Gets # of minute(s) for heartbeat interval
        /// </summary>
        /// <returns>#of minute(s) for heartbeat interval</returns>
        public static TimeSpan HeartbeatInterval
        {
            get
            {
                // Minutes.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.HEARTBEAT_INTERVAL, RegistrySchema.Agent.HEARTBEAT_INTERVAL_GP,
                    RegistrySchema.Agent.HEARTBEAT_INTERVAL_DEFAULT, false);
                Log.Verbose("Get {0}: {1} minute(s)", RegistrySchema.Agent.HEARTBEAT_INTERVAL, retVal);
                return TimeSpan.FromMinutes(retVal);
            }
        }

#pragma warning disable MSWIN_003
        /// <summary>
        /// Gets # of minute(s) for AgentHealthSync interval
        /// </summary>
        /// <returns>#of minute(s) for AgentHealthSync interval</returns>
        public static TimeSpan AgentHealthSyncInterval
        {
            get
            {
                // Minutes; the message is formatted with string.Format before being passed to
                // Log.Verbose.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.AGENTHEALTHSYNC_INTERVAL, RegistrySchema.Agent.AGENTHEALTHSYNC_INTERVAL_GP,
                    RegistrySchema.Agent.AGENTHEALTHSYNC_INTERVAL_DEFAULT, false);
                Log.Verbose(string.Format("Agent Health Sync Interval Get {0}: {1} minute(s)", RegistrySchema.Agent.AGENTHEALTHSYNC_INTERVAL, retVal));
                return TimeSpan.FromMinutes(retVal);
            }
        }
#pragma warning restore MSWIN_003

        /// <summary>
        /// The IPv6 access is enabled
        /// </summary>
        public static bool EnabledIPv6ConnectorSelection
        {
            get
            {
                bool retVal = RegistryReader.GetMachineBool(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.ENABLE_IPv6_CONN_SELECTION, RegistrySchema.Agent.ENABLE_IPv6_CONN_SELECTION_GP,
                    RegistrySchema.Agent.ENABLE_IPv6_CONN_SELECTION_DEFAULT);
                Log.Verbose("Get {0}: {1}", RegistrySchema.Agent.ENABLE_IPv6_CONN_SELECTION, retVal);
                return false;
            }
        }

        /// <summary>
        /// Path to certclient that does certificate validation.
        /// </summary>
        /// <returns>String.</returns>
        public static string ValidatorPath
        {
            get
            {
                // Both the enable flag and the path are read through the policy-only helpers, with
                // no _GP name.
                bool enabled = RegistryReader.GetPolicyMachineBool(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.VALIDATOR_ENABLED_REG_NAME, RegistrySchema.Agent.VALIDATOR_ENABLED_REG_NAME_DEFAULT);
                // When the enable flag is false the path value is not read and
                // VALIDATOR_PATH_REG_NAME_DEFAULT is returned.
                string retVal = enabled ? RegistryReader.GetPolicyMachineString(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.VALIDATOR_PATH_REG_NAME, RegistrySchema.Agent.VALIDATOR_PATH_REG_NAME_DEFAULT) : RegistrySchema.Agent.VALIDATOR_PATH_REG_NAME_DEFAULT;

                Log.Verbose("Get {0}: {1}", RegistrySchema.Agent.VALIDATOR_PATH_REG_NAME, retVal);
                return retVal;
            }
        }

        /// <summary>
        /// The number of seconds to wait for the cert validator to respond before falling back to the built-in .NET validation.
        /// </summary>
        /// <returns>Timespan.</returns>
        public static TimeSpan ValidatorTimeout
        {
            get
            {
                // Seconds.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.VALIDATOR_TIMEOUT_REG_NAME, RegistrySchema.Agent.VALIDATOR_TIMEOUT_REG_NAME_GP, RegistrySchema.Agent.VALIDATOR_TIMEOUT_REG_NAME_DEFAULT, false);
                Log.Verbose("Get validator timeout: {0} seconds", retVal);
                return TimeSpan.FromSeconds(retVal);
            }
        }


        /// <summary>
        /// Gets connect domain timeout, it's for dzdo command, default days
        /// </summary>
        /// <returns>#of seconds timeout</returns>
        public static int DomainConnectTimeout
        {
            get
            {
                // Returned as a raw integer; the log labels it as seconds.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.DOMAIN_CONNECT_TIMEOUT, RegistrySchema.Agent.DOMAIN_CONNECT_TIMEOUT_GP,
                    RegistrySchema.Agent.DOMAIN_CONNECT_TIMEOUT_DEFAULT, false);
                Log.Verbose("Get domain connect timeout, seconds: {0}", retVal);
                return retVal;
            }
        }

        /// <summary>
        /// Whether to enable add users to RDP and console login
        /// </summary>
        /// <returns>True if enable.</returns>
        public static bool EnableAddUsersToRdpAndConsoleLogOn
        {
            get
            {
                // Read-only bool switch.
                bool enabled = RegistryReader.GetMachineBool(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.ENABLE_ADD_USERS_TO_RDP_AND_CONSOLE_LOGON, RegistrySchema.Agent.ENABLE_ADD_USERS_TO_RDP_AND_CONSOLE_LOGON_GP,
                    RegistrySchema.Agent.ENABLE_ADD_USERS_TO_RDP_AND_CONSOLE_LOGON_DEFAULT);
                Log.Verbose("Get {0}: {1}", RegistrySchema.Agent.ENABLE_ADD_USERS_TO_RDP_AND_CONSOLE_LOGON, enabled);
                return enabled;
            }
        }

        /// <summary>
        /// Get the users RDP and console login
        /// </summary>
        /// <returns>Users to which RDP and console login should be added.</returns>
        public static string[] RemoteDesktopUsers
        {
            get
            {
                // Passes no _GP name or default and does not log, so the reader's array or null is
                // returned directly.
                return RegistryReader.GetMachineMultiString(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.REMOTE_DESKTOP_USERS);
            }
            set
            {
                Log.Verbose("Set Remote Desktop Users: {0}", value);
                // Written as a multi-string under the plain value name.
                RegistryWriter.WriteMachineMultiString(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.REMOTE_DESKTOP_USERS, value);
            }
        }


        /// <summary>
        /// Whether to enable run as with alternate account
        /// </summary>
        /// <returns>True if enable.</returns>
        public static bool EnableRunWithAlternateAccount
        {
            get
            {
                // Read-only bool switch.
                bool enabled = RegistryReader.GetMachineBool(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.ENABLE_RUN_WITH_ALT_ACCOUNT, RegistrySchema.Agent.ENABLE_RUN_WITH_ALT_ACCOUNT_GP,
                    RegistrySchema.Agent.ENABLE_RUN_WITH_ALT_ACCOUNT_DEFAULT);
                Log.Verbose("Get {0}: {1}", RegistrySchema.Agent.ENABLE_RUN_WITH_ALT_ACCOUNT, enabled);
                return enabled;
            }
        }

        /// <summary>
        /// Whether to enable re-authentication for Run With Alternate User
        /// </summary>
        public static bool ReauthRunWithAlternateAccount
        {
            get
            {
                // Read-only bool switch.
                bool enabled = RegistryReader.GetMachineBool(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.REAUTH_RUN_WITH_ALT_ACCOUNT, RegistrySchema.Agent.REAUTH_RUN_WITH_ALT_ACCOUNT_GP,
                    RegistrySchema.Agent.REAUTH_RUN_WITH_ALT_ACCOUNT_DEFAULT);
                Log.Verbose("Get {0}: {1}", RegistrySchema.Agent.REAUTH_RUN_WITH_ALT_ACCOUNT, enabled);
                return enabled;
            }
        }

        /// <summary>
        /// Whether to enable Windows Auth Run With Alternate Account grace period
        /// </summary>
        public static bool EnableWindowsAuthRunWithAltAccGracePeriod
        {
            get
            {
                // Logged as the literal text "true" or "false".
                bool enabled = RegistryReader.GetMachineBool(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.ENABLE_WINDOWS_AUTH_RUN_WITH_ALT_ACC_GRACE_PERIOD, RegistrySchema.Agent.ENABLE_WINDOWS_AUTH_RUN_WITH_ALT_ACC_GRACE_PERIOD_GP,
                    RegistrySchema.Agent.ENABLE_WINDOWS_AUTH_RUN_WITH_ALT_ACC_GRACE_PERIOD_DEFAULT);
                Log.Verbose("Get {0}: {1}", RegistrySchema.Agent.ENABLE_WINDOWS_AUTH_RUN_WITH_ALT_ACC_GRACE_PERIOD, enabled ? "true" : "false");
                return enabled;
            }
        }

        /// <summary>
        /// Windows Auth Run With Alternate Account grace period
        /// </summary>
        public static TimeSpan WindowsAuthRunWithAltAccGracePeriod
        {
            get
            {
                // Minutes.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                                    RegistrySchema.Agent.WINDOWS_AUTH_RUN_WITH_ALT_ACC_GRACE_PERIOD, RegistrySchema.Agent.WINDOWS_AUTH_RUN_WITH_ALT_ACC_GRACE_PERIOD_GP,
                                    RegistrySchema.Agent.WINDOWS_AUTH_RUN_WITH_ALT_ACC_GRACE_PERIOD_DEFAULT, false);
                // Negative values become zero, as for the run-as-role grace periods.
                retVal = Math.Max(0, retVal);
                Log.Verbose("Get {0}: {1} minutes", RegistrySchema.Agent.WINDOWS_AUTH_RUN_WITH_ALT_ACC_GRACE_PERIOD, retVal);
                return TimeSpan.FromMinutes(retVal);
            }
        }

        /// <summary>
        /// Startup filter for retrieve account list for run with alternate account
        /// </summary>
        public static string RunWithAltAccNameStartFilter
        {
            get
            {
                // Returned as read, possibly null.
                string startStat = RegistryReader.GetMachineString(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.RUN_WITH_ALT_ACC_NAME_START_FILTER, RegistrySchema.Agent.RUN_WITH_ALT_ACC_NAME_START_FILTER_GP,
                    RegistrySchema.Agent.RUN_WITH_ALT_ACC_NAME_START_FILTER_DEFAULT);
                Log.Verbose("Get {0}: {1}", RegistrySchema.Agent.RUN_WITH_ALT_ACC_NAME_START_FILTER, startStat);
                return startStat;
            }
        }

        /// <summary>
        /// Gets aged seconds of run with alternate account cache
        /// </summary>
        /// <returns>#of seconds to wait before cleanning cache</returns>
        public static TimeSpan RunWithAlternateAccountCacheAge
        {
            get
            {
                // Seconds: a stored 600 means ten minutes.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.RUN_WITH_ALT_ACCOUNT_CACHE_AGE, RegistrySchema.Agent.RUN_WITH_ALT_ACCOUNT_CACHE_AGE_GP,
                    RegistrySchema.Agent.RUN_WITH_ALT_ACCOUNT_CACHE_AGE_DEFAULT, false);
                Log.Verbose("Get {0}: {1}", RegistrySchema.Agent.RUN_WITH_ALT_ACCOUNT_CACHE_AGE, retVal);
                return TimeSpan.FromSeconds(retVal);
            }
        }

        /// <summary>
        /// Fixed upper bound, not read from the registry.
        /// </summary>
        public static TimeSpan WindowsAuthRunWithAltAccGracePeriodMaxConfigurableValue
        {
            get
            {
                return TimeSpan.MaxValue;
            }
        }

        /// <summary>
        /// Fixed lower bound of zero minutes, matching the getter's clamp.
        /// </summary>
        public static TimeSpan WindowsAuthRunWithAltAccGracePeriodMinConfigurableValue
        {
            get
            {
                return TimeSpan.FromMinutes(0);
            }
        }


        /// <summary>
        /// Whether to enable agent service loading persistent cached data.
        /// Default timeout is equal to HTTP_TIMEOUT
        /// </summary>
        /// <returns>Timeout in seconds</returns>
        public static TimeSpan LoadPersistentCacheTimeout
        {
            get
            {
                // Seconds.
                int retVal = RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.LOAD_PERSISTENT_CACHE_TIMEOUT, RegistrySchema.Agent.LOAD_PERSISTENT_CACHE_TIMEOUT_GP,
                    RegistrySchema.Agent.LOAD_PERSISTENT_CACHE_TIMEOUT_DEFAULT, false);
                // Negative values become zero, so a stored -30 gives TimeSpan.Zero.
                retVal = Math.Max(0, retVal);
                Log.Verbose("Get {0}: {1} seconds",
                    RegistrySchema.Agent.LOAD_PERSISTENT_CACHE_TIMEOUT, retVal);
                return TimeSpan.FromSeconds(retVal);
            }
        }

        /// <summary>
        /// Whether to apply Lock Screen Grace Period To RDP Sessions.
        /// </summary>
        /// <returns>True if enable.</returns>
        public static bool ApplyLockScreenGracePeriodToRDPSessions
        {
            get
            {
                // Read-only bool switch.
                bool retVal = RegistryReader.GetMachineBool(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.APPLY_LOCK_SCREEN_GRACE_PERIOD_TO_RDP_SESSIONS, RegistrySchema.Agent.APPLY_LOCK_SCREEN_GRACE_PERIOD_TO_RDP_SESSIONS_GP,
                    RegistrySchema.Agent.APPLY_LOCK_SCREEN_GRACE_PERIOD_TO_RDP_SESSIONS_DEFAULT);
                Log.Verbose("Get {0}: {1}", RegistrySchema.Agent.APPLY_LOCK_SCREEN_GRACE_PERIOD_TO_RDP_SESSIONS, retVal);
                return retVal;
            }
        }

        #endregion Properties
    }
}
