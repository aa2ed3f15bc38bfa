using System.Collections.Generic;
using System.Management.Automation;
using System.Management.Automation.Runspaces;

using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Wrapper.Feature.Common
{
    /// <summary>
    /// Enumerate Windows features using PowerShell module cmdlets
    /// </summary>
    class EnumPowerShellWindowsFeatures : IEnumRawFeatures
    {
        /// <summary>
        /// structure that represents the execution result of PowerShell script.
        /// </summary>
        private class PsScriptResult
        {
            /// <summary>
            /// Get execution results from pipeline
            /// </summary>
            public List<PSObject> Results
            {
                get; private set;
            }

            /// <summary>
            /// Get errors of all execution
            /// </summary>
            public List<ErrorRecord> Errors
            {
                get; private set;
            }

            /// <summary>
            /// Indicate whether the result include error record.
            /// </summary>
            public bool HasError
            {
                get
                {
                    return Errors.Count > 0;
                }
            }

            /// <summary>
            /// Initialize a new instance of PS script result
            /// </summary>
            /// <param name="psobjects">PS objects returned by pipeline. Null will make it use empty list</param>
            /// <param name="errors">PS error records. Empty list is used when psobjects is null</param>
            public PsScriptResult(IEnumerable<PSObject> psobjects, IEnumerable<ErrorRecord> errors)
            {
                // A null pipeline result gives empty lists for both results and errors, so any
                // passed error records are dropped in that case.
                Results = psobjects != null ? new List<PSObject>(psobjects) : new List<PSObject>();
                // The errors list is chosen by testing psobjects, not errors, so a non-null errors
                // argument is needed whenever psobjects is non-null.
                Errors = psobjects != null ? new List<ErrorRecord>(errors) : new List<ErrorRecord>();
            }
        }


        /// <summary>
        /// Enumerate all Windows features with PowerShell method
        /// </summary>
        /// <returns>Collection of RawWindowsFeature enumerated</returns>
        public IEnumerable<IRawFeature> GetFeatures()
        {
            Log.Verbose("Get all Windows features using PowerShell...");
            PsScriptResult psresult = RunServerManagerPsScript("Get-WindowsFeature");
            // Only the first error record is used to build the exception; any later errors are not
            // reported.
            if (psresult.HasError)
            {
                // Records without an exception fall back to the record's text; otherwise the
                // exception is kept as the inner exception so its stack is preserved.
                if (psresult.Errors[0].Exception == null)
                {
                    string msg = string.Format("Run Get-WindowsFeature failed. {0}", psresult.Errors[0].ToString());
                    Log.Warning(msg);
                    throw new System.ApplicationException(msg);
                }
                else
                {
                    Log.Warning("Run Get-WindowsFeature failed.");
                    Log.Warning(psresult.Errors[0].Exception.ToString());
                    throw new System.ApplicationException(psresult.Errors[0].Exception.Message, psresult.Errors[0].Exception);
                }
            }
            // This is an iterator, so the script runs only when the caller starts enumerating, and
            // the error check throws at that point rather than at the call.
            foreach(var pso in psresult.Results)
            {
                PowerShellWindowsFeature feature = PowerShellWindowsFeature.Create(pso);
                // Create returns null when a property is missing from the object; such entries are
                // skipped so one malformed object does not stop the enumeration.
                if (feature == null)
                {
                    // error
                    continue;
                }
                yield return feature;
            }
        }

        /// <summary>
        /// Run specific PowerShell script
        /// </summary>
        /// <param name="scripts">PowerShell script lines</param>
        /// <returns>Objects and errors returned by the script</returns>
        private static PsScriptResult RunServerManagerPsScript(params string[] scripts)
        {
            // The ServerManager module is imported into the session state so that its feature
            // cmdlets resolve inside the new runspace.
            InitialSessionState initial = InitialSessionState.CreateDefault();
            initial.ImportPSModule(new string[] { "ServerManager" });
            using (var powershell = PowerShell.Create())
            {
                using (Runspace runspace = RunspaceFactory.CreateRunspace(initial))
                {
                    runspace.Open();
                    try
                    {
                        Log.Verbose("Run PS script:");
                        powershell.Runspace = runspace;
                        // Each line is added as its own script, so the lines run one after another
                        // in a single pipeline invocation.
                        foreach (var line in scripts)
                        {
                            Log.Verbose("script: {0}", line);
                            powershell.AddScript(line);
                        }
                        var psresult = powershell.Invoke();
                        // The error stream is copied into the result before the runspace and the
                        // PowerShell object are disposed.
                        return new PsScriptResult(psresult, powershell.Streams.Error);
                    }
                    finally
                    {
                        runspace.Close();
                    }
                }
            }
        }
    }
}
