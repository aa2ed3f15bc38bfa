using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Zalmevik.Cloud.Core;
using Zalmevik.Cloud.Core.Interfaces;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    /// <summary>
    /// The admin tools' side of the updater (074 AutoUpdateModel, the snap-in tray and the
    /// connector settings UI): the installer location comes from a connector through its internal
    /// RPC (IInternalProxy.GetAutoUpdateLocation); the offered version is read from the installer's
    /// file name, its size and date from the web server.
    /// </summary>
    public partial class AutoUpdater
    {
        // The installer runs quietly, so the tools show their own progress window meanwhile.
        private const string InstallerArguments = "/i \"{0}\" /qn /norestart";

        private readonly bool m_localProxy;
        private readonly Version m_currentVersion;
        private CancellationTokenSource m_busy;
        private string m_downloadedFile;

        public class CompletedEventArgs : AsyncCompletedEventArgs
        {
            public CompletedEventArgs(Exception error, bool cancelled) : base(error, cancelled, null) { }
        }

        public class UpdateFoundEventArgs : EventArgs
        {
            public Version Version { get; set; }
            public DateTime PostedDate { get; set; }
            public long FileSize { get; set; }
        }

        public class UpdateStartingEventArgs : EventArgs
        {
            public string Installer { get; set; }
        }

        public class DownloadProgressEventArgs : EventArgs
        {
            public int ProgressPercentage { get; set; }
        }

        public event EventHandler<CompletedEventArgs> CheckForUpdateCompleted;
        public event EventHandler<CompletedEventArgs> DownloadUpdateCompleted;
        public event EventHandler<UpdateFoundEventArgs> UpdateFound;
        public event EventHandler<UpdateStartingEventArgs> UpdateStarting;
        public event EventHandler<DownloadProgressEventArgs> DownloadUpdateProgressChanged;

        private AutoUpdater(bool localProxy, Version currentVersion)
        {
            m_localProxy = localProxy;
            m_currentVersion = currentVersion;
        }

        /// <summary>
        /// For the snap-in: asks the connector found in the directory.
        /// </summary>
        public static AutoUpdater GetForMmcSnapin()
        {
            var updater = new AutoUpdater(false, Assembly.GetCallingAssembly().GetName().Version);
            updater.UpdateLocation = updater.GetUpdateLocation();
            return updater;
        }

        /// <summary>
        /// For the connector settings UI on the connector's machine. Throws ProxyNotFoundException
        /// while the local connector does not answer.
        /// </summary>
        public static AutoUpdater GetForProxyUI()
        {
            var updater = new AutoUpdater(true, Assembly.GetCallingAssembly().GetName().Version);
            updater.UpdateLocation = updater.GetUpdateLocation();
            return updater;
        }

        /// <summary>
        /// The installer runs without its own UI (/qn), so the caller shows a progress window.
        /// </summary>
        public static bool IsSelfUpdateProgressWindowRequired()
        {
            return InstallerArguments.Contains("/qn");
        }

        public bool IsBusy { get { return m_busy != null; } }

        public string UpdateLocation { get; private set; }

        public Version CurrentVersion { get { return m_currentVersion; } }

        public Version LatestVersion { get; private set; }

        private string GetUpdateLocation()
        {
            var parameters = new Dictionary<string, string>
            {
                { "ProductVersion", m_currentVersion.ToString() },
                { "ProxyGuid", Settings.ProxyGuid.ToString() }
            };
            var result = InternalProxyClient.ExecuteCall<IInternalProxy>(Settings.ProxyGuid.ToString(),
                channel => channel.GetAutoUpdateLocation(parameters), m_localProxy);
            ProxyExceptionHandler.HandleAuthorizedActionResult(result.Code);
            return ((UpdateLocationActionResult)result).Value;
        }

        public void CheckForUpdateAsync()
        {
            var cts = Begin();
            Task.Run(() =>
            {
                Exception error = null;
                try
                {
                    UpdateLocation = GetUpdateLocation();
                    LatestVersion = null;
                    if (!string.IsNullOrEmpty(UpdateLocation))
                    {
                        var match = Regex.Match(Path.GetFileName(new Uri(UpdateLocation).LocalPath), @"\d+(\.\d+){1,3}");
                        if (match.Success)
                        {
                            LatestVersion = new Version(match.Value);
                            var request = WebRequest.Create(UpdateLocation);
                            request.Method = "HEAD";
                            using (var response = request.GetResponse())
                            {
                                cts.Token.ThrowIfCancellationRequested();
                                var lastModified = response.Headers[HttpResponseHeader.LastModified];
                                var found = UpdateFound;
                                if (found != null)
                                    found(this, new UpdateFoundEventArgs
                                    {
                                        Version = LatestVersion,
                                        FileSize = response.ContentLength,
                                        PostedDate = lastModified == null ? DateTime.Now : DateTime.Parse(lastModified)
                                    });
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    error = e;
                }
                End(CheckForUpdateCompleted, cts, error);
            });
        }

        public Task DownloadUpdateAsync()
        {
            var cts = Begin();
            string installer = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(UpdateLocation).LocalPath));
            var client = new WebClient();
            cts.Token.Register(client.CancelAsync);
            client.DownloadProgressChanged += (s, e) =>
            {
                var progress = DownloadUpdateProgressChanged;
                if (progress != null)
                    progress(this, new DownloadProgressEventArgs { ProgressPercentage = e.ProgressPercentage });
            };
            return client.DownloadFileTaskAsync(UpdateLocation, installer).ContinueWith(t =>
            {
                client.Dispose();
                if (t.Exception == null && !cts.IsCancellationRequested)
                    m_downloadedFile = installer;
                End(DownloadUpdateCompleted, cts, t.Exception == null ? null : t.Exception.InnerException);
            });
        }

        public void CancelAsync()
        {
            var cts = m_busy;
            if (cts != null)
                cts.Cancel();
        }

        /// <summary>
        /// Starts the downloaded installer.
        /// </summary>
        public void ApplyUpdate()
        {
            if (m_downloadedFile == null)
                throw new InvalidOperationException("No update has been downloaded.");
            var starting = UpdateStarting;
            if (starting != null)
                starting(this, new UpdateStartingEventArgs { Installer = m_downloadedFile });
            Process.Start(new ProcessStartInfo("msiexec.exe", string.Format(InstallerArguments, m_downloadedFile)) { UseShellExecute = false });
        }

        private CancellationTokenSource Begin()
        {
            var cts = new CancellationTokenSource();
            if (Interlocked.CompareExchange(ref m_busy, cts, null) != null)
                throw new InvalidOperationException("The updater is busy.");
            return cts;
        }

        // Not busy any more when the completion is raised, so its handlers may start the next step.
        private void End(EventHandler<CompletedEventArgs> completed, CancellationTokenSource cts, Exception error)
        {
            m_busy = null;
            if (completed != null)
                completed(this, new CompletedEventArgs(cts.IsCancellationRequested ? null : error, cts.IsCancellationRequested));
        }
    }
}
