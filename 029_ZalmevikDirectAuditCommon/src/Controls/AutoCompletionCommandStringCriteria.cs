/*
 * Fills a string criteria control with command suggestions read from the audit store databases.
 * OnLoad starts a background worker that runs a stored procedure for each database and reports
 * every returned row as progress. The progress handler turns each row with a command into a
 * weighted item for AutoCompleteHelper. The completion handler builds the word list and, if any
 * words exist, creates the suggestion list box and hooks up its events. A SQL failure on one
 * database is logged, and the worker goes on with the next.
 */
extern alias gateway;
using System;
using System.Data.SqlClient;

using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows.Threading;

using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Logic.Api.DB;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;

namespace Zalmevik.DirectAudit.Common.Controls
{
    public partial class AutoCompletionCommandStringCriteria : AutoCompletionStringCriteriaBase
    {
        public AutoCompletionCommandStringCriteria( gateway::Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates.StringPredicateFactory factory, Common.Logic.Api.Connection connection )
            : base( factory, connection )
        {

        }

        protected override void OnLoad( EventArgs e )
        {
            base.OnLoad( e );
            // The database list is read once, when the control loads.
            LoadCompletionDataThread thread = new LoadCompletionDataThread( m_Connection.ConnectionString, AuditStoreDatabasesHelper.GetAuditStoreDatabases() );
            // Handlers are attached before Start so that no early report is missed.
            thread.ProgressChanged += new EventHandler<WorkerThread<LoadCompletionDataThread.ProgressData, LoadCompletionDataThread.ResultData>.ProgressChangedEventArgs>( thread_ProgressChanged );
            thread.Completed += new EventHandler<WorkerThread<LoadCompletionDataThread.ProgressData, LoadCompletionDataThread.ResultData>.CompletedEventArgs>( thread_Completed );
            thread.Start( this, null );
        }

        private void thread_ProgressChanged( object sender, WorkerThread<LoadCompletionDataThread.ProgressData, LoadCompletionDataThread.ResultData>.ProgressChangedEventArgs e )
        {
            if ( e.ProgressObjects == null || e.ProgressObjects.Count == 0 )
            {
                return;
            }
            foreach ( LoadCompletionDataThread.ProgressData progressData in e.ProgressObjects )
            {
                // Rows without command text are skipped. Repeated commands are merged by
                // AddProgressDataItem, which sums their priorities.
                if ( !string.IsNullOrEmpty( progressData.OutputData.Command ) )
                {
                    ICompletionData NewCompletionData = new DefaultCompletionData( progressData.OutputData.Command, progressData.OutputData.Priority );
                    this.AutoCompleteHelper.AddProgressDataItem( NewCompletionData );
                }
            }
        }

        private void thread_Completed( object sender, WorkerThread<LoadCompletionDataThread.ProgressData, LoadCompletionDataThread.ResultData>.CompletedEventArgs e )
        {
            // The && chain stops before ThreadCompleted when no items arrived. The list box and
            // its events are set up only if ThreadCompleted reports at least one word.
            if ( this.AutoCompleteHelper.AutoCompletionDatas != null &&
                this.AutoCompleteHelper.AutoCompletionDatas.Count > 0 && this.AutoCompleteHelper.ThreadCompleted() )
            {
                this.CreateListboxAndToolTip();

                this.InitialEvent();
            }

        }




        private partial class LoadCompletionDataThread : WorkerThread<LoadCompletionDataThread.ProgressData, LoadCompletionDataThread.ResultData>
        {
            /// <summary> The rows come as progress; the thread has no result of its own. </summary>
            internal struct ResultData { }

            private string m_ConnectionString;

            private Database[] m_Databases;

            protected override string Name
            {
                get
                {
                    return "AutoCompletionCommandStringCriteria.LoadCompletionDataThread";
                }
            }
            /// <summary>
            /// Wraps one output row of the stored procedure so it can be passed through
            /// ReportProgress.
            /// </summary>
            internal struct ProgressData
            {
                public AuditStoreCommandList.Output OutputData
                {
                    get
                    {
                        return m_output;
                    }
                }
                private AuditStoreCommandList.Output m_output;
                public ProgressData( AuditStoreCommandList.Output output )
                {
                    m_output = output;
                }
            }

            public LoadCompletionDataThread( string connectionString, Database[] databases )
            {
                m_ConnectionString = connectionString;
                m_Databases = databases;
            }

            protected override void Run( object[] arguments )
            {
                foreach ( Database db in m_Databases )
                {
                    try
                    {
                        AuditStoreCommandList.Input input = new AuditStoreCommandList.Input();
                        input.DatabaseId = db.Id;
                        // Each call asks for the commands of a single database, and each row is
                        // reported as soon as the loop reaches it.
                        foreach ( AuditStoreCommandList.Output output in AuditStoreCommandList.Execute( m_ConnectionString, input ) )
                        {
                            ProgressData progressData = new ProgressData( output );
                            base.ReportProgress( progressData );
                        }
                    }
                    catch ( SqlException ex )
                    {
                        // A SqlException ends the rows for this database only; the loop continues
                        // with the next database.
                        Zalmevik.Garratia.Log.Error( "Failed to run the query. (db={0}) Reason: {1}", db.Id, ex );
                        try
                        {
                            // Connection and permission exceptions thrown by HandleSqlException
                            // are logged below. Any other exception leaves Run and stops the
                            // remaining databases.
                            ExceptionHandler.HandleSqlException( ex );
                        }
                        catch ( DatabaseConnectDatabaseException conEx )
                        {
                            Zalmevik.Garratia.Log.Error( "Failure in connecting db:{0}\n{1}", db.Id, conEx );

                        }
                        catch ( UnauthorizedException unaEx )
                        {

                            Zalmevik.Garratia.Log.Error( "No permission to run query on db:{0}\n{1}", db.Id, unaEx );
                        }
                    }
                }
            }


        }
    }
}
