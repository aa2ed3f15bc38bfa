using System;
using System.Diagnostics;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAudit.Wash
{
    /// <summary>
    /// The in-session recorder processes (wash.exe) that the wash module starts.
    /// </summary>
    public static class WashManager
    {
        internal const string WASH_PROCESS_NAME = "wash";

        /// <summary>
        /// Ends the recorders still running from an earlier agent process (or left by stopped
        /// sessions); each that cannot be ended is logged and left.
        /// </summary>
        public static void StopAllOrphanedWashesIfAny()
        {
            foreach (Process wash in Process.GetProcessesByName(WASH_PROCESS_NAME))
            {
                using (wash)
                {
                    try
                    {
                        Log.Information("Stopping orphaned wash process {0} in session {1}", wash.Id, wash.SessionId);
                        wash.Kill();
                    }
                    catch (Exception e)
                    {
                        Log.Warning("Unable to stop wash process {0}: {1}", wash.Id, e.Message);
                    }
                }
            }
        }
    }
}
