using System;
using System.IO;
using Microsoft.Win32;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// The agent's hooks into Explorer: the "run with vaulted account" entry of the context menu of
    /// every file, and the "run as role" verb on programs, shortcuts and scripts
    /// (HKLM\SOFTWARE\Classes\&lt;class&gt;\shell\&lt;verb&gt;), which stands only while the computer is in a
    /// zone; ChangeZone leaves them to its caller.
    /// </summary>
    public static class ManageHooks
    {
        private const string RUN_VAULTED_SHELL_KEY = @"SOFTWARE\Classes\*\shell\RunVaulted";
        private const string RUN_VAULTED_EXE = "RunAsAlternateAccountDialog.exe";
        private const string RUN_AS_ROLE_VERB = "DirectAuthorizeRunAsRole";
        private static readonly string[] HookedClasses = { "exefile", "lnkfile", "mscfile", "batfile", "cmdfile", "Microsoft.PowerShellScript.1" };

        /// <summary>
        /// Adds (enable) or removes the context menu entry that opens the file with the run vaulted
        /// dialog of the agent's folder.
        /// </summary>
        public static void ChangeRunVaultedRegistry(bool enable)
        {
            if (!enable)
            {
                Registry.LocalMachine.DeleteSubKeyTree(RUN_VAULTED_SHELL_KEY, false);
                Log.Verbose("Removed run vaulted shell entry");
                return;
            }
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, RUN_VAULTED_EXE);
            using (RegistryKey shell = Registry.LocalMachine.CreateSubKey(RUN_VAULTED_SHELL_KEY))
            using (RegistryKey command = shell.CreateSubKey("command"))
            {
                shell.SetValue(null, "Run with vaulted account");
                command.SetValue(null, "\"" + exe + "\" \"%1\"");
            }
            Log.Verbose("Added run vaulted shell entry for {0}", exe);
        }

        /// <summary>
        /// Removes the zone's hooks (after leaving the zone).
        /// </summary>
        public static void UnregisterHooks()
        {
            foreach (string cls in HookedClasses)
            {
                string key = @"SOFTWARE\Classes\" + cls + @"\shell\" + RUN_AS_ROLE_VERB;
                try
                {
                    Registry.LocalMachine.DeleteSubKeyTree(key, false);
                }
                catch (Exception e)
                {
                    Log.Warning("Failed to unregister hook {0}: {1}", key, e.Message);
                }
            }
        }
    }
}
