using log4net;
using System;
using System.IO;

namespace Zalmevik.Cloud.Core.DsService
{
    /// <summary>
    /// Helper for the working temp folder used by TempPersistedDictionary.
    /// </summary>
    internal static class TempPersistedStorageHelper
    {
        // get logger
        private static readonly ILog s_logger = LogManager.GetLogger("ADChangeDetector.TempPersistedStorageHelper");

        private const string c_workingTempFolder = @"WorkingTemp";

        /// <summary>
        /// See TempPersistedDictionary.cs comment..
        /// Deletes the working temp directory to save space.
        /// </summary>
        /// <remarks>
        /// A failure to delete is logged and swallowed.
        /// </remarks>
        public static void RemoveWorkingTempDirectory()
        {
            // This must match the base folder built in GenFilepath. Deleting it removes every
            // session's files at once, so it should only run when no TempPersistedDictionary is
            // still open.
            var folder = String.Format(@"{0}\{1}",
                ADChangeDetectorStore.GetStoreFolderPath(),
                c_workingTempFolder);

            try
            {
                // A missing folder also throws here, and that case is only logged.
                Directory.Delete(folder, recursive: true);
                s_logger.DebugFormat("Working folder base path {0} deleted", folder);
            }
            catch (Exception e)
            {
                s_logger.WarnFormat("Failed to delete working folder base path {0}. Exception swallowed: {1}", folder, e);
            }
        }

        /// <summary>
        /// Builds the file path of a working temp file for the given session.
        /// </summary>
        /// <param name="sessionId">new Guid which is unique in the ADChangeDetector</param>
        /// <param name="filename">any file name i.e. us/ldap</param>
        /// <returns></returns>
        public static string GenFilepath(string sessionId, string filename)
        {
            // Each session gets its own subfolder under WorkingTemp, so stores opened concurrently
            // never share files with each other or with the main store.
            var path = String.Format(@"{0}\{1}\{2}",
                                ADChangeDetectorStore.GetStoreFolderPath(),
                                c_workingTempFolder,
                                sessionId);
            // Path.Combine returns filename unchanged if it is rooted, which discards the session
            // folder.
            return Path.Combine(path, filename);
        }
    }
}
