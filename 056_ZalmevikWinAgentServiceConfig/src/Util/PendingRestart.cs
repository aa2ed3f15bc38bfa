using System;
using Microsoft.Win32;

namespace Zalmevik.WinAgent.ServiceConfig.Util
{
    /// <summary>
    /// Tells whether the computer waits for a restart before a zone change takes effect: Windows
    /// records a pending restart (component servicing, or files to replace at boot).
    /// </summary>
    public static class PendingRestart
    {
        public static bool IsRequiredRebootForZone()
        {
            using (RegistryKey cbs = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing\RebootPending"))
            {
                if (cbs != null) return true;
            }
            using (RegistryKey sessionManager = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager"))
            {
                return sessionManager != null && sessionManager.GetValue("PendingFileRenameOperations") != null;
            }
        }
    }
}
