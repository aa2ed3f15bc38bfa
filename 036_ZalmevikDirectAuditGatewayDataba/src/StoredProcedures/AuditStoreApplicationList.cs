/*
 * Ranks the application module names in one audit store database by how many events carry them.
 * StoredProcedure runs inside SQL Server: after the version check it connects to the store chosen
 * by databaseId, counts Module values across WashEvent and X11Event, and streams up to MaxLength
 * rows through SqlContext.Pipe. Execute calls the procedure by name from a client and yields each
 * row as an Output.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
	[ContainsStoredProcedure]
	public class AuditStoreApplicationList
	{
		public struct Input
		{
			[InputMapping(0)]
			public int DatabaseId;
		}

		public struct Output
		{
			[ColumnMapping(typeof (WashEvent), (int) WashEvent.Module)]
			public string ApplicationName;

			[OutputMapping((int) Variables.Priority, SqlDbType.Int)]
			public int Priority;
		}

		public enum Variables
		{
			[Variable(Direction.Input)]
			DatabaseId,
			[Variable(Direction.Input)]
			Priority
		}
		/// <summary>
		/// Written into the query as its TOP limit, so at most 1000 modules are returned, highest
		/// counts first.
		/// </summary>
		public const int MaxLength = 1000;

		[
			SqlProcedure(Name = "AuditStoreApplicationList")
		,
			StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")
		]
		public static void StoredProcedure(
			string clientVersion,
			int databaseId
			)
		{
			StoredProcedureHelper.CheckVersion(clientVersion);

			AccessRight accessRight = new AccessRight("context connection=true");

			SqlConnection connection = null;
			// Both catch blocks set this, so the finally block calls SendResultsEnd only when the
			// query and the streaming succeeded.
			bool hasError = false;
			try
			{
				// Open Connection.
				connection = new SqlConnection(accessRight.GetAuditStoreDatabaseConnectionStringById(databaseId));
				connection.Open();
				// Counts each Module per table, stacks the two lists with UNION ALL and sums them
				// per module, so a module seen 5 times in WashEvent and 3 times in X11Event comes
				// back once with priority 8. A NULL module forms its own group, but Count of a
				// column skips NULLs, so its priority is 0.
				string sqlCommand =
					SqlHelper.Build(
						"WITH [AppList] " +
						" AS (SELECT", WashEvent.Module, ", Count(",
						                    WashEvent.Module, ") priority  FROM", typeof(WashEvent), "group by", WashEvent.Module,
						"UNION ALL SELECT", X11Event.Module, ", Count(", X11Event.Module, ") priority  FROM", typeof(X11Event), "group by", X11Event.Module,
						")SELECT top", MaxLength, "Module, sum(priority) priority from [AppList] group by Module order by priority desc"
						);

				SqlCommand command = null;
				SqlDataReader reader = null;
				try
				{
					try
					{
						command = SqlHelper.CreateCommand(connection, sqlCommand);
						reader = command.ExecuteReader();
						SqlDataRecord record = new SqlDataRecord(
							new SqlMetaData("module", SqlDbType.NVarChar, 512),
							new SqlMetaData("priority", SqlDbType.Int)
							);

						// From here on the result set is open and must be closed with
						// SendResultsEnd; the same record is refilled and sent for each row.
						SqlContext.Pipe.SendResultsStart(record);

						while (reader.Read())
						{
							record.SetValue(0, reader.IsDBNull(0) ? string.Empty : reader.GetString(0));
							record.SetValue(1, reader.GetInt32(1));
							SqlContext.Pipe.SendResultsRow(record);
						}
					}
					catch (Exception)
					{
						command.Cancel();
						throw;
					}
				}
				finally
				{
					if (reader != null)
						reader.Close();
				}
			}
			catch (SqlException sqlex)
			{
				hasError = true;
				// Once rows are streaming, the error is rethrown rather than converted, and
				// hasError keeps the finally block from ending the result set.
				if (SqlContext.Pipe.IsSendingResults)
				{
					hasError = true;
					throw;
				}

				// The client is not expecting an exception, it is easier to catch it here than to handle it in the client.
				int state = 2;
				string stateString = state.ToString();
				// Builds a quoted T-SQL literal with single quotes doubled, so a message such as
				// Invalid object 'X' becomes '208 - Invalid object ''X''' for error 208.
				string messageString = string.Format("'{0}'", string.Format("{0} - {1}", sqlex.Number, sqlex.Message).Replace("'", "''"));

				// Severity 16 reaches the client as an ordinary SqlException carrying the original
				// number and message.
				string sql = SqlHelper.Build("RAISERROR (", messageString, ",16,", stateString, ")");

				using (SqlCommand command = SqlHelper.CreateCommand(sql))
					SqlContext.Pipe.ExecuteAndSend(command);
			}
			catch (Exception)
			{
				hasError = true;
				throw;
			}
			finally
			{
				// Close connection.
				if (connection != null)
					connection.Dispose();
				if (!hasError)
					SqlContext.Pipe.SendResultsEnd();
			}
		}

		/// <summary>
		/// Runs lazily: the connection opens on the first MoveNext and stays open until enumeration
		/// ends or the enumerator is disposed.
		/// </summary>
		public static IEnumerable<Output> Execute(string connectionString, Input input)
		{
			using (SqlConnection connection = new SqlConnection(connectionString))
			{
				connection.Open();
				SqlTrace.Trace(connection, "AuditStoreApplicationList");
				SqlTrace.Trace(connection, "@DatabaseId = {0}", input.DatabaseId);
				using (SqlCommand command = SqlHelper.CreateCommand(connection, "AuditStoreApplicationList", true))
				{
					command.Parameters.Add(new SqlParameter("@DatabaseId", input.DatabaseId));
					using (SqlDataReader reader = command.ExecuteReader())
						while (reader.Read())
						{
							// NULL columns map to an empty name and a priority of 0.
							yield return new Output
							{
								ApplicationName = (reader.GetSqlString(0).IsNull) ? string.Empty : reader.GetSqlString(0).Value,
								Priority = (reader.GetSqlInt32(1).IsNull) ? 0 : reader.GetSqlInt32(1).Value,
							};
						}
				}
			}
		}

	}
}
