/*
 * Ranks the event texts in one audit store database by how many events carry each text.
 * StoredProcedure runs inside SQL Server: after the version check it connects to the store chosen
 * by databaseId, counts Text values in WashEvent and X11Event, sums them per text and streams up
 * to MaxLength rows through SqlContext.Pipe. Execute calls the procedure by name from a client and
 * yields each row as an Output.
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
	public class AuditStoreTextList
	{
		public struct Input
		{
			[InputMapping(0)]
			public int DatabaseId;
		}

		public struct Output
		{
			[ColumnMapping(typeof(WashEvent), (int)WashEvent.Text)]
			public string Text;

			[OutputMapping((int)Variables.Priority, SqlDbType.Int)]
			public int Priority;
		}

		public enum Variables
		{
			[Variable(Direction.Input)]
			DatabaseId,
			[Variable(Direction.Input)]
			Priority
		}

		public const int MaxLength = 1000;

		[
			SqlProcedure(Name = "AuditStoreTextList"),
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
			// Both catch blocks set this, so SendResultsEnd in the finally block runs only after a
			// successful stream.
			bool hasError = false;
			try
			{
				// Open Connection.
				connection = new SqlConnection(accessRight.GetAuditStoreDatabaseConnectionStringById(databaseId));
				connection.Open();

				// Each table is grouped on its own and UNION ALL keeps duplicate rows, so the
				// outer SUM merges matching texts. A text seen 2 times in WashEvent and 7 times in
				// X11Event returns once with priority 9, and a NULL text sums to 0.
				string sqlCommand =
					SqlHelper.Build(
						"WITH [TextList] " +
						" AS (",
						"SELECT", WashEvent.Text, ", Count(", WashEvent.Text, ") priority  FROM", typeof(WashEvent), "group by", WashEvent.Text,
						"UNION ALL SELECT", X11Event.Text, ", Count(", X11Event.Text, ") priority  FROM", typeof(X11Event), "group by", X11Event.Text,
						")SELECT top", MaxLength, "Text, sum(priority) priority from [TextList] group by Text order by priority desc"
						);

				SqlCommand command = null;
				SqlDataReader reader = null;
				try
				{
					try
					{
						command = SqlHelper.CreateCommand(connection, sqlCommand);
						reader = command.ExecuteReader();
						// A length of -1 declares NVarChar(max), so texts of any length are sent
						// without truncation.
						SqlDataRecord record = new SqlDataRecord(
							new SqlMetaData("Text", SqlDbType.NVarChar, -1),
							new SqlMetaData("priority", SqlDbType.Int)
							);

						// Opening the result set here sets IsSendingResults, which the
						// SqlException handler checks to choose between rethrowing and RAISERROR.
						SqlContext.Pipe.SendResultsStart(record);

						while (reader.Read())
						{
							// A NULL text is sent as an empty string.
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
				if (SqlContext.Pipe.IsSendingResults)
				{
					hasError = true;
					throw;
				}

				// The client is not expecting an exception, it is easier to catch it here than to handle it in the client.
				int state = 2;
				string stateString = state.ToString();
				// Doubles single quotes and wraps the result in quotes so the number and message
				// form one valid T-SQL string literal.
				string messageString = string.Format("'{0}'", string.Format("{0} - {1}", sqlex.Number, sqlex.Message).Replace("'", "''"));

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
				// Only the success path closes the result set; on the RAISERROR path none was
				// opened.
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
				SqlTrace.Trace(connection, "AuditStoreTextList");
				SqlTrace.Trace(connection, "@DatabaseId = {0}", input.DatabaseId);
				using (SqlCommand command = SqlHelper.CreateCommand(connection, "AuditStoreTextList", true))
				{
					command.Parameters.Add(new SqlParameter("@DatabaseId", input.DatabaseId));
					using (SqlDataReader reader = command.ExecuteReader())
						while (reader.Read())
						{
							// Count results are never NULL, so Priority is read directly; only
							// Text needs the NULL check.
							yield return new Output
							{
								Text = (reader.GetSqlString(0).IsNull) ? string.Empty : reader.GetSqlString(0).Value,
								Priority = reader.GetSqlInt32(1).Value,
							};
						}
				}
			}

		}
	}
}
