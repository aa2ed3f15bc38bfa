/*
 * Switches the SQL Server execution context on the given connection to the caller by running
 * EXECUTE AS CALLER when constructed, and restores it by running REVERT. A flag makes the revert
 * run once, so a using block around work on the connection restores the earlier context on
 * disposal.
 */
using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Diagnostics;


namespace Zalmevik.DirectAudit.Common.SqlClr
{
    public class ExecuteAs : IDisposable
    {
        private const string REVERT_COMMAND = "REVERT;";
        private const string EXECUTE_AS_COMMAND = "EXECUTE AS CALLER";
        private SqlConnection m_connection;
        /// <summary>
        /// This flag is set before REVERT is sent, so later Dispose or Revert calls do nothing,
        /// even when that command throws.
        /// </summary>
        private bool m_reverted = false;

        /// <summary>
        /// Execute as constructor
        /// </summary>
        /// <param name="connection"></param>
        public ExecuteAs(SqlConnection connection)
        {
            m_connection = connection;
            using (SqlCommand sqlCommand = SqlHelper.CreateCommand(m_connection, EXECUTE_AS_COMMAND))
            {
                SqlTrace.Trace(m_connection, "ExecuteAs: {0}", sqlCommand.CommandText);
                sqlCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Revert back the execute as
        /// </summary>
        /// <param name="disposing"></param>
        public void Revert(Boolean disposing)
        {
            // With disposing false nothing runs, so only Dispose or an explicit Revert(true)
            // restores the context.
            if (disposing && m_reverted == false)
            {
                m_reverted = true;
                using (SqlCommand sqlCommand = SqlHelper.CreateCommand(m_connection, REVERT_COMMAND))
                {
                    sqlCommand.ExecuteNonQuery();
                    SqlTrace.Trace(m_connection, "ExecuteAs: {0}", sqlCommand.CommandText);
                }
            }
        }

        /// <summary>
        /// IDisposable required method
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(Boolean disposing)
        {
            Revert(disposing);
        }

        /// <summary>
        /// IDisposable implementation
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
