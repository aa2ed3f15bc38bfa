using Cfw = Zalmevik.Garratia;
namespace Zalmevik.DirectAudit.Common.Logic
{
    #region using

    using System;
    using Microsoft.Win32;

    #endregion

    /// <summary>
    /// This class handles registry setting for Agent Logger
    /// </summary>
    public static class AgentLogSettings
    {
        #region constants

        /// <summary>
        /// Agent Logger's Windows Service Name
        /// </summary>
        private const string SERIVICE_NAME = "Zalmevik Agent Logger";

        #endregion

        #region public methods

        /// <summary>
        /// Service Name
        /// </summary>
        public static string ServiceName
        {
            get { return SERIVICE_NAME; }
        }

        /// <summary>
        /// Check if user has permission to modify the local registry
        /// </summary>
        public static bool AllowModify
        {
            get
            {
                bool result = false;
                try
                {
                    // CreateSubKey opens the key or creates it if absent, so a successful call
                    // proves write access rather than mere read access; the key is left in place
                    // afterwards and the returned handle is not disposed.
                    Registry.LocalMachine.CreateSubKey(RegistrySchema.ZalmevikAgentLogger.AGENT_DA_REG_KEY);
                    result = true;
                    Cfw.Log.Verbose("Current user has permission to modify local registry");
                }
                catch (UnauthorizedAccessException ex)
                {
                    // Only UnauthorizedAccessException maps to false; any other failure, such as a
                    // SecurityException, propagates to the caller.
                    Cfw.Log.Error("Current user does not have permission to modify local " +
                                            "registry, error={0}", ex);
                }
                return result;
            }
        }

        /// <summary>
        /// The log file path.
        /// </summary>
        public static string LogFile
        {
            get
            {
                // The default is an empty string, so a missing key or value yields "" rather than
                // null; a value stored with a non-string kind makes the "as" cast yield null.
                var existingLogFile = GetMachineValue(
                    RegistrySchema.ZalmevikAgentLogger.AGENT_DA_REG_KEY,
                    RegistrySchema.ZalmevikAgentLogger.LOG_FILE,
                    string.Empty) as string;
                Cfw.Log.Verbose("Get log file: {0}", existingLogFile);
                return existingLogFile;
            }
        }

        /// <summary>
        /// Get the directory for Agent Logger's log files from registry.
        /// </summary>
        /// <value>The log directory.</value>
        public static string LogDirectory
        {
            get
            {
                // Falls back to LOG_DIRECTORY_DEFAULT when the key or the value is missing; as
                // with LogFile, a non-string registry value becomes null.
                var value = GetMachineValue(
                    RegistrySchema.ZalmevikAgentLogger.AGENT_DA_REG_KEY,
                    RegistrySchema.ZalmevikAgentLogger.LOG_DIRECTORY,
                    RegistrySchema.ZalmevikAgentLogger.LOG_DIRECTORY_DEFAULT) as string;
                Cfw.Log.Verbose("Get log directory: {0}", value);
                return value;
            }
            set
            {
                // Creates the key when absent, so the setter needs the same HKLM write access that
                // AllowModify probes for.
                SetMachineValue(
                    RegistrySchema.ZalmevikAgentLogger.AGENT_DA_REG_KEY,
                    RegistrySchema.ZalmevikAgentLogger.LOG_DIRECTORY,
                    value,
                    RegistryValueKind.String);
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Retrieve a value from the HKLM registry hive.
        /// </summary>
        /// <param name="keyName">Name of the key.</param>
        /// <param name="valueName">Name of the value.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The value of the key for the specified keyname,
        /// or the default value if no value if found.</returns>
        private static object GetMachineValue(string keyName, string valueName, object defaultValue)
        {
            // A missing key and a missing value both yield defaultValue, so callers cannot tell
            // the two apart.
            object result = defaultValue;
            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(keyName))
            {
                if (rk != null)
                {
                    result = rk.GetValue(valueName, defaultValue);
                }
            }
            return result;
        }

        private static void SetMachineValue(string keyName, string valueName, object value, RegistryValueKind valueKind)
        {
            // CreateSubKey opens the key for writing, which OpenSubKey(keyName) alone would not,
            // so SetValue does not fail on a read-only handle.
            using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(keyName))
            {
                rk.SetValue(valueName, value,valueKind);
            }
        }

        #endregion
    }
}
