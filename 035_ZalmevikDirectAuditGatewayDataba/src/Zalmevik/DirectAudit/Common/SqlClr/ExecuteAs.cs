/*
 * Runs EXECUTE AS CALLER on the given connection when constructed and REVERT on that same
 * connection when disposed, so it is meant to wrap a using block; both statements are traced.
 */
using System;
using System.Data.SqlClient;

namespace Zalmevik.DirectAudit.Common.SqlClr
{
	public class ExecuteAs : IDisposable
	{
        private const string REVERT_COMMAND = "REVERT;";
        private const string EXECUTE_AS_COMMAND = "EXECUTE AS CALLER";
        private bool m_reverted;
        private SqlConnection m_connection;

		public ExecuteAs(SqlConnection connection)
		{
			m_connection = connection;
			using (SqlCommand command = SqlHelper.CreateCommand(m_connection, EXECUTE_AS_COMMAND))
			{
				SqlTrace.Trace(m_connection, "ExecuteAs: {0}", command.CommandText);
				command.ExecuteNonQuery();
			}
		}

		public void Revert(bool disposing)
		{
			// Reverts only once, and only when called with disposing true; false does nothing.
			if( disposing && !m_reverted)
			{
				// Set before REVERT runs, so a later Dispose does nothing even if that command
				// throws.
				m_reverted = true;
				using (SqlCommand command = SqlHelper.CreateCommand(m_connection, REVERT_COMMAND))
				{
					command.ExecuteNonQuery();
					SqlTrace.Trace(m_connection, "ExecuteAs: {0}", command.CommandText);
                }
			}
		}

        protected virtual void Dispose(bool disposing)
        {
            Revert(disposing);
        }

        public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
        }
    }
}
