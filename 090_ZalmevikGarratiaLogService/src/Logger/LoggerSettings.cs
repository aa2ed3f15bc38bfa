using System;
using System.IO;
using Microsoft.Win32;

namespace Zalmevik.Garratia.Logger
{
    /// <summary>
    /// The collector's settings, under HKLM\Software\Zalmevik Common Settings\&lt;name&gt; (the
    /// common key itself for the common logger): the mailslots to read, the log directory and
    /// the largest file size. The path of the file being written is kept there as LogFile.
    /// </summary>
    public class LoggerSettings
    {
        public const string LOG_FILE = "LogFile";
        public const string LOG_DIRECTORY = "LogDirectory";
        public const string MAIL_SLOTS = "MailSlots";
        public const string MAX_LOG_SIZE = "MaxLogSize";
        private static readonly string[] DEFAULT_MAIL_SLOTS = { "ZALMEVIK_DIRECTAUDIT_AGENT", "ZALMEVIK_DIRECTAUTHORIZE_AGENT" };

        private readonly string m_keyName;

        public LoggerSettings(string registryName)
        {
            string common = Path.Combine(ZalmevikCommonSettings.SOFTWARE, ZalmevikCommonSettings.ZALMEVIK_COMMON_KEY);
            m_keyName = registryName == ZalmevikCommonSettings.ZALMEVIK_COMMON_KEY ? common : Path.Combine(common, registryName);
        }

        public string KeyName
        {
            get { return m_keyName; }
        }

        private object Get(string valueName, object defaultValue)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(m_keyName))
            {
                return key == null ? defaultValue : key.GetValue(valueName, defaultValue);
            }
        }

        public string[] MailSlots
        {
            get { return Get(MAIL_SLOTS, DEFAULT_MAIL_SLOTS) as string[] ?? DEFAULT_MAIL_SLOTS; }
        }

        public string LogDirectory
        {
            get
            {
                string defaultDirectory = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ZalmevikCommonSettings.COMPANY_NAME), "Logs");
                return Get(LOG_DIRECTORY, defaultDirectory) as string ?? defaultDirectory;
            }
        }

        public long MaxLogSize
        {
            get { return Convert.ToInt64(Get(MAX_LOG_SIZE, 0)); }
        }

        public string LogFile
        {
            get { return Get(LOG_FILE, null) as string; }
            set
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(m_keyName))
                {
                    key.SetValue(LOG_FILE, value ?? string.Empty, RegistryValueKind.String);
                }
            }
        }
    }
}
