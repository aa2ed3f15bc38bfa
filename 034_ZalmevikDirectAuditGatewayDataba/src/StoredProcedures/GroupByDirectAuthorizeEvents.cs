/*
 * Runs as a SQL CLR stored procedure that groups the events of a fixed product and category by a
 * caller-supplied GROUP BY list. For each group it keeps the event with the smallest UniqueId,
 * projects machine, user name and a constant session type, and streams those rows back through
 * SqlContext.Pipe. GetColumns defines the column order shared by the SELECT list, the
 * SqlDataRecord metadata and the positional row copy. Execute is the client-side counterpart: it
 * resolves the audit store behind a database id, calls the procedure and maps rows to
 * QueryRun.Output.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Text.RegularExpressions;

using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// The direct authorize logic2 stored procedure.
    /// </summary>
	[Obsolete("19.73.0.0")]
	[ContainsStoredProcedureAttribute]
    public class GroupByDirectAuthorizeEvents
    {
        /// <summary>
        /// Inlined in single quotes into the inner WHERE clause without escaping, so neither may
        /// contain a quote character.
        /// </summary>
        private const string ZALMEVIK_SUITE_PRODUCTNAME = "Zalmevik Suite";
        private const string DZWIN_CATEGORY = "DirectAuthorize - Windows";

        /// <summary>
        /// Accepts a comma-separated list of identifiers, each optionally bracketed and
        /// dot-qualified. "[AuditTrailEvent].[Machine], Username" matches. "Machine Username" does
        /// not, because there is no comma, and "COUNT(x)" does not, because of the parentheses.
        /// Brackets are checked per side, so "[Machine" also matches.
        /// </summary>
        private static readonly Regex GroupByPattern = new Regex(@"^\s*\[?\w+\]?(\.\[?\w+\]?)*\s*(,\s*\[?\w+\]?(\.\[?\w+\]?)*\s*)*$");

        /// <summary>
        /// Executes this instance.
        /// </summary>
        /// <param name="clientVersion">The client version.</param>
        /// <param name="groupBy">The group by clause.</param>
        /// <param name="auditStoreId">The audit store id.</param>
        /// <param name="auditDatabaseId">The audit database id.</param>
        [Microsoft.SqlServer.Server.SqlProcedure(Name = "GroupByDirectAuthorizeEvents")]
		[StoredProcedureAttribute(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
		public static void StoredProcedure(
            string clientVersion,
            string groupBy,
            int auditStoreId,
            int auditDatabaseId)
        {
            // Get the connection string.
            AccessRight ar = new AccessRight("context connection=true");
            // Only SessionType is replaced, by a constant TinyInt of SessionType.Windows with its
            // own alias. The other columns come straight from SqlHelper.Build.
            var columns = GetColumns();
            bool firstColumn = true;
            StringBuilder sb = new StringBuilder();

            foreach (var col in columns)
            {
                var column = col.ToString() == Session.SessionType.ToString() ?
                    SqlHelper.Build(SqlHelper.Convert(SqlDbType.TinyInt, SessionType.Windows), @"AS", string.Format(@"[{0}]", Session.SessionType.ToString())) :
                    SqlHelper.Build(col);

                // The flag keeps a comma off the front of the select list.
                if (firstColumn)
                {
                    sb.Append(column);
                    firstColumn = false;
                }
                else { sb.AppendFormat(@",{0}", column); }
            }

            // A null or empty groupBy skips this check. A non-matching one is reported as an error
            // and returns before any connection is opened or result set started.
            if (!string.IsNullOrEmpty(groupBy) && !GroupByPattern.IsMatch(groupBy))
            {
                RaiseError(ErrorState.EmbeddedError, "Invalid group by clause.");
                return;
            }

            // The inner query takes MIN(UniqueId) per group among the filtered events, and the
            // outer query returns the full rows for those ids. With groupBy "Machine", that gives
            // one row per machine, the one with the smallest UniqueId. groupBy is inserted exactly
            // as given.
            string cmdText = SqlHelper.Build(@"SELECT", sb.ToString(), @"FROM", typeof(AuditTrailEvent), @"WHERE", AuditTrailEvent.UniqueId, @"IN", @"(SELECT MIN(",
                AuditTrailEvent.UniqueId, @")", @"FROM",
                typeof(AuditTrailEvent), @"INNER JOIN", typeof(BaseAuditTrailEvent), @"ON", AuditTrailEvent.Id,
                @"=", BaseAuditTrailEvent.Id, @"INNER JOIN", typeof(AuditTrailCategory), @"ON",
                AuditTrailCategory.UniqueID, @"=", BaseAuditTrailEvent.CategoryID, @"INNER JOIN",
                typeof(AuditTrailProduct), @"ON", AuditTrailProduct.ProductID, @"=", AuditTrailCategory.ProductID, @"WHERE",
                AuditTrailProduct.Name, @"=", string.Format(@"'{0}'", ZALMEVIK_SUITE_PRODUCTNAME), @"AND", AuditTrailCategory.Category, @"=",
                string.Format(@"'{0}'", DZWIN_CATEGORY), @"GROUP BY", groupBy, @")");

            // Null until the connection is created, which the finally block tests before closing.
            SqlConnection sqlConnection = null;
            // Set on any rethrow so that the finally block does not call SendResultsEnd.
            bool fSqlError = false;

            // The single record reused for every row. Its metadata comes from GetColumns.
            SqlDataRecord record = CreateDataRecord();

            try
            {
                // Reads from the audit store database selected by auditDatabaseId, whose
                // connection string is looked up through AccessRight.
                sqlConnection = new SqlConnection(ar.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                sqlConnection.Open();

                // From here on, Pipe.IsSendingResults is true, which decides how the catch blocks
                // below report failures.
                SqlContext.Pipe.SendResultsStart(record);

                using (SqlCommand cmd = SqlHelper.CreateCommand(sqlConnection, cmdText))
                {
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
                        // Stops the server-side query before the reader is closed, then rethrows.
                        cmd.Cancel();
                        throw;
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
            }
            catch (SqlException ex)
            {
                // After the result set has started, the error is rethrown instead of being sent as
                // a message. Before that, it becomes a RAISERROR and the procedure returns
                // normally.
                if (SqlContext.Pipe.IsSendingResults)
                {
                    //If error happen in SqlPipe intentionally, should not cancel/close command again and should not send reulst end//
                    fSqlError = true;
                    throw;
                }
                else
                {
                    // Reports the SQL error number and text, joined as "number - text".
                    RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", ex.Number, ex.Message));
                }
            }
            catch (Exception)
            {
                // Non-SQL exceptions are always rethrown and leave the result set unfinished.
                fSqlError = true;
                throw;
            }
            finally
            {
                if (sqlConnection != null)
                    sqlConnection.Close();

                // The result set is closed only when it was started and nothing is being rethrown.
                if (SqlContext.Pipe.IsSendingResults && !fSqlError)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        /// <summary>
        /// Doubles single quotes in msg, wraps it in quotes and sends RAISERROR with severity 16
        /// and the ErrorState value as state through the pipe.
        /// </summary>
        private static void RaiseError(ErrorState error, string msg)
        {
            string sqlError = ((int)error).ToString();
            string message = string.Format(@"'{0}'", msg.Replace("'", "''"));

            string cmd = SqlHelper.Build(@"RAISERROR (", message, ",16,", sqlError, ")");

            using (SqlCommand command = SqlHelper.CreateCommand(cmd))
            {
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        // The method here is to set SqlMetaData for SqlDataRecord. Please make sure there are the same columns as what GetColumn returns. 
        private static SqlDataRecord CreateDataRecord()
        {
           
            // Builds one SqlMetaData per attributed column. Decimal uses MaxLength as precision
            // with scale 0, and other types use MaxLength only when it is set.
            List<SqlMetaData> metadata = new List<SqlMetaData>();

            foreach (var col in GetColumns())
            {
                var field = col.GetType().GetField(col.ToString());
                var att = System.Attribute.GetCustomAttribute(field, typeof(ColumnAttribute)) as ColumnAttribute;

                if (att != null)
                {
                    if (att.Type == SqlDbType.Decimal)
                    {
                        metadata.Add(new SqlMetaData(SqlHelper.Build(col).Trim(), att.Type, (byte)((int)att.MaxLength), 0));
                    }
                    else
                    {
                        if (att.MaxLength != null)
                            metadata.Add(new SqlMetaData(SqlHelper.Build(col).Trim(), att.Type, att.MaxLength.Value));
                        else
                            metadata.Add(new SqlMetaData(SqlHelper.Build(col).Trim(), att.Type));
                    }
                }
            }

            SqlDataRecord record = new SqlDataRecord(metadata.ToArray());

            return record;
        }

        /// <summary>
        /// Copies reader values by position into the record. This relies on the SELECT order
        /// matching GetColumns.
        /// </summary>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record)
        {
            int count = record.FieldCount;
            object[] values = new object[count];
            for (int i = 0; i < count; i++)
            {
                values[i] = reader[i];
            }

            record.SetValues(values);
        }

        /// <summary>
        /// Three columns, in this order: Machine, Username, SessionType. The select list, the
        /// metadata and the ordinal map all follow it.
        /// </summary>
        private static Enum[] GetColumns()
        {
            Enum[] columns = new Enum[] 
            {
                AuditTrailEvent.Machine,
                AuditTrailEvent.Username,
                Session.SessionType
            };

            return columns;
        }

        /// <summary>
        /// Maps position 0 to Machine, 1 to Username and 2 to SessionType, for reading rows by
        /// ordinal in Execute.
        /// </summary>
        private static Dictionary<int,Enum> GetOrdinalToColumnMap()
        {
            Dictionary<int, Enum> map = new Dictionary<int, Enum>();

            Enum[] columns = GetColumns();
			int ColumnCount = columns.Length;

			for (int i = 0; i < ColumnCount; i++) {
                map[i] = columns[i];
            }

            return map;
        }

        /// <summary>
        /// Caller-side arguments for Execute: the GROUP BY text and the audit store database id.
        /// </summary>
        public struct Input
        {
            public String GroupBy;
            public Int32 AuditDatabaseId;

            public Input(String groupBy, Int32 auditDatabaseId)
            {
                this.GroupBy = groupBy;
                this.AuditDatabaseId = auditDatabaseId;
            }
        }

        /// <summary>
        /// This is an iterator, so the lookups and the procedure call run only when the result is
        /// enumerated. It throws if the database id or its audit store cannot be found.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(String connectionString, Input input)
        {
            // Get the AuditStoreId.
            int auditStoreId = -1;

            // Get the AuditStoreId from input id.
            Int32 AuditDatabaseId = input.AuditDatabaseId;
            Dictionary<int, Enum> ordinal2Column = GetOrdinalToColumnMap();

            // Looks up which audit store owns the requested database, and an empty result stops
            // the call with that id.
            AuditStoreDatabaseGetById.Output auditStoreDb = StoredProcedure<AuditStoreDatabaseGetById, AuditStoreDatabaseGetById.Input, AuditStoreDatabaseGetById.Output, AuditStoreDatabaseGetById.Variables>
                .ExecuteNonQuery(connectionString, new AuditStoreDatabaseGetById.Input(AuditDatabaseId));

            if (auditStoreDb.Count <= 0)
            {
                string message = string.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", AuditDatabaseId);
                throw new Exception(message);
            }

			// Checks that the owning audit store exists. Only its row count is used.
			AuditStoreGetByIdV3.Output auditStore = StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>
						.ExecuteNonQuery(connectionString, new AuditStoreGetByIdV3.Input(auditStoreDb.AuditStoreId));

			if (auditStore.Count <= 0)
			{
				string message = string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", auditStoreDb.AuditStoreId);
				throw new Exception(message);
			}

			auditStoreId = auditStoreDb.AuditStoreId;

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();

                using (SqlCommand command = SqlHelper.CreateCommand(connection, "GroupByDirectAuthorizeEvents", true))
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    // GroupBy is passed through unchanged, unlike the empty-string defaults in
                    // DirectAuthorizeEventsGet.Execute.
                    command.Parameters.AddWithValue("@groupby", input.GroupBy);
                    command.Parameters.AddWithValue("@AuditStoreId", auditStoreId);
					command.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);
                    SqlDataReader reader = command.ExecuteReader();

                    try
                    {
                        while (reader.Read())
                        {
                            // Rows are mapped by position, and rows for which no output is created
                            // are skipped.
                            var output = QueryRun.Output.CreateFromQueryRunResult(ordinal2Column, reader);

                            if (output != null)
                                yield return output;
                        }
                    }
                    finally
                    {
                        // Runs even when enumeration stops early, because disposing the iterator
                        // runs this finally block.
                        reader.Close();
                    }
                }
            }
        }
    }
}
