/*
 * Fetches a GP mode value from each available system on a background thread, then hands the
 * collected host-to-mode map to the settings store. StartFetchGpModeForTenants creates and runs
 * one worker. LoadWorker_DoWork queries the hosts one after another. LoadWorker_RunWorkerCompleted
 * saves the map and clears the worker field. CancelFetchGpMode only requests a stop, which the
 * loop notices before its next host.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Zalmevik.Garratia;
using Zalmevik.Dravonex.Rpc;
using Zalmevik.Cloud.Core;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Properties;
using Zalmevik.Cloud.Mobile.ProxyClient;
using Log = Zalmevik.Cloud.Mobile.ProxyClient.Log;
using Zalmevik.Cloud.iOS.Interfaces;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin
{
    public class FetchGpModeWorker
    {
        /// <summary>
        /// Non-null while a fetch is running; the completion handler resets it so a later start can
        /// run again.
        /// </summary>
        private BackgroundWorker m_loadWorker;

        public void StartFetchGpModeForTenants()
        {
            // A start while a fetch is running is ignored, not queued.
            if (m_loadWorker == null)
            {
                m_loadWorker = new BackgroundWorker {WorkerSupportsCancellation = true};
                m_loadWorker.DoWork += LoadWorker_DoWork;
                m_loadWorker.RunWorkerCompleted += LoadWorker_RunWorkerCompleted;
                m_loadWorker.RunWorkerAsync();
            }
        }

        public void CancelFetchGpMode()
        {
            if (m_loadWorker != null && m_loadWorker.IsBusy)
            {
                // Cancellation is cooperative, so a call already in progress to a host finishes
                // first.
                m_loadWorker.CancelAsync();
                return;
            }
        }

        private void LoadWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // RunWorkerCompletedEventArgs.Result throws when the run was cancelled or failed, so
            // the map is read only after a normal completion; a cancelled fetch writes nothing.
            if (e.Cancelled || e.Error != null)
            {
                if (e.Error != null)
                {
                    Log.Error("Error occurred when loading GpMode: {0}", e.Error);
                }
            }
            else
            {
                var gpModePairs = e.Result as Dictionary<string, string>;
                try
                {
                    // Exceptions that the settings layer rethrows are logged here and do not
                    // escape the completion handler.
                    Settings.SetGpModeForTenants(gpModePairs);
                }
                catch (Exception ex)
                {
                    Log.Error("Error occurred when writing GpMode to registry: {0}", ex);
                }
            }

            m_loadWorker = null;
            return;
        }

        /// <summary>
        /// in running thread to get GpMode
        /// </summary>
        private void LoadWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;
            Dictionary<string, string> gpMode = new Dictionary<string, string>();

            foreach (var host in InternalProxyClient.GetAvailableSystemIds())
            {
                try
                {
                    // Checked before each host, so a cancel skips the remaining hosts and discards
                    // those already collected.
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }
                    var result = InternalProxyClient.ExecuteCall<IiOSInternalProxy>(host, channel => channel.GetGPMode()) as ConfiguredGPModeResult;
                    // Add throws on a repeated host id; the general handler below logs that and
                    // the loop moves on to the next host.
                    gpMode.Add(host, result.GPMode);
                }
                catch (ZalmevikException ex)
                {
                    // Known inner causes are replaced by a localized message for the log; any
                    // other inner exception keeps the original exception as the detail.
                    ZalmevikException detail = ex;
                    if (ex.InnerException != null)
                    {
                        if (ex.InnerException is RpcClientCredentialValidationException)
                        {
                            detail = new ZalmevikException(Resources.PERMISSION_DENIED);
                        }
                        else if (ex.InnerException is RemoteProcedureNotFoundException)
                        {
                            detail = new ZalmevikException(Resources.REMOTE_PROCEDURE_NOT_FOUND);
                        }
                    }
                    Log.Error("Error occurred while fetching GpMode for {0}.\nDetails: {1}", host, detail);
                }
                catch (Exception ex)
                {
                    Log.Error("Error occurred while fetching GpMode for {0}.\nDetails: {1}", host, ex);
                }
            }
            // Contains only hosts whose call succeeded; with no hosts an empty map is stored.
            e.Result = gpMode;
            return;
        }
    }
}
