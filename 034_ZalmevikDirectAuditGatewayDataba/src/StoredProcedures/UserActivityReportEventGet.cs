/*
 * Builds and runs a per-user activity report as a SQL CLR stored procedure and streams each row
 * back to the caller through the SQL pipe. The procedure checks the client version and audit
 * permission, then builds one query. The query unions Unix command rows with Windows event rows,
 * each filtered by its own audit-trail clause and by optional user, machine and time filters. It
 * runs on the audit store database and copies each row into a record described by column metadata.
 * The generated Execute wrapper resolves the store id, calls the procedure by name and maps each
 * returned row through an ordinal-to-column map.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
	using Microsoft.SqlServer.Server;
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.SqlClient;
	using System.Security.Principal;
	using Zalmevik.DirectAudit.Common.SqlClr;
	using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;
	using Zalmevik.DirectAudit.GatewayDatabase.Tables;
	using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
	using AccessRight = Zalmevik.DirectAudit.GatewayDatabase.AccessRight;

	/// <summary>
	/// User activity report stored procedure
	/// </summary>
	[ContainsStoredProcedure]
	public class UserActivityReportEventGet
	{
		/// <summary>
		/// Returns the select list columns from Wash event
		/// </summary>
		private static string GetWashEventSelectList()
		{
			// SystemTime is converted to a date-time so that ActivityTime in this branch lines up
			// with Command.Time in the Unix branch, since UNION merges the two columns.
			return "Session.UserName,Session.MachineName, dbo.BigIntToDateTimeFunction(WashEvent.SystemTime) AS ActivityTime, WashEvent.Module, WashEvent.Text, WashEvent.Event";
		}

		/// <summary>
		/// Returns the select list columns from Command
		/// </summary>
		private static string GetCommandSelectList()
		{
			// The constant literal and the tinyint zero fill the fifth and sixth positions, where
			// the Windows branch has Text and Event, so both branches yield six matching columns.
			return "Session.UserName,Session.MachineName, Command.Time AS ActivityTime, Command.Command, '$unix-command$', Convert(tinyint, 0)";
		}

		/// <summary>
		/// Stored procedure for getting the user activity events
		/// </summary>
		[Microsoft.SqlServer.Server.SqlProcedure(Name = "UserActivityReportEventGet")]
		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
		public static void StoredProcedure(
			string clientVersion,
			string user,
			string machine,
			string timeSqlWashEvent,
			string timeSqlCommand,
			int auditStoreId,
			int auditDatabaseId)
		{
			// Verify the client version
			StoredProcedureHelper.CheckVersion(clientVersion);

			AccessRight right = new AccessRight("context connection=true");
			if (!right.CanPerformAudit)
			{
				byte errorState = 127;
				using (SqlCommand cmd = SqlHelper.CreateCommand(string.Format("RAISERROR('{0}',16,{1})", "Access Denied", errorState)))
				{
					SqlContext.Pipe.ExecuteAndSend(cmd);
				}
			}

			// Each branch gets its own access clause: the Unix clause filters Command rows and the
			// Windows clause filters WashEvent rows.
			string auditTrailClauseWin = right.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes.WindowsAudit));
			string auditTrailClauseUnix = right.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes.UnixAudit));

			string selectWashEvent = GetWashEventSelectList();
			string selectCommand = GetCommandSelectList();

			// User and machine are escaped and wrapped as N'...' literals, while the time filters
			// go in as SQL fragments. An empty argument drops that filter entirely. UNION removes
			// rows that are identical across both branches. The ORDER BY sorts the combined result
			// by the ActivityTime alias, which both branches share.
			string sql = SqlHelper.Build(
				"(SELECT", selectCommand, "FROM", typeof(Command),
				"INNER JOIN", typeof(Session), "WITH (NOLOCK)", "ON", Session.SessionId, "=", Command.SessionId,
				"LEFT JOIN", typeof(Status), "ON", Status.SessionId, "=", Session.SessionId,
				"LEFT JOIN", typeof(SessionDetail), "ON", SessionDetail.SessionId, "=", Session.SessionId,
				"LEFT JOIN", typeof(RawData), "ON", RawData.SessionId, "=", Session.SessionId,
				"WHERE", auditTrailClauseUnix,
				string.IsNullOrEmpty(user) ? SqlHelper.Build(string.Empty) : SqlHelper.Build("AND", Session.UserName, "=", "N'" + StringPredicate.EscapeNormalString(user) + "'"),
				string.IsNullOrEmpty(machine) ? SqlHelper.Build(string.Empty) : SqlHelper.Build("AND", Session.MachineName, "=", "N'" + StringPredicate.EscapeNormalString(machine) + "'"),
				string.IsNullOrEmpty(timeSqlCommand) ? SqlHelper.Build(string.Empty) : SqlHelper.Build("AND", StringPredicate.GetFirstSQLString(timeSqlCommand)),
				")",
				"UNION",
				"(SELECT", selectWashEvent, "FROM", typeof(WashEvent),
				"INNER JOIN", typeof(Session), "WITH (NOLOCK)", "ON", Session.SessionId, "=", WashEvent.SessionId,
				"LEFT JOIN", typeof(Status), "ON", Status.SessionId, "=", Session.SessionId,
				"LEFT JOIN", typeof(SessionDetail), "ON", SessionDetail.SessionId, "=", Session.SessionId,
				"WHERE", auditTrailClauseWin, "AND", WashEvent.Event, "IN (1, 3, 4, 12)",
				string.IsNullOrEmpty(user) ? SqlHelper.Build(string.Empty) : SqlHelper.Build("AND", Session.UserName, "=", "N'" + StringPredicate.EscapeNormalString(user) + "'"),
				string.IsNullOrEmpty(machine) ? SqlHelper.Build(string.Empty) : SqlHelper.Build("AND", Session.MachineName, "=", "N'" + StringPredicate.EscapeNormalString(machine) + "'"),
				string.IsNullOrEmpty(timeSqlWashEvent) ? SqlHelper.Build(string.Empty) : SqlHelper.Build("AND", StringPredicate.GetFirstSQLString(timeSqlWashEvent)),
				")",
				"ORDER BY", "ActivityTime", "ASC");

			// exceptionThrown tells the finally block whether an error is already propagating, so
			// the result set is not closed on top of it.
			SqlConnection cxn = null;
			bool exceptionThrown = false;

			// Creating the column metadata
			SqlDataRecord record = CreateDataRecord();

			try
			{
				// Rows are read over a separate connection to the audit store database chosen by
				// id, not over the context connection.
				cxn = new SqlConnection(right.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
				cxn.Open();
				SqlTrace.Trace(cxn, "strSql = {0}", sql);

				// Sync send the result
				SqlContext.Pipe.SendResultsStart(record);

				// Send query results throw pipe for report or gateway
				using (SqlCommand cmd = SqlHelper.CreateCommand(cxn, sql))
				{
					// Each row is copied into the one shared record and sent at once, so rows
					// stream without being buffered.
					SqlDataReader reader = cmd.ExecuteReader();
					try
					{
						while (reader.Read())
						{
							PublishDataRecord(reader, record);
							SqlContext.Pipe.SendResultsRow(record);
						}
					}
					catch (Exception)
					{
						// Cancelling before the rethrow stops the server from producing further
						// rows. The finally block then closes the reader.
						cmd.Cancel();
						throw;
					}
					finally
					{
						reader.Close();
					}
				}

				return;
			}
			catch (SqlException ex)
			{
				// Once SendResultsStart has run, a RAISERROR can no longer be sent cleanly on the
				// pipe, so the exception is rethrown. Before that point, it becomes a RAISERROR
				// carrying the SQL error number and message.
				if (SqlContext.Pipe.IsSendingResults)
				{
					exceptionThrown = true;
					throw;
				}

				RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", ex.Number, ex.Message));
				return;
			}
			catch (Exception)
			{
				exceptionThrown = true;
				throw;
			}
			finally
			{
				if (cxn != null)
				{
					cxn.Close();
				}

				// The result set is ended only when it was started and no exception is in flight.
				if (SqlContext.Pipe.IsSendingResults && !exceptionThrown)
				{
					SqlContext.Pipe.SendResultsEnd();
				}
			}
		}

		/// <summary>
		/// Raise an error with the specified error state
		/// </summary>
		private static void RaiseError(ErrorState error, string msg)
		{
			// The error enum's byte value becomes the RAISERROR state.
			string errorStateString = ((byte)error).ToString();
			// Single quotes are doubled so the message embeds as a T-SQL literal. For example,
			// can't becomes 'can''t'.
			string sqlMsg = string.Format("'{0}'", msg.Replace("'", "''"));
			string raiseErrorSql = SqlHelper.Build(
					"RAISERROR (",
					sqlMsg,
					",16,",
					errorStateString,
					")");

			// Even we raise an error, we still use pipe to send the error message to the client
			using (SqlCommand raiseErrorCmd = SqlHelper.CreateCommand(raiseErrorSql))
			{
				SqlContext.Pipe.ExecuteAndSend(raiseErrorCmd);
			}
		}

		/// <summary>
		/// Get the SqlDataRecord of this query
		/// </summary>
		private static SqlDataRecord CreateDataRecord()
		{
			// The metadata order follows GetColumns, and it must match the positions of the select
			// lists because values are copied by ordinal.
			List<SqlMetaData> metadata = new List<SqlMetaData>();
			Enum[] columns = GetColumns();
			foreach (Enum column in columns)
			{
				// Get all column definitions, and detect its type and length.
				System.Reflection.FieldInfo explorer = column.GetType().GetField(column.ToString());
				// The type and length come from the ColumnAttribute on the enum field. A column
				// without the attribute is skipped, which leaves the record with fewer fields.
				ColumnAttribute attr = System.Attribute.GetCustomAttribute(explorer, typeof(ColumnAttribute)) as ColumnAttribute;

				// Add a column of table to metadata list
				if (attr != null)
				{
					// For Decimal, MaxLength is used as the precision, with a scale of 0.
					if (attr.Type == System.Data.SqlDbType.Decimal)
					{
						metadata.Add(new SqlMetaData(SqlHelper.Build(column).Trim(), attr.Type, (byte)attr.MaxLength.Value, 0));
					}
					else
					{
						metadata.Add(
							attr.MaxLength.HasValue ?
							new SqlMetaData(SqlHelper.Build(column).Trim(), attr.Type, attr.MaxLength.Value) :
							new SqlMetaData(SqlHelper.Build(column).Trim(), attr.Type));
					}
				}
			}

			return new SqlDataRecord(metadata.ToArray());
		}

		/// <summary>
		/// Publish the data to be consumed down the pipe.
		/// </summary>
		private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord @record)
		{
			// Only record.FieldCount values are read from the reader, one per ordinal. Reader
			// column i lands in record field i.
			int count = record.FieldCount;
			object[] values = new object[count];
			for (int i = 0; i < count; ++i)
			{
				values[i] = reader[i];
			}

			record.SetValues(values);
		}

		/// <summary>
		/// Get the required column of the specified result generator
		/// </summary>
		private static Enum[] GetColumns()
		{
			// The order mirrors the six select-list positions: user, machine, time, command or
			// module, text, and event.
			Enum[] columns = new Enum[] 
			{				
				Session.UserName, 
				Session.MachineName, 
				Command.Time, 
				Command.Command, 
				WashEvent.Text, 
				WashEvent.Event, 
			};
			
			return columns;
		}

		/// <summary>
		/// Get ordinal column info of the specified result generator
		/// </summary>
		private static Dictionary<int, Enum> GetOrdinalToColumnMap()
		{
			// The map from ordinal to column lets Execute interpret reader columns by position.
			Dictionary<int, Enum> ordinalToColumn = new Dictionary<int, Enum>();
			Enum[] columns = GetColumns();
			for (int i = 0, j = columns.Length; i < j; ++i)
			{
				ordinalToColumn[i] = columns[i];
			}

			return ordinalToColumn;
		}
		#region Designer Generated Code.

			/// <summary>
			/// Inputs to the stored procedure
			/// </summary>
			public struct Input
			{
				public string User;
				public string Machine;
				public string TimeSqlWashEvent;
				public string TimeSqlCommand;
				public int AuditDatabaseId;
			
				/// <summary>
				/// Captures the caller's arguments. The procedure's client version and store id are
				/// not part of this struct.
				/// </summary>
				public Input(
					string user,
					string machine,
					string timeSqlWashEvent,
					string timeSqlCommand,
					int auditDatabaseId)
				{
					User = user;
					Machine = machine;
					TimeSqlWashEvent = timeSqlWashEvent;
					TimeSqlCommand = timeSqlCommand;
					AuditDatabaseId = auditDatabaseId;
				}

			}
			
			/// <summary>
			/// Executes the stored procedure.
			/// </summary>
			public static System.Collections.Generic.IEnumerable<QueryRun.Output> Execute(string connectionString, Input input)
			{
				// The -1 is overwritten after both lookups succeed.
				int auditStoreId = -1;
				int auditDatabaseId = input.AuditDatabaseId;
				System.Collections.Generic.Dictionary<int, System.Enum> ordinal2Column = GetOrdinalToColumnMap();

				// Because Execute is an iterator, these lookups and the query run only when
				// enumeration begins, not when Execute is called.
				AuditStoreDatabaseGetById.Output auditStoreDatabase = AuditStoreDatabaseGetById.ExecuteNonQuery(connectionString, new AuditStoreDatabaseGetById.Input(
					auditDatabaseId));

				// An unknown database id stops enumeration with an exception before any query is
				// sent.
				if (auditStoreDatabase.Count <= 0)
					throw new System.Exception(
						string.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", auditDatabaseId));

				// The store lookup confirms that the store owning the database exists before its
				// id is passed on.
				AuditStoreGetByIdV3.Output auditStore = AuditStoreGetByIdV3.ExecuteNonQuery(connectionString, new AuditStoreGetByIdV3.Input(
					auditStoreDatabase.AuditStoreId));
				
				if (auditStore.Count <= 0)
					throw new System.Exception(
						 string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", auditStoreDatabase.AuditStoreId));

								auditStoreId = auditStoreDatabase.AuditStoreId;

				using (SqlConnection connection = new SqlConnection(connectionString))
				{
					connection.Open();
					// The procedure is called by its registered name through a separate connection
					// opened with the given connection string.
					using (SqlCommand command = SqlHelper.CreateCommand(connection, "UserActivityReportEventGet", true))
					{
						command.CommandType = System.Data.CommandType.StoredProcedure;
						
						command.Parameters.AddWithValue(
							"@user", input.User);
						command.Parameters.AddWithValue(
							"@machine", input.Machine);
						command.Parameters.AddWithValue(
							"@timeSqlWashEvent", input.TimeSqlWashEvent);
						command.Parameters.AddWithValue(
							"@timeSqlCommand", input.TimeSqlCommand);
						command.Parameters.AddWithValue(
							"@AuditStoreId", auditStoreId);
						command.Parameters.AddWithValue(
							"@auditDatabaseId", input.AuditDatabaseId);

						// Each row is converted with the ordinal map. A null result is skipped
						// rather than yielded.
						using (SqlDataReader reader = command.ExecuteReader())
						{
							while (reader.Read())
							{
								// The input is a raw query result.
								QueryRun.Output output = QueryRun.Output.CreateFromQueryRunResult2(ordinal2Column, reader);
								if (output != null)
								{
									yield return output;
								}
							}
						}
					}
				}
			}
			#endregion
	}
}
