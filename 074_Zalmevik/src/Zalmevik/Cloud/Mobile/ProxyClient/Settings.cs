using System;
using Zalmevik.Garratia;
using System.Security.AccessControl;
using Microsoft.Win32;

namespace Zalmevik.Cloud.Mobile.ProxyClient
{
    /// <summary>
    /// Get or set Core settings
    /// </summary>
    public static class Settings
    {
        // Registry contents values, available to remote proxies (attempt to start with names copied from Connector, but are being changed to get value access via callback functions)
        const string PROXY_ID = "proxyId";
        const string INTERNAL_PROXY_PORT = "internalProxyPort";
        const string CONNECTOR_CLIENT_LOG_FOLDER_PATHS = "connectorClientLogFolderPaths";
        const string LOG_LEVEL = "logLevel";
        const string PROXY_ID_DEFAULT = null;
        /// <summary>
        /// Used when the value is absent or the key cannot be opened.
        /// </summary>
        const Int32 INTERNAL_PROXY_PORT_DEFAULT = 9521;

        /// <summary>
        /// Machine-wide key under HKEY_LOCAL_MACHINE; creating it for write normally needs
        /// administrator rights, and CreateSubKey throws rather than returning null when access is
        /// denied.
        /// </summary>
        const string KEY_LOCATION = "Software\\Zalmevik\\Cloud";

        static RegistryKey m_writerKey;
        /// <summary>
        /// Both keys are opened once, cached for the process lifetime and never closed.
        /// </summary>
        static RegistryKey m_readerKey;

        /// <summary>
        /// Null when unset, since the default is null.
        /// </summary>
        public static string ProxyId { get { return GetString(PROXY_ID, PROXY_ID_DEFAULT); } set { SetString(PROXY_ID, value); } }

        public static int InternalProxyPort { get { return GetInt(INTERNAL_PROXY_PORT, INTERNAL_PROXY_PORT_DEFAULT); } set { SetInt(INTERNAL_PROXY_PORT, value); } }

        /// <summary>
        /// Read-only here; 0 is returned when unset.
        /// </summary>
        public static LoggingLevel LogLevel { get { return (LoggingLevel) GetInt(LOG_LEVEL, 0); } }
        public static string[] ConnectorClientLogFolderPaths { get { return GetStrings(CONNECTOR_CLIENT_LOG_FOLDER_PATHS, null); } set { SetStrings(CONNECTOR_CLIENT_LOG_FOLDER_PATHS, value); } }

        static void OpenKeyForWrite()
        {
            if (m_writerKey == null)
            {
                m_writerKey = Registry.LocalMachine.CreateSubKey(KEY_LOCATION, RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
        }

        static void OpenKeyForRead()
        {
            if (m_readerKey == null)
            {
                // Reuses the write key when it is already open. If the key does not exist,
                // OpenSubKey returns null, every getter returns its default and the next read
                // tries again.
                m_readerKey = m_writerKey != null ? m_writerKey : Registry.LocalMachine.OpenSubKey(KEY_LOCATION, RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.QueryValues);
            }
        }

        /// <summary>
        /// retrieves the int with the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="defaultValue"></param>
        /// <returns>the value associated with the name.  if no value, it returns the default.</returns>
        public static int GetInt(string name, int defaultValue)
        {
            OpenKeyForRead();
            if (m_readerKey == null)
                return defaultValue;
            // The value must be a REG_DWORD; any other kind makes this cast throw.
            return (int)m_readerKey.GetValue(name, defaultValue);
        }
        
        /// <summary>
        /// sets the value to the name.  if opening the registry key
        /// for write fails, then the call fails silently.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public static void SetInt(string name, int value)
        {
            OpenKeyForWrite();
            // An int is stored as REG_DWORD, matching the cast in GetInt.
            if (m_writerKey != null)
                m_writerKey.SetValue(name, value);
        }

        /// <summary>
        /// retrieve the string with the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="defaultValue"></param>
        /// <returns>the value associated with the name.  if no value
        /// , it returns the default.</returns>
        public static string GetString(string name, string defaultValue)
        {
            OpenKeyForRead();
            if (m_readerKey == null)
                return defaultValue;
            return (string)m_readerKey.GetValue(name, defaultValue);
        }
        
        /// <summary>
        /// sets the value to the name.  if opening the registry key
        /// for write fails, then the call fails silently.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public static void SetString(string name, string value)
        {
            OpenKeyForWrite();
            if (m_writerKey != null)
                m_writerKey.SetValue(name, value);
        }

        /// <summary>
        /// Returns a string array
        /// </summary>
        /// <param name="name"></param>
        /// <param name="defaultValue"></param>
        /// <returns>the value associated with the name. if no value it returns the default</returns>
        public static string[] GetStrings(string name, string[] defaultValue)
        {
            OpenKeyForRead();
            if (m_readerKey == null)
                return defaultValue;
            // Must be stored as REG_MULTI_SZ, as SetStrings writes it.
            return (string[])m_readerKey.GetValue(name, defaultValue);
        }

        /// <summary>
        /// sets the values with the name
        /// </summary>
        /// <param name="name"></param>
        /// <param name="values"></param>
        public static void SetStrings(string name, string[] values)
        {
            OpenKeyForWrite();
            if (m_writerKey != null)
                m_writerKey.SetValue(name, values, Microsoft.Win32.RegistryValueKind.MultiString);
        }

    }

}
