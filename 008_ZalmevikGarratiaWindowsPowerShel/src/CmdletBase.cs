/*
 * Gives every cmdlet derived from it a common logging and error path. The sealed BeginProcessing,
 * ProcessRecord and EndProcessing wrappers log the start and end of each stage. Each wrapper calls
 * the matching virtual Inner method that derived cmdlets override. Any exception other than
 * PipelineStoppedException goes through HandleException, which picks an ErrorCategory from the
 * exception type. HandleException always ends in ThrowTerminatingError, which logs once more
 * before handing the record to PowerShell.
 */
using System;
using System.Data.SqlClient;
using System.Management.Automation;
using System.Runtime.InteropServices;
using Zalmevik.Garratia.Core;

namespace Zalmevik.Garratia.Windows.PowerShell
{
    public abstract class CmdletBase : Cmdlet
    {
        /// <summary>
        /// Runs once, before the first use of CmdletBase, so the log level is set before any
        /// derived cmdlet writes its first entry.
        /// </summary>
        static CmdletBase()
        {
            Log.LoggingLevel = LoggingLevel.Verbose |
                           LoggingLevel.Information |
                           LoggingLevel.Warning |
                           LoggingLevel.Error;
            Log.Information("Logging started.");
        }

        /// <summary>
        /// Sealed so derived cmdlets can only hook in through InnerBeginProcessing and cannot skip
        /// the logging and exception mapping around it.
        /// </summary>
        protected sealed override void BeginProcessing()
        {
            Log.Information($"Start of {ToString()}");

            try
            {
                this.InnerBeginProcessing();
            }
            catch (PipelineStoppedException)
            {
                // We're just getting cancelled by the infrastructure, just
                // let it flow normally.
                throw;
            }
            catch (Exception e)
            {
                Log.Error($"{ToString()}.BeginProcessing: {e.Message}", e);
                // The exception is logged first, then turned into a terminating error, so the End
                // log line below is not written on this path.
                HandleException(e);
            }

            Log.Information($"End of {ToString()}");
        }

        protected sealed override void ProcessRecord()
        {
            Log.Information($"Start of {ToString()}");

            try
            {
                this.InnerProcessRecord();
            }
            catch (PipelineStoppedException)
            {
                // We're just getting cancelled by the infrastructure, just
                // let it flow normally.
                throw;
            }
            catch (Exception e)
            {
                Log.Error($"{ToString()}.ProcessRecord: {e.Message}", e);
                HandleException(e);
            }

            Log.Information($"End of {ToString()}");
        }

        protected sealed override void EndProcessing()
        {
            Log.Information($"Start of {ToString()}");

            try
            {
                this.InnerEndProcessing();
            }
            catch (PipelineStoppedException)
            {
                // We're just getting cancelled by the infrastructure, just
                // let it flow normally.
                throw;
            }
            catch (Exception e)
            {
                Log.Error($"{ToString()}.EndProcessing: {e.Message}", e);
                HandleException(e);
            }

            Log.Information($"End of {ToString()}");
        }

        /// <summary>
        /// The default keeps the base Cmdlet behaviour; a derived cmdlet overrides this to do its
        /// per-record work.
        /// </summary>
        protected virtual void InnerProcessRecord()
        {
            base.ProcessRecord();
        }

        protected virtual void InnerEndProcessing()
        {
            base.EndProcessing();
        }

        protected virtual void InnerBeginProcessing()
        {
            base.BeginProcessing();
        }

        /// <summary>
        /// Hides the base method with new, so calls made through a CmdletBase reference, including
        /// from HandleException, log before the record is raised.
        /// </summary>
        protected new virtual void ThrowTerminatingError(ErrorRecord errorRecord)
        {
            var e = errorRecord.Exception;
            // An exception that was built but never thrown, such as the permission message made in
            // HandleException, has a null StackTrace, so only its message is logged.
            if (e.StackTrace != null)
            {
                Log.Error($"{ToString()}.ThrowTerminatingError: {e.Message}", e);
            }
            else
            {
                Log.Error($"{ToString()}.ThrowTerminatingError: {e.Message}");
            }

            base.ThrowTerminatingError(errorRecord);
        }

        private bool HandleException(Exception e)
        {
            bool res = false;
            ErrorRecord errorRecord = null;
            // The exception type's full name serves as the error id, e.g.
            // System.ArgumentException.
            string id = e.GetType().FullName;
            if (e is ArgumentException)
            {
                errorRecord = new ErrorRecord(e, id, ErrorCategory.InvalidArgument, this);
            }
            else if (e is ApplicationException)
            {
                errorRecord = new ErrorRecord(e, id, ErrorCategory.InvalidOperation, this);
            }
            else if (e is COMException)
            {
                errorRecord = new ErrorRecord(e, id, ErrorCategory.InvalidOperation, this);
            }
            else if (e is SqlException sqlE)
            {
                // Only the AccessDenied state gets a PermissionDenied record, and that record
                // carries a fixed message in place of the SQL exception. Any other SqlException
                // state leaves errorRecord null and falls to NotSpecified below.
                if (sqlE.State == (byte)ErrorState.AccessDenied)
                {
                    errorRecord = new ErrorRecord(
                        new Exception("You have no permission to complete this operation. Please contact administrator."),
                        id, ErrorCategory.PermissionDenied, this);
                }
            }

            if (errorRecord != null)
            {
                this.ThrowTerminatingError(errorRecord);
                res = true;
            }
            else
            {
                this.ThrowTerminatingError(new ErrorRecord(e, id, ErrorCategory.NotSpecified, this));
                res = true;
            }

            return res;
        }
    }
}
