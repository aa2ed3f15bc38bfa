/*
 * Implements a SQL CLR stored procedure that checks the caller's audit permission and looks up the
 * audit store database and audit store for an id. It then parses an AQL statement into target
 * types, runs each type's generated SQL against the audit store database and streams the rows back
 * through SqlContext.Pipe. A single SqlDataRecord is built from the query's output columns and
 * reused for every row. Across all target types, a row is sent only the first time its parsed Key
 * appears, unless its parser is a GroupFactory. Execute is the calling side: it resolves the same
 * metadata to learn the result column names, then invokes QueryRunV2 and yields each row lazily.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.SqlClient;
	using System.Reflection;
	using System.Security;
	using System.Security.Principal;
	using Microsoft.SqlServer.Server;
	using System.Runtime.CompilerServices;
	using Zalmevik.DirectAudit.Common.SqlClr;
	using Zalmevik.DirectAudit.GatewayDatabase.Query;
	using Zalmevik.DirectAudit.GatewayDatabase.Tables;

	/// <summary>
	/// Every member is static and no field is shared, so each call builds its own record schema,
	/// ordinal maps and duplicate-tracking set.
	/// </summary>
	[ContainsStoredProcedure]
	public static class QueryRunV2
	{
		/// <summary>
		/// Bundles the arguments that Execute forwards as the QueryRunV2 procedure's parameters.
		/// </summary>
		public struct  Input
		{
			public string AqlStatement;
			public int AuditDatabaseId;
			public bool IsAuditRoleQuery;
			public bool DisplayTotalLogonTime;

			public Input(string aqlStatement, int auditDatabaseId, bool isAuditRoleQuery, bool displayTotalLogonTime)
			{
				AqlStatement = aqlStatement;
				AuditDatabaseId = auditDatabaseId;
				IsAuditRoleQuery = isAuditRoleQuery;
				DisplayTotalLogonTime = displayTotalLogonTime;
			}
		}

		/// <summary>
		/// Create a DataRecord based on the input column list
		/// </summary>
		/// <param name="aqlQuery">AqlCommand object</param>
		/// <param name="ordinals">Dictionary stores the column ordinal mapping from run query result to data record</param>
		/// <returns></returns>
		private static SqlDataRecord CreateDataRecord(AqlCommand aqlQuery, out Dictionary<Enum, int> ordinals)
		{
			// Metadata is collected in output-column order, so a column's position in this list is
			// its ordinal in the returned record.
			List<SqlMetaData> sqlMetaDataList = new List<SqlMetaData>();
			ordinals = new Dictionary<Enum, int>();

			// The counter advances only when a column is actually added, so skipped columns leave
			// no gap. For example, output columns [Session.Id, X without a ColumnAttribute,
			// Session.State] give Id→0, State→1 and a two-field record.
			int ordinal = 0;
			Enum[] columns = aqlQuery.GetOutputColumns();

			foreach (Enum column in columns)
			{
				SqlMetaData sqlMetaData = null;
				// Well-known columns get fixed names and types first; the ColumnAttribute lookup
				// below is used only when the column is not in that fixed list.
				if (TryGetSqlMetaDataForWellKnownColumn(column, out sqlMetaData) && (null != sqlMetaData))
				{
					sqlMetaDataList.Add(sqlMetaData);
					ordinals[column] = ordinal;
					ordinal++;
				}
				else
				{
					// Reflection finds the enum member's field by its name so its ColumnAttribute
					// can be read; a column with neither fixed metadata nor the attribute gets no
					// record field and no entry in ordinals.
					FieldInfo fieldInfo = column.GetType().GetField(column.ToString());
					ColumnAttribute attribute = Attribute.GetCustomAttribute(fieldInfo, typeof(ColumnAttribute)) as ColumnAttribute;

					if (null != attribute)
					{
						// The three-argument SqlMetaData form is used only when the attribute
						// carries a MaxLength, which length-bearing types such as NVarChar need.
						// The column name comes from SqlHelper.Build, the same text
						// GetEnumToColumnNameMap produces.
						sqlMetaDataList.Add(attribute.MaxLength.HasValue ? new SqlMetaData(SqlHelper.Build(column).Trim(), attribute.Type, (long)attribute.MaxLength.Value) : new SqlMetaData(SqlHelper.Build(column).Trim(), attribute.Type));
						ordinals[column] = ordinal;
						ordinal++;
					}
				}
			}

			// The schema is fixed from here on; StoredProcedure passes this one record to
			// SendResultsStart and refills it for every row.
			return new SqlDataRecord(sqlMetaDataList.ToArray());
		}

		/// <summary>
		/// Try to get SqlMetaData object for columns we know
		/// </summary>
		/// <param name="column"></param>
		/// <param name="sqlMetaData"></param>
		/// <returns></returns>
		private static bool TryGetSqlMetaDataForWellKnownColumn(Enum column, out SqlMetaData sqlMetaData)
		{
			// Enum.Equals compares both the enum type and the value, so a member of another enum
			// with the same numeric value does not match a Session entry. Each match sets a
			// non-null SqlMetaData and returns true.
			if (column.Equals(Session.Id))
			{
				sqlMetaData = new SqlMetaData("[Session].[Id]", SqlDbType.BigInt);
			}
			else if (column.Equals(Session.Zone))
			{
				sqlMetaData = new SqlMetaData("[Session].[Zone]", SqlDbType.UniqueIdentifier);
			}
			else if (column.Equals(Session.MachineName))
			{
				sqlMetaData = new SqlMetaData("[Session].[MachineName]", SqlDbType.NVarChar, 255);
			}
			else if (column.Equals(Session.MachineAddress))
			{
				sqlMetaData = new SqlMetaData("[Session].[MachineAddress]", SqlDbType.BigInt);
			}
			else if (column.Equals(Session.MachinePrincipal))
			{
				sqlMetaData = new SqlMetaData("[Session].[MachinePrincipal]", SqlDbType.NVarChar, 255);
			}
			else if (column.Equals(Session.SessionId))
			{
				sqlMetaData = new SqlMetaData("[Session].[SessionId]", SqlDbType.UniqueIdentifier);
			}
			else if (column.Equals(Session.IsHeadRecord))
			{
				sqlMetaData = new SqlMetaData("[Session].[IsHeadRecord]", SqlDbType.Bit);
			}
			else if (column.Equals(Session.AgentSid))
			{
				sqlMetaData = new SqlMetaData("[Session].[AgentSid]", SqlDbType.VarBinary, 85);
			}
			else if (column.Equals(Session.TimeZone))
			{
				sqlMetaData = new SqlMetaData("[Session].[TimeZone]", SqlDbType.NVarChar, 64);
			}
			else if (column.Equals(Session.StartTime))
			{
				sqlMetaData = new SqlMetaData("[Session].[StartTime]", SqlDbType.DateTime);
			}
			else if (column.Equals(Session.TimeStampOffset))
			{
				sqlMetaData = new SqlMetaData("[Session].[TimeStampOffset]", SqlDbType.BigInt);
			}
			else if (column.Equals(Session.UserName))
			{
				sqlMetaData = new SqlMetaData("[Session].[UserName]", SqlDbType.NVarChar, 511);
			}
			else if (column.Equals(Session.UnixName))
			{
				sqlMetaData = new SqlMetaData("[Session].[UnixName]", SqlDbType.NVarChar, 50);
			}
			else if (column.Equals(Session.DisplayName))
			{
				sqlMetaData = new SqlMetaData("[Session].[DisplayName]", SqlDbType.NVarChar, 255);
			}
			else if (column.Equals(Session.IsAdUser))
			{
				sqlMetaData = new SqlMetaData("[Session].[IsAdUser]", SqlDbType.Bit);
			}
			else if (column.Equals(Session.AdUserSid))
			{
				sqlMetaData = new SqlMetaData("[Session].[AdUserSid]", SqlDbType.VarBinary, 85);
			}
			else if (column.Equals(Session.Tty))
			{
				sqlMetaData = new SqlMetaData("[Session].[Tty]", SqlDbType.NVarChar, 128);
			}
			else if (column.Equals(Session.ClientName))
			{
				sqlMetaData = new SqlMetaData("[Session].[ClientName]", SqlDbType.NVarChar, 255);
			}
			else if (column.Equals(Session.ClientAddress))
			{
				sqlMetaData = new SqlMetaData("[Session].[ClientAddress]", SqlDbType.BigInt);
			}
			else if (column.Equals(Session.State))
			{
				sqlMetaData = new SqlMetaData("[Session].[State]", SqlDbType.Int);
			}
			else if (column.Equals(Session.EndTime))
			{
				sqlMetaData = new SqlMetaData("[Session].[EndTime]", SqlDbType.DateTime);
			}
			else if (column.Equals(Session.AuditStoreId))
			{
				sqlMetaData = new SqlMetaData("[Session].[AuditStoreId]", SqlDbType.Int);
			}
			else if (column.Equals(Session.AuditStoreName))
			{
				sqlMetaData = new SqlMetaData("[Session].[AuditStoreName]", SqlDbType.NVarChar, 64);
			}
			else if (column.Equals(Session.AuditDatabaseId))
			{
				sqlMetaData = new SqlMetaData("[Session].[AuditDatabaseId]", SqlDbType.Int);
			}
			else if (column.Equals(Session.AgentConnected))
			{
				sqlMetaData = new SqlMetaData("[Session].[AgentConnected]", SqlDbType.Bit);
			}
			else if (column.Equals(Session.SessionType))
			{
				sqlMetaData = new SqlMetaData("[Session].[SessionType]", SqlDbType.TinyInt);
			}
			else if (column.Equals(Session.RowVersion))
			{
				sqlMetaData = new SqlMetaData("[Session].[RowVersion]", SqlDbType.Timestamp);
			}
			else if (column.Equals(Session.VideoAvailable))
			{
				sqlMetaData = new SqlMetaData("[Session].[VideoAvailable]", SqlDbType.Bit);
			}
			else if (column.Equals(Session.DiscardMode))
			{
				sqlMetaData = new SqlMetaData("[Session].[DiscardMode]", SqlDbType.Bit);
			}
			else if (column.Equals(Session.Size))
			{
				sqlMetaData = new SqlMetaData("[Session].[Size]", SqlDbType.BigInt);
			}
			else if (column.Equals(Session.Thumbprint))
			{
				sqlMetaData = new SqlMetaData("[Session].[Thumbprint]", SqlDbType.NVarChar, 40);
			}
			else if (column.Equals(Session.Signature))
			{
				sqlMetaData = new SqlMetaData("[Session].[Signature]", SqlDbType.NVarChar, 255);
			}
			else if (column.Equals(WashSession.Id))
			{
				sqlMetaData = new SqlMetaData("[WashSession].[Id]", SqlDbType.BigInt);
			}
			else if (column.Equals(WashSession.SessionId))
			{
				sqlMetaData = new SqlMetaData("[WashSession].[SessionId]", SqlDbType.UniqueIdentifier);
			}
			else if (column.Equals(WashSession.PixelFormat))
			{
				sqlMetaData = new SqlMetaData("[WashSession].[PixelFormat]", SqlDbType.SmallInt);
			}
			else if (column.Equals(WashSession.ColorMap))
			{
				sqlMetaData = new SqlMetaData("[WashSession].[ColorMap]", SqlDbType.VarBinary, 2048);
			}
			else if (column.Equals(SessionDetail.Comment))
			{
				// A length of -1 in SqlMetaData means the maximum size, that is nvarchar(max).
				sqlMetaData = new SqlMetaData("[SessionDetail].[Comment]", SqlDbType.NVarChar, -1);
			}
			else if (column.Equals(Status.SessionId))
			{
				sqlMetaData = new SqlMetaData("[Status].[SessionId]", SqlDbType.UniqueIdentifier);
			}
			else if (column.Equals(Status.State))
			{
				sqlMetaData = new SqlMetaData("[Status].[State]", SqlDbType.TinyInt);
			}
			else if (column.Equals(Status.Auditor))
			{
				sqlMetaData = new SqlMetaData("[Status].[Auditor]", SqlDbType.NVarChar, 255);
			}
			else if (column.Equals(Status.Time))
			{
				sqlMetaData = new SqlMetaData("[Status].[Time]", SqlDbType.DateTime);
			}
            else if (column.Equals(AuditStoreDatabase.Id))
            {
                sqlMetaData = new SqlMetaData("[AuditStoreDatabase].[Id]", SqlDbType.Int);
            }
			else
			{
				// The caller falls back to ColumnAttribute reflection when this returns false.
				sqlMetaData = null;
				return false;
			}

			return true;
		}

		private static string GetGroupCriteriaWhereClause(string auditRoleAql)
		{
			// The 1=1 base keeps the result a valid predicate when no groups are found; for a null
			// or empty statement the result is "(1=1)".
			string whereClause = "1=1";

			// Only the literal text "group =" with a single space triggers group extraction; other
			// spellings leave the clause at "(1=1)".
			if (false == string.IsNullOrEmpty(auditRoleAql) &&
				auditRoleAql.Contains("group ="))
			{
				List<string> groupList = new List<string>();
				AccessRight.GetGroupsFromAuditRoleDefinition(auditRoleAql, groupList);

				if (groupList.Count > 0)
				{
					// Whatever ApplyGroupCriteria returns is appended directly after 1=1, and the
					// whole clause is wrapped in parentheses below.
					whereClause += AccessRight.ApplyGroupCriteria(groupList, false);
				}
			}

			return string.Format("({0})", whereClause);
		}

		/// <summary>
		/// Populate the column values of DataRecord from the DataReader 
		/// </summary>
		/// <param name="record2ReaderOrdinal">Dictionary stores the column ordinal mapping from run query result to data record</param>
		/// <param name="targetTypeKey">The key of the TargetType to be processed.</param>
		/// <param name="reader">Data reader object</param>
		/// <param name="record">Data reocord</param>
		private static void PublishDataRecord(Dictionary<int, int> record2ReaderOrdinal, int targetTypeKey, SqlDataReader reader, SqlDataRecord record)
		{
			// Every record field gets a value on each call, so nothing is left over from the
			// previous row sent with the same reused record.
			int recordColumnCount = record.FieldCount;

			object[] values = new object[recordColumnCount];

			for (int recordColumn = 0; recordColumn < recordColumnCount; recordColumn++)
			{
				int ordinal;

				// The map holds only record columns this target type selects; others are filled
				// with DBNull. For example, the map {1→0} copies reader column 0 into record
				// column 1 and nulls record column 0.
				if (record2ReaderOrdinal.TryGetValue(recordColumn, out ordinal))
				{
					values[recordColumn] = reader[ordinal];
				}
				else
				{
					values[recordColumn] = DBNull.Value;
				}
			}

			// SetValues assigns all fields at once, in record order, so the array length must
			// match the record's FieldCount.
			record.SetValues(values);
		}

		private static Dictionary<int, int> GetRecordToReaderOrdinalMap(Dictionary<Enum, int> ordinals, TargetType type)
		{
			// Maps record ordinal to reader ordinal, treating a column's position in
			// SelectedColumns as its position in the reader's result. For example, ordinals
			// {Session.Id→0, Session.UserName→1} and selected columns [UserName, State] give
			// {1→0}.
			Dictionary<int, int> record2ReaderOrdinal = new Dictionary<int, int>();
			Enum[] columns = type.SelectedColumns;
			int count = columns.Length;

			for (int column_ordinal = 0; column_ordinal < count; column_ordinal++)
			{
				int value;
				// Selected columns that have no record field, because CreateDataRecord skipped
				// them, are left out of the map.
				if (ordinals.TryGetValue(columns[column_ordinal], out value))
				{
					record2ReaderOrdinal[value] = column_ordinal;
				}
			}
			return record2ReaderOrdinal;
		}

		private static Dictionary<int, Enum> GetOrdinalToColumnMap(AqlCommand aqlQuery)
		{
			// Keys are output-column positions 0..n-1 in GetOutputColumns order.
			Dictionary<int, Enum> ordinalToColumnMap = new Dictionary<int, Enum>();
			Enum[] columns = aqlQuery.GetOutputColumns();
			int count = columns.Length;
			for (int column_ordinal = 0; column_ordinal < count; column_ordinal++)
			{
				ordinalToColumnMap[column_ordinal] = columns[column_ordinal];
			}
			return ordinalToColumnMap;
		}

		private static Dictionary<Enum, string> GetEnumToColumnNameMap(AqlCommand aqlQuery)
		{
			// The names are built the same way as the attribute-based names in CreateDataRecord;
			// Execute uses this map to read QueryRunV2's result columns.
			Dictionary<Enum, string> enumToColumnNameMap = new Dictionary<Enum, string>();
			Enum[] columns = aqlQuery.GetOutputColumns();
			foreach (Enum column in columns)
			{
				enumToColumnNameMap[column] = SqlHelper.Build(column).Trim();
			}
			return enumToColumnNameMap;
		}

		/// <summary>
		/// Gives reader-ordinal→column for one target type; StoredProcedure passes it to
		/// QueryRun.Output.CreateInstance so each row can be parsed.
		/// </summary>
		private static Dictionary<int, Enum> GetOrdinalToColumnMap(TargetType type)
		{
			Dictionary<int, Enum> ordinalToColumnMap = new Dictionary<int, Enum>();
			Enum[] columns = type.SelectedColumns;
			int count = columns.Length;
			for (int column_ordinal = 0; column_ordinal < count; column_ordinal++)
			{
				ordinalToColumnMap[column_ordinal] = columns[column_ordinal];
			}
			return ordinalToColumnMap;
		}

		private static void RaiseError(ErrorState error, string msg)
		{
			// The integer value of the ErrorState member becomes the RAISERROR state argument.
			int errorValue = (int)error;
			string errorState = errorValue.ToString();
			// Doubling single quotes keeps the message a valid T-SQL literal; for example, can't
			// becomes 'can''t'.
			string msgWithQuotes = string.Format("'{0}'", msg.Replace("'", "''"));

			// msgWithQuotes is already enclised in single quotes. No need one more set of quotes for the first argument passed to SqlHelper.Build(). This is different than other callings.
			string script = string.Format(" RAISERROR (  {0}  ,16,  {1}  ) ", msgWithQuotes, errorState);

			// ExecuteAndSend runs the RAISERROR on the context connection, so the severity-16
			// error is sent to the calling client.
			using (SqlCommand command = SqlHelper.CreateCommand(script))
			{
				SqlContext.Pipe.ExecuteAndSend(command);
			}

		}

		[SqlProcedure(Name = "QueryRunV2")]
		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
		public static void StoredProcedure(string clientVersion, string aqlStatement, int auditDatabaseId, bool isAuditRoleQuery, bool displayTotalLogonTime)
		{
			// The version check runs before any permission check or lookup.
			StoredProcedureHelper.CheckVersion(clientVersion);

			// Audit role queries require CanManageAuditRole; all other queries require
			// CanPerformAudit.
			AccessRight accessRight = new AccessRight("context connection=true");
			string errorMsg = string.Empty;

			if (isAuditRoleQuery && false == accessRight.CanManageAuditRole)
			{
				errorMsg = "You cannot execute QueryRunV2 stored procedure because you have no permission to run Audit Role query.";
			}
			else if (false == isAuditRoleQuery && false == accessRight.CanPerformAudit)
			{
				errorMsg = "You cannot execute QueryRunV2 stored procedure because you have no permission to run query.";
			}

			// On a permission failure the error is raised to the caller and nothing else runs, so
			// no result set is started.
			if (false == string.IsNullOrEmpty(errorMsg))
			{
				byte errorState = 127;    // Unhandled exception system error code
				string script = string.Format("RAISERROR('{0}',16,{1})", errorMsg, errorState);
				using (SqlCommand command = SqlHelper.CreateCommand(script))
				{
					SqlContext.Pipe.ExecuteAndSend(command);
				}
				return;
			}

			// The audit store database row supplies the audit store id here and, later, the
			// server, database and extra parameters for the audit store connection.
			var result = StoredProcedure<AuditStoreDatabaseGetByIdV1, AuditStoreDatabaseGetByIdV1.Input, AuditStoreDatabaseGetByIdV1.Output, AuditStoreDatabaseGetByIdV1.Variables>.
				ExecuteNonQuery("context connection=true", new AuditStoreDatabaseGetByIdV1.Input(auditDatabaseId));

			int auditStoreId;

			// Each trace opens its own context connection, which is disposed right after writing.
			if (result.Count > 0)
			{
				auditStoreId = result.AuditStoreId;
				using (SqlConnection cn = new SqlConnection("context connection=true"))
				{
					cn.Open();
					SqlTrace.Trace(cn, "Audit Store ID = {0}", auditStoreId);
				}
			}
			else
			{
				string message = "Failed to get Audit Store Database information from Audit Server.";
				using (SqlConnection cn = new SqlConnection("context connection=true"))
				{
					cn.Open();
					SqlTrace.Trace(cn, "AuditStoreDatabaseGetByIdV1 error : {0}", message);
				}
				// Throws after tracing, so the failure reason is recorded before the exception
				// leaves the procedure.
				throw new Exception(message);
			}

			// The audit store name is needed only to parse the AQL below.
			var result2 = StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.
				ExecuteNonQuery("context connection=true", new AuditStoreGetByIdV3.Input(auditStoreId));

			string auditStoreName;

			if (result2.Count > 0)
			{
				auditStoreName = result2.Name;
				using (SqlConnection cn = new SqlConnection("context connection=true"))
				{
					cn.Open();
					SqlTrace.Trace(cn, "Audit Store name = {0}", auditStoreName);
				}
			}
			else
			{
				string message = "Failed to get Audit Store information from Audit Server.";
				using (SqlConnection cn = new SqlConnection("context connection=true"))
				{
					cn.Open();
					SqlTrace.Trace(cn, "AuditStoreGetById error : {0}", message);
				}
				throw new Exception(message);
			}

			// Parsing needs the id, name and database id resolved above, which is why both lookups
			// must run first.
			AqlCommand aqlQuery = AqlCommand.Parse(aqlStatement, auditStoreId, auditStoreName, auditDatabaseId);

			// Log inputs
			using (SqlConnection cn = new SqlConnection("context connection=true"))
			{
				cn.Open();
				// ORIGINAL_LOGIN returns the login that opened the session, so the trace names the
				// real caller whatever context the procedure runs under.
				using (SqlCommand command = SqlHelper.CreateCommand(cn, "SELECT ORIGINAL_LOGIN()"))
				{
					string executedBy = command.ExecuteScalar() as string;

					SqlTrace.Trace(cn, "Executed by = {0}", executedBy);
					SqlTrace.Trace(cn, "AQL query = {0}", aqlStatement);
				}
			}

			// Add a group criteria if the function is called from Audit Role Service.
			string groupWhereClause = null;

			// For ordinary queries groupWhereClause stays null when it is passed to
			// GetSqlStatement.
			if (isAuditRoleQuery)
			{
				groupWhereClause = GetGroupCriteriaWhereClause(aqlStatement);
			}

			// Prepare SQL statements for each target type
			Dictionary<TargetType, string> targetType2SqlStatement = new Dictionary<TargetType, string>();
			// All SQL is built and traced before the audit store connection opens and before any
			// result set starts, so a failure here sends no partial results.
			foreach (TargetType type in aqlQuery.TargetTypes)
			{
				// Build the actual SQL statement to run
				string sqlStatement = type.GetSqlStatement(displayTotalLogonTime, groupWhereClause);
				targetType2SqlStatement[type] = sqlStatement;

				using (SqlConnection cn = new SqlConnection("context connection=true"))
				{
					cn.Open();
					SqlTrace.Trace(cn, string.Format("=== {0} ===", type.Name));
					SqlTrace.Trace(cn, sqlStatement);
				}
			}

			Dictionary<Enum, int> ordinals;
			// One record schema serves every target type; a type that lacks a record column sends
			// DBNull in that field.
			SqlDataRecord record = CreateDataRecord(aqlQuery, out ordinals);

			// Used only as a set of Keys already sent, with null values. Because it lives outside
			// the target-type loop, a Key sent for one type is suppressed for every later type.
			Dictionary<string, object> uniqueSessionIds = new Dictionary<string, object>(1024);

			SqlConnection auditStoreConnection = null;
			bool rethrown = false;

			try
			{
				// The final true argument and the three values from the first lookup determine the
				// audit store connection string.
				auditStoreConnection = new SqlConnection(accessRight.GetAuditStoreDatabaseConnectionString(result.Server, result.Database, result.AdditionalConnectionParameters, true));
				auditStoreConnection.Open();
				// The result set starts before any query runs, so the client gets a result set
				// with the schema even when no row matches.
				SqlContext.Pipe.SendResultsStart(record);

				foreach (TargetType type in aqlQuery.TargetTypes)
				{
					// The maps depend on each type's SelectedColumns, so they are rebuilt for
					// every target type.
					Dictionary<int, int> record2ReaderOrdinal = GetRecordToReaderOrdinalMap(ordinals, type);

					Dictionary<int, Enum> ordinal2Column = GetOrdinalToColumnMap(type);

					// The first group factory, if any, parses the rows; otherwise the target type
					// parses them itself.
					OutputFactory parseFactory;
					if (type.GroupFactories.Count > 0)
					{
						parseFactory = type.GroupFactories[0];
					}
					else
					{
						parseFactory = type;
					}

					// When the parser is a GroupFactory, every row is sent without the Key check;
					// otherwise only the first row for each Key is sent.
					bool shouldSkipAddingOutput = parseFactory is GroupFactory;

					using (SqlCommand command = SqlHelper.CreateCommand(auditStoreConnection, targetType2SqlStatement[type]))
					using (SqlDataReader reader = command.ExecuteReader())
					{
						try
						{
							// Each row is parsed even when the duplicate check is not applied,
							// since parsing is what yields the Key for the check.
							while (reader.Read())
							{
								QueryRun.Output output = QueryRun.Output.CreateInstance(ordinal2Column, reader);

								Zalmevik.DirectAudit.GatewayDatabase.Query.Output parsedOutput = parseFactory.Parse(output);

								bool shouldAdd = false;
								if (shouldSkipAddingOutput)
								{
									shouldAdd = true;
								}
								// only publish records not already published
								else if (false == uniqueSessionIds.ContainsKey(parsedOutput.Key))
								{
									uniqueSessionIds.Add(parsedOutput.Key, null);
									shouldAdd = true;
								}

								if (shouldAdd)
								{
									// The values come straight from the reader by ordinal, not
									// from the parsed output.
									PublishDataRecord(record2ReaderOrdinal, type.Key, reader, record);
									SqlContext.Pipe.SendResultsRow(record);
								}
							}
						}
						catch (Exception)
						{
							// Cancelling first means that when the using block disposes the
							// reader, it does not read through the remaining rows before the
							// exception propagates.
							command.Cancel();
							throw;
						}
					}
				}

				// The finally block still runs after this return, closing the connection and
				// ending the result set.
				return;
			}
			catch (SqlException ex)
			{
				// If we can't send results to the client, this stored procedure could have caused an issue we cannot recover from
				// Save our original exception, throw, and we will log via the wrapper
				if (SqlContext.Pipe.IsSendingResults)
				{
					// Once the result set has started, the error is rethrown and rethrown is set,
					// so the finally block skips SendResultsEnd.
					rethrown = true;
					throw;
				}

				// Reached only before SendResultsStart, for example when opening the audit store
				// connection fails; the error number and message are raised as a T-SQL error and
				// the procedure returns normally.
				RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", ex.Number, ex.Message));
				return;
			}
			catch (Exception)
			{
				// Database exceptions still need to be re-thrown for detailed logging.
				rethrown = true;
				throw;
			}
			finally
			{
				// The connection is null when an exception occurs in its constructor, before the
				// assignment completes.
				if (null != auditStoreConnection)
				{
					auditStoreConnection.Close();
				}

				// The result set is ended only on normal completion, or after a SqlException
				// raised through RaiseError before sending began.
				if (SqlContext.Pipe.IsSendingResults && false == rethrown)
				{
					SqlContext.Pipe.SendResultsEnd();
				}
			}
		}

		/// <summary>
		/// As an iterator, this runs nothing until enumeration starts, so lookup and parse
		/// exceptions appear on the first MoveNext. The connection and reader stay open until
		/// enumeration finishes or the enumerator is disposed.
		/// </summary>
		public static IEnumerable<QueryRun.Output> Execute(string connectionString, Input input)
		{
			string aqlStatement = input.AqlStatement;
			int auditDatabaseId = input.AuditDatabaseId;

			AccessRight accessRight = new AccessRight(connectionString);

			// The same two lookups as in StoredProcedure run over the given connection string;
			// unlike there, failures throw without tracing and the message includes the id.
			var result = StoredProcedure<AuditStoreDatabaseGetByIdV1, AuditStoreDatabaseGetByIdV1.Input, AuditStoreDatabaseGetByIdV1.Output, AuditStoreDatabaseGetByIdV1.Variables>.
				ExecuteNonQuery(connectionString, new AuditStoreDatabaseGetByIdV1.Input(auditDatabaseId));

			if (result.Count <= 0)
			{
				var errorMsg = String.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", auditDatabaseId);
				throw new Exception(errorMsg);
			}

			var result2 = StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.
				ExecuteNonQuery(connectionString, new AuditStoreGetByIdV3.Input(result.AuditStoreId));

			if (result2.Count <= 0)
			{
				var errorMsg = String.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", result.AuditStoreId);
				throw new Exception(errorMsg);
			}

			// The AQL is parsed on this side only to learn the output columns, so result columns
			// can be read by name.
			AqlCommand aqlQuery = AqlCommand.Parse(aqlStatement, result.AuditStoreId, result2.Name, auditDatabaseId);

			var enumToColumnNameMap = GetEnumToColumnNameMap(aqlQuery);

			using (SqlConnection cn = new SqlConnection(connectionString))
			{
				cn.Open();

				// Log inputs
				SqlTrace.Trace(cn, "QueryRunV2");
				SqlTrace.Trace(cn, "@aqlStatement = {0}", aqlStatement);
				SqlTrace.Trace(cn, "@auditDatabaseId = {0}", auditDatabaseId);
				SqlTrace.Trace(cn, "@isAuditRoleQuery = {0}", input.IsAuditRoleQuery);
				SqlTrace.Trace(cn, "@displayTotalLogonTime = {0}", input.DisplayTotalLogonTime);

				// QueryRunV2 is invoked by name on the same open connection used for the traces,
				// with the four input values as its parameters.
				using (SqlCommand command = SqlHelper.CreateCommand(cn, "QueryRunV2", true))
				{
					command.Parameters.Add(new SqlParameter("@aqlStatement", aqlStatement));
					command.Parameters.Add(new SqlParameter("@auditDatabaseId", auditDatabaseId));
					command.Parameters.Add(new SqlParameter("@isAuditRoleQuery", input.IsAuditRoleQuery));
					command.Parameters.Add(new SqlParameter("@displayTotalLogonTime", input.DisplayTotalLogonTime));
					using (SqlDataReader reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							// Each row is converted as it is read and handed to the caller before
							// the next row is read.
							yield return QueryRun.Output.CreateFromQueryRunResult(enumToColumnNameMap, reader);
						}
					}
				}
			}
		}
	}
}
