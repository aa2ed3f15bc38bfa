using System;
using System.IO;

namespace Zalmevik.DirectControl.Util
{
    /// <summary>
    /// Per-user product settings kept under the HKCU product key.
    /// </summary>
    internal static class Settings
    {
        private const string LOG_PATH = "LogPath";
        private const string LOG_FOLDER = "Log";

        /// <summary>
        /// The log folder saved by Paths.LogFolderPath, else the "Log" folder under the
        /// application data path.
        /// </summary>
        public static string LogFolderPath
        {
            get
            {
                RegistryKey key = Registry.GetCurrentUserRegistryKey(false);
                string path = key != null ? key.GetValue(LOG_PATH) as string : null;
                if (String.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Paths.AppDataPath, LOG_FOLDER);
                }
                return path;
            }
        }
    }
}
