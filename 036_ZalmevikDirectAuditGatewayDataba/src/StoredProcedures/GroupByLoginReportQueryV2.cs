/*
 * Runs a login report inside SQL Server as a CLR stored procedure, and also provides a client-side
 * wrapper that calls it. The server side checks the caller's audit rights. It then builds a SELECT
 * DISTINCT over audit trail events joined to category and event group, limited to the Windows or
 * Unix trails the caller may read plus optional user, machine, time, group and level filters. It
 * streams one column of distinct usernames or machines through the SQL pipe. GetColumns makes the
 * same groupBy choice for the SELECT list, the result metadata and the client-side ordinal map, so
 * all three stay aligned. Execute resolves the audit store for a database id through two other
 * procedures, then calls this procedure by name and converts each row with that map.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Security.Principal;

using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
	[ContainsStoredProcedure]
	public class GroupByLoginReportQueryV2 
	{
		/// <summary>
		/// On success it sends one result set. A SqlException raised before the result set starts
		/// becomes a severity 16 RAISERROR. Any failure after the result set starts is rethrown
		/// without ending the result set.
		/// </summary>
		[SqlProcedure(Name = "GroupByLoginReportQueryV2")]
		[StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
		public static void StoredProcedure(
			string clientVersion,
			string user,
			string machine,
			string eventGroup,
			Int16 eventLevel,
			string timeSql,
			string groupBy,
			Int32 auditStoreId,
			Int32 auditDatabaseId)
		{
			// The client version is checked before any access check or SQL is built.
			StoredProcedureHelper.CheckVersion(clientVersion);

			//****************************************
			// AUDIT ROLE BASED ACCESS CONTROL
			AccessRight access = new AccessRight("context connection=true");
			// verify access
			if (access.CanPerformAudit == false && access.CanManageAuditRole == false )
			{
				// Callers with neither the audit right nor the audit role management right get a
				// severity 16, state 127 RAISERROR and no result set.
				byte Security_sql_state = (byte)127;
				string accessDeniedSql = string.Format("RAISERROR('{0}',16,{1})", "Access denied.", Security_sql_state);
				using (SqlCommand cmd = SqlHelper.CreateCommand(accessDeniedSql)) {
					SqlContext.Pipe.ExecuteAndSend(cmd);
				}
				return;
			}

			// Both read filters are wrapped in one pair of parentheses. A row passes if either
			// filter admits it, and the conditions appended later apply to the whole disjunction.
			string winAuditAccessFilter = access.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(WindowsAudit), true);
			string unixAuditAccessFilter = access.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(UnixAudit), true);
			string filterByAuditScope = "(" + winAuditAccessFilter + "OR" + unixAuditAccessFilter + ")";

			//****************************************

			//Form Sql Condition
			List<SqlParameter> parameters = new List<SqlParameter>();

			// User, machine and event group values go into parameters, which are attached to the
			// command later. The time condition is built without parameters.
			string userConditionSql = SearchHelper.BuildSearchConditionSql(AuditTrailEvent.Username, user, "username", ref parameters, true);
			string machineConditionSql = SearchHelper.BuildSearchConditionSql(AuditTrailEvent.Machine, machine, "machine", ref parameters, true);
			string timeSearchSql = SearchHelper.BuildTimeSearchConiditionSql(AuditTrailEvent.EventTime, timeSql, false);
			string groupSearchSql = SearchHelper.BuildMultiSearchConditionalSql(BaseAuditEventGroup.EventGroup, eventGroup, "eventgroup", ref parameters, true);
			
			// An eventLevel of -1 leaves out the level filter. Any other value, for example 3,
			// appends a comparison of the group level to '3'.
			string strSql = SqlHelper.Build
				(
					"SELECT DISTINCT",
					groupBy == "Username"
						? SqlHelper.Build(AuditTrailEvent.Username)
						: SqlHelper.Build(AuditTrailEvent.Machine),
					"FROM", typeof(AuditTrailEvent),
					"INNER JOIN", typeof(BaseAuditTrailEvent), "ON", BaseAuditTrailEvent.Id, "=", AuditTrailEvent.Id,
					"INNER JOIN", typeof(AuditTrailCategory), "ON", AuditTrailCategory.UniqueID,
					"=", BaseAuditTrailEvent.CategoryID,
					"INNER JOIN", typeof(BaseAuditEventGroup), "ON (",
					BaseAuditEventGroup.Category, "=", AuditTrailCategory.Category,
					"AND", BaseAuditEventGroup.EventID, "=", BaseAuditTrailEvent.EventID, ")",
					"WHERE", filterByAuditScope,
					userConditionSql, 
					machineConditionSql, 
					timeSearchSql,
					groupSearchSql, 
					eventLevel == -1 ? string.Empty : SqlHelper.Build("AND (", BaseAuditEventGroup.Level, "=",string.Format("'{0}'", eventLevel), ")"));

			// error is set when the finally block must not send the end of the result set.
			SqlConnection conn = null;
			bool error = false;

			SqlDataRecord record = CreateDataRecord(groupBy);

			try
			{
				// The report runs on a connection to the audit store database, not on the context
				// connection used for the access checks.
				conn = new SqlConnection(access.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
				conn.Open();
				SqlTrace.Trace(conn, "strSql = {0}", strSql);

				// After this call IsSendingResults is true, so a SqlException from ExecuteReader
				// or from reading is rethrown, not turned into RAISERROR.
				SqlContext.Pipe.SendResultsStart(record);
				using (SqlCommand cmd = SqlHelper.CreateCommand(conn, strSql))
				{
					cmd.Parameters.AddRange(parameters.ToArray());

					SqlDataReader reader = cmd.ExecuteReader();
					try
					{
						while (reader.Read())
						{
							// The one record is reused for every row: its values are overwritten
							// and then sent.
							PublishDataRecord(reader, record);
							SqlContext.Pipe.SendResultsRow(record);
						}
					}
					catch (Exception)
					{
						// The command is cancelled before the exception propagates, and the
						// finally block still closes the reader.
						cmd.Cancel();
						throw;
					}
					finally
					{
						reader.Close();
					}
				}
			}
			catch (SqlException e)
			{
				// A SqlException before the result set starts, such as one from opening the
				// connection, is reported with the embedded error state plus the original number
				// and message, and the procedure then returns normally.
				if (SqlContext.Pipe.IsSendingResults)
				{
					error = true;
					throw;
				}

				// We always want to raise errors with a severity of 16.
				RaiseError(
					ErrorState.EmbeddedError,
					string.Format("{0} - {1}", e.Number, e.Message));
			}
			catch (Exception)
			{
				error = true;
				throw;
			}
			finally
			{
				if (conn != null)
				{
					conn.Close();
				}

				// The end marker is sent only when a result set is open and no error was flagged.
				if (SqlContext.Pipe.IsSendingResults && !error)
				{
					SqlContext.Pipe.SendResultsEnd();
				}
			}
		}

		/// <summary>
		/// Single quotes are doubled so the message fits in a T-SQL literal, for example It's
		/// becomes 'It''s'. The state is the enum's numeric value.
		/// </summary>
		private static void RaiseError(ErrorState error, string msg)
		{
			int iState = (int)error;
			string strState = iState.ToString();
			string strMsg = string.Format("'{0}'", msg.Replace("'", "''"));

			string strSql = SqlHelper.Build("RAISERROR (", strMsg, ",16,", strState, ")");

			using (SqlCommand cmd = SqlHelper.CreateCommand(strSql))
			{
				SqlContext.Pipe.ExecuteAndSend(cmd);
			}
		}

		/// <summary>
		/// Metadata comes from the ColumnAttribute on each enum field, and column names come from
		/// the trimmed SqlHelper.Build text. A Decimal column uses MaxLength as its precision with
		/// scale 0 and is skipped if MaxLength is missing. Other types use MaxLength as a length
		/// when present. Fields without the attribute are skipped.
		/// </summary>
		private static SqlDataRecord CreateDataRecord(string groupBy)
		{
			List<SqlMetaData> metaData = new List<SqlMetaData>();
			Enum[] columns = GetColumns(groupBy);
			foreach (Enum column in columns)
			{
				// Reflection finds the enum field whose name matches the value, so the attribute
				// is read from that field.
				FieldInfo fieldInfo = column.GetType().GetField(column.ToString());
				ColumnAttribute attribute = Attribute.GetCustomAttribute(fieldInfo, typeof(ColumnAttribute)) as ColumnAttribute;
				if (attribute != null)
				{
					if (attribute.Type == SqlDbType.Decimal)
					{
						if (attribute.MaxLength != null)
						{
							metaData.Add(new SqlMetaData(SqlHelper.Build(column).Trim(), attribute.Type, (byte)attribute.MaxLength.Value, (byte)0));
						}
					}
					else
					{
						metaData.Add(attribute.MaxLength != null ?
							new SqlMetaData(SqlHelper.Build(column).Trim(), attribute.Type, attribute.MaxLength.Value) :
							new SqlMetaData(SqlHelper.Build(column).Trim(), attribute.Type));
					}
				}
			}

			return new SqlDataRecord(metaData.ToArray());
		}

		private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record)
		{
			// Reader columns are copied by ordinal up to the record's field count, so the SELECT
			// order must match the metadata order.
			int count = record.FieldCount;
			object[] values = new object[count];
			for (int i = 0; i < count; i++)
			{
				values[i] = reader[i];
			}

			record.SetValues(values);
		}

		/// <summary>
		/// Only the exact string "Username" selects the username column. Any other value, including
		/// null or "username", selects machine.
		/// </summary>
		private static Enum[] GetColumns(string groupBy)
		{
			if (groupBy == "Username")
			{
				Enum[] result = {
					AuditTrailEvent.Username
				};

				return result;

			}
			else
			{
				Enum[] result = {
					AuditTrailEvent.Machine
				};

				return result;
			}
		}

		/// <summary>
		/// With a single column this gives {0: Username} or {0: Machine}.
		/// </summary>
		private static Dictionary<int, Enum> GetOrdinalToColumnMap(string groupBy)
		{
			Dictionary<int, Enum> result = new Dictionary<int, Enum>();
			Enum[] columns = GetColumns(groupBy);
			for (int i = 0, count = columns.Length; i < count; i++)
			{
				result[i] = columns[i];
			}
			return result;
		}

		/// <summary>
		///     Runs the stored procedure.
		/// </summary>
		public static IEnumerable<QueryRun.Output> Execute(
			string connectionString,
			Input input)
		{
			int auditStoreId = -1;

			var auditStoreDatabaseId = input.AuditDatabaseId;

			Dictionary<int, Enum> ordinalToColumnMap = GetOrdinalToColumnMap(input.GroupBy);

			// Get the Audit Store id for the Audit Store Database
			AuditStoreDatabaseGetByIdV1.Output auditStoreDatabase =
				Common.SqlClr.StoredProcedure<AuditStoreDatabaseGetByIdV1,
					AuditStoreDatabaseGetByIdV1.Input,
					AuditStoreDatabaseGetByIdV1.Output,
					AuditStoreDatabaseGetByIdV1.Variables>.ExecuteNonQuery(connectionString,
					new AuditStoreDatabaseGetByIdV1.Input(auditStoreDatabaseId));
			// Each lookup must return at least one row, or an Exception naming the id is thrown.
			// Because Execute is an iterator, these lookups and exceptions happen only when
			// enumeration starts.
			if (auditStoreDatabase.Count <= 0)
			{
				string strErrMsg = string.Format(
					"Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}",
					auditStoreDatabaseId);

				throw new Exception(strErrMsg);
			}

			// Check the Audit Store exists
			AuditStoreGetByIdV3.Output auditStore =
				Common.SqlClr.StoredProcedure<AuditStoreGetByIdV3,
					AuditStoreGetByIdV3.Input,
					AuditStoreGetByIdV3.Output,
					AuditStoreGetByIdV3.Variables>.ExecuteNonQuery(connectionString,
					new AuditStoreGetByIdV3.Input(auditStoreDatabase.AuditStoreId));
			if (auditStore.Count <= 0)
			{
				string strErrMsg = string.Format(
					"Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}",
					auditStoreDatabase.AuditStoreId);

				throw new Exception(strErrMsg);
			}

			auditStoreId = auditStoreDatabase.AuditStoreId;


			using (SqlConnection connection = new SqlConnection(connectionString))
			{
				connection.Open();

				using (SqlCommand cmd = SqlHelper.CreateCommand(connection, "GroupByLoginReportQueryV2", true))
				{
					cmd.CommandType = System.Data.CommandType.StoredProcedure;

					cmd.Parameters.AddWithValue("@user", input.User);
					cmd.Parameters.AddWithValue("@machine", input.Machine);
					cmd.Parameters.AddWithValue("@eventGroup", input.EventGroup);
					cmd.Parameters.AddWithValue("@eventLevel", input.EventLevel);
					cmd.Parameters.AddWithValue("@timeSql", input.TimeSql);
					cmd.Parameters.AddWithValue("@groupby", input.GroupBy);
					// The store id passed here is the one resolved from the database id, not one
					// supplied by the caller.
					cmd.Parameters.AddWithValue("@AuditStoreId", auditStoreId);
					cmd.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);

					// Rows are yielded lazily, so the connection and reader stay open until
					// enumeration finishes or the enumerator is disposed.
					SqlDataReader rdr = cmd.ExecuteReader();
					try
					{
						while (rdr.Read())
						{
							yield return QueryRun.Output.CreateFromQueryRunResult2(ordinalToColumnMap, rdr);
						}
					}
					finally
					{
						rdr.Close();
					}
				}
			}
		}

		/// <summary>
		/// The constructor takes eventGroup before eventLevel and timeSql, which is a different
		/// order from the field declarations, so check argument order when calling it.
		/// </summary>
		public struct Input
		{
			public string User;
			public string Machine;
			public string TimeSql;
			public string EventGroup;
			public Int16 EventLevel;
			public string GroupBy;
			public int AuditDatabaseId;

			public Input(
				string user,
				string machine,
				string eventGroup,
				Int16 eventLevel,
				string timeSql,
				string groupBy,
				int auditDatabaseId)
			{
				User = user;
				Machine = machine;
				TimeSql = timeSql;
				EventGroup = eventGroup;
				EventLevel = eventLevel;
				GroupBy = groupBy;
				AuditDatabaseId = auditDatabaseId;
			}
		}
	}
}
