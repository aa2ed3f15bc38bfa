using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Claims;
using System.Security.Principal;
using System.ServiceProcess;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Wrapper.Common
{
    /// <summary>
    /// Start-up checks the DirectAuthorize wrappers (network manager, feature manager) share:
    /// administrator state, the run-as-role relaunch and the services they need.
    /// </summary>
    public static class Helpers
    {
        /// <summary>
        /// Argument that keeps a wrapper from relaunching itself through run-as-role.
        /// </summary>
        public const string NoRunasRoleArgument = "/norunasrole";

        /// <summary>
        /// The run-as-role dialog (096), installed beside the wrappers.
        /// </summary>
        private const string RunAsRoleDialogExe = "RunAsRoleDialog.exe";

        private static readonly SecurityIdentifier s_administrators = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);

        /// <summary>
        /// Processes of the Windows tools that add or remove roles and features.
        /// </summary>
        private static readonly string[] s_addRemoveFeatureTools = { "ServerManager", "ServerManagerCmd", "OptionalFeatures" };

        /// <summary>
        /// The user belongs to Administrators, even where UAC leaves the group deny-only in the
        /// unelevated token.
        /// </summary>
        public static bool IsUserInAdminGroup()
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                return identity.Claims.Any(c => (c.Type == ClaimTypes.GroupSid || c.Type == ClaimTypes.DenyOnlySid) && c.Value == s_administrators.Value);
            }
        }

        /// <summary>
        /// The process runs with Administrators enabled (elevated).
        /// </summary>
        public static bool IsRunAsAdmin()
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        public static bool HasArgumentNoRunasRole(string[] args)
        {
            return args != null && args.Any(a => string.Equals(a, NoRunasRoleArgument, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The process was started by the run-as-role dialog: the agent starts the role's
        /// process with the dialog as its parent.
        /// </summary>
        public static bool IsCurrentProcessRunAsRole()
        {
            try
            {
                int id = Process.GetCurrentProcess().Id;
                using (var searcher = new ManagementObjectSearcher(string.Format("SELECT ParentProcessId FROM Win32_Process WHERE ProcessId={0}", id)))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        int parentId = Convert.ToInt32(obj["ParentProcessId"]);
                        using (Process parent = Process.GetProcessById(parentId))
                        {
                            return string.Equals(parent.ProcessName + ".exe", RunAsRoleDialogExe, StringComparison.OrdinalIgnoreCase);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Verbose("Cannot get the parent process: {0}", e.Message);
            }
            return false;
        }

        /// <summary>
        /// Hands the application to the run-as-role dialog, which asks for a role and has the
        /// agent start it under that role.
        /// </summary>
        public static void StartApplicationRunAsRole(string application)
        {
            string dialog = Path.Combine(Path.GetDirectoryName(application), RunAsRoleDialogExe);
            Log.Information("Start '{0}' through {1}", application, dialog);
            try
            {
                Process.Start(dialog, string.Format("\"{0}\" {1}", application, NoRunasRoleArgument));
            }
            catch (Exception e)
            {
                throw new ApplicationException(string.Format("Cannot start '{0}': {1}", dialog, e.Message), e);
            }
        }

        /// <summary>
        /// Another tool that adds or removes roles and features is running; the message names it.
        /// </summary>
        public static bool IsAddRemoveRolesOrFeaturesRunning(out string applicationName)
        {
            applicationName = null;
            foreach (string tool in s_addRemoveFeatureTools)
            {
                Process[] processes = Process.GetProcessesByName(tool);
                if (processes.Length > 0)
                {
                    applicationName = string.Format("{0} is running. Close it before adding or removing roles and features.", tool);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The Windows Management Instrumentation service is running.
        /// </summary>
        public static bool IsWmiRunning()
        {
            try
            {
                using (var service = new ServiceController("Winmgmt"))
                {
                    return service.Status == ServiceControllerStatus.Running;
                }
            }
            catch (Exception e)
            {
                Log.Warning("Cannot query the WMI service: {0}", e.Message);
                return false;
            }
        }
    }
}
