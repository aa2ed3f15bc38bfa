/*
 * Holds the agent's configuration as static properties over the agent's machine registry key. It
 * also covers one common value, one per-user value and the permissions on the spool directory.
 * Most getters pass a value name, a policy-related argument and a fallback to RegistryReader, log
 * the result at verbose level and convert it to what callers need: seconds into TimeSpan, a
 * percent into a fraction, an integer into an enum. Most setters go through the private write
 * wrappers at the end, which turn a denied registry write into DirectAuditException. Several wash
 * getters return compiled defaults and never touch the registry.
 */
extern alias audit;
using System;
using System.Text;
using System.IO;
using System.ServiceProcess;
using System.Threading;

using audit::Zalmevik.DirectAudit.AuditDatabase;
using Zalmevik.DirectAudit.Common.Logic.Properties;
using Zalmevik.DirectAudit.Wash.WashContract;
using Zalmevik.Garratia;

using System.DirectoryServices;
// NetFwTypeLib (Windows Firewall COM interop): nothing in this file calls it.
using System.Security.AccessControl;
using System.Security.Principal;
using Zalmevik.Garratia.DirectoryServices;

namespace Zalmevik.DirectAudit.Common.Logic
{
    /// <summary>
    /// Mainipulate agent settings in registry
    /// </summary>
    public static class AgentSettings
    {
        /// <summary>
        /// Agent windows service name
        /// </summary>
        private const string WDAD_SERIVICE_NAME = "DirectAudit Agent";

        /// <summary>
        /// Returns the same constant as AgentServiceName, so the two properties always agree.
        /// Editing the constant changes the name both of them report.
        /// </summary>
        public static string ServiceName
        {
            get
            {
                return WDAD_SERIVICE_NAME;
            }
        }

        /// <summary>
        /// Agent windows service name
        /// </summary>
        public static string AgentServiceName
        {
            get
            {
                return WDAD_SERIVICE_NAME;
            }
        }

        // placeholder for none as value
        private const string None = "<none>";
        // the name of named pipe to commnucate between agent service and wash
        private const  string AGENT_PIPE_NAME = "DirectAudit";
        /// <summary>
        /// dzagent process name
        /// </summary>
        private const  string DZAGENT_PROCESS_NAME = "dzagent";

        /// <summary>
        /// The name of the Dzagent process.
        /// </summary>
        public static string DZAgentProcessName
        {
            // This is a read-only wrapper over a private constant with no registry lookup, so the
            // value is fixed at build time.
            get
            {
                return DZAGENT_PROCESS_NAME;
            }
        }

        /// <summary>
        /// The name used by the agent to create a named pipe.
        /// </summary>
        public static string PipeName
        {
            // Like DZAgentProcessName, this is a fixed constant with no registry or policy lookup.
            // Every reader of this property gets the same pipe name.
            get
            {
                return AGENT_PIPE_NAME;
            }
        }

        /// <summary>
        /// Agent installed version
        /// </summary>
        public static string InstalledVersion
        {
            get
            {
                // Passes null as the fallback, so when the version value is absent, callers get
                // null rather than an empty string.
                string installedVersion = RegistryReader.GetMachineString(
                    RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.INSTALLED_VERSION,
                    RegistrySchema.Agent.INSTALLED_VERSION_GP,
                    null);

                Log.Verbose("Get agent installed version: {0}", installedVersion);
                return installedVersion;
            }
        }
        /// <summary>
        /// Agent named pipe listener thread count
        /// </summary>
        public static int NamedPipeListenerCount
        {
            get
            {
                // Returns the raw integer with no range check, unlike WashMemSegments further
                // down. A zero or negative stored value reaches the caller unchanged.
                int namedPipeListenerCount = RegistryReader.GetMachineInt(
                RegistrySchema.Agent.AGENT_KEY,
                RegistrySchema.Agent.NAMED_PIPE_LISTENER_COUNT,
                RegistrySchema.Agent.NAMED_PIPE_LISTENER_COUNT_GP,
                RegistrySchema.Agent.NAMED_PIPE_LISTENER_COUNT_DEFAULT);

                Log.Verbose("Get named pipe listener count: {0}", namedPipeListenerCount);
                return namedPipeListenerCount;
            }
        }

        /// <summary>
        /// Wash session named pipe listener count
        /// </summary>
        public static int WashSessionPipeServerInstanceCount
        {
            get
            {
                // Reads a different value name from the same agent key as NamedPipeListenerCount,
                // so the two counts are configured independently. No range check is applied here
                // either.
                int namedPipeListenerCount = RegistryReader.GetMachineInt(
                RegistrySchema.Agent.AGENT_KEY,
                RegistrySchema.Agent.WASH_SESSION_NAMED_PIPE_LISTENER_COUNT,
                RegistrySchema.Agent.WASH_SESSION_NAMED_PIPE_LISTENER_COUNT_GP,
                RegistrySchema.Agent.WASH_SESSION_NAMED_PIPE_LISTENER_COUNT_DEFAULT);

                Log.Verbose("Get wash session named pipe listener count: {0}", namedPipeListenerCount);
                return namedPipeListenerCount;
            }
        }

        /// <summary>
        /// Get wash max format string
        /// </summary>
        public static string GetMaxFormatString(int maxFormat)
        {
            // The result starts as an empty string, so any number that matches no case maps to an
            // empty string instead of throwing. This includes negative numbers and values outside
            // the enum. The MaxFormat getter relies on this when it logs whatever integer the
            // registry holds.
            string colorDepth = string.Empty;
            switch (maxFormat)
            {
                case (int)CaptureContract.PixelFormat.wddzCaptureFormatRaw:
                    colorDepth = Resources.AGENT_COLOR_NATIVE;
                    break;
                case (int)CaptureContract.PixelFormat.wddzCaptureFormat8BPPIndexed:
                    colorDepth = Resources.AGENT_COLOR_8BPP;
                    break;
                // Keep wrong value 3 for compatibility.
                case (int)CaptureContract.PixelFormat.wddzCaptureFormat16BPPRGB555:
                // The literal 3 shares the 16-bit label. Because C# rejects duplicate case labels,
                // the enum's RGB555 member cannot itself equal 3, so both numbers reach this
                // branch.
                case 3:
                    colorDepth = Resources.AGENT_COLOR_16BPP;
                    break;
                case (int)CaptureContract.PixelFormat.wddzCaptureFormat32BPPRGB:
                    colorDepth = Resources.AGENT_COLOR_32BPP;
                    break;
            }
            return colorDepth;
        }

        /// <summary>
        /// Agent installation for current user.
        /// </summary>
        public static AdGuid InstallationGuid
        {
            get
            {
                // Reads SecuredInstallation once and hands the string to AdGuid only when it is
                // non-null. An empty string is not filtered out here and goes straight to the
                // AdGuid constructor.
                string installation = SecuredInstallation;
                return installation == null ? null : new AdGuid(installation);
            }
        }

        /// <summary>
        /// Get Agent installation identify string for current user.
        /// </summary>
        public static string SecuredInstallation
        {
            get
            {
                // Reads from the common key rather than the agent key. For the same reason, Export
                // writes this value separately through ExportValue, before any agent value.
                string installation = RegistryReader.GetMachineString(
                    RegistrySchema.Common.COMMON_KEY,
                    RegistrySchema.Common.INSTALLATION_GUID,
                    RegistrySchema.Common.INSTALLATION_GUID_GP,
                    RegistrySchema.Common.INSTALLATION_GUID_DEFAULT);
                Log.Verbose("Get installation guid string: {0}", installation ?? None);
                return installation;
            }
        }

      
        /// <summary>
        /// Get/set Agent installation identify.
        /// </summary>
        public static Guid InstallationId
        {
            get
            {
                string idString = RegistryReader.GetMachineString(
                    RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.INSTALLATION_ID,
                    RegistrySchema.Agent.INSTALLATION_ID_GP,
                    RegistrySchema.Agent.INSTALLATION_ID_DEFAULT);
                
                Log.Verbose("Get installation id: {0}", idString ?? None);

                Guid id = Guid.Empty;
                // Both null and empty stored strings give Guid.Empty. Any other text must parse as
                // a GUID; otherwise the Guid constructor throws FormatException out of this
                // getter.
                if (!string.IsNullOrEmpty(idString))
                {
                    id = new Guid(idString);
                }
                return id;
            }
            set
            {
                // Guid.Empty is passed to the writer as null, mirroring the getter, so setting
                // Empty and reading it back gives Empty. A permission failure surfaces as
                // DirectAuditException from the wrapper.
                string valueStr = value == Guid.Empty ? null : value.ToString();
                Log.Verbose("Set installation id: {0}", valueStr ?? None);
                WriteMachineString(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.INSTALLATION_ID, valueStr);
            }
        }

        public static CaptureContract.PixelFormat MaxFormat
        {
            get
            {
                // The integer is cast to the enum without validation, so an undefined stored
                // number still comes back as a PixelFormat value. For such a number, the log line
                // shows the empty label from GetMaxFormatString.
                CaptureContract.PixelFormat format = (CaptureContract.PixelFormat)RegistryReader.GetMachineInt(
                    RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.MAX_FORMAT,
                    RegistrySchema.Agent.MAX_FORMAT_GP,
                    (int)RegistrySchema.Agent.MAX_FORMAT_DEFAULT);

                Log.Verbose("Get max format: {0}", GetMaxFormatString((int)format));
                return format;
            }
            set
            {
                Log.Verbose("Set max format: {0}", value);
                // Stores the enum's underlying integer, which is the same number the getter casts
                // back. A read after this write returns the value just set, unless another source
                // takes precedence in RegistryReader.
                WriteMachineInt(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.MAX_FORMAT, (int)value);
            }
        }

        /// <summary>
        /// Creates the spool directory if it is missing, then replaces its permissions with a fixed
        /// set. Creation must come first because SetAccessControl needs an existing directory.
        /// Every SpoolDir reference below re-reads the registry, so the path used is whatever the
        /// getter resolves at that moment.
        /// </summary>
        public static void ConfigureSpoolDir()
        {    
            if (!System.IO.Directory.Exists(SpoolDir))
            {
                System.IO.Directory.CreateDirectory(SpoolDir);
            }
           
            DirectorySecurity accessRules = new DirectorySecurity();            
            // A rule without inheritance flags applies to the directory object only. Each
            // principal therefore gets a second InheritOnly rule, which reaches files and
            // subfolders without applying to the directory itself.
            FileSystemAccessRule auditForWidndowsDirAdminRule = new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null),
                FileSystemRights.FullControl,  AccessControlType.Allow);

            FileSystemAccessRule auditForWidndowsChildViewAdminRules = new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null),
                FileSystemRights.FullControl,
                InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.InheritOnly, AccessControlType.Allow);
            
            FileSystemAccessRule auditForSystemUserRule = new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null),                 
                FileSystemRights.FullControl, AccessControlType.Allow);

            FileSystemAccessRule auditForWidndowsChildViewSystemRules = new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null),
              FileSystemRights.FullControl,
               InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.InheritOnly, AccessControlType.Allow);

            //Modify the access right for others to read the files under spool directory
            FileSystemAccessRule auditForWidndowsChildViewToOthersRules = new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
               FileSystemRights.ReadData,
                AccessControlType.Allow);

            // Everyone gets ReadData on the directory itself, which for a folder is the right to
            // list its contents. Through this inherit-only rule, Everyone also gets ReadData plus
            // ReadAttributes on the files and subfolders beneath. No write or delete right is
            // granted to Everyone.
            FileSystemAccessRule auditForWidnowsDirViewToOthersRules = new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
               FileSystemRights.ReadData | FileSystemRights.ReadAttributes,
               InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.InheritOnly, AccessControlType.Allow);
         
            //Add access rules
            accessRules.SetAccessRuleProtection(true, false);
            // The SetAccessRuleProtection(true, false) call above blocks inheritance from the
            // parent and keeps none of the inherited entries. The six rules added here are
            // therefore the entire access list once the descriptor is applied. Administrators and
            // LocalSystem keep full control of both the folder and everything created inside it.
            accessRules.AddAccessRule(auditForWidndowsDirAdminRule);
            accessRules.AddAccessRule(auditForWidndowsChildViewAdminRules);
            accessRules.AddAccessRule(auditForSystemUserRule);
            accessRules.AddAccessRule(auditForWidndowsChildViewSystemRules);
            accessRules.AddAccessRule(auditForWidndowsChildViewToOthersRules);
            accessRules.AddAccessRule(auditForWidnowsDirViewToOthersRules);
         
            // Applies the built descriptor to the directory. Any failure, such as a missing right
            // to change permissions, propagates to the caller because nothing in this method
            // catches it.
            System.IO.Directory.SetAccessControl(SpoolDir, accessRules);
        }

        /// <summary>
        /// Sets/Gets the spool directory that is to be configured via group policy
        /// or from the registry for the DAAgent.
        /// </summary>
        /// <remarks>
        /// If the group policy is set, then it is used otherwise it falls back to
        /// what is stored in the registry.  If the value is not set either one 
        /// by the policy or in the registry then the default path is used.
        /// </remarks>
        /// <value>The full directory path where recorded sessions are written</value>
        /// <returns>Directory with the agent folder to save off the recorded sessions</returns>
        public static string SpoolDir
        {
            get
            {
                
                // A fallback is passed here, yet the code still checks for empty below. A value
                // that exists but is empty can come back as an empty string instead of the
                // fallback, and the check turns that case into the default path too.
                string path = RegistryReader.GetMachineString(
                    RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.SPOOL_DIR,
                    RegistrySchema.Agent.SPOOL_DIR_GP,
                    RegistrySchema.Agent.SPOOL_DIR_DEFAULT);


                //If an empty spool value is configured, it means using the default vaule.
                if (string.IsNullOrEmpty(path))
                {
                    path = RegistrySchema.Agent.SPOOL_DIR_DEFAULT;    
                }
                
                Log.Verbose("Get spool dir: {0}", path ?? None);
                return path;
                
            }
            set
            {
                // The path is written before ConfigureSpoolDir runs, so that method re-reads
                // SpoolDir and creates and secures the new location. If the write is denied, the
                // wrapper throws DirectAuditException and no directory is created or changed.
                Log.Verbose("Set spool dir: {0}", value ?? None);
                WriteMachineString(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.SPOOL_DIR, value);
                ConfigureSpoolDir();
            }
        }

        public static LoggingLevel LoggingLevel
        {
            get
            {
                // The level is stored as text rather than an integer. StringToLoggingLevel turns
                // the text into the enum, and the setter writes value.ToString(), so what is
                // stored is the enum member's name.
                string logLevel = RegistryReader.GetMachineString(
                    RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.LOG_LEVEL,
                    RegistrySchema.Agent.LOG_LEVEL_GP,
                    RegistrySchema.Agent.LOG_LEVEL_DEFAULT);

                Log.Verbose("Get agent service log level: {0}", logLevel);
                return Log.StringToLoggingLevel(logLevel);

            }
            set
            {
                Log.Verbose("Set agent service log level: {0}", value.ToString ());
                WriteMachineString(
                    RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.LOG_LEVEL,
                    value.ToString());
            }
        }

        /// <summary>
        /// The hosts that should be audited
        /// </summary>
        public static string AuditList
        {
            get
            {
                // Returned as one raw string. Splitting it into entries is left to callers, and
                // null or empty is passed through unchanged.
                string auditList = RegistryReader.GetMachineString(
                    RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.AUDIT_LIST,
                    RegistrySchema.Agent.AUDIT_LIST_GP,
                    RegistrySchema.Agent.AUDIT_LIST_DEFAULT);
                Log.Verbose("Get audit list: {0}", auditList ?? None);
                return auditList;
            }
        }

        /// <summary>
        /// The hosts that should not be audited
        /// </summary>
        public static string NoAuditList
        {
            get
            {
                // Read independently from AuditList. This getter does not reconcile the two lists,
                // so any precedence between them is decided wherever both are used.
                string noAuditList = RegistryReader.GetMachineString(
                    RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.NO_AUDIT_LIST,
                    RegistrySchema.Agent.NO_AUDIT_LIST_GP,
                    RegistrySchema.Agent.NO_AUDIT_LIST_DEFAULT);
                Log.Verbose("Get no audit list: {0}", noAuditList ?? None);
                return noAuditList;
            }
        }


         /// <summary>
         /// The processes that should not be audited.
         /// </summary>
         public static string StopAgentList
        {
            get
            {
                // Like the two lists above, this is returned as the raw stored string, with the
                // None marker used only in the log text.
                string stopAgentList = RegistryReader.GetMachineString(
                    RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.STOP_AGENT_LIST,
                    RegistrySchema.Agent.STOP_AGENT_LIST_GP,
                    RegistrySchema.Agent.STOP_AGENT_LIST_DEFAULT);
                Log.Verbose("Get stop agent list: {0}", stopAgentList ?? None);
                return stopAgentList;
            }
        }

        /// <summary>
        /// Check disk space periodically.
        /// </summary>
        public static TimeSpan DiskCheckInterval
        {
            get
            {
                // The stored number is passed to TimeSpan.FromSeconds, so it is treated as seconds
                // whatever the local variable is called. For example, a stored 300 gives five
                // minutes.
                int intMinutes = RegistryReader.GetMachineInt(
                    RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.DISK_CHECK_INTERVAL,
                    RegistrySchema.Agent.DISK_CHECK_INTERVAL_GP,
                    RegistrySchema.Agent.DISK_CHECK_INTERVAL_DEFAULT);

                Log.Verbose("Get disk check interval: {0}", intMinutes);
                return TimeSpan.FromSeconds(intMinutes);
            }
        }

        /// <summary>
        /// Disk space threshold
        /// </summary>
        public static float DiskCheckThreshold
        {
            get
            {
                // The stored integer is a percentage divided by 100f, so 15 becomes 0.15. The log
                // format 00.0% multiplies it back and prints 15.0%.
                float diskSpaceThreshold = RegistryReader.GetMachineInt(
                    RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.DISK_CHECK_THRESHOLD,
                    RegistrySchema.Agent.DISK_CHECK_THRESHOLD_GP,
                    RegistrySchema.Agent.DISK_CHECK_THRESHOLD_DEFAULT) / 100f;

                Log.Verbose("Get disk check interval: {0:00.0%}", diskSpaceThreshold);
                return diskSpaceThreshold;
            }
            set
            {
                Log.Verbose("Set disk check interval: {0:00.0%}", value);
                // Converts back to a whole percent with Convert.ToInt32, which rounds to the
                // nearest integer and sends ties to even. For example, 0.15 stores 15, while 0.125
                // gives 12.5 and stores 12. Fractions of a percent are lost on the round trip.
                WriteMachineInt(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.DISK_CHECK_THRESHOLD, Convert.ToInt32(value * 100f));
            }
        }


        /// <summary>
        /// Wash screen saver timeout value.
        /// </summary>
        public static int WashScreenSaverTimeout
        {
            get
            {
                // Returned as a raw integer with no unit conversion, unlike the TimeSpan getters.
                // Its unit is whatever the consuming code assumes.
                int timeout = RegistryReader.GetMachineInt(
                    RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.WASH_SCREEN_SAVER_TIMEOUT,
                    RegistrySchema.Agent.WASH_SCREEN_SAVER_TIMEOUT_GP,
                    RegistrySchema.Agent.WASH_SCREEN_SAVER_TIMEOUT_DEFAULT);

                Log.Verbose("Get wash screen saver timeout: {0}", timeout);
                return timeout;
            }
        }

        public static int WashScreenSaverDismissTimer
        {
            get
            {
                // Same pattern as the timeout above: a raw integer from the agent key with no
                // range check.
                int timer = RegistryReader.GetMachineInt(
                    RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.WASH_SCREEN_SAVER_DISMISSED_TIMER,
                    RegistrySchema.Agent.WASH_SCREEN_SAVER_DISMISSED_TIMER_GP,
                    RegistrySchema.Agent.WASH_SCREEN_SAVER_DISMISSED_TIMER_DEFAULT);

                Log.Verbose("Get wash screen saver dismiss timer: {0}", timer);
                return  timer;
            }
        }
        public static int MsgQueueThreshold
        {
            get
            {
                // The threshold is not clamped, so zero or negative values reach callers
                // unchanged.
                int threshold = RegistryReader.GetMachineInt(
                    RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.WASH_MSG_QUEUE_THRESHOLD,
                    RegistrySchema.Agent.WASH_MSG_QUEUE_THRESHOLD_GP,
                    RegistrySchema.Agent.WASH_MSG_QUEUE_THRESHOLD_DEFAULT);

                 Log.Verbose("Get wash msg queue threshold: {0}", threshold);
                 return threshold;
            }
        }

        /// <summary>
        /// Filter large rects from wash
        /// </summary>
        public static bool WashFilterLargeRects
        {
            get
            {
                // Logged at Information rather than Verbose, so this read appears in logs filtered
                // above Verbose, unlike most reads in this class.
                bool enable = RegistryReader.GetMachineBool(
                    RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.WASH_FILTER_LARGE_RECTS,
                   RegistrySchema.Agent.WASH_FILTER_LARGE_RECTS_GP,
                    RegistrySchema.Agent.WASH_FILTER_LARGE_RECTS_DEFAULT);

                Log.Information("Get wash filter large rects: {0}", enable);
                return enable;
            }
        }

        public static uint  WashMemSegments
        {
            get
            {
                int value = RegistryReader.GetMachineInt(
                    RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.WASH_MEM_SEGMENTS,
                    RegistrySchema.Agent.WASH_MEM_SEGMENTS_GP,
                    RegistrySchema.Agent.WASH_MEM_SEGMENTS_DEFAULT);

                // round off to between 1 and 16 segments
                value = Math.Max(1, value);
                // Applied in this order, the clamp turns a stored 0 or negative value into 1,
                // turns 40 into 16 and leaves 8 as 8. It also guarantees that the cast to uint
                // below never sees a negative number.
                value = Math.Min(16, value);

                Log.Verbose("Get wash mem segments: {0}", value);
                return (uint)value;
            }
        }

        public static bool WashUseCaptureBlt
        {
            get
            {
                // Read with the same reader call as the other boolean wash settings. Its fallback
                // comes from the schema default.
                bool useCaptureBlt = RegistryReader.GetMachineBool(
                    RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.WASH_USE_CAPTUREBLT,
                    RegistrySchema.Agent.WASH_USE_CAPTUREBLT_GP,
                    RegistrySchema.Agent.WASH_USE_CAPTUREBLT_DEFAULT);

                Log.Verbose("Get wash use CAPTUREBLT: {0}", useCaptureBlt);

                return useCaptureBlt;
            }
        }

        #region not in local registry
        public static TimeSpan ForceRebindInterval
        {
            get
            {
                // Unlike the second-based intervals around it, this value is converted with
                // FromMinutes. A stored 60 gives one hour.
                int minutes = RegistryReader.GetMachineInt(
                    RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.FORCE_REBIND_INTERVAL,
                    RegistrySchema.Agent.FORCE_REBIND_INTERVAL_GP,
                    RegistrySchema.Agent.FORCE_REBIND_INTERVAL_DEFAULT);
                Log.Verbose("Get force rebind interval: {0}", minutes);
                return TimeSpan.FromMinutes(minutes);
            }
        }

        public static TimeSpan ReconfigureInterval
        {
            get
            {
                // Interpreted as seconds. A stored zero yields TimeSpan.Zero, which is passed on
                // without any minimum.
                int seconds = RegistryReader.GetMachineInt(
                    RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.RECONFIGURE_INTERVAL,
                    RegistrySchema.Agent.RECONFIGURE_INTERVAL_GP,
                    RegistrySchema.Agent.RECONFIGURE_INTERVAL_DEFAULT);

                Log.Verbose("Get reconfigure interval: {0}", seconds);
                return TimeSpan.FromSeconds(seconds);
            }
        }
        #endregion

        public static TimeSpan SessionPingInterval
        {
            get
            {
                int seconds = RegistryReader.GetMachineInt(
                    RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.SESSION_PING_INTERVAL,
                    RegistrySchema.Agent.SESSION_PING_INTERVAL_GP,
                    RegistrySchema.Agent.SESSION_PING_INTERVAL_DEFAULT);

                Log.Verbose("Get session ping interval: {0}", seconds);
                return TimeSpan.FromSeconds(seconds);
            }
        }

        /// <summary>
        /// Each interval getter re-reads the registry on every access, with no caching, so a
        /// changed value takes effect the next time a caller asks.
        /// </summary>
        public static TimeSpan AuditSessionPollInterval
        {
            get
            {
                int seconds = RegistryReader.GetMachineInt(
                    RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.AUDIT_SESSION_POLL_INTERVAL,
                    RegistrySchema.Agent.AUDIT_SESSION_POLL_INTERVAL_GP,
                    RegistrySchema.Agent.AUDIT_SESSION_POLL_INTERVAL_DEFAULT);

                Log.Verbose("Get audit session poll interval: {0}", seconds);
                return TimeSpan.FromSeconds(seconds);
            }
        }

        #region read by wdad
        /// <summary>
        /// Whether group policy sets the recording color depth (then the wizard may not change it).
        /// </summary>
        public static bool IsMaxFormatGPConfiged
        {
            // True when any policy object exists for the max format value. The value itself is not
            // inspected, so even a number GetMaxFormatString cannot name counts as configured.
            get { return RegistryReader.GetPolicyMachineObject(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.MAX_FORMAT, null) != null; }
        }

        /// <summary>
        /// Whether group policy sets the disk check threshold (then the wizard may not change it).
        /// </summary>
        public static bool IsDiskCheckThresholdGPConfiged
        {
            // The same presence test as IsMaxFormatGPConfiged, applied to the disk check threshold
            // value.
            get { return RegistryReader.GetPolicyMachineObject(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.DISK_CHECK_THRESHOLD, null) != null; }
        }

        /// <summary>
        /// The audit store chosen for this agent locally (null when none).
        /// </summary>
        public static string PreferredAuditStore
        {
            // Passes false and a null fallback, so an absent value reads as null. The setter
            // writes through CollectorSettings rather than this class's wrappers, so a denied
            // write surfaces as whatever that method throws.
            get { return RegistryReader.GetMachineString(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.PREFERRED_AUDIT_STORE, false, null); }
            set { CollectorSettings.WriteMachineString(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.PREFERRED_AUDIT_STORE, value); }
        }

        /// <summary>
        /// The audit store group policy chooses for this agent (null when policy sets none).
        /// </summary>
        public static string PreferredAuditStoreGP
        {
            get
            {
                try
                {
                    // Builds a PolicyList from the machine GPO list for the registry extension,
                    // scoped to the agent key, and reads the value from it.
                    PolicyList policy = new PolicyList(GroupPolicy.GetMachineGPOList(GPExtension.REGISTRY_GP_EXTENSION), RegistrySchema.Agent.AGENT_KEY);
                    return policy.GetString(RegistrySchema.Agent.PREFERRED_AUDIT_STORE, null);
                }
                catch (Exception e)
                {
                    // Any exception is logged and turned into null. Callers therefore cannot tell
                    // a policy that sets nothing apart from one that could not be read.
                    Log.Verbose("Unable to read group policy: {0}", e.Message);
                    return null;
                }
            }
        }

        /// <summary>
        /// How many ping intervals the collector waits before it counts the agent as gone (0: one).
        /// </summary>
        public static int AgentPingTolerance
        {
            // Passes true rather than a schema policy constant and falls back to the schema
            // default when nothing is stored.
            get { return RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.AGENT_PING_TOLERANCE, true, RegistrySchema.Agent.AGENT_PING_TOLERANCE_DEFAULT); }
        }

        /// <summary>
        /// Whether session pings carry the agent's DNS host name.
        /// </summary>
        public static bool ResolveHostName
        {
            // Any nonzero integer counts as true, and the fallback of 0 makes an absent value
            // false.
            get { return RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.RESOLVE_HOST_NAME, true, 0) != 0; }
        }

        public static TimeSpan BindingCheckInterval
        {
            // Converts the stored integer with FromSeconds and applies no lower bound.
            get { return TimeSpan.FromSeconds(RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.BINDING_CHECK_INTERVAL, true, RegistrySchema.Agent.BINDING_CHECK_INTERVAL_DEFAULT)); }
        }

        public static int MaxFilesToDespoolInSingleBatch
        {
            // The batch size is returned raw. Zero or negative values are not corrected here.
            get { return RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.MAX_FILES_TO_DESPOOL, true, RegistrySchema.Agent.MAX_FILES_TO_DESPOOL_DEFAULT); }
        }

        /// <summary>
        /// The per-agent video capture setting; Default leaves it to the installation.
        /// </summary>
        public static VideoCaptureState VideoCaptureState
        {
            // Cast without validation, so an undefined stored number becomes an unnamed enum value
            // rather than Default.
            get { return (VideoCaptureState)RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.VIDEO_CAPTURE_STATE, true, (int)VideoCaptureState.Default); }
        }
        #endregion

        public static TimeSpan ReadTimeout
        {
            get
            {
                int seconds = RegistryReader.GetMachineInt(
                  RegistrySchema.Agent.AGENT_KEY,
                  RegistrySchema.Agent.READ_TIMEOUT,
                  RegistrySchema.Agent.READ_TIMEOUT_GP,
                  RegistrySchema.Agent.READ_TIMEOUT_DEFAULT);
                Log.Verbose("Get read timeout interval: {0}", seconds);
                // A negative number selects an infinite wait. Timeout.Infinite is -1, so the
                // result is a TimeSpan of -1 millisecond, which .NET waits accept as infinite. For
                // example, -5 gives -1 ms, 0 gives zero and 30 gives 30 seconds.
                if (seconds < 0)
                {
                    return TimeSpan.FromMilliseconds(Timeout.Infinite);
                }
                return TimeSpan.FromSeconds(seconds);
            }
        }

        /// <summary>
        /// Application message timeout
        /// </summary>
        public static TimeSpan ApplicationMessageTimeout
        {
            get
            {
                int seconds = RegistryReader.GetMachineInt(
                  RegistrySchema.Agent.AGENT_KEY,
                  RegistrySchema.Agent.APPLICATION_MESSAGE_TIMEOUT,
                  RegistrySchema.Agent.APPLICATION_MESSAGE_TIMEOUT_GP,
                  RegistrySchema.Agent.APPLICATION_MESSAGE_TIMEOUT_DEFAULT);
                Log.Verbose("Get application message timeout interval: {0} seconds", seconds);
                // Follows the same rule as ReadTimeout: any negative stored number becomes a -1
                // millisecond TimeSpan, and zero stays zero.
                if (seconds < 0)
                {
                    return TimeSpan.FromMilliseconds(Timeout.Infinite);
                }
                return TimeSpan.FromSeconds(seconds);
            }
        }

        /// <summary>
        /// Control channel timeout
        /// </summary>
        public static TimeSpan ControlChannelTimeout
        {
            get
            {
                int seconds = RegistryReader.GetMachineInt(
                  RegistrySchema.Agent.AGENT_KEY,
                  RegistrySchema.Agent.CONTROL_CHANNEL_TIMEOUT,
                  RegistrySchema.Agent.CONTROL_CHANNEL_TIMEOUT_GP,
                  RegistrySchema.Agent.CONTROL_CHANNEL_TIMEOUT_DEFAULT);
                Log.Verbose("Get control channel timeout interval: {0} seconds", seconds);
                // Same negative-means-infinite rule again, applied to this value's own registry
                // entry and default.
                if (seconds < 0)
                {
                    return TimeSpan.FromMilliseconds(Timeout.Infinite);
                }
                return TimeSpan.FromSeconds(seconds);
            }
        }

        public static AgentState CurrentState
        {
            get
            {
                // The stored integer is cast to AgentState without checking that it names a
                // member.
                AgentState state = (AgentState)RegistryReader.GetMachineInt(
                    RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.CURRENT_STATE,
                    RegistrySchema.Agent.CURRENT_STATE_GP,
                    RegistrySchema.Agent.CURRENT_STATE_DEFAULT);

                Log.Verbose("Get current agent state: {0}", state);
                return state;
            }
            set
            {
                WriteMachineInt(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.CURRENT_STATE, (int)value);
            }
        }

        public static int CurrentStateInt
        {
            get
            {
                // Reads the same registry value as CurrentState but skips the cast, returning the
                // raw number even when AgentState defines no member for it.
                int state = RegistryReader.GetMachineInt(
                    RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.CURRENT_STATE,
                    RegistrySchema.Agent.CURRENT_STATE_GP,
                    RegistrySchema.Agent.CURRENT_STATE_DEFAULT);

                Log.Verbose("Get current agent state(int): {0}", state);
                return state;
            }
        }

        public static string CurrentStateDescription
        {
            get
            {
                string stateDesp = RegistryReader.GetMachineString(
                    RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.CURRENT_STATE_DESCRIPTION,
                    RegistrySchema.Agent.CURRENT_STATE_DESCRIPTION_GP,
                    RegistrySchema.Agent.CURRENT_STATE_DESCRIPTION_DEFAULT);

                Log.Verbose("Get current state description: {0}", stateDesp);

                return stateDesp;
            }
            set
            {
                // Calls RegistryWriter directly instead of the private wrapper, so a denied write
                // raises UnauthorizedAccessException rather than DirectAuditException.
                RegistryWriter.WriteMachineString(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.CURRENT_STATE_DESCRIPTION, value);
            }
        }

        public static bool CurrentInstallationSecured
        {
            get
            {
                bool secured = RegistryReader.GetMachineBool(
                    RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.CURRENT_INSTALLATION_SECURED,
                    RegistrySchema.Agent.CURRENT_INSTALLATION_SECURED_GP,
                    RegistrySchema.Agent.CURRENT_INSTALLATION_SECURED_DEFAULT);

                Log.Verbose("Get current installation secured: {0}", secured);
                return secured;
            }
            set
            {
                // Goes through the boolean wrapper, so a denied write becomes
                // DirectAuditException.
                WriteMachineBool(
                    RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.CURRENT_INSTALLATION_SECURED,
                    value);
            }
        }

        public static string CurrentInstallation
        {
            get
            {
                string installation = RegistryReader.GetMachineString(
                    RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.CURRENT_INSTALLATION,
                    RegistrySchema.Agent.CURRENT_INSTALLATION_GP,
                    RegistrySchema.Agent.CURRENT_INSTALLATION_DEFAULT);

                Log.Verbose("Get current installation: {0}", installation);
                return installation;
            }
            set
            {
                WriteMachineString(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.CURRENT_INSTALLATION, value);
            }
        }

        public static string CurrentAuditStore
        {
            get
            {
                // Each current-value setter in this group writes a single value on its own. No
                // call here updates several of them as one step.
                string installation = RegistryReader.GetMachineString(
                    RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.CURRENT_AUDIT_STORE,
                    RegistrySchema.Agent.CURRENT_AUDIT_STORE_GP,
                    RegistrySchema.Agent.CURRENT_AUDIT_STORE_DEFAULT);

                Log.Verbose("Get current collector: {0}", installation);
                return installation;
            }
            set
            {
                WriteMachineString(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.CURRENT_AUDIT_STORE, value);
            }
        }

        public static string CurrentCollector
        {
            get
            {
                string collector = RegistryReader.GetMachineString(
                    RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.CURRENT_COLLECTOR,
                    RegistrySchema.Agent.CURRENT_COLLECTOR_GP,
                    RegistrySchema.Agent.CURRENT_COLLECTOR_DEFAULT);

                Log.Verbose("Get current collector: {0}", collector);
                return collector;
            }
            set
            {
                WriteMachineString(RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.CURRENT_COLLECTOR, value);
            }
        }

        public static bool WashHookMouse
        {
            get
            {
                // Returns the compiled default and never reads the registry, so a registry value
                // for this setting does not change the result. The same holds for every wash
                // getter below that only reads a _DEFAULT constant.
                bool bRet = RegistrySchema.Agent.WASH_HOOK_MOUSE_DEFAULT;
                Log.Verbose("Get wash hook mouse: {0}", bRet);

                return bRet;
            }
        }

        public static int WashStewInterval
        {
            get
            {
                // Unlike WashStewCursor and WashPollInterval next to it, this getter does read the
                // registry, and it logs at Information level.
                int interval = RegistryReader.GetMachineInt(
                   RegistrySchema.Agent.AGENT_KEY,
                   RegistrySchema.Agent.WASH_STEW_INTERVAL,
                   RegistrySchema.Agent.WASH_STEW_INTERVAL_GP,
                   RegistrySchema.Agent.WASH_STEW_INTERVAL_DEFAULT);

                Log.Information("Get wash stew interval: {0}", interval);
                return interval;
            }
        }

        public static bool WashStewCursor
        {
            get
            {
                bool bRet = RegistrySchema.Agent.WASH_STEW_CURSOR_DEFAULT;
                Log.Verbose("Get wash stew cursor: {0}", bRet);

                return bRet;
            }
        }

        public static bool WashCaptureEvents
        {
            get
            {
                bool bRet = RegistrySchema.Agent.WASH_CAPTURE_EVENTS_DEFAULT;
                Log.Verbose("Get wash capture events: {0}", bRet);

                return bRet;
            }
        }

        public static int WashPollInterval
        {
            get
            {
                int interval = RegistrySchema.Agent.WASH_POLL_INTERVAL_DEFAULT;
                Log.Verbose("Get wash poll interval: {0}", interval);

                return interval;
            }
        }

        public static bool WashPollMouse
        {
            get
            {
                bool bRet = RegistrySchema.Agent.WASH_POLL_MOUSE_DEFAULT;
                Log.Verbose("Get wash poll mouse: {0}", bRet);

                return bRet;
            }
        }

        #region Hide settings

        public static bool WashFastSample
        {
            get
            {
                // Each getter in this region returns its compiled default, and its log line is the
                // only side effect.
                bool bRet = RegistrySchema.Agent.WASH_FAST_SAMPLE_DEFAULT;
                Log.Verbose("Get wash fast sample: {0}", bRet);

                return bRet;
            }
        }

        public static bool WashPollConsoles
        {
            get
            {
                bool bRet = RegistrySchema.Agent.WASH_POLL_CONSOLES_DEFAULT;
                Log.Verbose("Get wash poll consoles: {0}", bRet);

                return bRet;
            }
        }

        public static bool WashEnableCopyRect
        {
            get
            {
                bool bRet = RegistrySchema.Agent.WASH_ENABLE_COPY_RECT_DEFAULT;
                Log.Verbose("Get wash enable copy rect: {0}", bRet);

                return bRet;
            }
        }

        public static int WashDiffMethod
        {
            get
            {
                int method = RegistrySchema.Agent.WASH_DIFF_METHOD_DEFAULT;
                Log.Verbose("Get wash diff method: {0}", method);

                return method;
            }
        }

        public static int FrameInterval
        {
            get
            {
                int interval = RegistrySchema.Agent.FRAME_INTERVAL_DEFAULT;
                Log.Verbose("Get wash diff method: {0}", interval);

                return interval;
            }
        }

        public static bool WdadCompression
        {
            get
            {
                bool bRet = RegistrySchema.Agent.WDAD_COMPRESSION_DEFAULT;
                Log.Verbose("Get wdad compression: {0}", bRet);

                return bRet;
            }
        }
        #endregion
        #region local and group policy
        public static int CurrentPort
        {
            get
            {
                // Passes false and a fallback of 0, so 0 means either no port is stored or 0
                // itself was stored.
                int port = RegistryReader.GetMachineInt(
                    RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.PORT,
                    false,
                    0);
                Log.Verbose("Current audit trail port: {0}", port);
                return port;
            }
            set
            {
                // Writes through the integer wrapper, so a denied write becomes
                // DirectAuditException.
                WriteMachineInt(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.PORT, value);
            }
        }


        public static TimeSpan WashPipeTimeout
        {
            get
            {
                // Uses the same seconds-to-TimeSpan conversion as the other intervals, but without
                // the negative-means-infinite rule, so a negative value yields a negative
                // TimeSpan.
                int seconds = RegistryReader.GetMachineInt(
                    RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.WASH_PIPE_TIMEOUT,
                    RegistrySchema.Agent.WASH_PIPE_TIMEOUTL_GP,
                    RegistrySchema.Agent.WASH_PIPE_TIMEOUT_DEFAULT);

                Log.Verbose("Getwash pipe interval: {0}", seconds);
                return TimeSpan.FromSeconds(seconds);
            }
        }

        public static TimeSpan DzAgentPipeTimeout
        {
            get
            {
                // Same conversion as WashPipeTimeout, reading this value's own registry entry and
                // default.
                int seconds = RegistryReader.GetMachineInt(
                    RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.DZAGENT_PIPE_TIMEOUT,
                    RegistrySchema.Agent.DZAGENT_PIPE_TIMEOUT_GP,
                    RegistrySchema.Agent.DZAGENT_PIPE_TIMEOUT_DEFAULT);

                Log.Verbose("GetDZagent pipe interval: {0}", seconds);
                return TimeSpan.FromSeconds(seconds);
            }
        }

        public static int CurrentWashPort
        {
            get
            {
                // Works like CurrentPort, with its own value name: an absent value reads as 0.
                int port = RegistryReader.GetMachineInt(
                    RegistrySchema.Agent.AGENT_KEY,
                    RegistrySchema.Agent.WashPORT,
                    false,
                    0);
                Log.Verbose("Current wash port: {0}", port);
                return port;
            }
            set
            {
                WriteMachineInt(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.WashPORT, value);
            }
        }




        public static bool AllowModify
        {
            get
            {
                // Asks RegistryWriter whether the agent key can be modified. A false result is
                // logged as an error on every read of this property, so repeated checks repeat the
                // error line.
                bool allowModify = RegistryWriter.AllowModify(RegistrySchema.Agent.AGENT_KEY);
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
        /// User value (under the agent key of the user's own hive) holding the logon session in
        /// which the user asked not to see the audit notice again.
        /// </summary>
        private const string AUDIT_NOTIFICATION_DISABLED_SESSION = "AuditNotificationDisabledSession";

        /// <summary>
        /// "Don't show again" of the audit notice: stops it for the rest of the current logon
        /// session of the current user (a new logon shows it again).
        /// </summary>
        public static void DisableCurrentSessionAuditNotification()
        {
            // The stored number is the session of the calling process, and RegistryWriter writes
            // it under the current user. The caller's session and user therefore decide what is
            // recorded. Only one session number is kept, and a later call overwrites it.
            int sessionId = System.Diagnostics.Process.GetCurrentProcess().SessionId;
            Log.Verbose("Disable audit notification for session {0}", sessionId);
            RegistryWriter.WriteUserInt(RegistrySchema.Agent.AGENT_KEY, AUDIT_NOTIFICATION_DISABLED_SESSION, sessionId);
        }

        /// <summary>
        /// False when the user turned the notice off in that logon session.
        /// </summary>
        public static bool GetAuditNotificationEnabled(string userSid, int sessionId)
        {
            // Reads the value from the given user's hive, with -1 as the fallback that no session
            // number equals, so a user who never turned the notice off gets true. Example: turning
            // it off in session 2 stores 2; asking for session 2 then returns false, and asking
            // for session 3 returns true.
            int disabledSession = RegistryReader.GetUserInt(userSid, RegistrySchema.Agent.AGENT_KEY, AUDIT_NOTIFICATION_DISABLED_SESSION, false, -1);
            return disabledSession != sessionId;
        }

        public static void Delete()
        {
            try
            {
                Log.Verbose("Delete all agents settings");
                // Removes the whole agent key, so every value kept under it goes at once,
                // including state, port and certificate values.
                RegistryWriter.DeleteMachineKey(RegistrySchema.Agent.AGENT_KEY);
            }
            catch (UnauthorizedAccessException e)
            {
                Log.Error("Error occurs when deleting the agent settings from registry, error={0}", e);
                // Only access errors are translated, into a new exception carrying the resource
                // message. The original is logged but not attached as an inner exception, and all
                // other exceptions propagate unchanged.
                throw new UnauthorizedAccessException(Resources.ERROR_REMOVE_AGENT_SETTINGS);
            }
        }
        #endregion

        public static string Export()
        {
            // The common installation GUID comes first: it is read from the common key through
            // ExportValue and appended as a line. The agent values follow in the order listed,
            // each appended to the same builder by RegistrySetting.Export through the ref
            // parameter. Only the values named here appear, so a new setting shows up in the
            // export only after a call is added.
            StringBuilder output = new StringBuilder();

            // Common 
            output.AppendLine(RegistrySetting.ExportValue(
                RegistrySchema.Common.COMMON_KEY,
                RegistrySchema.Common.INSTALLATION_GUID,
                true));

            // Agent 
            RegistrySetting.Export(
                ref output,
                RegistrySchema.Agent.AGENT_KEY,
                RegistrySchema.Agent.INSTALLATION_ID,
                RegistrySchema.Agent.INSTALLATION_ID_GP);
            RegistrySetting.Export(
                ref output,
                RegistrySchema.Agent.AGENT_KEY,
                RegistrySchema.Agent.MAX_FORMAT,
                RegistrySchema.Agent.MAX_FORMAT_GP);
            RegistrySetting.Export(
                ref output,
                RegistrySchema.Agent.AGENT_KEY,
                RegistrySchema.Agent.SPOOL_DIR,
                RegistrySchema.Agent.SPOOL_DIR_GP);
            RegistrySetting.Export(
                ref output,
                RegistrySchema.Agent.AGENT_KEY,
                RegistrySchema.Agent.LOG_LEVEL,
                RegistrySchema.Agent.LOG_LEVEL_GP);
            RegistrySetting.Export(
                ref output,
                RegistrySchema.Agent.AGENT_KEY,
                RegistrySchema.Agent.AUDIT_LIST,
                RegistrySchema.Agent.AUDIT_LIST_GP);
            RegistrySetting.Export(
                ref output,
                RegistrySchema.Agent.AGENT_KEY,
                RegistrySchema.Agent.NO_AUDIT_LIST,
                RegistrySchema.Agent.NO_AUDIT_LIST_GP);
            RegistrySetting.Export(
                ref output,
                RegistrySchema.Agent.AGENT_KEY,
                RegistrySchema.Agent.STOP_AGENT_LIST,
                RegistrySchema.Agent.STOP_AGENT_LIST_GP);
             RegistrySetting.Export(
                ref output,
                RegistrySchema.Agent.AGENT_KEY,
                RegistrySchema.Agent.DISK_CHECK_INTERVAL,
                RegistrySchema.Agent.DISK_CHECK_INTERVAL_GP);
            RegistrySetting.Export(
                ref output,
                RegistrySchema.Agent.AGENT_KEY,
                RegistrySchema.Agent.DISK_CHECK_THRESHOLD,
                RegistrySchema.Agent.DISK_CHECK_THRESHOLD_GP);
            RegistrySetting.Export(
                ref output,
                RegistrySchema.Agent.AGENT_KEY,
                RegistrySchema.Agent.WASH_SCREEN_SAVER_TIMEOUT,
                RegistrySchema.Agent.WASH_SCREEN_SAVER_TIMEOUT_GP);
            RegistrySetting.Export(
                ref output,
                RegistrySchema.Agent.AGENT_KEY,
                RegistrySchema.Agent.WASH_FILTER_LARGE_RECTS,
                RegistrySchema.Agent.WASH_FILTER_LARGE_RECTS_GP);
            RegistrySetting.Export(
                ref output,
                RegistrySchema.Agent.AGENT_KEY,
                RegistrySchema.Agent.WASH_MEM_SEGMENTS,
                RegistrySchema.Agent.WASH_MEM_SEGMENTS_GP);
            RegistrySetting.Export(
                ref output,
                RegistrySchema.Agent.AGENT_KEY,
                RegistrySchema.Agent.CURRENT_INSTALLATION_SECURED,
                RegistrySchema.Agent.CURRENT_INSTALLATION_SECURED_GP);
            RegistrySetting.Export(
                ref output,
                RegistrySchema.Agent.AGENT_KEY,
                RegistrySchema.Agent.CURRENT_INSTALLATION,
                RegistrySchema.Agent.CURRENT_INSTALLATION_GP);
            RegistrySetting.Export(
                ref output,
                RegistrySchema.Agent.AGENT_KEY,
                RegistrySchema.Agent.CURRENT_COLLECTOR,
                RegistrySchema.Agent.CURRENT_COLLECTOR_GP);
           RegistrySetting.Export(
               ref output,
               RegistrySchema.Agent.AGENT_KEY,
               RegistrySchema.Agent.APPLICATION_MESSAGE_TIMEOUT,
               RegistrySchema.Agent.APPLICATION_MESSAGE_TIMEOUT_GP);
            RegistrySetting.Export(
              ref output,
              RegistrySchema.Agent.AGENT_KEY,
              RegistrySchema.Agent.CONTROL_CHANNEL_TIMEOUT,
              RegistrySchema.Agent.CONTROL_CHANNEL_TIMEOUT_GP);

            // Returns the builder's text as one string, adding nothing beyond what the helper
            // calls appended.
            return output.ToString();
        }

        #region implementation details

        /// <summary>
        /// All three write wrappers follow one rule: only UnauthorizedAccessException is
        /// translated, into DirectAuditException with the permission message and the original kept
        /// as the inner exception. Any other failure propagates unchanged.
        /// </summary>
        private static void WriteMachineString(string keyName, string valueName, string value)
        {
            try
            {
                RegistryWriter.WriteMachineString(keyName, valueName, value);
            }
            catch (UnauthorizedAccessException e)
            {
                throw new DirectAuditException(Resources.ERROR_INSUFFICIENT_PERMISSION_CONFIG_AGENT, e);
            }
        }

        /// <summary>
        /// Integer counterpart of the string wrapper above, used by the integer setters such as
        /// MaxFormat, port and threshold.
        /// </summary>
        private static void WriteMachineInt(string keyName, string valueName, int value)
        {
            try
            {
                RegistryWriter.WriteMachineInt(keyName, valueName, value);
            }
            catch (UnauthorizedAccessException e)
            {
                throw new DirectAuditException(Resources.ERROR_INSUFFICIENT_PERMISSION_CONFIG_AGENT, e);
            }
        }

        /// <summary>
        /// Boolean counterpart, currently used only by the CurrentInstallationSecured setter.
        /// </summary>
        private static void WriteMachineBool(string keyName, string valueName, bool value)
        {
            try
            {
                RegistryWriter.WriteMachineBool(keyName, valueName, value);
            }
            catch (UnauthorizedAccessException e)
            {
                throw new DirectAuditException(Resources.ERROR_INSUFFICIENT_PERMISSION_CONFIG_AGENT, e);
            }
        }

        #endregion

        /// <summary>
        /// The public part of the machine certificate installed for this component (null: none).
        /// </summary>
        public static byte[] Certificate
        {
            // Binary value read with a null fallback, so null means no certificate is stored. The
            // setter writes through CollectorSettings' binary writer, not the wrappers above.
            get { return RegistryReader.GetMachineBinary(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.CERTIFICATE, false, null); }
            set { CollectorSettings.WriteMachineBinary(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.CERTIFICATE, value); }
        }
    }
}
