using System;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Mdm.Config
{
    static class Program
    {
        /// <summary>
        /// Runs the auto personalization once for the signed-in user, logging to the agent's
        /// mailslot at the agent's logging level.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Log.Listeners.Add(new MailSlotTraceListener("MDM configuration", "ZALMEVIK_DIRECTAUTHORIZE_AGENT"));
            Log.LoggingLevel = AgentSettings.LoggingLevel;

            new AutoPersonalize().Run();
        }
    }
}
