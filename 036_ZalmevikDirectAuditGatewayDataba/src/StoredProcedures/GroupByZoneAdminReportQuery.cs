/*
 * Streams the distinct usernames or machine names recorded in configuration-category audit events
 * of one fixed product, through a SQL CLR stored procedure, and provides a client-side Execute
 * that calls it. The procedure checks the client version and the caller's audit rights. It then
 * builds one SELECT DISTINCT over the event, string, category and product tables, filtered by the
 * audit trails the caller may read and by optional user, machine and time conditions, and sends
 * each row through SqlContext.Pipe. GetColumns picks the single output column from groupBy, and
 * that choice feeds both the record metadata and the client-side ordinal map, so the two stay
 * aligned. Execute resolves the audit store for the given database id before invoking the
 * procedure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [ContainsStoredProcedure]
    public class GroupByZoneAdminReportQuery
    {
        /// <summary>
        /// Both values are compared against the product Name and Category columns as quoted SQL
        /// literals. They contain no apostrophes, so plain single-quote wrapping gives valid
        /// literals.
        /// </summary>
        private const string ZALMEVIK_SUITE_PRODUCTNAME = "Zalmevik Suite";
        private const string ZalmevikConfig_CATEGORY = "Zalmevik Configuration";

        /// <summary>
        /// The match is exact and case-sensitive. "User" yields Username, and any other value,
        /// including null or "user", yields Machine. The SELECT in StoredProcedure makes the same
        /// test, so the returned column agrees with the metadata built from this array.
        /// </summary>
        private static Enum[] GetColumns(string groupBy)
        {
            if (groupBy == "User")
            {
                return new Enum[] {
                    AuditTrailEvent.Username,
                };
            }
            else
            {
                return new Enum[] {
                    AuditTrailEvent.Machine,
                };
            }
        }

        [SqlProcedure(Name = "GroupByZoneAdminReportQuery")]
        [StoredProcedure(ExecuteBy = "user", ExecuteAs = WellKnownSidType.LocalSystemSid)]
        public static void StoredProcedure(string clientVersion, string user, string machine, string timeSql, string groupBy, int auditStoreId, int auditDatabaseId)
        {
            // The version check runs before any rights lookup or query building.
            StoredProcedureHelper.CheckVersion(clientVersion);
            // Rights are read over the context connection, so they belong to the session that
            // called the procedure.
            AccessRight accessRight = new AccessRight("context connection=true");
            // Either right is enough. Without both, a severity-16 RAISERROR with state 127 is sent
            // and the method returns before any result set is started.
            if (accessRight.CanPerformAudit == false && accessRight.CanManageAuditRole == false)
            {
                byte errorNo = 127;
                string msg = string.Format("RAISERROR('{0}',16,{1})", "Access denied.", errorNo);
                using (SqlCommand cmd = SqlHelper.CreateCommand(msg))
                {
                    SqlContext.Pipe.ExecuteAndSend(cmd);
                }
                return;
            }

            string windowsAuditDatabaseClause = accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(WindowsAudit), true);
            string unixAuditDatabaseClause = accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(UnixAudit), true);
            // The two clauses are parenthesised together so that the AND conditions that follow
            // apply to the whole OR.
            string auditTrailsWhereClause = "(" + windowsAuditDatabaseClause + "OR" + unixAuditDatabaseClause + ")";

            // The search helpers add to this list by ref. Whatever they add is attached to the
            // command before it executes.
            List<SqlParameter> parms = new List<SqlParameter>();
            string userClause = SearchHelper.BuildSearchConditionSql(AuditTrailEvent.Username, user, "username", ref parms, true);
            string machineClause = SearchHelper.BuildSearchConditionSql(AuditTrailEvent.Machine, machine, "machine", ref parms, true);
            // No parameter list is passed here, so the time condition ends up in the SQL text
            // itself.
            string timeClause = SearchHelper.BuildTimeSearchConiditionSql(AuditTrailEvent.EventTime, timeSql, false);
            // Inner joins chain each event to its base event, its strings, its category and that
            // category's product. Events missing any link drop out. DISTINCT over the single
            // chosen column gives one row per distinct username or machine. The user, machine and
            // time clauses are appended straight after the category condition, with no connective
            // added here.
            string strSql = SqlHelper.Build(
                "(SELECT",
                "DISTINCT",
                groupBy == "User"? SqlHelper.Build(AuditTrailEvent.Username) : SqlHelper.Build(AuditTrailEvent.Machine),
                "FROM", typeof(AuditTrailEvent),
                "INNER JOIN", typeof(BaseAuditTrailEvent), "ON", BaseAuditTrailEvent.Id, "=", AuditTrailEvent.Id,
                "INNER JOIN", typeof(AuditEventStrings), "ON", AuditEventStrings.Id, "=", BaseAuditTrailEvent.Id,
                "INNER JOIN", typeof(AuditTrailCategory), "ON", AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID,
                "INNER JOIN", typeof(AuditTrailProduct), "ON", AuditTrailProduct.ProductID, "=", AuditTrailCategory.ProductID,
                "WHERE",
                auditTrailsWhereClause,
                "AND",
                AuditTrailProduct.Name, "=", String.Format("'{0}'", ZALMEVIK_SUITE_PRODUCTNAME),
                "AND",
                AuditTrailCategory.Category, "=", String.Format("'{0}'", ZalmevikConfig_CATEGORY),
                userClause,
                machineClause,
                timeClause,
                ")"
            );

            // conn stays null if the connection string lookup or the constructor throws, which the
            // finally block checks. error marks an exception propagating after results started, so
            // the end-of-results call is skipped.
            SqlConnection conn = null;
            bool error = false;
            // The record is built before connecting because SendResultsStart needs its metadata.
            // The same instance is refilled for every row.
            SqlDataRecord record = CreateDataRecord(groupBy);
            try
            {
                // The query runs against the audit store database that auditDatabaseId selects, on
                // a separate connection, not the context connection.
                conn = new SqlConnection(accessRight.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                conn.Open();

                SqlTrace.Trace(conn, "strSql = {0}", strSql);
                // The result set is opened before the query executes, so an empty query still
                // returns an empty result set. This is also why the catch blocks test
                // IsSendingResults.
                SqlContext.Pipe.SendResultsStart(record);

                using (SqlCommand cmd = SqlHelper.CreateCommand(conn, strSql))
                {
                    // Add Parameters to SPROC
                    cmd.Parameters.AddRange(parms.ToArray());

                    SqlDataReader reader = cmd.ExecuteReader();
                    try
                    {
                        while (reader.Read())
                        {
                            PublishDataRecord(reader, record, conn);
                            SqlContext.Pipe.SendResultsRow(record);
                        }
                    }
                    catch (Exception)
                    {
                        // Cancelling before the reader closes stops Close from reading through the
                        // remaining rows after a failure mid-stream.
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
                // A SqlException raised before any result set started is turned into a RAISERROR
                // carrying its number and message, and the procedure then ends normally. Once
                // results have started, it is rethrown instead.
                if (SqlContext.Pipe.IsSendingResults != true)
                {
                    RaiseError(ErrorState.EmbeddedError, String.Format("{0} - {1}", e.Number, e.Message));
                }
                else
                {
                    error = true;
                    throw;
                }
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

                // SendResultsEnd is called only when a result set was started and no exception is
                // leaving the method.
                if (SqlContext.Pipe.IsSendingResults == true && error == false)
                {
                    // send the results end only when sending the data succeeded.
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        /// <summary>
        /// The ErrorState value becomes the RAISERROR state, with severity 16. Quotes in the
        /// message are doubled, so can't becomes 'can''t', and the text cannot end the literal
        /// early.
        /// </summary>
        private static void RaiseError(ErrorState error, string msg)
        {
            int errorNo = (byte)error;

            string errorNoString = errorNo.ToString();
            string safeMsg = String.Format("'{0}'", msg.Replace("'", "''"));

            string query = SqlHelper.Build("RAISERROR (", safeMsg, ",16,", errorNoString, ")");
            using (SqlCommand cmd = SqlHelper.CreateCommand(query))
            {
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }

        /// <summary>
        /// Each column's SQL type and size come from the ColumnAttribute on its enum field. The
        /// column name is the trimmed output of SqlHelper.Build. A decimal column uses MaxLength as
        /// precision with scale 0. A decimal column without MaxLength, or any column without the
        /// attribute, is left out, which reduces the record's FieldCount.
        /// </summary>
        private static SqlDataRecord CreateDataRecord(string groupBy)
        {
            List<SqlMetaData> sqlColumn = new List<SqlMetaData>();
            Enum[] columns = GetColumns(groupBy);
            foreach (Enum column in columns)
            {
                System.Reflection.FieldInfo enumField = column.GetType().GetField(column.ToString());
                ColumnAttribute columnAttribute = Attribute.GetCustomAttribute(enumField, typeof(ColumnAttribute)) as ColumnAttribute;
                if (columnAttribute != null)
                {
                    if (columnAttribute.Type == SqlDbType.Decimal)
                    {
                        if (columnAttribute.MaxLength.HasValue)
                        {
                            sqlColumn.Add(
                                new SqlMetaData(
                                    SqlHelper.Build(column).Trim(),
                                    columnAttribute.Type,
                                    (byte)columnAttribute.MaxLength.Value,
                                    0));
                        }
                    }
                    else
                    {
                        sqlColumn.Add(
                            columnAttribute.MaxLength.HasValue
                                ? new SqlMetaData(
                                    SqlHelper.Build(column).Trim(),
                                    columnAttribute.Type,
                                    columnAttribute.MaxLength.Value)
                                : new SqlMetaData(SqlHelper.Build(column).Trim(), columnAttribute.Type)
                            );
                    }
                }
            }
            return new SqlDataRecord(sqlColumn.ToArray());
        }

        /// <summary>
        /// Values are copied by ordinal for the record's FieldCount, which relies on the SELECT
        /// listing its columns in the same order as the record.
        /// </summary>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record, SqlConnection conn)
        {
            int numRecordField = record.FieldCount;
            SqlTrace.Trace(conn, "numRecordField = {0}", numRecordField);
            object[] values = new object[numRecordField];

            for (int iRecord = 0; iRecord < numRecordField; iRecord++)
            {
                values[iRecord] = reader[iRecord];
                SqlTrace.Trace(conn, "iRecord={0} value={1} type={2}", iRecord, values[iRecord], values[iRecord].GetType());
            }
            record.SetValues(values);
        }

        /// <summary>
        /// Gives Execute the column for each result ordinal. For "User" the map is {0: Username};
        /// for anything else it is {0: Machine}.
        /// </summary>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap(string groupBy)
        {
            Dictionary<int, Enum> ordinalToColumn = new Dictionary<int, Enum>();

            var columns = GetColumns(groupBy);
            for (int i = 0, len = columns.Length; i < len; i++)
            {
                ordinalToColumn[i] = columns[i];
            }

            return ordinalToColumn;
        }

        /// <summary>
        /// Carries the client-side arguments for Execute. The audit store id is not part of it,
        /// because Execute looks it up.
        /// </summary>
        public struct Input
        {
            public string User;
            public string Machine;
            public string TimeSql;
            public string GroupBy;
            public Int32 AuditDatabaseId;

            public Input(string user, string machine, string timeSql, string groupBy, Int32 auditDatabaseId)
            {
                User = user;
                Machine = machine;
                TimeSql = timeSql;
                GroupBy = groupBy;
                AuditDatabaseId = auditDatabaseId;
            }
        }

        /// <summary>
        /// This is an iterator, so nothing runs until the first MoveNext. The two lookups happen
        /// then, and the connection and reader stay open until enumeration finishes or the
        /// enumerator is disposed.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, Input input)
        {
            int auditStoreId = -1;
            int auditDatabaseId = input.AuditDatabaseId;

            // Map the column ordinal (0 based) to the column for the result set.
            Dictionary<int, Enum> ordinalToColumn = GetOrdinalToColumnMap(input.GroupBy);

            var auditStoreDatabaseGetByIdOutput = StoredProcedure<AuditStoreDatabaseGetByIdV1, AuditStoreDatabaseGetByIdV1.Input, AuditStoreDatabaseGetByIdV1.Output, AuditStoreDatabaseGetByIdV1.Variables>.ExecuteNonQuery(
                connectionString, new AuditStoreDatabaseGetByIdV1.Input(auditDatabaseId));

            // A count of zero means no row matched the audit database id, and enumeration fails
            // with this message.
            if (auditStoreDatabaseGetByIdOutput.Count <= 0)
            {
                var msg = string.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", auditDatabaseId);
                throw new Exception(msg);
            }

            var auditStoreGetByIdOutput = StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.ExecuteNonQuery(
                connectionString, new AuditStoreGetByIdV3.Input(auditStoreDatabaseGetByIdOutput.AuditStoreId));

            if (auditStoreGetByIdOutput.Count <= 0)
            {
                var msg = string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", auditStoreDatabaseGetByIdOutput.AuditStoreId);
                throw new Exception(msg);
            }
            // The store id is taken from the database lookup only after the store itself has been
            // confirmed to exist.
            auditStoreId = auditStoreDatabaseGetByIdOutput.AuditStoreId;

            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();

                using (SqlCommand cmd = SqlHelper.CreateCommand(conn, "GroupByZoneAdminReportQuery", true))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@user", input.User);
                    cmd.Parameters.AddWithValue("@machine", input.Machine);
                    cmd.Parameters.AddWithValue("@timeSql", input.TimeSql);
                    cmd.Parameters.AddWithValue("@groupby", input.GroupBy);
                    cmd.Parameters.AddWithValue("@AuditStoreId", auditStoreId);
                    cmd.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);

                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Each row is converted using the ordinal map built from the same
                            // groupBy value that is passed to the procedure.
                            yield return QueryRun.Output.CreateFromQueryRunResult2(ordinalToColumn, reader);
                        }
                    }
                }
            }
        }
    }
}
