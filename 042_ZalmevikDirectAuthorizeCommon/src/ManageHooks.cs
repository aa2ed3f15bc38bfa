using System;
using Microsoft.Win32;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// The agent's hooks into Explorer: the "run as role" verb on programs, shortcuts and scripts
    /// (HKLM\SOFTWARE\Classes\&lt;class&gt;\shell\&lt;verb&gt;). They stand only while the computer is in a
    /// zone; ChangeZone leaves them to its caller.
    /// </summary>
    public static class ManageHooks
    {
        private const string RUN_AS_ROLE_VERB = "DirectAuthorizeRunAsRole";
        private static readonly string[] HookedClasses = { "exefile", "lnkfile", "mscfile", "batfile", "cmdfile", "Microsoft.PowerShellScript.1" };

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
