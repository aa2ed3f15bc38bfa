using System;

namespace Zalmevik.Dravonex.Core
{
    /// <summary>
    /// Abstract system environment like the path where agent config is storyed.
    /// insted of platform API in core lib.
    /// </summary>
    public interface IEnvironmentConfigProvider
    {
        /// <summary>
        /// Get agent configration default path
        /// </summary>
        /// <returns>default path</returns>
        String GetDefaultWorkingFolder();

        /// <summary>
        /// Get aggent configration registry path
        /// </summary>
        /// <returns>registry path</returns>
        String GetDefaultRegistryLocation();

        /// <summary>
        /// Get specific special folder path
        /// </summary>
        /// <param name="folder">Folder enum value</param>
        /// <returns>Path of specified folder</returns>
        String GetFolderPath(Environment.SpecialFolder folder);
    }
}
