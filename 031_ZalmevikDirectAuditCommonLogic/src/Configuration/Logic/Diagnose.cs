using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Text;

using Zalmevik.Garratia;
using Zalmevik.DirectAudit.Common.Logic;

namespace Zalmevik.DirectAudit.Configuration.Logic
{
    /// <summary>
    /// What is diagnosed: the diagnostics run itself (the agent's diagnostics service), the
    /// agent, the reporting service, or the audit and monitoring service of the DirectAuthorize
    /// agent.
    /// </summary>
    public enum DiagnoseType
    {
        Diagnose,
        Agent,
        ReportingService,
        AUDIT_AND_MONITORING,
    }

    /// <summary>
    /// The facts the configuration tools and the agent report about this machine (service
    /// state, offline storage, disk, network), and the start and stop of the diagnostics
    /// service that writes the agent's report to the diagnose pipe.
    /// </summary>
    public partial class Diagnose : IDisposable
    {
        /// <summary>
        /// The service (002) that runs the agent diagnostics as LocalSystem.
        /// </summary>
        public const string DIAGNOSTICS_SERVICE_NAME = "dadiag";

        private static readonly TimeSpan WaitTimeout = TimeSpan.FromSeconds(30);

        private readonly DiagnoseType m_type;
        private readonly Service m_service;

        public Diagnose(DiagnoseType type)
        {
            m_type = type;
            m_service = new Service(type == DiagnoseType.ReportingService ? CollectorSettings.ServiceName : AgentSettings.ServiceName);
        }

        /// <summary>
        /// The state of the diagnosed service, as text.
        /// </summary>
        public string CurrentServiceStatus
        {
            get { return m_service.Status.ToString(); }
        }

        /// <summary>
        /// Whether the diagnosed service runs, so that its live state can be asked.
        /// </summary>
        public bool CanConnectToService
        {
            get { return m_service.Status == ServiceStatus.Running; }
        }

        /// <summary>
        /// Starts the diagnostics. As a service (the agent's diagnostics, which must run as
        /// LocalSystem) the diagnostics service is started; else the diagnostics program in
        /// directory is run. Either writes its report to the pipe the calling dialog serves.
        /// </summary>
        public void ShowDiagnostics(string directory, bool asService)
        {
            Log.Verbose("Start {0} diagnostics (directory: {1}, service: {2})", m_type, directory, asService);
            if (asService)
            {
                using (ServiceController controller = new ServiceController(DIAGNOSTICS_SERVICE_NAME))
                {
                    if (controller.Status != ServiceControllerStatus.Stopped)
                    {
                        controller.Stop();
                        controller.WaitForStatus(ServiceControllerStatus.Stopped, WaitTimeout);
                    }
                    controller.Start();
                    controller.WaitForStatus(ServiceControllerStatus.Running, WaitTimeout);
                }
            }
            else
            {
                Process.Start(Path.Combine(directory, DIAGNOSTICS_SERVICE_NAME + ".exe"), m_type.ToString()).Dispose();
            }
        }

        /// <summary>
        /// Stops the agent's diagnostics service.
        /// </summary>
        public static void KillAgentDiagnostics()
        {
            StopService(DIAGNOSTICS_SERVICE_NAME);
        }

        /// <summary>
        /// Ends the collector's diagnostics program.
        /// </summary>
        public static void KillCollectorDiagnostics()
        {
            KillProcesses(DIAGNOSTICS_SERVICE_NAME);
        }

        /// <summary>
        /// Ends the audit management server's diagnostics program.
        /// </summary>
        public static void KillAuditManagementServerDiagnostics()
        {
            KillProcesses(DIAGNOSTICS_SERVICE_NAME);
        }

        private static void StopService(string name)
        {
            try
            {
                using (ServiceController controller = new ServiceController(name))
                {
                    if (controller.Status != ServiceControllerStatus.Stopped)
                    {
                        controller.Stop();
                    }
                }
            }
            catch (Exception e)
            {
                ZalmevikException.RethrowTerminationException(e);
                Log.Warning("Failed to stop {0}: {1}", name, e.Message);
            }
        }

        private static void KillProcesses(string name)
        {
            foreach (Process process in Process.GetProcessesByName(name))
            {
                try
                {
                    process.Kill();
                }
                catch (Exception e)
                {
                    ZalmevikException.RethrowTerminationException(e);
                    Log.Warning("Failed to end {0} ({1}): {2}", name, process.Id, e.Message);
                }
                process.Dispose();
            }
        }

        /// <summary>
        /// Size of the agent's offline storage (the files of the spool folder), in KB.
        /// </summary>
        public static double OfflineStorageSizeInKB
        {
            get
            {
                long size = 0;
                string spool = AgentSettings.SpoolDir;
                if (!string.IsNullOrEmpty(spool) && Directory.Exists(spool))
                {
                    foreach (string file in Directory.GetFiles(spool, "*", SearchOption.AllDirectories))
                    {
                        size += new FileInfo(file).Length;
                    }
                }
                return size / 1024.0;
            }
        }

        /// <summary>
        /// The offline storage size, as text.
        /// </summary>
        public static string OffLineStorageSize
        {
            get { return string.Format(CultureInfo.CurrentCulture, "{0:N0} KB", OfflineStorageSizeInKB); }
        }

        /// <summary>
        /// Free space of the spool folder's drive, in percent of its size.
        /// </summary>
        public static double FreeDiskSpaceInPercentage
        {
            get
            {
                DriveInfo drive = GetDrive(AgentSettings.SpoolDir);
                return drive.TotalSize == 0 ? 0 : drive.AvailableFreeSpace * 100.0 / drive.TotalSize;
            }
        }

        /// <summary>
        /// Whether the spool folder's drive has less free space than the agent's threshold.
        /// </summary>
        public static bool DriveOverFreeSpaceThreshold
        {
            get { return FreeDiskSpaceInPercentage < AgentSettings.DiskCheckThreshold * 100; }
        }

        /// <summary>
        /// The space the files of a folder take on its drive (whole allocation clusters).
        /// </summary>
        public static string GetDriverClusterValue(string path)
        {
            long cluster = 4096;
            long size = 0;
            if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
            {
                foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
                {
                    long length = new FileInfo(file).Length;
                    size += (length + cluster - 1) / cluster * cluster;
                }
            }
            return string.Format(CultureInfo.CurrentCulture, "{0:N0} KB", size / 1024);
        }

        /// <summary>
        /// The drive of a folder: its name, free space and size.
        /// </summary>
        public static string GetDriverInfo(string path)
        {
            DriveInfo drive = GetDrive(path);
            return string.Format(CultureInfo.CurrentCulture, "{0} {1:N0} MB free of {2:N0} MB ({3:0.0}%)",
                drive.Name, drive.AvailableFreeSpace / (1024 * 1024), drive.TotalSize / (1024 * 1024),
                drive.TotalSize == 0 ? 0 : drive.AvailableFreeSpace * 100.0 / drive.TotalSize);
        }

        private static DriveInfo GetDrive(string path)
        {
            string full = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path);
            DriveInfo best = null;
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.IsReady && full.StartsWith(drive.RootDirectory.FullName, StringComparison.OrdinalIgnoreCase) &&
                    (best == null || drive.RootDirectory.FullName.Length > best.RootDirectory.FullName.Length))
                {
                    best = drive;
                }
            }
            return best ?? new DriveInfo(Path.GetPathRoot(full));
        }

        /// <summary>
        /// This machine's IPv4 addresses.
        /// </summary>
        public static string CurrentMachineIP
        {
            get
            {
                StringBuilder addresses = new StringBuilder();
                foreach (IPAddress address in Dns.GetHostAddresses(Dns.GetHostName()))
                {
                    if (address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        if (addresses.Length > 0)
                        {
                            addresses.Append(", ");
                        }
                        addresses.Append(address);
                    }
                }
                return addresses.ToString();
            }
        }

        /// <summary>
        /// The domain this machine is joined to (empty: none).
        /// </summary>
        public static string CurrentDomain
        {
            get
            {
                try
                {
                    return SystemInfo.GetDomainName() ?? string.Empty;
                }
                catch (Exception e)
                {
                    ZalmevikException.RethrowTerminationException(e);
                    return string.Empty;
                }
            }
        }

        public void Dispose()
        {
        }
    }
}
