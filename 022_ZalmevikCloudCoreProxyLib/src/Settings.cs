using System;
using System.Globalization;
using Microsoft.Win32;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    /// <summary>
    /// The connector's settings, kept as values of the machine-wide registry key
    /// HKLM\Software\Zalmevik\Cloud. A value that is absent, or that the key cannot be opened
    /// for, reads as the caller's default.
    /// </summary>
    public static class Settings
    {
        const string KEY_LOCATION = "Software\\Zalmevik\\Cloud";

        static RegistryKey m_writerKey;
        static RegistryKey m_readerKey;

        static void OpenKeyForWrite()
        {
            if (m_writerKey == null)
            {
                m_writerKey = Registry.LocalMachine.CreateSubKey(KEY_LOCATION, RegistryKeyPermissionCheck.ReadWriteSubTree);
                m_readerKey = m_writerKey;
            }
        }

        static object GetValue(string name)
        {
            if (m_readerKey == null)
            {
                try
                {
                    m_readerKey = Registry.LocalMachine.OpenSubKey(KEY_LOCATION, false);
                }
                catch (Exception)
                {
                    return null;
                }
            }
            return m_readerKey == null ? null : m_readerKey.GetValue(name);
        }

        public static string GetString(string name, string defaultValue)
        {
            object value = GetValue(name);
            return value == null ? defaultValue : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static void SetString(string name, string value)
        {
            OpenKeyForWrite();
            m_writerKey.SetValue(name, value ?? string.Empty, RegistryValueKind.String);
        }

        /// <summary>
        /// A REG_DWORD, or a string holding a number.
        /// </summary>
        public static int GetInt(string name, int defaultValue)
        {
            object value = GetValue(name);
            if (value is int)
                return (int)value;
            int parsed;
            if (value is string && int.TryParse((string)value, NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed))
                return parsed;
            return defaultValue;
        }

        public static void SetInt(string name, int value)
        {
            OpenKeyForWrite();
            m_writerKey.SetValue(name, value, RegistryValueKind.DWord);
        }

        /// <summary>
        /// A REG_DWORD (0 is false), or a string "true"/"false" (or a number).
        /// </summary>
        public static bool GetBool(string name, bool defaultValue)
        {
            object value = GetValue(name);
            if (value is int)
                return (int)value != 0;
            if (value is string)
            {
                bool parsed;
                if (bool.TryParse((string)value, out parsed))
                    return parsed;
                int number;
                if (int.TryParse((string)value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                    return number != 0;
            }
            return defaultValue;
        }

        public static void SetBool(string name, bool value)
        {
            SetInt(name, value ? 1 : 0);
        }

        /// <summary>
        /// A REG_MULTI_SZ.
        /// </summary>
        public static string[] GetStrings(string name, string[] defaultValue)
        {
            return GetValue(name) as string[] ?? defaultValue;
        }

        public static void SetStrings(string name, string[] values)
        {
            OpenKeyForWrite();
            m_writerKey.SetValue(name, values, RegistryValueKind.MultiString);
        }
    }
}
