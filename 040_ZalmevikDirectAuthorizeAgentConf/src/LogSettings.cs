using System;
using System.IO;
using Microsoft.Win32;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Config
{
    /// <summary>
    /// Settings of the agent logger service (090), which collects the agents' mailslot logs into
    /// a file: HKLM\Software\Zalmevik Common Settings\Zalmevik Agent Logger.
    /// </summary>
    static class LogSettings
    {
        public const string ServiceName = "Zalmevik Agent Logger";
        private const string LOG_FILE = "LogFile";
        private const string LOG_DIRECTORY = "LogDirectory";

        private static string KeyName
        {
            get { return Path.Combine(ZalmevikCommonSettings.SOFTWARE, ZalmevikCommonSettings.ZALMEVIK_COMMON_KEY, ServiceName); }
        }

        /// <summary>
        /// The file the logger writes now (the logger records it when it opens one).
        /// </summary>
        public static string LogFile
        {
            get { return RegistryReader.GetMachineString(ZalmevikCommonSettings.ZALMEVIK_COMMON_KEY, ServiceName, LOG_FILE, false, null); }
        }

        /// <summary>
        /// The folder the logger writes to; the logger's default is ProgramData\Zalmevik\Logs.
        /// </summary>
        public static string LogDirectory
        {
            get
            {
                string defaultDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ZalmevikCommonSettings.COMPANY_NAME, "Logs");
                return RegistryReader.GetMachineString(ZalmevikCommonSettings.ZALMEVIK_COMMON_KEY, ServiceName, LOG_DIRECTORY, false, defaultDirectory);
            }
            set
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(KeyName))
                {
                    key.SetValue(LOG_DIRECTORY, value, RegistryValueKind.String);
                }
            }
        }

        public static bool AllowModify
        {
            get
            {
                try
                {
                    using (Registry.LocalMachine.CreateSubKey(KeyName))
                    {
                        return true;
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    return false;
                }
            }
        }
    }
}
