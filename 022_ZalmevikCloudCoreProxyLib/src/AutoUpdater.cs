using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using log4net;
using Zalmevik.Cloud.Core.Interfaces;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    /// <summary>
    /// Updates the connector: asks where the current installer is (the DefaultAutoUpdateLocation
    /// setting, else the cloud), downloads it and runs it with msiexec. No location means no
    /// update is offered.
    /// </summary>
    public partial class AutoUpdater
    {
        private static readonly ILog s_logger = LogManager.GetLogger("AutoUpdater");

        private readonly CancellationToken m_cancelToken;

        private AutoUpdater(CancellationToken cancelToken)
        {
            m_cancelToken = cancelToken;
        }

        public static AutoUpdater Create(CancellationToken cancelToken)
        {
            return new AutoUpdater(cancelToken);
        }

        /// <summary>
        /// Raised once the installer is downloaded, just before it is started.
        /// </summary>
        public event EventHandler UpdateStarted;

        public void Update()
        {
            string location = Settings.DefaultAutoUpdateLocation;
            if (string.IsNullOrEmpty(location))
            {
                var parameters = new Dictionary<string, string>
                {
                    { "ProductVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString() },
                    { "ProxyGuid", Settings.ProxyGuid.ToString() }
                };
                ServiceCallHelper.ExecuteCloudRpc<ICoreService>(channel => location = channel.GetSoftwareUpdateLocation(parameters));
            }
            if (string.IsNullOrEmpty(location))
            {
                s_logger.Debug("No update offered");
                return;
            }
            m_cancelToken.ThrowIfCancellationRequested();

            string installer = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(location).LocalPath));
            s_logger.InfoFormat("Downloading update from {0} to {1}", location, installer);
            using (var client = new WebClient())
            {
                client.DownloadFile(location, installer);
            }
            m_cancelToken.ThrowIfCancellationRequested();

            var started = UpdateStarted;
            if (started != null)
                started(this, EventArgs.Empty);
            s_logger.InfoFormat("Starting installer {0}", installer);
            Process.Start(new ProcessStartInfo("msiexec.exe", string.Format("/i \"{0}\" /qn /norestart", installer)) { UseShellExecute = false });
        }
    }
}
