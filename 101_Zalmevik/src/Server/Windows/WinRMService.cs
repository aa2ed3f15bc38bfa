using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Server.Interface;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using log4net;
using Zalmevik.Server.Common;
using System.Collections.ObjectModel;

namespace Zalmevik.Server.Windows
{
    public class WinRMService : CloudOnlyRpcController, IWinRM
    {
        private static ILog m_logger = LogManager.GetLogger("WinRMService");

        /// <summary>
        /// e.Index is the position of the record just added to the sender collection.
        /// </summary>
        public static void WarningLog(object sender, DataAddedEventArgs e)
        {
            PSDataCollection<WarningRecord> newRecord = (PSDataCollection<WarningRecord>)sender;
            m_logger.Warn(newRecord[e.Index].Message);
        }

        public static void ErrorLog(object sender, DataAddedEventArgs e)
        {
            PSDataCollection<ErrorRecord> newRecord = (PSDataCollection<ErrorRecord>)sender;
            m_logger.Error(newRecord[e.Index].ToString());
        }

        public static void DebugLog(object sender, DataAddedEventArgs e)
        {
            PSDataCollection<DebugRecord> newRecord = (PSDataCollection<DebugRecord>)sender;
            m_logger.Debug(newRecord[e.Index].Message);
        }

        /// <summary>
        /// Called by the critical step runner to decide the outcome. Started means the script may
        /// have run partly on the remote host, so it is reported as in progress instead of being
        /// run again.
        /// </summary>
        private Hashtable ResultHandler(CriticalStepState state, Hashtable currentResult,
                                        Exception exceptionInRunning)
        {
            switch (state)
            {
                case CriticalStepState.Started:
                    // If the critical step had started. Then we cannot re-run it.
                    throw new ScriptRunInProgressTimeoutException("Winrm script is running in progress.",
                                                                  exceptionInRunning);
                case CriticalStepState.NotStarted:
                    // If the critical step had not started yet. 
                    // 1. If we know the exception, let's throw it.
                    // 2. Or else, we just throw a timeout exception.
                    if (exceptionInRunning != null)
                    {
                        throw exceptionInRunning;
                    }

                    throw new ScriptNotRunTimeoutException();
                // A finished step returns its result even when exceptionInRunning is set.
                case CriticalStepState.Finished:
                    // If the critical step finished, just return the result.
                    return currentResult;
                default:
                    throw new Exception("Shouldn't reach here.");
            }
        }

        /// <summary>
        /// The margin comes from the CPS.WinRM.RunScript.MarginTime setting, with 5 seconds passed
        /// as the fallback.
        /// </summary>
        public Hashtable ExecuteScript(JumpSessionDescription desc, string script, Dictionary<string, object> args)
        {
            // If the question is careless about its operate, use critical step runner to make sure it will be finished.          
            CriticalStepRunner<Hashtable> criticalStepRunner =
                new CriticalStepRunner<Hashtable>(ResultHandler, CommonHelper.ParseTime(Settings.GetString("CPS.WinRM.RunScript.MarginTime", string.Empty), TimeSpan.FromSeconds(5.0)));

            // Because the InternalExecuteQuery may throw exception. Critical step runner will catch the exception, and evaluate the question.
            // If the question is really critical, then critical step runner will call the action again to finish it.
            return criticalStepRunner.Start(runner => InternalExecuteScript(runner, desc, script, args));
        }

        public void InternalExecuteScript(CriticalStepRunner<Hashtable> runner, JumpSessionDescription desc, string script, Dictionary<string, object> args)
        {
            var url = desc.ProtocolOptions.Get("url");
            // Only the first line of the script is logged; a script with no newline is logged
            // whole.
            int index = script.IndexOf('\n');
            string sentence = index == -1 ? script : script.Substring(0, index);
            m_logger.DebugFormat("Running winrm script: url[{0}], user[{1}], 1st line of script[{2}]", url, desc.UserName, sentence);
            Runspace runSpace = null;
            PowerShell powerShell = null;
            try
            {
                runSpace = OpenRunspace(url, "http://schemas.microsoft.com/powershell/Microsoft.PowerShell", desc);

                powerShell = PowerShell.Create();

                powerShell.Runspace = runSpace;

                if (m_logger.IsDebugEnabled)
                {
                    // This is added as the first statement so that Write-Debug output from the
                    // later statements reaches DebugLog instead of being suppressed.
                    powerShell.AddScript("$DebugPreference = \"Continue\"");
                }

                powerShell.Streams.Warning.DataAdded += WarningLog;
                powerShell.Streams.Error.DataAdded += ErrorLog;
                powerShell.Streams.Debug.DataAdded += DebugLog;

                if (args != null)
                {
                    foreach (var kv in args)
                    {
                        // Each argument becomes a variable named by its key, set before the script
                        // statement so the script can read it.
                        powerShell.AddStatement().AddCommand("Set-Variable").AddArgument(kv.Key).AddArgument(kv.Value);
                    }
                }

                // add script statements
                powerShell.AddStatement().AddScript(script);

                // When the runner refuses the critical step, nothing is invoked and no result is
                // set, and the runner's handler decides the outcome.
                if (runner.StartCriticalStep())
                {
                    // invoke execution on the pipeline (collecting output)
                    Collection<PSObject> PSOutput = powerShell.Invoke();
                    Hashtable ParsedOutput = new Hashtable();
                    // Only the last output object counts, and only when it is a Hashtable;
                    // otherwise the result is an empty Hashtable.
                    if (PSOutput.Count() > 0)
                    {
                        var lastResult = PSOutput.Last();
                        m_logger.DebugFormat("winrm script last output: {0}", lastResult.ImmediateBaseObject);
                        if (lastResult.ImmediateBaseObject is Hashtable)
                        {
                            ParsedOutput = (Hashtable)lastResult.ImmediateBaseObject;
                        }
                    }
                    runner.SetCriticalStepResult(ParsedOutput);
                }
            }
            catch (Exception e)
            {
                m_logger.WarnFormat("Failed to invoke powershell script remotely[{0}]: {1}", url, e);
                // The exception is rethrown so the runner can weigh it against the critical step
                // state.
                throw;
            }
            finally
            {
                // PowerShell is disposed before its runspace. Disposal errors are only logged, so
                // they never replace the original exception or a finished result.
                if (powerShell != null)
                {
                    try
                    {
                        powerShell.Dispose();
                    }
                    catch (Exception e)
                    {
                        m_logger.DebugFormat("Failed to dispose powershell: {0}", e);
                    }
                }

                if (runSpace != null)
                {
                    try
                    {
                        runSpace.Dispose();
                    }
                    catch (Exception e)
                    {
                        m_logger.DebugFormat("Failed to dispose remoteRunspace: {0}", e);
                    }
                }
            }
        }

        private static Runspace OpenRunspace(string url, string schema, JumpSessionDescription desc)
        {
            // setup remote connection
            SecureString secureString = new SecureString();
            // desc.Password must not be null, since it is copied character by character into the
            // SecureString the credential needs.
            foreach (Char c in desc.Password.ToCharArray())
            {
                secureString.AppendChar(c);
            }
            // Convert.ToBoolean gives false for a missing (null) option, accepts true or false in
            // any case, and throws FormatException for any other text.
            bool skipCaCheck =Convert.ToBoolean(desc.ProtocolOptions.Get("skipcertcheck"));

            Uri connectTarget = new Uri(url);
            var credential = new PSCredential(desc.UserName, secureString);
            WSManConnectionInfo connectionInfo = new WSManConnectionInfo(
                connectTarget, schema, credential)
            {
                // adfs requires negotiate for auth, but psremoting (currently) doesn't support NTLM over SSL. 
                // Negotiate is the native methods for windows authentication
                AuthenticationMechanism = AuthenticationMechanism.Negotiate,

                // psremoting doesn't seem to support the non-IE proxy method, so this is needed for external network access
                ProxyAuthentication = AuthenticationMechanism.Negotiate,

                // skip CA checks in-case the remote host doesn't have the cert chain. Not ideal, but necessary to allow non-soe hosts in this setup
                SkipCACheck = skipCaCheck,

                // per above
                SkipCNCheck = skipCaCheck,

                // per above
                SkipRevocationCheck = skipCaCheck
            };
            // The certificate flags only matter for https, so the notice is logged only there.
            if (skipCaCheck && connectTarget.Scheme==Uri.UriSchemeHttps)
            {
                m_logger.InfoFormat("Certificate validation is disabled. Unable to validate if the target system is a trusted party. Continue at your own risk."); 
            }

            // opens the remote runspace
            Runspace runSpace = RunspaceFactory.CreateRunspace(connectionInfo);
            // Open connects and authenticates now, so connection and credential errors surface
            // here.
            runSpace.Open();

            return runSpace;
        }
    }
}
