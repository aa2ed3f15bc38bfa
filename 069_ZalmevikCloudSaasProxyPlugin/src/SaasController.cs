using Zalmevik.Cloud.Core.ProxyLib;
using System.Collections.Generic;
using LogManager = log4net.LogManager;
using ILog = log4net.ILog;
using Saas.Common;

namespace Zalmevik.Cloud.Saas.ProxyPlugin
{
    public class SaasController : CloudOnlyRpcController, ICloudToProxy
    {
        private static Dictionary<string, string> s_settings = null;
        private static object s_lock = new object();

        /// <summary>
        /// Only a changed dictionary triggers a restart; the comparison and assignment are done
        /// under the lock so concurrent pushes restart once.
        /// </summary>
        public void SetConfig(Dictionary<string, string> dict)
        {
            bool restart = false;
            lock (s_lock)
            {
                if (SettingsChanged(dict, s_settings))
                {
                    s_settings = dict;
                    restart = true;
                }
            }

            // The restart runs outside the lock, so two changed pushes can restart the host
            // concurrently.
            if (restart)
            {
                // restart the plugin with the new settings.
                FedServerHost.HeresYourSettings(dict);
            }
        }
    }
}
