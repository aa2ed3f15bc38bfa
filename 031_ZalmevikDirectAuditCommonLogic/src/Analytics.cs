/*
 * Turns audit events into delimited text lines in rotating files, reading the settings for those
 * files from the machine registry. AnalyticsSettings reads each setting on demand, and
 * AuditTrailFileWriter sends every event through one static instance of itself. That instance
 * builds the line and hands it to the locked FileWriter base, which opens, rotates and prunes the
 * files. A registry watcher calls CheckConfiguration to push changed settings into that instance.
 * Write failures are counted, and CheckEventTolerance turns too many of them into an
 * EventLostExceedToleranceException.
 */
extern alias audit;
using Zalmevik.Garratia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using audit::Zalmevik.DirectAudit.AuditDatabase.StoredProcedures;

namespace Zalmevik.DirectAudit.Common.Logic
{
    /// <summary>
    /// Each property reads the registry again on every get, so repeated reads can see settings
    /// change between calls.
    /// </summary>
    public static class AnalyticsSettings
    {
        public static string AuditTrailFileDirectory
        {
            get
            {
                // The reader gets the analytics key, the value name, a second value name and a
                // default.
                var value = RegistryReader.GetMachineString(RegistrySchema.Analytics.ANALYTICS_KEY,
                    RegistrySchema.Analytics.AUDIT_TRAIL_FILE_DIRECTORY,
                    RegistrySchema.Analytics.AUDIT_TRAIL_FILE_DIRECTORY_GP,
                    RegistrySchema.Analytics.AUDIT_TRAIL_FILE_DIRECTORY_DEFAULT);

                // The default is applied again for null or empty results because
                // FileWriter.UpdateConfiguration calls Equals on the directory and would fail on
                // null.
                value = string.IsNullOrEmpty(value) ? RegistrySchema.Analytics.AUDIT_TRAIL_FILE_DIRECTORY_DEFAULT : value;
                Log.Verbose("Get analytics audit trail file directory: {0}", value);
                return value;
            }
        }

        public static bool AuditTrailEnabled
        {
            get
            {
                var value = RegistryReader.GetMachineBool(RegistrySchema.Analytics.ANALYTICS_KEY,
                    RegistrySchema.Analytics.AUDIT_TRAIL_ENABLED,
                    RegistrySchema.Analytics.AUDIT_TRAIL_ENABLED_GP,
                    RegistrySchema.Analytics.AUDIT_TRAIL_ENABLED_DEFAULT);

                Log.Verbose("Get analytics audit trail enabled: {0}", value);
                return value;
            }
        }

        /// <summary>
        /// Limit in bytes per file; FileWriter rotates only when this is above zero and the open
        /// stream is longer than it.
        /// </summary>
        public static int AuditTrailFileMaxSize
        {
            get
            {
                var value = RegistryReader.GetMachineInt(RegistrySchema.Analytics.ANALYTICS_KEY,
                    RegistrySchema.Analytics.AUDIT_TRAIL_FILE_MAX_SIZE,
                    RegistrySchema.Analytics.AUDIT_TRAIL_FILE_MAX_SIZE_GP,
                    RegistrySchema.Analytics.AUDIT_TRAIL_FILE_MAX_SIZE_DEFAULT);

                Log.Verbose("Get analytics audit trail file max size: {0} bytes", value);
                return value;
            }
        }

        /// <summary>
        /// In FileWriter, 0 stops stamping the file's last write time, 1 stamps it on every write,
        /// and a larger value is the minimum number of milliseconds between stamps.
        /// </summary>
        public static int AuditTrailFileWriteTimeUpdate
        {
            get
            {
                var value = RegistryReader.GetMachineInt(RegistrySchema.Analytics.ANALYTICS_KEY,
                    RegistrySchema.Analytics.AUDIT_TRAIL_FILE_WRITE_TIME_UPDATE,
                    RegistrySchema.Analytics.AUDIT_TRAIL_FILE_WRITE_TIME_UPDATE_GP,
                    RegistrySchema.Analytics.AUDIT_TRAIL_FILE_WRITE_TIME_UPDATE_DEFAULT);

                Log.Verbose("Get analytics audit trail file write time update: {0}", value);
                return value;
            }

        }

        /// <summary>
        /// Compared with the count of failed writes; -1 turns the check off.
        /// </summary>
        public static int AuditTrailEventLostThreshold
        {
            get
            {
                var value = RegistryReader.GetMachineInt(RegistrySchema.Analytics.ANALYTICS_KEY,
                    RegistrySchema.Analytics.AUDIT_TRAIL_EVENT_LOST_THRESHOLD,
                    RegistrySchema.Analytics.AUDIT_TRAIL_EVENT_LOST_THRESHOLD_GP,
                    RegistrySchema.Analytics.AUDIT_TRAIL_EVENT_LOST_THRESHOLD_DEFAULT);

                Log.Verbose("Get analytics audit trail event lost threshold: {0}", value);
                return value;
            }
        }

        /// <summary>
        /// In FileWriter, 0 turns off deleting old files; otherwise the oldest matching files are
        /// deleted until at most this many remain.
        /// </summary>
        public static int AuditTrailFileMaxCount
        {
            get
            {
                var value = RegistryReader.GetMachineInt(RegistrySchema.Analytics.ANALYTICS_KEY,
                    RegistrySchema.Analytics.AUDIT_TRAIL_FILE_MAX_COUNT,
                    RegistrySchema.Analytics.AUDIT_TRAIL_FILE_MAX_COUNT_GP,
                    RegistrySchema.Analytics.AUDIT_TRAIL_FILE_MAX_COUNT_DEFAULT);

                Log.Verbose("Get analytics audit trail file max count: {0}", value);
                return value;
            }
        }
    }

    /// <summary>
    /// Static facade: callers use the static methods, which all forward to the single private
    /// instance m_fileWriter.
    /// </summary>
    public class AuditTrailFileWriter : FileWriter
    {
        #region Public Methods

        /// <summary>
        /// The watcher reacts to value changes under the analytics key by rereading every setting
        /// through CheckConfiguration. The caller receives the watcher and owns it.
        /// </summary>
        public static RegistryWatcher CreateRegistryWatcher()
        {
            Log.Verbose("Create analytics configuration watcher");
            var watcher = new RegistryWatcher(Microsoft.Win32.RegistryHive.LocalMachine, RegistrySchema.Analytics.ANALYTICS_REG_KEY, RegistryWatcher.RegChangeNotifyFilter.Value);
            watcher.Changed += AuditTrailFileWriter.CheckConfiguration;
            return watcher;
        }

        /// <summary>
        /// Reads all settings first, then applies them in one UpdateConfiguration call under the
        /// writer's lock. If a read fails, the writer keeps its current configuration. A failure
        /// inside UpdateConfiguration can come after its fields were already replaced. Either way
        /// the error is only logged. The event-lost threshold is not reread here; only the
        /// constructor reads it.
        /// </summary>
        public static void CheckConfiguration()
        {
            try
            {
                Log.Verbose("Check analytics configuration settings");
                var isAuditTrailEnabled = AnalyticsSettings.AuditTrailEnabled;
                var auditTrailFileMaxSize = AnalyticsSettings.AuditTrailFileMaxSize;
                var auditTrailFileMaxCount = AnalyticsSettings.AuditTrailFileMaxCount;
                var auditTrailFileDirectory = AnalyticsSettings.AuditTrailFileDirectory;
                var auditTrailFileWriteTimeUpdate = AnalyticsSettings.AuditTrailFileWriteTimeUpdate;
                m_fileWriter.UpdateConfiguration(
                    isAuditTrailEnabled, auditTrailFileDirectory, auditTrailFileMaxSize, auditTrailFileMaxCount, auditTrailFileWriteTimeUpdate);
            }
            catch (Exception error)
            {
                Log.Warning("Error occurs when checking analytics configuration. Error: {0}", error.Message);
            }
        }

        /// <summary>
        /// Throws EventLostExceedToleranceException once failed writes exceed the threshold;
        /// returns quietly otherwise or while writing is disabled.
        /// </summary>
        public static void CheckEventTolerance()
        {
            m_fileWriter.CheckEventLostThreshold();
        }

        /// <summary>
        /// Never throws for a failed write. logOnlyError is non-null only for the call that records
        /// the first failure and is null on every other call.
        /// </summary>
        public static void WriteEvent(string remotePrincipal, int remoteType, string product, string category, int eventId, DateTime eventTime,
            string machine, string username, string userSid, Guid sessionGuid, ulong processId,
            string parameters, out Exception logOnlyError)
        {
            logOnlyError = m_fileWriter.WriteEvent(remotePrincipal, remoteType, product, category, eventId, eventTime,
                machine, username, userSid, sessionGuid, processId, parameters);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Matches the watcher's Changed event signature so the handler can reuse the parameterless
        /// reload.
        /// </summary>
        private static void CheckConfiguration(object sender, EventArgs eventArgs)
        {
            CheckConfiguration();
        }

        /// <summary>
        /// Null or empty becomes "&lt;N/A&gt;". A value containing the field separator has its
        /// quotes doubled and is wrapped in quotes; any other value is returned unchanged, even if
        /// it contains quotes. Example: a||b"c becomes "a||b""c".
        /// </summary>
        private static string FormatString(string value)
        {
            var result = value ?? string.Empty;
            if (string.IsNullOrEmpty(result))
            {
                result = NO_VALUE;
            }
            else if (result.Contains(SEPARATOR))
            {
                var escaped = result.Replace(QUOTE, ESCAPED_QUOTE);
                result = string.Format("{0}{1}{0}", QUOTE, escaped);
            }

            return result;
        }

        /// <summary>
        /// Null input yields "&lt;N/A&gt;". Otherwise each split parameter is passed through
        /// AuditTrailUtils.FormatAStingParameter, then FormatString, then has its backslashes
        /// doubled. The parts are joined with "|||". Because the doubling runs after quoting, it
        /// also covers quoted text; C:\x becomes C:\\x.
        /// </summary>
        private static string FormatParameters(string parameterString)
        {
            var parameters = parameterString == null ? null : AuditTrailUtils.splitString(parameterString);
            if (parameters != null)
            {
                for (var i = 0; i < parameters.Length; i++)
                {
                    var value = AuditTrailUtils.FormatAStingParameter(parameters[i]);
                    parameters[i] = FormatString(value).Replace(BACKSLASH, ESCAPED_BACKSLASH);
                }
            }

            return parameters == null ? NO_VALUE : string.Join(PARAMETER_SEPARATOR, parameters);
        }

        /// <summary>
        /// Runs only while enabled. Nothing in this class lowers m_errorCount, so once the
        /// threshold is passed every later call throws. Example: with a threshold of 0, one failed
        /// write makes the count 1, and the next check throws.
        /// </summary>
        private void CheckEventLostThreshold()
        {
            if (this.IsEnabled)
            {
                lock (m_locker)
                {
                    if (m_eventLostThreshold != IGNORE_EVENT_LOST && m_errorCount > m_eventLostThreshold)
                    {
                        Log.Verbose("Analytics write event error count {0} exceeds tolerance threshold {1}.",
                            m_errorCount, m_eventLostThreshold);
                        // LogError is true only on the first throw; the flag set next makes every
                        // later exception carry false.
                        var error = new EventLostExceedToleranceException(!m_eventLostExceedToleranceLogged, Properties.Resources.ERROR_ANALYTICS_EVENT_ERROR_EXCEED_TOLERANCE);
                        m_eventLostExceedToleranceLogged = true;
                        throw error;
                    }
                }
            }
        }

        /// <summary>
        /// Builds one line of twelve fields joined by "||". The line is written only while enabled.
        /// Any exception from formatting, opening or writing is counted rather than rethrown.
        /// </summary>
        private Exception WriteEvent(string remotePrincipal, int remoteType, string product, string category, int eventId, DateTime eventTime,
            string machine, string username, string userSid, Guid sessionGuid, ulong processId,
            string parameters)
        {
            Exception firstError = null;
            try
            {
                if (this.IsEnabled)
                {
                    // The field order is fixed: ticks, session, machine, user, SID, process,
                    // product, category, event id, remote principal, remote type, parameters.
                    // Numeric and GUID fields skip FormatString because their text cannot be empty
                    // or contain the separator.
                    var components = new List<string>();
                    components.Add(eventTime.Ticks.ToString());
                    components.Add(sessionGuid.ToString());
                    components.Add(FormatString(machine));
                    components.Add(FormatString(username));
                    components.Add(FormatString(userSid));
                    components.Add(processId.ToString());
                    components.Add(FormatString(product));
                    components.Add(FormatString(category));
                    components.Add(eventId.ToString());
                    components.Add(FormatString(remotePrincipal));
                    components.Add(remoteType.ToString());
                    components.Add(FormatParameters(parameters));
                    var data = string.Join(SEPARATOR, components.ToArray());
                    m_fileWriter.Write(data);
                }
            }
            catch (Exception error)
            {
                // This lock is shared with CheckEventLostThreshold so concurrent writers and the
                // tolerance check see a consistent count.
                lock (m_locker)
                {
                    m_errorCount++;
                    // Only the failure that moves the count from 0 to 1 produces a returned error
                    // and an Error-level log entry. Later failures log at Verbose level only.
                    if (m_errorCount == 1)
                    {
                        // Log a warning for the first time error occurs
                        firstError = new Exception(SafeFormat.Format(Properties.Resources.ERROR_ANALYTICS_EVENT_WRITE, error.Message));
                        Log.Error("Failed to write audit trail event to analytics file (error count: {0}). Error: {1}", m_errorCount, error.Message);
                    }
                    else
                    {
                        Log.Verbose("Failed to write audit trail event to analytics file (error count: {0}). Error: {1}", m_errorCount, error.Message);
                    }
                }
            }

            return firstError;
        }

        /// <summary>
        /// Adds two rules for the SID. The first has no inheritance flags and applies to the folder
        /// itself. The second is InheritOnly with container and object inheritance, so it applies
        /// to files and subfolders but not the folder.
        /// </summary>
        private static void AddFullControlAccessRule(WellKnownSidType sidType, ref List<FileSystemAccessRule> rules)
        {
            var sid = new SecurityIdentifier(sidType, null);
            // Allow full control on the folder
            rules.Add(new FileSystemAccessRule(sid, FileSystemRights.FullControl, AccessControlType.Allow));

            // Allow full control on the inherited files
            rules.Add(new FileSystemAccessRule(sid, FileSystemRights.FullControl, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));
        }

        /// <summary>
        /// Same two-rule pattern as the full-control rules: ReadData on the folder, and ReadData
        /// plus ReadAttributes inherited by its contents.
        /// </summary>
        private static void AddReadAccessRule(WellKnownSidType sidType, ref List<FileSystemAccessRule> rules)
        {
            var sid = new SecurityIdentifier(sidType, null);
            // Allow read access on the folder
            rules.Add(new FileSystemAccessRule(sid, FileSystemRights.ReadData, AccessControlType.Allow));

            // Allow read and readAttributes access on the inherited files
            rules.Add(new FileSystemAccessRule(sid, FileSystemRights.ReadData | FileSystemRights.ReadAttributes, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Buffer size 0 makes the base writer flush after every line. FileWriter drops inherited
        /// entries when it sets the directory ACL. Administrators and LocalSystem therefore end up
        /// with full control, WorldSid gets read access, and no other entries remain.
        /// </summary>
        public AuditTrailFileWriter() : base(
            AnalyticsSettings.AuditTrailEnabled,
            FILE_NAME_FORMAT,
            AnalyticsSettings.AuditTrailFileDirectory,
            FILE_NAME_PREFIX,
            AnalyticsSettings.AuditTrailFileMaxSize,
            AnalyticsSettings.AuditTrailFileMaxCount,
            AnalyticsSettings.AuditTrailFileWriteTimeUpdate,
            0)
        {
            m_eventLostThreshold = AnalyticsSettings.AuditTrailEventLostThreshold;
            m_directoryAccessRules = new List<FileSystemAccessRule>();
            AddFullControlAccessRule(WellKnownSidType.BuiltinAdministratorsSid, ref m_directoryAccessRules);
            AddFullControlAccessRule(WellKnownSidType.LocalSystemSid, ref m_directoryAccessRules);
            AddReadAccessRule(WellKnownSidType.WorldSid, ref m_directoryAccessRules);
        }

        /// <summary>
        /// Returns a new array on each call, so the base class cannot change the stored list.
        /// </summary>
        protected override FileSystemAccessRule[] DirectoryAccessRules
        {
            get { return m_directoryAccessRules.ToArray(); }
        }

        /// <summary>
        /// Records each deletion or failed deletion in the event log. Errors from the event log are
        /// swallowed so the pruning loop in FileWriter continues.
        /// </summary>
        protected override void EventLogFileDelete(string fileName, string errMessage = null)
        {
            try
            {
                if (string.IsNullOrEmpty(errMessage))
                {
                    Event.Information(CollectorEventInfo.EVENT_COLLECTOR_ANALYTICS_FILE_DELETE_SUCCEEDED, fileName);
                }
                else
                {
                    Event.Warning(CollectorEventInfo.EVENT_COLLECTOR_ANALYTICS_FILE_DELETE_FAILED, fileName, errMessage);
                }
            }
            catch (Exception error)
            {
                Log.Warning("Failed to write event log for deleting data file '{0}'. Error: '{1}'", fileName, error);
            }
        }

        #endregion

        #region Variables

        /// <summary>
        /// Created during type initialization, so the registry is first read when the class is
        /// first used.
        /// </summary>
        private static AuditTrailFileWriter m_fileWriter = new AuditTrailFileWriter();
        /// <summary>
        /// Separate from the base class's private lock; guards m_errorCount and
        /// m_eventLostExceedToleranceLogged.
        /// </summary>
        private object m_locker = new object();
        private readonly List<FileSystemAccessRule> m_directoryAccessRules;

        // Tolerance to the error occurrences of lost events
        private int m_eventLostThreshold = 0;
        private const int IGNORE_EVENT_LOST = -1;
        private int m_errorCount = 0;
        private bool m_eventLostExceedToleranceLogged = false;
        #endregion

        #region Constants
        /// <summary>
        /// Field separator; FormatString quotes any value containing it.
        /// </summary>
        private const string SEPARATOR = "||";
        /// <summary>
        /// Parameter separator; it contains "||", so a joined parameter list is never passed
        /// through FormatString.
        /// </summary>
        private const string PARAMETER_SEPARATOR = "|||";
        private const string QUOTE = "\"";
        private const string ESCAPED_QUOTE = QUOTE + QUOTE;
        private const string BACKSLASH = "\\";
        private const string ESCAPED_BACKSLASH = BACKSLASH + BACKSLASH;
        private const string NO_VALUE = "<N/A>";

        /// <summary>
        /// CreateFile fills {0} with DateTime.Now ticks. CheckFileDelete only recognises names that
        /// are FILE_NAME_PREFIX followed by a number, so the format must stay the prefix plus {0}
        /// for old files to be pruned.
        /// </summary>
        private const string FILE_NAME_FORMAT = "audittrail{0}";
        private const string FILE_NAME_PREFIX = "audittrail";
        #endregion
    }

    #region Exceptions

    [Serializable]
    public class InsufficientDatabasePatchLevelException : DirectAuditException
    {
        public InsufficientDatabasePatchLevelException() { }

        public InsufficientDatabasePatchLevelException(string message) : base(message) { }

        public InsufficientDatabasePatchLevelException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Serialization constructor, so the exception can be rebuilt from SerializationInfo.
        /// </summary>
        protected InsufficientDatabasePatchLevelException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }

    [Serializable]
    public class UndeterminedDatabasePatchLevelException : DirectAuditException
    {
        public UndeterminedDatabasePatchLevelException() { }

        public UndeterminedDatabasePatchLevelException(string message) : base(message) { }

        public UndeterminedDatabasePatchLevelException(string message, Exception inner) : base(message, inner) { }

        protected UndeterminedDatabasePatchLevelException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }

    [Serializable]
    public class InvalidLicenseMarkerObjectException : DirectAuditException
    {
        public InvalidLicenseMarkerObjectException() { }

        public InvalidLicenseMarkerObjectException(string message) : base(message) { }

        public InvalidLicenseMarkerObjectException(string message, Exception inner) : base(message, inner) { }

        protected InvalidLicenseMarkerObjectException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }

    /// <summary>
    /// This exception is thrown when events are lost exceeding the tolerance
    /// LogError denotes whether the error should be logged to audit trail
    /// </summary>
    [Serializable]
    public class EventLostExceedToleranceException : DirectAuditException
    {
        /// <summary>
        /// Set by AuditTrailFileWriter.CheckEventLostThreshold to true only on the first throw
        /// after the threshold is exceeded.
        /// </summary>
        public bool LogError { get; private set; }
        public EventLostExceedToleranceException(bool logError)
        {
            LogError = logError;
        }

        public EventLostExceedToleranceException(bool logError, string message) : base(message)
        {
            LogError = logError;
        }

        public EventLostExceedToleranceException(bool logError, string message, Exception inner) : base(message, inner)
        {
            LogError = logError;
        }

        protected EventLostExceedToleranceException(
            bool logError,
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            LogError = logError;
        }
    }

    [Serializable]
    public class UpgradeScriptGeneratedException : DirectAuditException
    {
        public UpgradeScriptGeneratedException() { }

        public UpgradeScriptGeneratedException(string message) : base(message) { }

        public UpgradeScriptGeneratedException(string message, Exception inner) : base(message, inner) { }

        protected UpgradeScriptGeneratedException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }

    #endregion
}
