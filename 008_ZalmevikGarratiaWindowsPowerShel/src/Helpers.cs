using System;
using System.IO;
using System.IO.Compression;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;

namespace Zalmevik.Garratia.Windows.PowerShell
{
    /// <summary>
    /// Backing type is byte so a member can be compared directly with SqlException.State, which is
    /// a byte.
    /// </summary>
    internal enum ErrorState : byte
    {
        AccessDenied = 127, // Access Denied
        InvalidManagerRemove = 126,    // The operation is not permitted when all of the records are from the session only.
        MissingSessionRecord = 125,             // The session only store could not find an expected data record.
        IncompatibleMajorOlderClientVersion = 124,             // The client version number has incompatible major version of older version.
        IncompatibleMajorNewerClientVersion = 123,             // The client version number has incompatible major version, and it's newer than server version.
        IncompatibleMinorNewerClientVersion = 122,             // The client version number has incompatible minor version, and it's newer than server version.
        UnsupportedProductCategory = 115,  // Exception of the category is not defined yet
        ProductSpecificationRequired = 114,// User specify audit store information without product specification
        NoAuditStoreFound = 113,           // Exception with error code for Audit Store has not been installed.
        InternalError = 1,                 // Exception for internal use, such as to force a transaction abort
    }

    internal class ZalmevikLogsConstants
    {
        public static readonly string ZALMEVIK_COMMON_KEY = "Zalmevik Common Settings";
        public static readonly string SOFTWARE_KEY = "Software";
        public static readonly string LOG_FILE_KEY = "LogFile";
        public static readonly string ZALMEVIK_LOG_FOLDER_NAME = "ZalmevikLogs";
        public static readonly string MSINFO_FILE_NAME = "MsInfoReport";
        /// <summary>
        /// 1000 * 60 * 60 * 24 = 86,400,000 milliseconds in one day.
        /// </summary>
        public static readonly double DAY_MILLI_SEC = 1000 * 60 * 60 * 24;
    }

    enum FolderOperation
    {
        Create,
        Delete,
        Zip
    }

    class Helpers
    {
        /// <summary>
        /// Performs folder operations
        /// </summary>
        /// <param name="operation"> The operation that needs to be performed</param>
        internal static void FolderOperations(FolderOperation operation, string path)
        {

            switch (operation)
            {
                case FolderOperation.Create:
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                    break;

                case FolderOperation.Zip:
                    // The archive sits beside the folder, e.g. "D:\Out\ZalmevikLogs" becomes
                    // "D:\Out\ZalmevikLogs.zip".
                    string zipLocation = path + ".zip";

                    // CreateFromDirectory throws if the target file already exists, so a zip from
                    // an earlier run is removed first.
                    if (File.Exists(zipLocation))
                    {
                        File.Delete(zipLocation);
                    }

                    ZipFile.CreateFromDirectory(path, zipLocation);
                    break;

                case FolderOperation.Delete:
                    if (Directory.Exists(path))
                    {
                        // Recursive delete, so every collected file inside the folder goes too.
                        Directory.Delete(path, true);
                    }
                    break;
            }

        }

        internal static void GenerateMSInfoDetails(string path)
        {
            Process msInfoProcess = new Process();
            msInfoProcess.EnableRaisingEvents = true;
            msInfoProcess.StartInfo.UseShellExecute = false;
            msInfoProcess.StartInfo.FileName = "msinfo32.exe";
            msInfoProcess.StartInfo.CreateNoWindow = true;
            // The report path is quoted so a destination folder containing spaces still reaches
            // msinfo32 as one argument.
            msInfoProcess.StartInfo.Arguments = "/report \"" + path + "\\" + ZalmevikLogsConstants.MSINFO_FILE_NAME + ".nfo\"";
            msInfoProcess.StartInfo.WorkingDirectory = path;
            msInfoProcess.Start();
            // Blocks until msinfo32 has finished writing the report, so the caller can zip the
            // folder afterwards.
            msInfoProcess.WaitForExit();
            msInfoProcess.Close();
        }

        internal static void GenerateEventLogs(EventLogIsolation logIsolation, string path, DateTime startDate, DateTime endDate)
        {
            EventLogSession logSession = new EventLogSession();
            // The file is named after the enum member, e.g. "Application.evtx" or "System.evtx".
            String exportedLogFile = Path.Combine(path + string.Format("\\{0}.evtx",logIsolation));

            // Any export from an earlier run is deleted before exporting again to the same file
            // name.
            if (File.Exists(exportedLogFile))
            {
                File.Delete(exportedLogFile);
            }
            
            // The end bound is endDate plus one day, so the whole end date is included; with start
            // and end both set to today the range runs from today's midnight to tomorrow's
            // midnight. Times are converted to UTC because SystemTime is compared in UTC.
            string queryString = "<QueryList>"
            + string.Format("<Query Id=\"0\" Path=\"{0}\">", logIsolation.ToString())
            + string.Format("<Select Path=\"{0}\">*[System[TimeCreated[@SystemTime&gt;='{1:o}' and @SystemTime&lt;='{2:o}']]]</Select>"
            , logIsolation.ToString(), startDate.ToUniversalTime(), endDate.AddDays(1).ToUniversalTime())
            + "</Query></QueryList>";

            // Message text is exported as well, in the current culture, so the file can be read on
            // another machine.
            logSession.ExportLogAndMessages(logIsolation.ToString(), PathType.LogName,
                queryString, exportedLogFile, false, CultureInfo.CurrentCulture); 
        }
    }
}
