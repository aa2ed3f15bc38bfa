using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Security.Principal;

using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.GatewayDatabase.Query;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
	/// <summary>
	/// Stored procedure to faciliate querying
	/// </summary>
	[ContainsStoredProcedure]
	public static class QueryRun
	{
		/// <summary>
		/// Create a data record for the aql query to populate
		/// </summary>
		/// <param name="aqlQuery">The query to populate</param>
		/// <param name="ordinals">On return, it holds a map between a query column enumerator and its ordinal in the data record</param>
		/// <returns>Data record</returns>
		private static SqlDataRecord CreateDataRecord(AqlCommand aqlQuery, out Dictionary<Enum, int> ordinals)
		{
			List<SqlMetaData> columns = new List<SqlMetaData>();
			ordinals = new Dictionary<Enum, int>();
			int ordinal = 0;
			foreach (Enum me in aqlQuery.GetOutputColumns())
			{
				// Get the FieldInfo object for this column enumerator
				FieldInfo info = me.GetType().GetField(me.ToString());
				Attribute attr = Attribute.GetCustomAttribute(info, typeof(ColumnAttribute));
				ColumnAttribute ca = attr as ColumnAttribute;
				// Output columns without a ColumnAttribute get no field and no ordinal, so they
				// are never published and the record ordinals skip them.
				if (ca != null)
				{
					columns.Add(ca.MaxLength == null
						? new SqlMetaData(SqlHelper.Build(me).Trim(), ca.Type)
						: new SqlMetaData(SqlHelper.Build(me).Trim(), ca.Type, ca.MaxLength.Value));
					// Record the ordinal for this column
					ordinals[me] = ordinal;
					++ordinal;
				}
			}

			return new SqlDataRecord(columns.ToArray());
		}

		/// <summary>
		/// Populate the given data record using values from the current row of SQL data reader
		/// </summary>
		/// <param name="record2ReaderOrdinal">Mapping of data record field ordinal to the data reader field ordinal</param>
		/// <param name="targetTypeKey">The key (index) into the T-SQL switch statement</param>
		/// <param name="record">Data record to populate</param>
		private static void PublishDataRecord(Dictionary<int, int> record2ReaderOrdinal, int targetTypeKey, SqlDataReader reader, SqlDataRecord record)
		{
			int ordinal = record.FieldCount;
			object[] values = new object[ordinal];
			// Any record field with no reader column for this target type is sent as DBNull, so
			// target types with fewer columns still fill every field of the shared record.
			for (int i = 0; i < ordinal; i++)
			{
				int ord;
				if (record2ReaderOrdinal.TryGetValue(i, out ord))
				{
					values[i] = reader[ord];
				}
				else
				{
					values[i] = DBNull.Value;
				}
			}
			record.SetValues(values);
		}

		/// <summary>
		/// Return a map between the data record column ordinal and data reader column ordinal for the given target type
		/// </summary>
		/// <param name="ordinals">Mapping of data record column enumerator to its ordinal value</param>
		/// <param name="type">The target type in question</param>
		/// <returns>A map between the data record column ordinal and the reader column ordinal</returns>
		private static Dictionary<int, int> GetRecordToReaderOrdinalMap(Dictionary<Enum, int> ordinals, TargetType type)
		{
			Dictionary<int, int> map = new Dictionary<int, int>();
			int index = 0;
			foreach (Enum me in type.SelectedColumns)
			{
				int ord;
				if (ordinals.TryGetValue(me, out ord))
				{
					// Maps data record ordinal to reader ordinal. The index advances for every
					// selected column, including ones absent from the output, so it stays aligned
					// with the reader's column position. Example: selected columns A, B, C with
					// output ordinals A=1, C=0 give the map {1:0, 0:2}.
					map[ord] = index;
				}
				++index;
			}
			return map;
		}

		/// <summary>
		/// Return a one-to-one map between column enumerator and its ordinal for the given <see cref="AqlCommand"/>
		/// </summary>
		/// <param name="aqlQuery">The query holding the information</param>
		/// <returns></returns>
		private static Dictionary<int, Enum> GetOrdinalToColumnMap(AqlCommand aqlQuery)
		{
			Dictionary<int, Enum> ordinal2Column = new Dictionary<int, Enum>();
			int i = 0;
			foreach (Enum me in aqlQuery.GetOutputColumns())
			{
				FieldInfo info = me.GetType().GetField(me.ToString());
				if (Attribute.GetCustomAttribute(info, typeof(ColumnAttribute)) == null) continue;
				ordinal2Column[i] = me;
				++i;
			}
			return ordinal2Column;
		}

		/// <summary>
		/// Return a one-to-one map between column enumerator and its ordinal for the given <see cref="TargetType"/>
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		private static Dictionary<int, Enum> GetOrdinalToColumnMap(TargetType type)
		{
			Dictionary<int, Enum> ordinal2Column = new Dictionary<int, Enum>();
			int i = 0;
			foreach (Enum me in type.SelectedColumns)
			{
				ordinal2Column[i] = me;
				++i;
			}
			return ordinal2Column;
		}

		/// <summary>
		/// Raise an error
		/// </summary>
		/// <param name="error">The error code</param>
		/// <param name="msg">Error message</param>
		/// <remarks>T-SQL does not support constant variables, so
		/// the message and state are passed as literals</remarks>
		private static void RaiseError(ErrorState error, string msg)
		{
			// The error state is the byte value of the enum, so ErrorState values must fit in 0 to
			// 255.
			string sErr = ((byte) error).ToString();
			// Single quotes are doubled so the message stays a single T-SQL string literal.
			string sMsg = String.Format("'{0}'", msg.Replace("'", "''"));
			string sql = SqlHelper.Build("RAISERROR (", sMsg, ",16,", sErr, ")");
			using (SqlCommand command = SqlHelper.CreateCommand(sql))
			{
				// Send the error to the caller through the pipe
				SqlContext.Pipe.ExecuteAndSend(command);
			}
		}

		/// <summary>
		/// Input args structure for stored procedure. Because all
		/// fields are public, SqlProcedure class will convert
		/// it to a regular stored procedure.
		/// </summary>
		public struct Input
		{
			/// <summary>
			/// AQL statement sent for execution
			/// </summary>
			public string AqlStatement;
			/// <summary>
			/// Id of the Audit Store Database associated with the query
			/// </summary>
			public int AuditDatabaseId;
			/// <summary>
			/// Identify whether it is audit role query
			/// </summary>
			public bool IsAuditRoleQuery;

			public Input(string aqlStatement, int auditDatabaseId, bool isAuditRoleQuery)
			{
				AqlStatement = aqlStatement;
				AuditDatabaseId = auditDatabaseId;
				IsAuditRoleQuery = isAuditRoleQuery;
			}
		}

		/// <summary>
		/// Stored Procedure
		/// </summary>
		/// <param name="clientVersion"></param>
		/// <param name="aqlStatement"></param>
		/// <param name="auditDatabaseId"></param>
		/// <param name="isAuditRoleQuery"></param>
		[SqlProcedure(Name = "QueryRun")]
		[StoredProcedure(
			ExecuteAs = WellKnownSidType.LocalSystemSid,
			ExecuteBy = "user")]
		public static void StoredProcedure(string clientVersion, string aqlStatement, int auditDatabaseId, bool isAuditRoleQuery)
		{
			StoredProcedureHelper.CheckVersion(clientVersion);
			var accessRight = new AccessRight("context connection=true");
			string permissionError = string.Empty;
			if (isAuditRoleQuery && !accessRight.CanManageAuditRole)
			{
				permissionError = "You cannot execute QueryRun stored procedure because you have no permission to run Audit Role query.";
			}
			else if (!isAuditRoleQuery && !accessRight.CanPerformAudit)
			{
				permissionError = "You cannot execute QueryRun stored procedure because you have no permission to run query.";
			}

			// The error is raised and the method returns before the query below; RAISERROR at
			// severity 16 does not stop this method by itself. The message is inserted without
			// doubling quotes, unlike RaiseError. State 127 is the value the client looks for.
			if (!String.IsNullOrEmpty(permissionError))
			{
				byte sendToClient = 127; //client expected exit value on permission error
				string sql = String.Format("RAISERROR('{0}',16,{1})", permissionError, sendToClient);
				using (SqlCommand command = SqlHelper.CreateCommand(sql))
				{
					// Send the error to the caller through the pipe
					SqlContext.Pipe.ExecuteAndSend(command);
				}
				return;
			}

			int type = -1;
			int storeId;
			AuditStoreDatabaseGetById.Output storeDatabaseOut = AuditStoreDatabaseGetById.ExecuteNonQuery(
				"context connection=true",
				new AuditStoreDatabaseGetById.Input(auditDatabaseId));
			// A missing store database record ends the procedure with an exception before any
			// results start, after tracing the reason.
			if (storeDatabaseOut.Count > 0)
			{
				type = storeDatabaseOut.Type;
				storeId = storeDatabaseOut.AuditStoreId;
				using (SqlConnection conn = new SqlConnection("context connection=true"))
				{
					conn.Open();
					SqlTrace.Trace(conn, "Audit Store Database type = {0}", type);
					SqlTrace.Trace(conn, "Audit Store ID = {0}", storeId);
				}
			}
			else
			{
                string errorMessage = "Failed to get Audit Store Database information from Audit Server.";
				using (SqlConnection conn = new SqlConnection("context connection=true"))
				{
					conn.Open();
					SqlTrace.Trace(conn, "AuditStoreDatabaseGetById error : {0}", errorMessage);
				}
				throw new Exception(errorMessage);
			}

            AuditStoreGetByIdV3.Output storeOut = AuditStoreGetByIdV3.ExecuteNonQuery(
				"context connection=true",
				new AuditStoreGetByIdV3.Input(storeId));
			string storeName;
			// The store name is needed by the parser, so a missing store record stops the
			// procedure here.
			if (storeOut.Count > 0)
			{
				storeName = storeOut.Name;
				using (SqlConnection conn = new SqlConnection("context connection=true"))
				{
					conn.Open();
					SqlTrace.Trace(conn, "Audit Store name = {0}", storeName);
				}
			}
			else
			{
				string errorMessage = "Failed to get Audit Store information from Audit Server.";
				using (SqlConnection conn = new SqlConnection("context connection=true"))
				{
					conn.Open();
					SqlTrace.Trace(conn, "AuditStoreGetById error : {0}", errorMessage);
				}
				throw new Exception(errorMessage);
			}
            // Parse query statement
            AqlCommand aqlQuery = AqlCommand.Parse(aqlStatement, storeId, storeName, auditDatabaseId, type);
			using (SqlConnection conn = new SqlConnection("context connection=true"))
			{
				conn.Open();
				using (SqlCommand admin = SqlHelper.CreateCommand(conn, "SELECT ORIGINAL_LOGIN()"))
				{
					string executedBy = admin.ExecuteScalar() as string;
					SqlTrace.Trace(conn, "Executed by = {0}", executedBy);
					SqlTrace.Trace(conn, "AQL query = {0}", aqlStatement);
				}
			}
			//Prepare SQL statement per parameters used by AQL engine
			Dictionary<TargetType, string> targetSql = new Dictionary<TargetType, string>();
			foreach (TargetType type1 in aqlQuery.TargetTypes)
			{
				string sql = type1.GetSqlStatement();
				targetSql[type1] = sql;
				using (SqlConnection conn = new SqlConnection("context connection=true"))
				{
					conn.Open();
					SqlTrace.Trace(conn, "=== " + type1.Name + " ===");
					SqlTrace.Trace(conn, sql);
				}
			}

			// Create data record for aql query
			Dictionary<Enum, int> ordinals;
			// The data record is built once and reused for every row of every target type; its
			// columns follow the query's output columns, not any one target type's selected
			// columns.
			SqlDataRecord record = CreateDataRecord(aqlQuery, out ordinals);

			// A dictionary is used as a set of the keys of the output records already sent.
			Dictionary<string, object> hashMaintenance = new Dictionary<string, object>(1024);

			// Execute the SQL command
			SqlConnection connection = null;
			bool errorHandled = false;
			try
			{
                // Rows are read from the audit store database itself, not the context connection,
                // so the connection must be closed in the finally block.
                connection = new SqlConnection(accessRight.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));

                connection.Open();
				// Send start of results.
				SqlContext.Pipe.SendResultsStart(record);

				//iterate thru the needed target type(s)
				foreach (TargetType type1 in aqlQuery.TargetTypes)
				{
					// A target type that does not support the store database type is skipped
					// silently, so a query may return an empty result set without any error.
					if (type1.IsSupportedType((AuditStoreDatabaseType)type))
					{
						//build record and ordinal maps for the AQL engine
						Dictionary<int, int> record2Reader = GetRecordToReaderOrdinalMap(ordinals, type1);
						Dictionary<int, Enum> ordinal2Column = GetOrdinalToColumnMap(type1);

						// The TargetType only support one type of GROUP.
						OutputFactory outputFactory = (type1.GroupFactories.Count > 0) ? type1.GroupFactories[0] : type1;

						// If the OutputFactory is a group factory, we are going to send all data without
						// duplication check.
						bool itemGroupped = (outputFactory is GroupFactory);

						//we need the SqlDataReader while we manipulate aql query
						using (SqlCommand command = SqlHelper.CreateCommand(connection, targetSql[type1]))
						{
							SqlDataReader reader = command.ExecuteReader();
							try
							{
								// Rows from every supported target type share one result set; a
								// row is sent only if its key has not been seen in any earlier
								// type, so the first type in TargetTypes wins on a duplicate key.
								// Rows from a group factory bypass this check and are always sent,
								// and their keys are not recorded.
								while (reader.Read())
								{
									// Create a name value pair from the current row of data reader
									Output output1 = Output.CreateInstance(ordinal2Column, reader);
									// Convert the current audit record into proper aql output record
									Query.Output output = outputFactory.Parse(output1);
									// Try to add the output record to our internal one-to-one map
									// Even though the output we are getting from different target type may not
									// use the same set of columns, we still choose to de-dup output generated
									// from differnt target types. For example, duplicated session audit records
									// may exist in both Session and USession tables.
									bool fPublish = false;

									if (itemGroupped)
									{
										fPublish = true;
									}
									else if (!hashMaintenance.ContainsKey(output.Key))
									{
										hashMaintenance.Add(output.Key, null);
										fPublish = true;
									}

									if (fPublish)
									{
										//DE1664: Limiting result set size
										//No cap on the output records as SQLCLR provides
										//unlimited in memory data.
										//Publish the output record
										PublishDataRecord(record2Reader, type1.Key, reader, record);

										// Send the record.
										SqlContext.Pipe.SendResultsRow(record);
									}
								}
							}
							catch (Exception)
							{
								// Cancelling before the reader closes stops the server from
								// draining the remaining rows of a failed read.
								command.Cancel();
								throw;
							}
							finally
							{
								// Close reader
								reader.Close();
							}
						}
					}
				}
			}
			catch (SqlException ex)
			{
				//DE1664: There are known problems with SQLCLR where an exception both REVERTs AND escapes.
				//So unless TABLERESULTS SqlFacet is used, it'll end up in "cannot revert error in SQL Server
				//because the security context was not set by EXECUTE AS'.  Cannot continue and server will be shutdown."
				//Trap all exceptions and raise an error so that client can still handle the error.
				//If we're in the middle of sending results to the stream, then let the exception bubble up
				if (SqlContext.Pipe.IsSendingResults)
				{
					errorHandled = true;
					throw;
				}
				//raise error - this is a direct sqlclr call
				RaiseError(ErrorState.EmbeddedError, String.Format("{0} - {1}",
							ex.Number, ex.Message));
			}
			catch (Exception)
			{
				//DE1664: Avoid "cannot revert/continue and server will be shutdown"
				errorHandled = true;
				throw;
			}
			finally
			{
				//Close connection
				if (connection != null)
				{
					connection.Close();
				}
				//Check to see if exception occurred; if so this shouldn't be done
				if (SqlContext.Pipe.IsSendingResults && !errorHandled)
				{
					SqlContext.Pipe.SendResultsEnd();
				}
			}
		}

		/// <summary>
		/// Runs on the client side: it repeats the store lookups and parsing only to build the
		/// ordinal to column map, then calls the QueryRun procedure and streams its rows lazily.
		/// The connection stays open until enumeration ends or the enumerator is disposed.
		/// </summary>
		public static System.Collections.Generic.IEnumerable<Output> Execute(string connectionString, QueryRun.Input input)
		{
			string aqlStatement = input.AqlStatement;
			int auditDatabaseId = input.AuditDatabaseId;

			AccessRight access = new AccessRight(connectionString);

			AuditStoreDatabaseGetById.Output storeDatabaseOut = AuditStoreDatabaseGetById.ExecuteNonQuery(
				connectionString,
				new AuditStoreDatabaseGetById.Input(auditDatabaseId));
			if (storeDatabaseOut.Count <= 0)
			{
				// These checks run before the procedure is called, so a bad database id fails here
				// with the id in the message.
				string errorMessage = string.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", auditDatabaseId);
				throw new Exception(errorMessage);
			}

			AuditStoreGetByIdV3.Output storeOut = AuditStoreGetByIdV3.ExecuteNonQuery(
				connectionString,
				new AuditStoreGetByIdV3.Input(storeDatabaseOut.AuditStoreId));
			if (storeOut.Count <= 0)
			{
				string errorMessage = string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", storeDatabaseOut.AuditStoreId);
				throw new Exception(errorMessage);
			}

			// Parse query statement
			AqlCommand aqlQuery = AqlCommand.Parse(aqlStatement, storeDatabaseOut.AuditStoreId, storeOut.Name, auditDatabaseId, storeDatabaseOut.Type);

			// Create one-to-one map between ordinal and audit record field
			Dictionary<int, Enum> ordinal2Column = GetOrdinalToColumnMap(aqlQuery);

			using (SqlConnection connection = new SqlConnection(connectionString))
			{
				connection.Open();
				SqlTrace.Trace(connection, "QueryRun");
				SqlTrace.Trace(connection, "@aqlStatement = {0}", aqlStatement);
				SqlTrace.Trace(connection, "@auditDatabaseId = {0}", auditDatabaseId);
				SqlTrace.Trace(connection, "@isAuditRoleQuery = {0}", input.IsAuditRoleQuery);

				using (SqlCommand command = SqlHelper.CreateCommand(connection, "QueryRun", true))
				{
					command.Parameters.Add(new SqlParameter("@aqlStatement", aqlStatement));
					command.Parameters.Add(new SqlParameter("@auditDatabaseId", auditDatabaseId));
					command.Parameters.Add(new SqlParameter("@isAuditRoleQuery", input.IsAuditRoleQuery));

					SqlDataReader reader = command.ExecuteReader();
					try
					{
						while (reader.Read())
						{
							Output output1 = Output.CreateFromQueryRunResult(ordinal2Column, reader);
							// CreateFromQueryRunResult either returns an object or throws, so this
							// check never drops a row.
							if (output1 != null)
							{
								yield return output1;
							}
						}
					}
					finally
					{
						// Close reader
						reader.Close();
					}
				}
			}
		}

		/// <summary>
		/// Output class for stored procedure. The structure of
		/// Output object would inform SqlProcedure class how
		/// to convert it to a regular stored procedure.
		/// </summary>
		public class Output
		{
			private int m_typeKey;
			private Dictionary<Enum, object> m_values = new Dictionary<Enum, object>();

			/// <summary>
			/// Create Output object given reader and ordinal
			/// </summary>
			/// <param name="ordinal2Column">Mapping of reader column ordinal to our column enumerator</param>
			/// <param name="reader">SQL data reader</param>
			/// <returns>Initialized Output object</returns>
			internal static Output CreateInstance(Dictionary<int, Enum> ordinal2Column, SqlDataReader reader)
			{
				Output output = new Output();

				// Access data rows from reader
				int fieldCount = reader.FieldCount;
				object[] values = new object[fieldCount];
				reader.GetValues(values);
				// Fill up m_values
				for (int i = 0; i < fieldCount; i++)
				{
					Enum column;
					// DBNull values are left out, so a column with a null value is absent from the
					// output rather than present with a null.
					if (ordinal2Column.TryGetValue(i, out column) && !(values[i] is DBNull))
					{
						output.m_values[column] = values[i];
					}
				}
				return output;
			}

			/// <summary>
			/// Create Output from an audit record in "QueryRun" stored procedure result set
			/// </summary>
			/// <param name="ordinal2Column">Mapping of reader column ordinal to our column enumerator</param>
			/// <param name="reader">SQL data reader</param>
			/// <returns>Initialized Output object</returns>
			internal static Output CreateFromQueryRunResult(Dictionary<int, Enum> ordinal2Column, SqlDataReader reader)
			{
				Output output = new Output();

				// Access data rows from reader
				int fieldCount = reader.FieldCount;
				object[] values = new object[fieldCount];
				reader.GetValues(values);
				// Fill up m_values
				bool keySet = false;
				for (int i = 0; i < fieldCount; i++)
				{
					Enum column;
					if (ordinal2Column.TryGetValue(i, out column) && !(values[i] is DBNull))
					{
						output.m_values[column] = values[i];
						if (!keySet)
						{
							// Check whether this column is "SessionType"
							// Please note that we are making the assumption that if "Session Type"
							// column exists in the resultset, both "Session Type" and "Audit ID" columns
							// will exists in the resultset as well. These two columns are special, and they
							// are being handled by the T-SQL code (which calls this).
							if (Session.SessionType.Equals(column) || USession.SessionType.Equals(column))
							{
								// The first non-null Session or USession SessionType column sets
								// the target type key; later ones are ignored.
								output.m_typeKey = Convert.ToInt32(values[i]);
								keySet = true;
							}
						}
					}
				}
				// Every row of the procedure result must carry a non-null SessionType, or reading
				// the whole result fails with this exception.
				if (keySet == false)
				{
					throw new Exception("Missing SessionType column in data reader.");
				}

				return output;
			}

			internal static Output CreateFromQueryRunResult2(Dictionary<int, Enum> ordinal2Column, SqlDataReader reader)
			{
				Output output = new Output();

				// Access data rows from reader
				int fieldCount = reader.FieldCount;
				object[] values = new object[fieldCount];
				reader.GetValues(values);
				// Fill up m_values
				for (int i = 0; i < fieldCount; i++)
				{
					Enum column;
					if (ordinal2Column.TryGetValue(i, out column) && !(values[i] is DBNull))
					{
						output.m_values[column] = values[i];
                    }
				}
				return output;
			}

            internal Output(){}

			public int TargetTypeKey
			{
				get
				{
					return m_typeKey;
				}
			}

			/// <summary>
			/// Return the collection of output columns
			/// </summary>
			/// <returns>Collection of output columns</returns>
			public ICollection<Enum> GetColumns()
			{
				return m_values.Keys;
			}

			/// <summary>
			/// Set the value for the output column
			/// </summary>
			/// <param name="column">Output column</param>
			/// <param name="value">Value to set for the output column</param>
			public void SetValue(Enum column, object value)
			{
				// Adds the column if it is new and replaces its value if it exists, so a repeated
				// column never throws.
				if (m_values.ContainsKey(column))
				{
					m_values[column] = value;
				}
				else
				{
					m_values.Add(column, value);
				}
			}

			/// <summary>
			/// Get the value of a column
			/// </summary>
			/// <param name="column">The column for which the value is needed</param>
			/// <returns>The value of this column</returns>
			[SuppressMessage("Microsoft.Design", "CA1043:UseIntegralOrStringArgumentForIndexers")]
			[SuppressMessage("Microsoft.Design", "CA1007:UseGenericsWhereAppropriate")]
			public bool TryGetValue(Enum column, out Object value)
			{
				return m_values.TryGetValue(column, out value);
			}
		}
	}
}
