/*
 * Runs the AuditStoreQuickList stored procedure once for each database given at construction, all
 * over the one connection string, and reports every returned row as its own progress item. The
 * thread has no final result; listeners get the data only through progress reports. Only
 * SqlException is caught inside the loop. It is passed to
 * Logic.ExceptionHandler.HandleSqlException, and any exception that call throws is logged with the
 * database id, so the loop moves on to the next database.
 */
extern alias gateway;
using System;

using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows.Threading;
using Zalmevik.DirectAudit.Common.Logic.Api;
using gateway::Zalmevik.DirectAudit.GatewayDatabase;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.Query;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;
using Database = Zalmevik.DirectAudit.Common.Logic.Api.DB.Database;

namespace Zalmevik.DirectAudit.Common.Controls
{
    /// <summary>
    /// Load quick completion data in a worker thread.
    /// </summary>
    public partial class LoadQuickCompletionDataThread : WorkerThread<LoadQuickCompletionDataThread.ProgressData, LoadQuickCompletionDataThread.ResultData>
    {
        /// <summary> The rows come as progress; the thread has no result of its own. </summary>
        public struct ResultData { }

        #region members

        /// <summary>
        /// Database connection string.
        /// </summary>
        private string m_ConnectionString;

        /// <summary>
        /// Databases
        /// </summary>
        Database[] m_Databases;

        #endregion

        /// <summary>
        /// Fixed name for this worker thread.
        /// </summary>
        protected override string Name
        {
            get { return "LoadQuickCompletionDataThread"; }
        }

        /// <summary>
        /// Initialize LoadQuickCompletionDataThread.
        /// </summary>
        /// <param name="connectionString"></param>
        public LoadQuickCompletionDataThread(string connectionString, Database[] databases)
        {
            // Both values are only stored here; nothing is queried until Run executes.
            m_ConnectionString = connectionString;
            m_Databases = databases;
        }

        /// <summary>
        /// Worker thread load quick completion data.
        /// </summary>
        /// <param name="arguments"></param>
         protected override void Run(object[] arguments)
         {
             // Databases are queried one after another in array order, so their rows arrive
             // grouped by database.
             foreach (Database database in m_Databases)
             {
                try
                {
                    // Get quick completion list from the database.
                    string conn = m_ConnectionString;
                    // A fresh input is built for each database, and only its DatabaseId is set
                    // here.
                    AuditStoreQuickList.Input input = new AuditStoreQuickList.Input();
                    input.DatabaseId = database.Id;

                    foreach (AuditStoreQuickList.Output output in AuditStoreQuickList.Execute(conn, input))
                    {
                        // Each row is wrapped and reported on its own; the rows are not collected
                        // into a list here.
                        ProgressData progress = new ProgressData(output);
                        ReportProgress(progress);
                    }
                }
                catch (System.Data.SqlClient.SqlException e)
                {
                    // The handler's exception is caught here so that one database that fails does
                    // not stop the others from loading.
                    try
                    {
                        Logic.ExceptionHandler.HandleSqlException(e);
                    }
                    catch (Logic.DatabaseConnectDatabaseException databaseException)
                    {
                        Log.Error("Failure in connecting db:{0}\n{1}", database.Id, databaseException);
                    }
                    catch (Logic.UnauthorizedException unauthorizedException)
                    {
                        Log.Error("No permission to run query on db:{0}\n{1}", database.Id, unauthorizedException);
                    }
                    catch (Exception ex)
                    {
                        // Any other exception from the handler falls through to this catch-all
                        // entry.
                        Log.Error("Failed to run the query. (db={0}) Reason: {1}", database.Id, ex);
                    }
                }
             }
        }

        /// <summary>
        /// Holds one AuditStoreQuickList output row, which the listener reads through OutputData.
        /// </summary>
        public struct ProgressData
        {
            AuditStoreQuickList.Output m_output;

            public AuditStoreQuickList.Output OutputData
            {
                get { return m_output; }
            }

            public ProgressData(AuditStoreQuickList.Output output)
            {
                m_output = output;
            }
        }
    }
}
