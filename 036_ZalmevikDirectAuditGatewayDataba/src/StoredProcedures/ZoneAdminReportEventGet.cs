/*
 * Serves a SQL CLR stored procedure that returns events of the suite product's configuration
 * category from an audit store database, plus a client-side method that calls it. The procedure
 * checks the client version and the caller's rights, then builds a SELECT joining event, string,
 * category and product tables. It limits rows to zones the caller may read and applies user,
 * machine and time filters, then streams each row through SqlContext.Pipe. Execute resolves and
 * verifies the audit store for a database id through two other procedures, invokes this procedure
 * and yields one output per row. GetColumns drives the select list, the record metadata and the
 * ordinal map, which keeps the three in the same order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Text;
using Microsoft.SqlServer.Server;
using System.ComponentModel;
using System.Security.Principal;

using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [ContainsStoredProcedure]
    public class ZoneAdminReportEventGet
    {
        /// <summary>
        /// Both names are embedded between single quotes in the WHERE clause, so they must not
        /// contain an apostrophe.
        /// </summary>
        private const string ZALMEVIK_SUITE_PRODUCTNAME = "Zalmevik Suite";
        private const string ZalmevikConfig_CATEGORY = "Zalmevik Configuration";

        /// <summary>
        /// Arguments for Execute; no audit store id is carried because Execute looks it up from
        /// AuditDatabaseId.
        /// </summary>
        public struct Input
        {
            public string User;
            public string Machine;
            public string TimeSql;
            public int AuditDatabaseId;

            public Input(string user, string machine, string timeSql, int auditDatabaseId)
            {
                User = user;
                Machine = machine;
                TimeSql = timeSql;
                AuditDatabaseId = auditDatabaseId;
            }
        }

        /// <summary>
        /// Runs inside SQL Server, so results reach the caller through SqlContext.Pipe rather than
        /// as a return value.
        /// </summary>
        [SqlProcedure(Name = "ZoneAdminReportEventGet")]
        [StoredProcedure(
                ExecuteAs = WellKnownSidType.LocalSystemSid,
                ExecuteBy = "user"
            )]
        public static void StoredProcedure(string clientVersion, string user, string machine, string timeSql, int auditStoreId,int auditDatabaseId)
        {
            // check if the DataAccessLayer has the correct version
            StoredProcedureHelper.CheckVersion(clientVersion);

            // Rights are read over the context connection, that is, for the session that called
            // the procedure; either the audit right or the manage-audit-role right is enough.
            AccessRight right = new AccessRight("context connection=true");
            if (!right.CanPerformAudit &&  !right.CanManageAuditRole)
            {
                const byte errorcode = 127;
                // Severity 16 marks a user error; 127 is passed as the state.
                String query = String.Format("RAISERROR('{0}',16,{1})", "Access denied.", errorcode);
                using (SqlCommand cmd = SqlHelper.CreateCommand(query))
                {
                    SqlContext.Pipe.ExecuteAndSend(cmd);
                }
            }

            //=========================================================================
            // statement execution
            //=========================================================================
            // add where condition for allowed zones
            var whereWindows = right.GetAuditTrailsWhereClause(auditDatabaseId,AuditTrailRight.Read, typeof(WindowsAudit), true);
            var whereUnix = right.GetAuditTrailsWhereClause(auditDatabaseId,AuditTrailRight.Read, typeof(UnixAudit), true);
            // Combining the two clauses lets an event through if it is readable through either a
            // Windows or a Unix audit trail.
            var where1 = "(" + whereWindows + "OR" + whereUnix + ")";

            // Builds a comma-separated list in GetColumns order, e.g. six columns give five
            // commas; PublishDataRecord copies by ordinal, so this order must match
            // CreateDataRecord.
            var columns = GetColumns();
            var first = true;
            StringBuilder select = new StringBuilder();
            foreach (var column in columns)
            {
                var name = SqlHelper.Build(column);
                if (first)
                {
                    select.Append(name);
                    first = false;
                }
                else
                {
                    select.AppendFormat(",{0}", name);
                }
            }
            // The search helpers add their SqlParameters to this list through ref; they are
            // attached to the command before it runs.
            var parameters = new List<SqlParameter>();

            // The returned condition texts are appended after the fixed AND clauses, so each is
            // placed straight after them in the WHERE clause.
            string condition1 = SearchHelper.BuildSearchConditionSql(
                AuditTrailEvent.Username,
                user,
                "username",
                ref parameters,
                true);
            
            string condition2 = SearchHelper.BuildSearchConditionSql(
                AuditTrailEvent.Machine,
                machine,
                "machine",
                ref parameters,
                true);

            // No parameter list is passed here, so the helper puts the time condition directly
            // into the SQL text.
            string condition3 = SearchHelper.BuildTimeSearchConiditionSql(
                   AuditTrailEvent.EventTime,
                   timeSql,
                   false);

            // The SELECT is wrapped in parentheses with ORDER BY outside, returning the newest
            // EventTime first.
            string strSql = SqlHelper.Build(
                    "(SELECT", select.ToString(),
                    "FROM", typeof(AuditTrailEvent),
                    "INNER JOIN", typeof(BaseAuditTrailEvent),
                    "ON", BaseAuditTrailEvent.Id, "=", AuditTrailEvent.Id,
                    "INNER JOIN", typeof(AuditEventStrings),
                    "ON", AuditEventStrings.Id, "=", BaseAuditTrailEvent.Id,
                    "INNER JOIN", typeof(AuditTrailCategory),
                    "ON", AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID,
                    "INNER JOIN", typeof(AuditTrailProduct),
                    "ON", AuditTrailProduct.ProductID, "=", AuditTrailCategory.ProductID,
                    "WHERE", where1,
                    "AND", AuditTrailProduct.Name, "=", String.Format("'{0}'", ZALMEVIK_SUITE_PRODUCTNAME),
                    "AND", AuditTrailCategory.Category, "=", String.Format("'{0}'", ZalmevikConfig_CATEGORY),
                    condition1,
                    condition2,
                    condition3,
                    ")",
                    "ORDER BY", AuditTrailEvent.EventTime, "DESC");

            SqlConnection conn = null;
            // Set when an exception is propagating with results possibly open, so the finally
            // block skips SendResultsEnd.
            bool sending = false;
            // Created before the try because SendResultsStart needs the record's metadata, and the
            // same record is reused for every row.
            var record = CreateDataRecord();
            try
            {
                // Queries the audit store database for this id over its own connection, not the
                // context connection.
                conn = new SqlConnection(right.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                conn.Open();

                SqlTrace.Trace(conn, "strSql = {0}", strSql);

                // The result set is opened before the query runs, so IsSendingResults is already
                // true if execution fails.
                SqlContext.Pipe.SendResultsStart(record);

                using (SqlCommand command = SqlHelper.CreateCommand(conn, strSql))
                {
                    command.Parameters.AddRange(parameters.ToArray());
                    var reader = command.ExecuteReader();
                    try
                    {
                        // Each row overwrites the shared record's values before it is sent.
                        while (reader.Read())
                        {
                            PublishDataRecord(reader, record);
                            SqlContext.Pipe.SendResultsRow(record);
                        }
                    }
                    catch (Exception)
                    {
                        // Cancelling first means the Close in the finally block does not wait for
                        // the remaining rows before the exception propagates.
                        command.Cancel();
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
                // Once a result set has started, the exception is rethrown as is; otherwise it
                // becomes a RAISERROR whose text starts with the SQL error number, e.g. error 208
                // gives "208 - " followed by its message.
                if (SqlContext.Pipe.IsSendingResults)
                {
                    sending = true;
                    throw;
                }
                else
                {
                    RaiseError(ErrorState.EmbeddedError,
                        String.Format("{0} - {1}", e.Number, e.Message));
                }
            }
            catch (Exception)
            {
                // Any other exception is rethrown and likewise stops SendResultsEnd from being
                // called.
                sending = true;
                throw;
            }
            finally
            {
                if (conn != null)
                    conn.Close();

                // The result set is closed only when no exception was rethrown.
                if (SqlContext.Pipe.IsSendingResults && !sending)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        /// <summary>
        /// Sends a severity 16 RAISERROR whose state is the ErrorState value cast to byte;
        /// apostrophes are doubled so the message stays one T-SQL literal, e.g. it's becomes
        /// 'it''s'.
        /// </summary>
        private static void RaiseError(ErrorState error, string msg)
        {
            var strError = ((byte)error).ToString();
            var strMsg = String.Format("'{0}'", msg.Replace("'", "''"));
            var query = SqlHelper.Build("RAISERROR (", strMsg, ",16,", strError, ")");
            using (SqlCommand cmd = SqlHelper.CreateCommand(query))
            {
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }
        /// <summary>
        /// Metadata comes from each column's ColumnAttribute: its SqlDbType and optional MaxLength,
        /// with the name built by SqlHelper.Build and trimmed. For Decimal the MaxLength is used as
        /// precision with scale 0. Only columns that carry the attribute get an entry.
        /// </summary>
        private static SqlDataRecord CreateDataRecord()
        {
            var metalist = new List<SqlMetaData>();
            var columns = GetColumns();
            foreach (var column in columns)
            {
                // Finds the enum member's field by its name, which is where the attribute is
                // declared.
                FieldInfo ei = column.GetType().GetField(column.ToString());
                ColumnAttribute attr = Attribute.GetCustomAttribute(
                    ei, typeof(ColumnAttribute)) as ColumnAttribute;
                if (attr != null)
                {
                    if (attr.Type == SqlDbType.Decimal)
                    {
                        if (attr.MaxLength.HasValue)
                            metalist.Add(new SqlMetaData(SqlHelper.Build(column).Trim(), attr.Type, (byte)attr.MaxLength.Value, 0));
                    }
                    else
                    {
                        if (attr.MaxLength.HasValue)
                            metalist.Add(new SqlMetaData(SqlHelper.Build(column).Trim(), attr.Type, attr.MaxLength.Value));
                        else
                            metalist.Add(new SqlMetaData(SqlHelper.Build(column).Trim(), attr.Type));
                    }
                }
            }

            return new SqlDataRecord(metalist.ToArray());
        }

        /// <summary>
        /// Copies the first FieldCount reader columns by position into the record, relying on the
        /// select list having the same order as the record's metadata.
        /// </summary>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record)
        {
            int numcols = record.FieldCount;

            var values = new object[numcols];
            for (int i = 0; i < numcols; i++)
            {
                values[i] = reader[i];
            }

            record.SetValues(values);
        }

        /// <summary>
        /// Fixed column order, e.g. ordinal 0 is EventID and ordinal 5 is FormatString.
        /// </summary>
        private static Enum[] GetColumns()
        {
            return new Enum[]{
                BaseAuditTrailEvent.EventID,
                AuditTrailEvent.EventTime,
                AuditTrailEvent.Machine,
                AuditTrailEvent.Username,
                AuditTrailEvent.Parameters,
                AuditEventStrings.FormatString
            };
        }

        /// <summary>
        /// Maps each result ordinal to its column for CreateFromQueryRunResult2, e.g. 1 maps to
        /// EventTime.
        /// </summary>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap()
        {
            var d = new Dictionary<int, Enum>();
            var columns = GetColumns();
            int numCols = columns.Length;
            for (int i = 0; i < numCols; i++)
            {
                d[i] = columns[i];
            }
            return d;
        }

        /// <summary>
        /// An iterator, so nothing runs until the caller enumerates it. The connection stays open
        /// while rows are yielded and closes when enumeration ends or the enumerator is disposed.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, Input input)
        {
            int auditStoreId = -1;
            int auditDatabaseId = input.AuditDatabaseId;
            var ordinalToColumnMap = GetOrdinalToColumnMap();
            var result = StoredProcedure<AuditStoreDatabaseGetByIdV1, AuditStoreDatabaseGetByIdV1.Input, AuditStoreDatabaseGetByIdV1.Output,
                AuditStoreDatabaseGetByIdV1.Variables>.ExecuteNonQuery(connectionString,
                new AuditStoreDatabaseGetByIdV1.Input(auditDatabaseId));

            // A count of zero or less means the database id was not found, and the exception names
            // that id.
            if (result.Count <= 0)
            {
                string msg = string.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", auditDatabaseId);
                throw new Exception(msg);
            }

            int auditDatabaseAuditStoreId = result.AuditStoreId;

            var auditStoreResult = StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.ExecuteNonQuery(connectionString,
                new AuditStoreGetByIdV3.Input(auditDatabaseAuditStoreId));

            if (auditStoreResult.Count <= 0)
            {
                string msg = string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", auditDatabaseAuditStoreId);
                throw new Exception(msg);
            }
            // Only an id that AuditStoreGetByIdV3 returned a row for is passed as @AuditStoreId.
            auditStoreId = auditDatabaseAuditStoreId;

            using (var conn = new SqlConnection(connectionString))
            {
                conn.Open();
                using (var cmd = SqlHelper.CreateCommand(
                       conn,
                       "ZoneAdminReportEventGet", true))
                {
                    // Parameters are matched by name to the procedure's declared parameters.
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@user", input.User);
                    cmd.Parameters.AddWithValue("@machine", input.Machine);
                    cmd.Parameters.AddWithValue("@timeSql", input.TimeSql);
                    cmd.Parameters.AddWithValue("@AuditStoreId", auditStoreId);
                    cmd.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);
                    var reader = cmd.ExecuteReader();
                    try
                    {
                        while (reader.Read())
                        {
                            // Each row is converted using the ordinal map built from GetColumns.
                            yield return QueryRun.Output.CreateFromQueryRunResult2(ordinalToColumnMap, reader);
                        }
                    }
                    finally
                    {
                        // Runs even when the caller stops enumerating early, because disposing the
                        // iterator executes this finally block.
                        reader.Close();
                    }
                }
            }
        }

    }
}
