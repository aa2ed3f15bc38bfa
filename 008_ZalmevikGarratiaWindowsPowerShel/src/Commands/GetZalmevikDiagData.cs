/*
 * Collects diagnostic data into a ZalmevikLogs folder under DestinationFolder, packs it into a zip
 * beside that folder, then removes the folder. InnerProcessRecord first settles the date range. It
 * then runs three tasks at once: an event log export, an msinfo32 report and a copy of product log
 * files found through the registry. Only after all three finish is the folder zipped and deleted,
 * since the zip step reads whatever the tasks wrote. Errors thrown here reach CmdletBase and end
 * the pipeline.
 */
using System;
using System.Linq;
using System.Management.Automation;
using System.Threading.Tasks;
using Zalmevik.Garratia.Windows.PowerShell;
using Zalmevik.Garratia.Core;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using Microsoft.Win32;

namespace Zalmevik.Garratia.Windows.PowerShell.Commands
{
    [Cmdlet(VerbsCommon.Get, "ZalmevikDiagData")]
    public class GetZalmevikDiagData : CmdletBase
    {
        [Parameter(
            Mandatory = true,
            ValueFromPipelineByPropertyName = true)]
        public string DestinationFolder
        {
            get;
            set;
        }

        /// <summary>
        /// Only the date range is checked in InnerProcessRecord; StartDate and EndDate must be
        /// given together or not at all.
        /// </summary>
        [Parameter(ValueFromPipelineByPropertyName = true)]
        public DateTime? StartDate
        {
            get;
            set;
        }

        [Parameter(ValueFromPipelineByPropertyName = true)]
        public DateTime? EndDate
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable, so a null or false value both leave the System log out; only an explicit true
        /// adds it.
        /// </summary>
        [Parameter(ValueFromPipelineByPropertyName = true)]
        public bool? IncludeSystemEventLogs
        {
            get;
            set;
        }

        protected override void InnerProcessRecord()
        {
            // With no dates, both become midnight today. Since the event log export and the file
            // filter both extend EndDate by one day, the range covers all of today.
            if (StartDate == null && EndDate == null)
            {
                // Fetch today's logs.
                this.StartDate = DateTime.Today;
                this.EndDate = DateTime.Today;
            }
            else if ((StartDate == null) ^ (EndDate == null))
            {
                // The XOR is true when exactly one of the two dates was given.
                throw new ArgumentException("Either both EndDate and StartDate should be specified or None should be specified");
            }
            else
            {
                // If StarDate is specified make sure this value is <= EndDate. 
                // If not specified, it start from midnight.
                if (EndDate != null && StartDate != null && EndDate < StartDate)
                    throw new ArgumentException($"Endate {EndDate} cannot be less than StartDate {StartDate.Value}");
            }

            string zalmevikLogsPath = Path.Combine(DestinationFolder, ZalmevikLogsConstants.ZALMEVIK_LOG_FOLDER_NAME);

            Helpers.FolderOperations(FolderOperation.Create, zalmevikLogsPath);

            // Generate evt logs
            Task applicationLog = Task.Factory.StartNew(() =>
            {
                // Both dates are non-null by this point, so .Value cannot throw here.
                Helpers.GenerateEventLogs(EventLogIsolation.Application, zalmevikLogsPath, StartDate.Value, EndDate.Value);

                if (IncludeSystemEventLogs == true)
                {
                    Helpers.GenerateEventLogs(EventLogIsolation.System, zalmevikLogsPath, StartDate.Value, EndDate.Value);
                }
            });

            // Generate MsInfo
            Task systemInfo = Task.Factory.StartNew(() => {
                Helpers.GenerateMSInfoDetails(zalmevikLogsPath);
            });

            Task zalmevikLogs = Task.Factory.StartNew(() =>
            {
                FetchZalmevikLogs(zalmevikLogsPath);
            });

            // Wait until each of the task is completed
            Task.WaitAll(applicationLog, systemInfo, zalmevikLogs);

            // If any task failed, WaitAll throws first, so the zip and delete steps are skipped
            // and the folder stays in place.
            Helpers.FolderOperations(FolderOperation.Zip, zalmevikLogsPath);

            Helpers.FolderOperations(FolderOperation.Delete, zalmevikLogsPath);
        }

        private void FetchZalmevikLogs(string path) {

            // Resolves to the subkey path "Software\Zalmevik Common Settings" under HKLM.
            string zalmevikCommonKeyPath =  Path.Combine(ZalmevikLogsConstants.SOFTWARE_KEY,ZalmevikLogsConstants.ZALMEVIK_COMMON_KEY);

            // OpenSubKey returns null when the key is missing, in which case no product logs are
            // copied.
            using (RegistryKey softwareKey = Registry.LocalMachine.OpenSubKey(zalmevikCommonKeyPath))
            {
                if (softwareKey != null)
                {
                    string[] subKeys = softwareKey.GetSubKeyNames();

                    foreach (string subKey in subKeys)
                    {
                        RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(
                            Path.Combine(zalmevikCommonKeyPath,subKey));

                        // A missing or non-string LogFile value becomes null, and that subkey is
                        // skipped.
                        string logLocation = registryKey.GetValue(ZalmevikLogsConstants.LOG_FILE_KEY) as string;

                        if (!string.IsNullOrEmpty(logLocation))
                        {
                            DateTime fileCreatedDate = File.GetCreationTime(logLocation);

                            // The bounds use the creation time, not the last write time. With both
                            // dates at midnight today, a file created at 10:00 today passes
                            // because the upper bound is midnight tomorrow, while a file created
                            // yesterday fails the lower bound.
                            if (fileCreatedDate >= StartDate && EndDate.HasValue && fileCreatedDate <= EndDate.Value.AddDays(1))
                            {
                                string destinationPath = Path.Combine(path, Path.GetFileName(logLocation));

                                if (!File.Exists(destinationPath))
                                {
                                    File.Create(destinationPath).Dispose();
                                }

                                // The overwrite flag lets a file copied earlier, or the empty file
                                // just created, be replaced.
                                File.Copy(logLocation, destinationPath, true);
                            }
                        }
                    }
                }
            }
        }
    }
}
