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

            // The restart runs under the lock with the latest settings, so two changed pushes
            // cannot restart the host concurrently.
            if (restart)
            {
                lock (s_lock)
                {
                    // restart the plugin with the new settings.
                    FedServerHost.HeresYourSettings(s_settings);
                }
            }
        }
    }
}
