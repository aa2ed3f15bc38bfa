/*
 * Runs as a SQL CLR stored procedure that returns the configuration-category audit events of the
 * suite product from one audit store database, newest first, filtered by the caller's read rights
 * and by user, machine and time conditions. StoredProcedure checks the client version and the
 * caller's rights, then builds a SELECT from the column list in GetColumns. It runs that SELECT on
 * a separate connection and streams each row back through SqlContext.Pipe, using a record whose
 * schema CreateDataRecord derives from the same list. Execute is the client side: it confirms
 * through two other procedures that the audit store database and its store exist, then calls this
 * procedure by name and yields one output per row. GetColumns is the shared ordering that the
 * select list, the record metadata, PublishDataRecord's positional copy and the ordinal map all
 * rely on.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Security.Principal;
using System.Text;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [Obsolete("19.73.0.0")]
    [ContainsStoredProcedure]
    public class ZoneAdminReportEventGet
    {
        /// <summary>
        /// These literals are spliced, quoted, into the WHERE clause, so only events whose product
        /// name and category equal them are returned.
        /// </summary>
        private const string ZALMEVIK_SUITE_PRODUCTNAME = "Zalmevik Suite";
        private const string ZalmevikConfig_CATEGORY = "Zalmevik Configuration";

        [SqlProcedure(Name = "ZoneAdminReportEventGet")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string user, string machine, string timeSql, int auditStoreId, int auditDatabaseId)
        {
            // The version check runs before any rights lookup or query work.
            StoredProcedureHelper.CheckVersion(clientVersion);

            // Rights are read over the context connection, that is, in the calling session.
            AccessRight accessRight = new AccessRight("context connection=true");
            // Either right is enough. With neither, an error is sent to the caller and the
            // procedure returns without opening any result set.
            if (!accessRight.CanPerformAudit && !accessRight.CanManageAuditRole)
            {
                byte error = 127;
                // Severity 16 makes the RAISERROR a user error, and the byte is passed as its
                // state. The message has no quotes, so formatting it straight into the literal
                // keeps the SQL well formed.
                string errorSql = string.Format("RAISERROR('{0}',16,{1})", "Access denied.", error);
                using (SqlCommand command = SqlHelper.CreateCommand(errorSql))
                {
                    SqlContext.Pipe.ExecuteAndSend(command);
                }
                return;
            }

            string whereClauseForWindowsAudits = accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(WindowsAudit), true);
            string whereClauseForUnixAudits = accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(UnixAudit), true);
            // The parentheses make the Windows-or-Unix rights test bind as one term before the
            // product and category ANDs that follow it.
            string whereClauseForAudits = string.Format("({0}OR{1})", whereClauseForWindowsAudits, whereClauseForUnixAudits);

            Enum[] columns = GetColumns();
            // The flag puts commas only between items, so three columns come out as "a,b,c" with
            // no leading comma.
            bool first = true;
            StringBuilder selectClausule = new StringBuilder();
            foreach (var column in columns)
            {
                var temp = SqlHelper.Build(column);
                if (first)
                {
                    selectClausule.Append(temp);
                    first = false;
                }
                else
                {
                    selectClausule.AppendFormat(",{0}", temp);
                }
            }

            // User and machine values are added to this list by ref as SqlParameters. The time
            // clause is built without the list, so it adds no parameters.
            List<SqlParameter> parameters = new List<SqlParameter>();
            string whereClauseForUser = SearchHelper.BuildSearchConditionSql(AuditTrailEvent.Username, user, "username", ref parameters, true);
            string whereClauseForMachine = SearchHelper.BuildSearchConditionSql(AuditTrailEvent.Machine, machine, "machine", ref parameters, true);
            string whereClauseForTime = SearchHelper.BuildTimeSearchConiditionSql(AuditTrailEvent.EventTime, timeSql, false);

            // The parenthesized SELECT joins each event to its base row, format strings, category
            // and product. The three search clauses are appended with no connector between them,
            // and ORDER BY EventTime DESC is applied outside the parentheses.
            string strSql = SqlHelper.Build(
                "(SELECT", selectClausule.ToString(), "FROM",
                typeof(AuditTrailEvent), "INNER JOIN", typeof(BaseAuditTrailEvent), "ON", BaseAuditTrailEvent.Id, "=", AuditTrailEvent.Id,
                "INNER JOIN", typeof(AuditEventStrings), "ON", AuditEventStrings.Id, "=", BaseAuditTrailEvent.Id,
                "INNER JOIN", typeof(AuditTrailCategory), "ON", AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID,
                "INNER JOIN", typeof(AuditTrailProduct), "ON", AuditTrailProduct.ProductID, "=", AuditTrailCategory.ProductID,
                "WHERE", whereClauseForAudits, "AND", AuditTrailProduct.Name, "=", string.Format("'{0}'", ZALMEVIK_SUITE_PRODUCTNAME), "AND",
                AuditTrailCategory.Category, "=", string.Format("'{0}'", ZalmevikConfig_CATEGORY),
                whereClauseForUser, whereClauseForMachine, whereClauseForTime,
                ")", "ORDER BY", AuditTrailEvent.EventTime, "DESC");

            // The flag records that an exception is propagating after results began, which stops
            // the finally block from ending the result set.
            SqlConnection connection = null;
            bool finished = false;
            // The record is built before connecting so its schema is ready when SendResultsStart
            // runs.
            SqlDataRecord record = CreateDataRecord();
            try
            {
                // Data is read over an ordinary connection to the audit store database picked by
                // id, not over the context connection.
                connection = new SqlConnection(accessRight.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                connection.Open();
                SqlTrace.Trace(connection, "strSql = {0}", strSql);
                // The result set is opened before the query runs, so any later failure happens
                // mid-stream.
                SqlContext.Pipe.SendResultsStart(record);

                using (var command = SqlHelper.CreateCommand(connection, strSql))
                {
                    command.Parameters.AddRange(parameters.ToArray());
                    var reader = command.ExecuteReader();
                    try
                    {
                        while (reader.Read())
                        {
                            //read the reader and send the record
                            PublishDataRecord(reader, record);
                            //send it to the client
                            SqlContext.Pipe.SendResultsRow(record);
                        }
                    }
                    catch (Exception)
                    {
                        // Cancelling before the rethrow stops the server producing more rows
                        // before the reader is closed in finally.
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
                // Once results are streaming, RAISERROR cannot go through the pipe, so the
                // exception is rethrown instead.
                if (SqlContext.Pipe.IsSendingResults)
                {
                    //we can't do a raise error at this point
                    finished = true;
                    throw;
                }
                // Before streaming starts, a SQL error becomes a RAISERROR carrying "number -
                // message", and the procedure then returns normally.
                RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", e.Number, e.Message));
            }
            catch (Exception)
            {
                finished = true;
                throw;
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                }
                // The result set is closed only on paths that did not rethrow after streaming
                // began.
                if (SqlContext.Pipe.IsSendingResults && !finished) SqlContext.Pipe.SendResultsEnd();
            }
        }

        /// <summary>
        /// The input for current procedure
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
        /// Doubling single quotes keeps the message inside the SQL literal, so "can't" becomes
        /// 'can''t'. The enum value is cast to a byte and used as the RAISERROR state.
        /// </summary>
        private static void RaiseError(ErrorState error, string msg)
        {
            string errorCode = ((byte)error).ToString();
            string errorMsg = string.Format("'{0}'", msg.Replace("'", "''"));
            string errorSql = SqlHelper.Build("RAISERROR (", errorMsg, ",16,", errorCode, ")");
            using (SqlCommand command = SqlHelper.CreateCommand(errorSql))
            {
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        /// <summary>
        /// Each column's name comes from SqlHelper.Build, trimmed, and its type comes from its
        /// ColumnAttribute. A Decimal column uses MaxLength as precision with scale 0. A column
        /// with no attribute, or a Decimal with no MaxLength, gets no field.
        /// </summary>
        private static SqlDataRecord CreateDataRecord()
        {
            List<SqlMetaData> metaData = new List<SqlMetaData>();
            Enum[] columns = GetColumns();
            foreach (var column in columns)
            {
                // Reflection looks up the enum member's own field, because that is where
                // ColumnAttribute is declared.
                FieldInfo fieldInfo = column.GetType().GetField(column.ToString());
                ColumnAttribute attribute = Attribute.GetCustomAttribute(fieldInfo, typeof(ColumnAttribute)) as ColumnAttribute;
                if (attribute == null) continue;
                if (attribute.Type == SqlDbType.Decimal)
                {
                    if (attribute.MaxLength != null)
                    {
                        metaData.Add(new SqlMetaData(SqlHelper.Build(column).Trim(), attribute.Type, (byte)attribute.MaxLength.Value, 0));
                    }
                }
                else
                {
                    if (attribute.MaxLength != null)
                    {
                        metaData.Add(new SqlMetaData(SqlHelper.Build(column).Trim(), attribute.Type, attribute.MaxLength.Value));
                    }
                    else
                    {
                        metaData.Add(new SqlMetaData(SqlHelper.Build(column).Trim(), attribute.Type));
                    }
                }
            }
            return new SqlDataRecord(metaData.ToArray());
        }

        /// <summary>
        /// Values are copied by position up to the record's field count. This assumes the record
        /// fields and the reader columns line up one to one, in GetColumns order.
        /// </summary>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record)
        {
            Int32 cols = record.FieldCount;
            Object[] values = new Object[cols];

            for (Int32 i = 0; i < cols; i++)
            {
                values[i] = reader[i];
            }
            record.SetValues(values);
        }

        private static Enum[] GetColumns()
        {
            // The order here sets the column ordinals for every consumer, so reordering it changes
            // the select list, the record schema and the ordinal map together.
            Enum[] columns = new Enum[]
                                 {
                                     BaseAuditTrailEvent.EventID, AuditTrailEvent.EventTime, AuditTrailEvent.Machine, 
                                     AuditTrailEvent.Username, AuditTrailEvent.Parameters, AuditEventStrings.FormatString
                                 };

            return columns;
        }

        /// <summary>
        /// We need a map between the returned column ordinal (key) and the Enum representing the column (value)
        /// to create the QueryRun.Output from the Reader and the result set metadata.
        /// </summary>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap()
        {
            var result = new Dictionary<int, Enum>();
            Enum[] columns = GetColumns();
            var num = columns.Length;
            // Ordinal i maps to columns[i], so 0 maps to EventID and 5 maps to FormatString.
            for (var i = 0; i < num; ++i) result[i] = columns[i];
            return result;
        }

        /// <summary>
        /// Execute is an iterator, so none of the lookups or the query run until the caller starts
        /// enumerating.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, Input input)
        {
            var auditDatabaseId = input.AuditDatabaseId;
            var ordinalToColumnMap = GetOrdinalToColumnMap();
            var auditStoreDatabaseGetOutput = StoredProcedure<AuditStoreDatabaseGetByIdV1, AuditStoreDatabaseGetByIdV1.Input, AuditStoreDatabaseGetByIdV1.Output, AuditStoreDatabaseGetByIdV1.Variables>.ExecuteNonQuery(connectionString, new AuditStoreDatabaseGetByIdV1.Input(auditDatabaseId));
            // A lookup that returns no rows throws, naming the id that was not found.
            if (auditStoreDatabaseGetOutput.Count <= 0)
            {
                string message = string.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", auditDatabaseId);
                throw new Exception(message);
            }

            var auditStoreGetOutput = StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.ExecuteNonQuery(connectionString, new AuditStoreGetByIdV3.Input(auditStoreDatabaseGetOutput.AuditStoreId));
            if (auditStoreGetOutput.Count <= 0)
            {
                string message = string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", auditStoreDatabaseGetOutput.AuditStoreId);
                throw new Exception(message);
            }

            // The store id for the call comes from the database lookup. The store lookup above is
            // used only to confirm that the store exists.
            var auditStoreId = auditStoreDatabaseGetOutput.AuditStoreId;

            using (var conn = new SqlConnection(connectionString))
            {
                conn.Open();
                using (var queryRunSpCmd = SqlHelper.CreateCommand(conn, "ZoneAdminReportEventGet", true))
                {
                    // Setting StoredProcedure makes the command text "ZoneAdminReportEventGet" a
                    // procedure name, with the parameters bound by name.
                    queryRunSpCmd.CommandType = CommandType.StoredProcedure;
                    queryRunSpCmd.Parameters.AddWithValue("@user", input.User);
                    queryRunSpCmd.Parameters.AddWithValue("@machine", input.Machine);
                    queryRunSpCmd.Parameters.AddWithValue("@timeSql", input.TimeSql);
                    queryRunSpCmd.Parameters.AddWithValue("@AuditStoreId", auditStoreId);
                    queryRunSpCmd.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);
                    // The connection and reader stay open while the caller enumerates. They are
                    // disposed when enumeration ends or the enumerator is disposed.
                    using (var reader = queryRunSpCmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Begin streaming here

                            yield return QueryRun.Output.CreateFromQueryRunResult2(ordinalToColumnMap, reader);
                        }
                    }
                }
            }
        }
    }
}
