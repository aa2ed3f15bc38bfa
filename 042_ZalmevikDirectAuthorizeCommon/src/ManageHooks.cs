using System;
using System.IO;
using Microsoft.Win32;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// Explorer hooks of the agent: the "run with vaulted account" entry of the context menu of
    /// every file.
    /// </summary>
    public static class ManageHooks
    {
        private const string RUN_VAULTED_SHELL_KEY = @"SOFTWARE\Classes\*\shell\RunVaulted";
        private const string RUN_VAULTED_EXE = "RunAsAlternateAccountDialog.exe";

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
    }
}
