/*
 * Ranks the distinct commands stored in one audit store database by how often each occurs.
 * StoredProcedure runs inside SQL Server: after the version check it connects to the store chosen
 * by databaseId, groups the Command table by its command text and streams up to MaxLength rows
 * through SqlContext.Pipe. A SqlException hit before streaming starts is turned into a RAISERROR.
 * Execute is the client side, calling the procedure by name and yielding Output rows.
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
	public class AuditStoreCommandList
	{
		public struct Input
		{
			[InputMapping(0)]
			public int DatabaseId;
		}

		public struct Output
		{
			[ColumnMapping(typeof (Tables.Command), (int) Tables.Command.Command)]
			public string Command;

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

		public const int MaxLength = 1000;

		[
			SqlProcedure(Name = "AuditStoreCommandList"),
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
			bool hasError = false;
			try
			{
				// Open Connection.
				connection = new SqlConnection(accessRight.GetAuditStoreDatabaseConnectionStringById(databaseId));
				connection.Open();
				// Counts rows per command text. The second ORDER BY key breaks ties, so commands
				// with equal counts come back in command order and the TOP cut is repeatable. A
				// NULL command group counts 0 because Count of a column skips NULLs.
				string sqlCommand =
					SqlHelper.Build(
						"SELECT top", MaxLength,
						Command.Command, ",Count(", Command.Command, ") priority",
						"FROM", typeof (Command),
						"GROUP  BY", Command.Command,
						"ORDER  BY priority DESC,", Command.Command
						);

				SqlCommand command = null;
				SqlDataReader reader = null;
				try
				{
					try
					{
						command = SqlHelper.CreateCommand(connection, sqlCommand);
						reader = command.ExecuteReader();
						// Commands are streamed as NVarChar of up to 2048 characters, alongside
						// the count.
						SqlDataRecord record = new SqlDataRecord(
							new SqlMetaData("Command", SqlDbType.NVarChar, 2048),
							new SqlMetaData("priority", SqlDbType.Int)
							);

						SqlContext.Pipe.SendResultsStart(record);

						while (reader.Read())
						{
							// A NULL command (NULLs are grouped too) is sent as an empty string.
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
				// When rows were already streaming, the error is rethrown instead, and hasError
				// stops the finally block from ending the result set.
				if (SqlContext.Pipe.IsSendingResults)
				{
					hasError = true;
					throw;
				}

				// The client is not expecting an exception, it is easier to catch it here than to handle it in the client.
				int state = 2;
				string stateString = state.ToString();
				// Quotes the text as a T-SQL literal by doubling single quotes, so a message such
				// as Invalid object 'X' survives inside the RAISERROR statement.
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
				// Only the success path closes the result set it opened; the RAISERROR path never
				// opened one.
				if (!hasError)
					SqlContext.Pipe.SendResultsEnd();
			}
		}

		/// <summary>
		/// Runs lazily: the connection opens on the first MoveNext and is released when enumeration
		/// ends or the enumerator is disposed.
		/// </summary>
		public static IEnumerable<Output> Execute(string connectionString, Input input)
		{
			using (SqlConnection connection = new SqlConnection(connectionString))
			{
				connection.Open();
				SqlTrace.Trace(connection, "AuditStoreCommandList");
				SqlTrace.Trace(connection, "@DatabaseId = {0}", input.DatabaseId);
				using (SqlCommand command = SqlHelper.CreateCommand(connection, "AuditStoreCommandList", true))
				{
					command.Parameters.Add(new SqlParameter("@DatabaseId", input.DatabaseId));
					using (SqlDataReader reader = command.ExecuteReader())
						while (reader.Read())
						{
							// Priority is read without a NULL check, since Count never returns
							// NULL.
							yield return new Output
							{
								Command = (reader.GetSqlString(0).IsNull) ? string.Empty : reader.GetSqlString(0).Value,
								Priority = reader.GetSqlInt32(1).Value,
							};
						}
				}
			}
		}

	}
}
