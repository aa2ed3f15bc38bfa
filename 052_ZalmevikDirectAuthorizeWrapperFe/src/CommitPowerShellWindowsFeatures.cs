using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Threading;

using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Wrapper.Feature.Common
{
    /// <summary>
    /// Commit raw PowerShell feature with PowerShell cmdlets
    /// </summary>
    class CommitPowerShellWindowsFeatures : ICommitWindowsFeatures
    {
        /// <summary>
        /// progress change event handler object
        /// </summary>
        public event CommitProgressChangedEventHandler ProgressChanged = delegate (object o, CommitProgressChangedEventArgs e) { /* do nothing */ };

        /// <summary>
        /// Features that may have to be installed first on Windows 7; each is matched by name or
        /// display name against the estimation messages.
        /// </summary>
        private static readonly FeatureObject[] PREREQUISITE_FEATURES = new FeatureObject[]
        {
            new FeatureObject("RSAT-Bitlocker-RecPwd", "BitLocker Recovery Password Viewer")
        };

        /// <summary>
        /// Serializes cmdlet runs so that m_ps refers to a single running PowerShell at a time, as
        /// the progress handler relies on.
        /// </summary>
        private object m_lock = new object();

        /// <summary>
        /// Install Windows features
        /// </summary>
        /// <param name="features">Features to be installed</param>
        /// <param name="isEstimate">Whether just estimate the installation</param>
        /// <param name="source">Source of feature installation files</param>
        /// <returns>Feature commit result object</returns>
        public ICommitResult Install(IEnumerable<WindowsFeature> features, bool isEstimate, string source)
        {
            ICommitResult result = null;
            var errors = new List<ErrorRecord>();
            var warnings = new List<WarningRecord>();
            var messages = new List<string>();

            var psos = new List<PSObject>();
            var psos_prereq = new List<PSObject>();

            Log.Verbose("Install Windows features using PowerShell{0}...", isEstimate ? " (estimation) " : string.Empty);
            string[] featureNames = CheckFeaturesParam(features);
            var parameters = ComposeParameters(featureNames, isEstimate, source);

            var osv = Environment.OSVersion;
            // Only a real install on OS version 6.1 runs the extra estimation pass to find missing
            // prerequisites.
            if (!isEstimate && osv.Version.Major == 6 && osv.Version.Minor == 1)
            {
                // We need to detect whether prerequisite features are missing to support Windows 7 SP0 x64.
                // However PS cmdlet doesn't have such information. So let's run an estimation to get which features are missing.
                IList<PSObject> psresult_est;
                List<ErrorRecord> errors_est;
                List<WarningRecord> warnings_est;
                List<string> messages_est;
                var parameters_est = ComposeParameters(featureNames, true, source);
                ICommitResult result_est = null;
                psresult_est = RunServerManagerPsScript("Add-WindowsFeature", parameters_est, out errors_est, out warnings_est, out messages_est);
                // A missing or empty estimation result is treated like a failed install, so the
                // real install is never attempted.
                if (psresult_est == null || psresult_est.Count == 0)
                {
                    Log.Warning("No result is returned from Add-WindowsFeature");
                    throw new ApplicationException("No feature operation result is returned from commiting features.");
                }
                result_est = CommitPowerShellResult.Create(psresult_est[0], errors_est, warnings_est, messages_est);
                foreach(var message in result_est.Messages)
                {
                    // Only lines carrying the "What if" or "WhatIf" prefix describe planned
                    // changes; all other host output is ignored here.
                    if (!(message.StartsWith("What if: ", System.StringComparison.OrdinalIgnoreCase)
                        || message.StartsWith("WhatIf: ", System.StringComparison.OrdinalIgnoreCase)))
                    {
                        continue;
                    }
                    foreach (var feature in PREREQUISITE_FEATURES)
                    {
                        if (message.Contains(feature.Name)
                            || message.Contains(feature.DisplayName))
                        {
                            // Each matched prerequisite is installed straight away, without
                            // WhatIf, before the requested features, and its records go into the
                            // shared lists.
                            var parameters_prereq = ComposeParameters(new string[] { feature.Name }, false, source);
                            // missing prerequisite features
                            psos_prereq.AddRange(RunServerManagerPsScriptEx("Add-WindowsFeature", parameters_prereq,
                                warnings: ref warnings, errors: ref errors, messages: ref messages));
                        }
                    }
                }
            }
            // The requested features are installed after any prerequisites, so the shared lists
            // hold prerequisite records followed by main records.
            psos.AddRange(RunServerManagerPsScriptEx("Add-WindowsFeature", parameters, ref errors, ref warnings, ref messages));
            if (psos.Count == 0)
            {
                Log.Warning("No result is returned from Add-WindowsFeature");
                throw new ApplicationException("No feature operation result is returned from commiting features.");
            }
            // Only the first object is used when there are no prerequisites, so any extra objects
            // are logged but otherwise ignored.
            if (psos.Count > 1)
            {
                Log.Warning("More than 1 results are returned from Add-WindowsFeature");
            }
            // Prerequisite results are appended after the main result, and the list overload
            // merges success, restart state and exit codes across all of them.
            if (psos_prereq.Count > 0)
            {
                psos.AddRange(psos_prereq);
                result = CommitPowerShellResult.Create(psos, errors, warnings, messages);
            }
            else
            {
                result = CommitPowerShellResult.Create(psos[0], errors, warnings, messages);
            }
            return result;
        }

        /// <summary>
        /// Uninstall Windows features
        /// </summary>
        /// <param name="features">Features to be uninstalled</param>
        /// <param name="isEstimate">Whether just estimate the uninstallation</param>
        /// <returns>Feature commit result object</returns>
        public ICommitResult Uninstall(IEnumerable<WindowsFeature> features, bool isEstimate)
        {
            ICommitResult result = null;

            Log.Verbose("Uninstall Windows features using PowerShell{0}...", isEstimate ? " (estimation)" : string.Empty);

            string[] featureNames = CheckFeaturesParam(features);
            var parameters = ComposeParameters(featureNames, isEstimate);
            // A new session is used, so errors, warnings and messages hold only this run's output.
            IList<PSObject> psos = RunServerManagerPsScript("Remove-WindowsFeature", parameters, out var errors, out var warnings, out var messages);
            if (psos == null || psos.Count == 0)
            {
                Log.Warning("No result is returned from Remove-WindowsFeature");
                throw new ApplicationException("No feature operation result is returned from commiting features.");
            }
            if (psos.Count > 1)
            {
                Log.Warning("More than 1 results are returned from Remove-WindowsFeature");
            }
            result = CommitPowerShellResult.Create(psos[0], errors, warnings, messages);
            return result;
        }

        /// <summary>
        /// verify feature parameter is valid
        /// </summary>
        /// <param name="features">Features to be committed</param>
        /// <returns>Names of the features</returns>
        private string[] CheckFeaturesParam(IEnumerable<WindowsFeature> features)
        {
            if (features == null)
            {
                throw new ArgumentNullException("features");
            }
            string[] featureNames = features.Select(feature => feature.Name).ToArray();
            if (featureNames.Length == 0)
            {
                throw new ArgumentException("Must specify at least one feature");
            }
            return featureNames;
        }

        /// <summary>
        /// compose commandlet parameters
        /// </summary>
        /// <param name="featureNames">Names of the features</param>
        /// <param name="isEstimate">Whether just estimate the operation</param>
        /// <param name="source">Source of feature installation files</param>
        /// <returns>Parameters of the commandlet</returns>
        private Dictionary<string, object> ComposeParameters(string[] featureNames,
            bool isEstimate, string source = null)
        {
            // Parameter names are matched case-insensitively. A null value marks a switch
            // parameter; see how RunServerManagerPsScriptEx adds it.
            var parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
            {
                ["Name"] = featureNames
            };
            if (!string.IsNullOrEmpty(source))
            {
                parameters["Source"] = source;
            }
            // WhatIf is stored with a null value so that it is added as a switch with no argument.
            if (isEstimate) parameters["WhatIf"] = null;
            return parameters;
        }

        /// <summary>
        /// Run a ServerManager commandlet and return new lists of its errors, warnings and messages
        /// </summary>
        /// <param name="command">Name of the commandlet</param>
        /// <param name="parameters">Parameters of the commandlet</param>
        /// <param name="errors">Error records</param>
        /// <param name="warnings">Warning records</param>
        /// <param name="messages">Host messages</param>
        /// <returns>Objects returned by the commandlet</returns>
        private IList<PSObject> RunServerManagerPsScript(string command,
            IDictionary<string, object> parameters,
            out List<ErrorRecord> errors,
            out List<WarningRecord> warnings,
            out List<string> messages)
        {
            // Out parameters just for forwarding.
            errors = null;
            warnings = null;
            messages = null;
            // The out lists start as null so the Ex method creates new lists instead of appending
            // to existing ones.
            return RunServerManagerPsScriptEx(command, parameters, ref errors, ref warnings, ref messages);
        }

        /// <summary>
        /// Run a ServerManager commandlet and append its errors, warnings and messages to the given lists
        /// </summary>
        /// <param name="command">Name of the commandlet</param>
        /// <param name="parameters">Parameters of the commandlet</param>
        /// <param name="errors">Error records, created when null</param>
        /// <param name="warnings">Warning records, created when null</param>
        /// <param name="messages">Host messages, created when null</param>
        /// <returns>Objects returned by the commandlet</returns>
        private IList<PSObject> RunServerManagerPsScriptEx(string command,
            IDictionary<string, object> parameters,
            ref List<ErrorRecord> errors,
            ref List<WarningRecord> warnings,
            ref List<string> messages)
        {
            lock (m_lock)
            {
                IList<PSObject> result;
                InitialSessionState initial = InitialSessionState.CreateDefault();
                initial.ImportPSModule(new string[] { "ServerManager" });
                // The custom host collects host messages, which is where the "What if" lines are
                // read from.
                ScriptHost sh = new ScriptHost();
                // m_ps is assigned through the using statement so that Progress_DataAdded can read
                // the progress stream while the command runs.
                using (m_ps = PowerShell.Create())
                {
                    using (Runspace runspace = RunspaceFactory.CreateRunspace(sh, initial))
                    {
                        runspace.Open();
                        try
                        {
                            m_ps.Runspace = runspace;
                            m_ps.Streams.Progress.DataAdded += Progress_DataAdded;
                            Log.Verbose("Run PS command: {0}", command);
                            m_ps.AddCommand(command);
                            foreach (var kv in parameters)
                            {
                                // A null value adds a bare switch parameter; any other value is
                                // passed as the parameter's argument.
                                if (kv.Value == null)
                                {
                                    Log.Verbose("  {0}", kv.Key);
                                    m_ps.AddParameter(kv.Key);
                                }
                                else
                                {
                                    if (kv.Value is string[])
                                    {
                                        Log.Verbose("  {0}: {1}", kv.Key, string.Join(",", kv.Value as string[]));
                                    }
                                    else
                                    {
                                        Log.Verbose("  {0}: {1}", kv.Key, kv.Value);
                                    }
                                    m_ps.AddParameter(kv.Key, kv.Value);
                                }
                            }
                            // The command runs asynchronously so that progress events can fire;
                            // this thread polls for completion once per second.
                            var ar = m_ps.BeginInvoke();
                            while (!ar.IsCompleted)
                            {
                                Thread.Sleep(1000);  // update 1 times every second
                            }
                            result = m_ps.EndInvoke(ar);
                            if (errors != null)
                            {
                                // Existing lists are appended to so that several runs can
                                // accumulate their records; null lists are created.
                                errors.AddRange(new List<ErrorRecord>(m_ps.Streams.Error));
                            }
                            else
                            {
                                errors = new List<ErrorRecord>(m_ps.Streams.Error);
                            }
                            if (warnings != null)
                            {
                                warnings.AddRange(new List<WarningRecord>(m_ps.Streams.Warning));
                            }
                            else
                            {
                                warnings = new List<WarningRecord>(m_ps.Streams.Warning);
                            }
                            if (messages != null)
                            {
                                messages.AddRange(new List<string>(sh.Messages));
                            }
                            else
                            {
                                messages = new List<string>(sh.Messages);
                            }
                        }
                        catch (CmdletInvocationException ex)
                        {
                            // Only CmdletInvocationException is wrapped into ZalmevikException;
                            // other exceptions pass through unchanged.
                            Log.Error("Failed to invoke cmdlet. Reasons: {0}", ex);
                            // Transfer PowerShell exception to our exception
                            throw new ZalmevikException(ex.Message, ex);
                        }
                        finally
                        {
                            runspace.Close();
                        }
                    }
                }
                // Cleared after the runspace is disposed, so that progress records arriving late
                // are ignored by the handler.
                m_ps = null;
                return result;
            }
        }

        // This variable gives the progress handler access to the currently running PowerShell
        private PowerShell m_ps;

        private void Progress_DataAdded(object sender, DataAddedEventArgs e)
        {
            // Progress records raised after the run has ended are dropped.
            if (m_ps == null)
            {
                // The work was completed, so we don't report any data.
                return;
            }
            var current = m_ps.Streams.Progress[e.Index];
            Log.Verbose("Receive PowerShell progress: '{0}', {1}%", current.Activity, current.PercentComplete);
            if (ProgressChanged != null)
            {
                // Native PowerShell Install-WindowsFeature can NOT report 100% progress when finished,
                // we need to map to between 0% and 98%.
                current.PercentComplete = (int)(current.PercentComplete * 0.98);
                var progressEventArgs = new CommitProgressChangedEventArgs(current);
                ProgressChanged(this, progressEventArgs);
            }
        }
    }
}
