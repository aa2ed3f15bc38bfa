/*
 * Serves a SQL CLR stored procedure, and a client wrapper for it, that list authorization-failure
 * audit events. The server side checks the caller's audit rights. It then builds a SELECT over the
 * event, string, category and product tables. The query keeps only readable trails, one product
 * name, one category, the given event IDs and a time condition, and streams each row back through
 * SqlContext.Pipe. GetColumns fixes the column order shared by the SELECT list, the metadata from
 * CreateDataRecord and the positional copy in PublishDataRecord. Execute resolves the audit store
 * through two other procedures, calls this procedure by name and yields one output per row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Reflection;
using System.Text;
using System.Transactions;
using System.Security.Principal;
using System.Security.Permissions;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.RecordTypes;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
	[ContainsStoredProcedure]
	public class AuthFailReportAuditTrailEventGet
	{
		private const string ZALMEVIK_SUITE_PRODUCTNAME = "Zalmevik Suite";
		private const string DZWIN_CATEGORY = "DirectAuthorize - Windows";

		[SqlProcedure(Name = "AuthFailReportAuditTrailEventGet")]
		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
		public static void StoredProcedure(string clientVersion, string eventIds_DZWin, string timeSql, int auditStoreId, int auditDatabaseId)
		{
			// The version check comes before any permission or query work.
			StoredProcedureHelper.CheckVersion(clientVersion);

			// Check permission.
			AccessRight permission = new AccessRight("context connection=true");
			if (!(permission.CanPerformAudit || permission.CanManageAuditRole))
			{
				int errorCode = 127;
				// Severity 16 marks a user-correctable error, and errorCode is passed as the
				// RAISERROR state argument.
				string strError = String.Format("RAISERROR('{0}',16,{1})", "Access denied.", errorCode);
				using (SqlCommand command = SqlHelper.CreateCommand(strError))
				{
					SqlContext.Pipe.ExecuteAndSend(command);
				}
				return;
			}

			Enum[] columns = GetColumns();
			bool first = true;
			StringBuilder sb = new StringBuilder();

			// Each column becomes one SELECT item, and only the first has no leading comma, so six
			// columns give "a,b,c,d,e,f". A column matching Session.AuditStoreId or
			// Session.SessionType is replaced by a literal aliased to that name; any other column
			// is rendered as is.
			foreach (Enum column in columns)
			{
				string str;
				if (column.ToString() == Session.AuditStoreId.ToString())
				{
					str = SqlHelper.Build(auditStoreId, "AS", string.Format("[{0}]", Session.AuditStoreId));
				}
				else if (column.ToString() == Session.SessionType.ToString())
				{
					str = SqlHelper.Build(SqlHelper.Convert(SqlDbType.TinyInt,SessionType.Windows), "AS", string.Format("[{0}]", Session.SessionType));
				}
				else
				{
					str = SqlHelper.Build(column);
				}

				if (first)
				{
					sb.Append(str);
					first = false;
				}
				else
				{
					sb.AppendFormat(",{0}", str);
				}
			}

			string auditTrailsWhereClause = permission.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read,
					typeof(WindowsAudit), true);
			string auditTrailsWhereClauseUnix = permission.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read,
					typeof(UnixAudit), true);
			// The Windows and Unix read-right filters are joined with OR inside parentheses, so
			// the AND terms that follow apply to both.
			string auditTrailsWhereClauseCombined = $"({auditTrailsWhereClause}OR{auditTrailsWhereClauseUnix})";

			List<SqlParameter> parameters = new List<SqlParameter>();

			string timeSearchCondition = SearchHelper.BuildTimeSearchConiditionSql(AuditTrailEvent.EventTime, timeSql, false);

			// Any SqlParameter objects this condition creates are added to parameters, which are
			// attached to the command before it runs.
			string eventIdsSearchCondition = SearchHelper.BuildInConditionSql(
				BaseAuditTrailEvent.EventID, eventIds_DZWin,
				"eventId", ref parameters);

			// Build the SQL statement string to read these audit trails.
			string sql = SqlHelper.Build(
				"SELECT", sb.ToString(),
				"FROM", typeof(AuditTrailEvent),
				"INNER JOIN", typeof(BaseAuditTrailEvent),
					"ON", BaseAuditTrailEvent.Id, "=", AuditTrailEvent.Id,
				"INNER JOIN", typeof(AuditEventStrings),
					"ON", AuditEventStrings.Id, "=", BaseAuditTrailEvent.Id,
				"INNER JOIN", typeof(AuditTrailCategory),
					"ON", AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID,
				"INNER JOIN", typeof(AuditTrailProduct),
					"ON", AuditTrailProduct.ProductID, "=", AuditTrailCategory.ProductID,
				"WHERE", 
				auditTrailsWhereClauseCombined,
				"AND", AuditTrailProduct.Name, "=", string.Format("'{0}'", ZALMEVIK_SUITE_PRODUCTNAME),
				"AND", "(", AuditTrailCategory.Category, "=", string.Format("'{0}'", DZWIN_CATEGORY), eventIdsSearchCondition, ")",
				timeSearchCondition,
				"ORDER BY", AuditTrailEvent.EventTime, "DESC"
			);

			// hasSendResultError marks a result set that was started and then failed, so the
			// finally block does not call SendResultsEnd on a broken stream.
			SqlConnection connection = null;
			bool hasSendResultError = false;
			SqlDataRecord record = CreateDataRecord();
			try
			{
				// The query runs on the audit store database's own connection, not the context
				// connection.
				connection = new SqlConnection(permission.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
				connection.Open();
				// The metadata is sent before reading, so an empty match still returns a result
				// set with its columns, closed later by SendResultsEnd.
				SqlContext.Pipe.SendResultsStart(record);
				using (SqlCommand command = SqlHelper.CreateCommand(connection, sql))
				{
					command.Parameters.AddRange(parameters.ToArray());

					using (SqlDataReader reader = command.ExecuteReader())
					{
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
							// Cancelling before the rethrow stops the server sending the remaining
							// rows while the reader is disposed.
							command.Cancel();
							throw;
						}
					}
				}
			}
			catch (SqlException ex)
			{
				// A SqlException after results began is rethrown. One raised before results began
				// becomes a RAISERROR with the text "number - message".
				if (SqlContext.Pipe.IsSendingResults)
				{
					hasSendResultError = true;
					throw;
				}
				else
				{
					RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", ex.Number, ex.Message));
				}
			}
			catch (Exception)
			{
				hasSendResultError = true;
				throw;
			}
			finally
			{
				if (connection != null)
				{
					connection.Close();
				}

				if (SqlContext.Pipe.IsSendingResults && !hasSendResultError)
				{
					SqlContext.Pipe.SendResultsEnd();
				}
			}
		}

		private static void RaiseError(ErrorState error, string msg)
		{
			int errorcode = (int)error;
			string errorMsgNumber = errorcode.ToString();
			// Single quotes are doubled so the text forms a valid T-SQL literal: can't becomes
			// 'can''t'.
			string errorMessage = String.Format("'{0}'", msg.Replace("'", "''"));
			string errorSql = SqlHelper.Build("RAISERROR (", errorMessage, ",16,", errorMsgNumber, ")");
			using (SqlCommand command = SqlHelper.CreateCommand(errorSql))
			{
				SqlContext.Pipe.ExecuteAndSend(command);
				return;
			}
		}

		/// <summary>
		/// Builds one SqlMetaData, named by the trimmed column SQL, for each column carrying a
		/// ColumnAttribute. For other types MaxLength is the length when set, and for Decimal it is
		/// the precision, with scale 0. A Decimal without MaxLength, or a column without the
		/// attribute, gets no entry.
		/// </summary>
		private static SqlDataRecord CreateDataRecord()
		{
			List<SqlMetaData> sqlMetaList = new List<SqlMetaData>();
			Enum[] columns = GetColumns();
			foreach (Enum column in columns)
			{
				FieldInfo fi = column.GetType().GetField(column.ToString());
				ColumnAttribute columnAttribute =
					Attribute.GetCustomAttribute(fi, typeof(ColumnAttribute)) as ColumnAttribute;
				if (columnAttribute != null)
				{
					if (columnAttribute.Type == SqlDbType.Decimal)
					{
						if (columnAttribute.MaxLength != null)
						{
							sqlMetaList.Add(
								new SqlMetaData(
									SqlHelper.Build(column).Trim(), columnAttribute.Type,
									(byte)columnAttribute.MaxLength.Value,
									(byte)0));
						}
					}
					else
					{
						sqlMetaList.Add(
							columnAttribute.MaxLength == null
							 ? new SqlMetaData(SqlHelper.Build(column).Trim(), columnAttribute.Type)
							 : new SqlMetaData(SqlHelper.Build(column).Trim(), columnAttribute.Type,
											   (long)columnAttribute.MaxLength.Value));
					}
				}
			}
			return new SqlDataRecord(sqlMetaList.ToArray());
		}

		private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record)
		{
			// Values are copied by position from 0 to FieldCount-1, so reader column i must match
			// metadata entry i. This holds while the SELECT list and CreateDataRecord both follow
			// GetColumns.
			int fieldCount = record.FieldCount;
			object[] values = new object[fieldCount];
			for (int i = 0; i < fieldCount; ++i)
			{
				values[i] = reader[i];
			}
			record.SetValues(values);
		}

		/// <summary>
		/// Changing this order changes the SELECT list, the result metadata and the ordinal map
		/// together.
		/// </summary>
		private static Enum[] GetColumns()
		{
			Enum[] columns = 
			{
				AuditTrailEvent.Username,
				AuditTrailEvent.Machine,
				AuditTrailEvent.EventTime,
				BaseAuditTrailEvent.EventID,
				AuditTrailEvent.Parameters,
				AuditEventStrings.FormatString
			};
			return columns;
		}

		/// <summary>
		/// Maps each ordinal to its column, for example 0 to Username and 5 to FormatString, so
		/// Execute can turn reader rows back into output objects.
		/// </summary>
		private static Dictionary<int, Enum> GetOrdinalToColumnMap()
		{
			Dictionary<Int32, Enum> dic = new Dictionary<int, Enum>();
			Enum[] columns = GetColumns();
			for (int i = 0, n = columns.Length; i < n; i++)
			{
				dic[i] = columns[i];
			}
			return dic;
		}

		/// <summary>
		/// Arguments for Execute; the audit store ID is looked up by Execute rather than supplied
		/// here.
		/// </summary>
		public struct Input
		{
			public string TimeSql;
			public string EventIds_DZWin;
			public int AuditDatabaseId;

			public Input(string eventIds_DZWin, string timeSql, int auditDatabaseId)
			{
				this.TimeSql = timeSql;
				this.EventIds_DZWin = eventIds_DZWin;
				this.AuditDatabaseId = auditDatabaseId;
			}
		}

		/// <summary>Get the query run Output enumerable</summary>
		/// <param name='connectionString'>string to connect to the database</param>
		/// <param name='input'>input parameters</param>
		/// <remarks>
		/// Server reads from db until iterator is disposed, which means end of caller enumeration block.
		/// </remarks>
		public static IEnumerable<QueryRun.Output> Execute(string connectionString, Input input)
		{
			// Because this is an iterator, nothing here runs until enumeration starts, so the
			// lookup failures below surface at the first MoveNext, not at the call.
			int auditStoreId = -1;
			Dictionary<Int32, Enum> ordinalToColumnMap = GetOrdinalToColumnMap();

			var authStore = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<AuditStoreDatabaseGetByIdV1, AuditStoreDatabaseGetByIdV1.Input, AuditStoreDatabaseGetByIdV1.Output, AuditStoreDatabaseGetByIdV1.Variables>.ExecuteNonQuery(
				connectionString,
				new AuditStoreDatabaseGetByIdV1.Input(input.AuditDatabaseId)
			);
			// The audit database ID must resolve to a database record, and that record's
			// AuditStoreId must resolve to an audit store; either lookup finding nothing throws.
			if (authStore.Count <= 0)
			{
				string errString = $"Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {input.AuditDatabaseId}";
				throw new Exception(errString);
			}

			var audit = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.ExecuteNonQuery(
				connectionString,
				new AuditStoreGetByIdV3.Input(authStore.AuditStoreId));
			if (audit.Count <= 0)
			{
				string errString = $"Failed to get Audit Store information from Audit Server. The Audit Store id is: {authStore.AuditStoreId}";
				throw new Exception(errString);
			}

			auditStoreId = authStore.AuditStoreId;


			// The connection, command and reader stay open while the caller enumerates. They are
			// disposed when the enumeration ends or the enumerator is disposed early.
			using (SqlConnection connection = new SqlConnection(connectionString))
			{
				connection.Open();

				using (SqlCommand command = SqlHelper.CreateCommand(connection, "AuthFailReportAuditTrailEventGet", true))
				{
					command.CommandType = CommandType.StoredProcedure;
					command.Parameters.AddWithValue("@eventIds_DZWin", input.EventIds_DZWin);
					command.Parameters.AddWithValue("@timeSql", input.TimeSql);
					command.Parameters.AddWithValue("@AuditStoreId", auditStoreId);
					command.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);
					using (SqlDataReader reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							// ordinalToColumnMap tells the factory which column each reader
							// ordinal holds.
							yield return QueryRun.Output.CreateFromQueryRunResult2(ordinalToColumnMap, reader);
						}
					}
				}
			}
		}
	}


}
