/*
 * Wraps PowerShell's begin, process and end stages with trace and error logging, and sends
 * warnings, verbose text and errors both to the log and to the host. The stage methods are sealed,
 * so derived cmdlets override the Inner* methods instead, and every stage gets the same start and
 * end tracing and exception logging. Log and ADForest are static and shared, and each
 * BeginProcessing reloads their settings from AgentSettings. Helper methods parse user names,
 * resolve SIDs, run a task under optional impersonation and notify the agent about zone changes.
 */
using System;
using System.Collections.ObjectModel;
using System.Management.Automation;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Core;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Mfa;
using ChoiceDescription = System.Management.Automation.Host.ChoiceDescription;
using RegistryPrivilegeElevation = Zalmevik.DirectAuthorize.Common.RegistryPrivilegeElevation;
using System.Security.Principal;

namespace Zalmevik.DirectAuthorize.PowerShell
{
    /// <summary>
    /// Base class for all Powershell commandlets.
    /// This class will handle the logging since we are using file trace listener.
    /// </summary>
    public abstract class CmdletBase : PSCmdlet
    {
        /// <summary>
        /// Runs once per AppDomain before the first use of any derived cmdlet, so the mail-slot
        /// listener is added to the shared Log only once, however many cmdlets are created.
        /// </summary>
        static CmdletBase()
        {
            var listener = new MailSlotTraceListener("dzPowerShell", "ZALMEVIK_DIRECTAUTHORIZE_AGENT");
            Log.Listeners.Add(listener);
        }

        /// <summary>
        /// Derived cmdlets hook in through InnerBeginProcessing, so they cannot skip this setup.
        /// The logging level and the ignored and allowed domain lists are reapplied here, so they
        /// match AgentSettings at the moment each command starts.
        /// </summary>
        protected sealed override void BeginProcessing()
        {
            Log.LoggingLevel = AgentSettings.LoggingLevel;
            ADForest.IgnoredDomains = AgentSettings.IgnoredDomains;
            ADForest.AllowedDomains = AgentSettings.AllowedDomains;
            AppDomain.CurrentDomain.UnhandledException +=
                CurrentDomain_UnhandledException;
            Log.Trace(string.Format("Start of {0}", this.ToString()));

            try
            {
                this.InnerBeginProcessing();
            }
            catch (PipelineStoppedException)
            {
                // A stopped pipeline, such as the user pressing Ctrl+C, is rethrown without being
                // logged as an error.
                throw;
            }
            catch (Exception e)
            {
                // Other failures are logged with the cmdlet and stage name and then rethrown
                // unchanged. The End trace below is therefore written only when the stage
                // succeeds.
                Log.Error(string.Format("{0}.BeginProcessing: {1}", this.ToString(), e.Message), e);
                throw;
            }

            Log.Trace(string.Format("End of {0}", this.ToString()));
        }

        protected sealed override void ProcessRecord()
        {
            Log.Trace(string.Format("Start of {0}", this.ToString()));

            try
            {
                this.InnerProcessRecord();
            }
            catch (PipelineStoppedException)
            {
                throw;
            }
            catch (Exception e)
            {
                Log.Error(string.Format("{0}.ProcessRecord: {1}", this.ToString(), e.Message), e);
                throw;
            }

            Log.Trace(string.Format("End of {0}", this.ToString()));
        }

        protected sealed override void EndProcessing()
        {
            Log.Trace(string.Format("Start of {0}", this.ToString()));

            try
            {
                this.InnerEndProcessing();
            }
            catch (PipelineStoppedException)
            {
                throw;
            }
            catch (Exception e)
            {
                Log.Error(string.Format("{0}.EndProcessing: {1}", this.ToString(), e.Message), e);
                throw;
            }

            Log.Trace(string.Format("End of {0}", this.ToString()));
        }

        /// <summary>
        /// The default Inner* methods fall back to PSCmdlet's own stage methods, so a derived
        /// cmdlet overrides only the stages it needs.
        /// </summary>
        protected virtual void InnerBeginProcessing()
        {
            base.BeginProcessing();
        }

        protected virtual void InnerProcessRecord()
        {
            base.ProcessRecord();
        }

        protected virtual void InnerEndProcessing()
        {
            base.EndProcessing();
        }

        protected virtual void WriteError(ErrorRecord errorRecord)
        {
            Exception exception = errorRecord.Exception;
            // An exception that was created but never thrown has a null StackTrace, so only its
            // message is logged. A thrown exception is logged together with the exception object.
            if (exception.StackTrace == null)
            {
                Log.Error(string.Format("{0}.WriteError: {1}", this.ToString(), exception.Message));
            }
            else
            {
                Log.Error(string.Format("{0}.WriteError: {1}", this.ToString(), exception.Message), exception);
            }

            base.WriteError(errorRecord);
        }

        protected virtual void WriteWarning(string text)
        {
            Log.Warning(text);
            base.WriteWarning(text);
        }

        protected virtual void WriteVerbose(string text)
        {
            Log.Verbose(text);
            base.WriteVerbose(text);
        }

        /// <summary>
        /// Logged at verbose level, but the text goes to the pipeline as an output object through
        /// WriteObject.
        /// </summary>
        protected virtual void WriteInformation(string text)
        {
            Log.Verbose(text);
            base.WriteObject(text);
        }

        /// <summary>
        /// With the default unload of true, the audit trail library is released before the command
        /// ends. Callers pass false when the library has not been loaded yet.
        /// base.ThrowTerminatingError throws, so control never returns to the caller.
        /// </summary>
        protected virtual void ThrowTerminatingError(ErrorRecord errorRecord, bool unload = true)
        {
            if (unload)
            {
                WriteVerbose("Unloading audit trail library...");
                ClientAudit.Unload();
            }

            Exception exception = errorRecord.Exception;
            if (exception.StackTrace == null)
            {
                Log.Error(string.Format("{0}.ThrowTerminatingError: {1}", this.ToString(), exception.Message));
            }
            else
            {
                Log.Error(string.Format("{0}.ThrowTerminatingError: {1}", this.ToString(), exception.Message), exception);
            }

            base.ThrowTerminatingError(errorRecord);
        }

        protected virtual bool AskYesOrNoQuestion(string message, string question)
        {
            // Yes sits at index 0 and is also the default choice, so pressing Enter counts as yes.
            const int YES = 0;

            var yes = new ChoiceDescription("&Yes");
            var no = new ChoiceDescription("&No");
            var choices = new Collection<ChoiceDescription>() { yes, no };

            return Host.UI.PromptForChoice(message, question, choices, YES) == YES;
        }

        protected void NotifyZoneStatus(ZoneChangeType type)
        {
            // The agent is notified only when the pipe check, which waits up to
            // ConnectAgentTimeout, reports that the pipe is present. A non-empty string from
            // NotifyChangeZone is an error message, and it is shown as a warning without failing
            // the command.
            if (!WindowsApi.NamedPipeDoesNotExist("DirectAuthorizeUser", AgentSettings.ConnectAgentTimeout))
            {
                WriteVerbose("Notifying agent about zone status...");
                var notifyError = Agent.Client.Client.NotifyChangeZone(type);
                if (!string.IsNullOrEmpty(notifyError))
                {
                    WriteWarning(notifyError);
                }
            }
            else
            {
                WriteWarning("Unable to contact the DirectAuthorize agent.");
            }
        }

        /// <summary>
        /// DOMAIN\USER is split into its two parts, while USER@DOMAIN is kept whole in username and
        /// domain stays null. For example, "CORP\alice" gives username "alice" and domain "CORP",
        /// and "alice@CORP" gives username "alice@CORP" and domain null.
        /// </summary>
        protected void ParseUsername(string rawname, out string username, out string domain)
        {
            username = domain = null;

            if (string.IsNullOrWhiteSpace(rawname))
            {
                var source = new ArgumentException("User name cannot be null or empty.");
                // A blank name ends the command with a terminating error, which throws, so the
                // checks below never see null.
                ThrowTerminatingError(new ErrorRecord(source, source.GetType().Name, ErrorCategory.InvalidArgument, rawname), true);
            }

            if (rawname.Contains(@"\"))
            {
                var slashidx = rawname.IndexOf('\\');
                // The separator needs at least one character on each side. "\alice" (index 0) and
                // "CORP\" (last index) throw a plain ArgumentException rather than an error
                // record.
                if (slashidx <= 0 || slashidx >= (rawname.Length - 1))
                {
                    throw new ArgumentException("Invalid user name.");
                }
                username = rawname.Substring(rawname.IndexOf(@"\", StringComparison.Ordinal) + 1);
                domain = rawname.Substring(0, rawname.IndexOf(@"\", StringComparison.Ordinal));
            }
            else if (rawname.Contains("@"))
            {
                var atidx = rawname.IndexOf('@');
                if (atidx <= 0 || atidx >= (rawname.Length - 1))
                {
                    throw new ArgumentException("Invalid user name.");
                }
                username = rawname;
            }
            else
            {
                var source = new ArgumentException("User name should be in form USER@DOMAIN or DOMAIN\\USER.");
                ThrowTerminatingError(new ErrorRecord(source, source.GetType().Name, ErrorCategory.InvalidArgument, rawname), true);
            }
        }

        /// <summary>
        /// The name is looked up on the local system (null machine name) as DOMAIN\USER when a
        /// domain is given. A failed lookup is written as a non-terminating error and returns null,
        /// and so does an empty lookup result, so callers must accept a null SID.
        /// </summary>
        protected SecurityIdentifier ResolveUserSid(string user, string domain)
        {
            if (string.IsNullOrEmpty(user))
            {
                var source = new ArgumentException("User name cannot be null or empty.");
                ThrowTerminatingError(new ErrorRecord(source, source.GetType().Name, ErrorCategory.InvalidArgument, user), true);
            }

            user = string.IsNullOrEmpty(domain) ? user : $@"{domain}\{user}";
            SecurityIdentifier sid = null;
            try
            {
                string sidString = Account.LookupAccountName(null, user);

                if (!string.IsNullOrEmpty(sidString))
                    sid = new SecurityIdentifier(sidString);
            }
            catch (Exception ex)
            {
                this.WriteError(new ErrorRecord(ex, ex.GetType().ToString(), ErrorCategory.InvalidOperation, null));
            }
            return sid;
        }

        /// <summary>
        /// With PSCredential.Empty the task runs with a null SID and no impersonation. Otherwise it
        /// runs as the parsed user, and if impersonation fails the audit callback gets the message
        /// before the terminating error ends the command.
        /// </summary>
        protected void ImpersonateTask(PSCredential credentials, 
            Action<SecurityIdentifier> task, Action<string> writeImpersonateFailureAuditTrail)
        {
            RegistryPrivilegeElevation registryPrivilegeElevation = null;
            ImpersonationContext impersonationContext = null;
            try
            {
                SecurityIdentifier sid = null;
                if (credentials != PSCredential.Empty)
                {
                    // Obtain credential information.
                    string username, domain;
                    ParseUsername(credentials.UserName, out username, out domain);
                    // If the lookup fails, sid stays null, and impersonation and the task still go
                    // ahead.
                    sid = ResolveUserSid(username, domain);

                    // Impersonate.
                    try
                    {
                        WriteVerbose(SafeFormat.Format("Impersonate as user: {0}, domain: {1}", username, domain));
                        registryPrivilegeElevation = new RegistryPrivilegeElevation(RegistryPrivilegeElevation.Permission.AccessProductRegions);
                        impersonationContext = new ImpersonationContext(username, credentials.Password.ConvertToString(), domain);
                    }
                    catch (Exception e)
                    {
                        var errmsg = $"Failed to impersonate as user {credentials.UserName}. {e.Message}";
                        writeImpersonateFailureAuditTrail(errmsg);
                        ThrowTerminatingError(new ErrorRecord(e, e.GetType().ToString(), ErrorCategory.InvalidOperation, credentials), true);
                    }
                }

                task(sid);
            }
            finally
            {
                // These are disposed in reverse order of creation, so impersonation ends before
                // the registry privilege elevation is released. Either one may be null if
                // credentials were empty or setup failed partway.
                impersonationContext?.Dispose();
                registryPrivilegeElevation?.Dispose();
            }
        }

        /// <summary>
        /// This handler only logs the exception object.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender,
            UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject == null)
            {
                Log.Error("Caught unhandled null exception");
            }
            else
            {
                Log.Error("Caught unhandled exception: {0}", e.ExceptionObject);
            }
        }
    }
}
