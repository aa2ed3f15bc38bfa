namespace Zalmevik.DirectAudit.Common.Logic
{
    using System;
    using System.IO;
    using Microsoft.Win32;
    using Zalmevik.Garratia;

    /// <summary>
    /// Settings of the Zalmevik Logger service (090), which writes the collector's and the audit
    /// management server's logs: its service name, log file and folder.
    /// </summary>
    public static class LogSettings
    {
        private const string SERVICE_NAME = "Zalmevik Logger";
        private const string LOG_FILE = "LogFile";
        private const string LOG_DIRECTORY = "LogDirectory";

        private static readonly string KEY = Path.Combine(ZalmevikCommonSettings.SOFTWARE, ZalmevikCommonSettings.ZALMEVIK_COMMON_KEY);
        private static readonly string LOG_DIRECTORY_DEFAULT = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ZalmevikCommonSettings.COMPANY_NAME), "Logs");

        public static string ServiceName
        {
            get { return SERVICE_NAME; }
        }

        public static bool AllowModify
        {
            get
            {
                try
                {
                    Registry.LocalMachine.CreateSubKey(KEY).Close();
                    Log.Verbose("Current user has permission to modify local registry");
                    return true;
                }
                catch (UnauthorizedAccessException ex)
                {
                    Log.Error("Current user does not have permission to modify local registry, error={0}", ex);
                    return false;
                }
            }
        }

        public static string LogFile
        {
            get
            {
                string value = GetMachineValue(LOG_FILE, string.Empty);
                Log.Verbose("Get log file: {0}", value);
                return value;
            }
        }

        public static string LogDirectory
        {
            get
            {
                string value = GetMachineValue(LOG_DIRECTORY, LOG_DIRECTORY_DEFAULT);
                Log.Verbose("Get log directory: {0}", value);
                return value;
            }
            set
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(KEY))
                {
                    key.SetValue(LOG_DIRECTORY, value, RegistryValueKind.String);
                }
            }
        }

        private static string GetMachineValue(string valueName, string defaultValue)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(KEY))
            {
                return key == null ? defaultValue : key.GetValue(valueName, defaultValue) as string;
            }
        }
    }
}
