using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows.Threading;

namespace Zalmevik.DirectAudit.Common.Controls
{
    /// <summary>
    /// Async load set active database option thread.
    /// </summary>
    public partial class SetActiveDatabaseOption
    {
        /// <summary>
        /// Async load install thread.
        /// </summary>
        private partial class LoadOptionThread : WorkerThread<LoadOptionThread.ProgressData, LoadOptionThread.ResultData>
        {
            /// <summary> The thread reports no progress, only its result. </summary>
            internal struct ProgressData { }

            internal struct ResultData
            {
                /// <summary>
                /// True when the audit store allows changing its active database.
                /// </summary>
                public bool AllowChangeActiveDatabase;
                public bool HasActiveDatabase;
            }

            /// <summary>
            /// Expose worker thread name.
            /// </summary>
            protected override string Name
            {
                get { return "Load set active database option thread."; }
            }

            /// <summary>
            /// Start the run thread.
            /// </summary>
            protected override void Run(object[] arguments)
            {
                // Arguments arrive in the order passed to Start: connection first, then the audit
                // store id as a boxed int.
                Logic.Api.Connection connection = (Logic.Api.Connection)arguments[0];
                int auditStoreId = (int) arguments[1];

                // Loads the installation and the audit store on the worker thread.
                Logic.Api.DB.AuditStore auditStore = connection.LoadInstall().GetAuditStore(auditStoreId);
                ResultData result = new ResultData();
                result.AllowChangeActiveDatabase = auditStore.AllowManageDatabase;
                result.HasActiveDatabase = auditStore.HasActiveAuditStoreDatabase;
                Log.Verbose("Allow change active database: {0}", result.AllowChangeActiveDatabase);
                Log.Verbose("Has active database: {0}", result.HasActiveDatabase);

                // The result is set only after both flags are read and logged.
                this.Result = result;
                // Records whether cancellation was requested by the end of the run.
                this.IsCancelled = this.IsCancellationPending;
            }
        }
    }
}
