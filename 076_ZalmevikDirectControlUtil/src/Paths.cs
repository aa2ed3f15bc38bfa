using System;
using System.IO;
using Microsoft.Win32;

namespace Zalmevik.DirectControl.Util
{
    /// <summary>
    /// Paths
    /// 
    /// Provides informaiton about file paths that we use.
    /// </summary>

    public static class Paths
    {
        private const string PRODUCT_NAME = "DirectControl";
        private static string COMPANY_NAME = Zalmevik.Garratia.Windows.Branding.Resources.CompanyName;
        private const string MYDOC_PATH = "My DirectControl Files";
        /// <summary>
        /// Empty value name, so InstallPath reads the default value of the product root key.
        /// </summary>
        private const string INSTALL_PATH = "";
        private const string GP_INSTALL_PATH = "GPInstallPath";
        private const string LOG_FOLDER = "Log";
        private const string LOG_PATH   = "LogPath";
        private static string m_installPath = null;
        private static string m_gpInstallPath = null;
        private static string m_appdatapath = null;
        private static string m_mydocpath = null;
        private static string m_logFolderPath = null;

        /// <summary>
        /// Install path
        /// </summary>
        public static string InstallPath
        {
            get
            {
                if (m_installPath == null)
                {
                    // String.Empty marks "already looked up", so a missing value or a security
                    // failure is not retried on every call.
                    m_installPath = String.Empty;
                    try
                    {
                        RegistryKey rServer = Registry.GetRootRegistryKey(false);
                        if (rServer != null)
                        {
                            m_installPath = rServer.GetValue(INSTALL_PATH) as string;
                        }
                    }
                    catch (System.Security.SecurityException)
                    {
                    }
                }
                // A missing or empty registry value comes back as null rather than "".
                return m_installPath == String.Empty ? null : m_installPath;
            }
        }

        /// <summary>
        /// Group policy installation path
        /// </summary>
        public static string GPInsatllPath
        {
            get
            {
                // Read from the product root key, like InstallPath.
                if (m_gpInstallPath == null)
                {
                    m_gpInstallPath = String.Empty;
                    try
                    {
                        RegistryKey rServer = Registry.GetRootRegistryKey(false);
                        if (rServer != null)
                        {
                            m_gpInstallPath = rServer.GetValue(GP_INSTALL_PATH) as string;
                        }
                    }
                    catch (System.Security.SecurityException)
                    {
                    }
                }
                return m_gpInstallPath == String.Empty ? null : m_gpInstallPath;
            }
        }

        /// <summary>
        /// Application data path
        /// </summary>
        public static string AppDataPath
        {
            get
            {
                if (m_appdatapath == null)
                {
                    m_appdatapath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    // Gives ApplicationData\<company name>\DirectControl. The folder is not
                    // created here.
                    m_appdatapath = Path.Combine(m_appdatapath, COMPANY_NAME);
                    m_appdatapath = Path.Combine(m_appdatapath, PRODUCT_NAME);
                }
                return m_appdatapath;
            }
        }

        /// <summary>
        /// Log folder path
        /// </summary>
        public static string LogFolderPath
        {
            get
            {
                // An empty cached result, including the one left by a failure, is retried on the
                // next read.
                if (String.IsNullOrEmpty(m_logFolderPath))
                {
                    try
                    {
                        m_logFolderPath = Settings.LogFolderPath;
                        if (!string.IsNullOrEmpty(m_logFolderPath) && !Directory.Exists(m_logFolderPath))
                        {
                             // Creates the folder on first use and caches its full path.
                             m_logFolderPath = Directory.CreateDirectory(m_logFolderPath).FullName;
                        }
                    }
                    catch (Exception)
                    {
                       m_logFolderPath = String.Empty;
                    }
                }
                return m_logFolderPath;
            }
            // In case the registry key cannot be written...
            set
            {
                try
                {
                    RegistryKey rCurrentUser = Registry.GetCurrentUserRegistryKey(true);
                    rCurrentUser.SetValue(LOG_PATH, value);                    
                    m_logFolderPath = value;
                }
                catch (Exception e)
                {
                    throw new ApplicationException("The log folder will not be saved.\n" + e.Message);
                }
            }           
        }

        /// <summary>
        /// My documents path
        /// </summary>
        public static string MyDocPath
        {
            get
            {
                if (m_mydocpath == null)
                {
                    m_mydocpath = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    m_mydocpath = Path.Combine(m_mydocpath, MYDOC_PATH);
                }
                return m_mydocpath;
            }
        }
    }
}
