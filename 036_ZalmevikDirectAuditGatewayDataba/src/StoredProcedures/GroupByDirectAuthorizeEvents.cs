/*
 * Runs a SQL CLR stored procedure that lists Windows DirectAuthorize audit events grouped by
 * machine or by user, returning one representative row per group over the SQL pipe.
 * StoredProcedure checks the caller's audit rights, builds a SELECT from the ordered columns in
 * GetColumns, runs it against the audit store database chosen by id, and streams each row through
 * a record shaped by CreateDataRecord. GetColumns is the shared source of column order for the
 * query text, the record metadata and the ordinal map used by Execute. Execute is the client-side
 * entry point: it resolves the audit store, calls the procedure by name and yields each row as a
 * QueryRun.Output.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Text;
using Microsoft.SqlServer.Server;
using System.Security.Cryptography;
using System.Transactions;
using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [ContainsStoredProcedure]
    public class GroupByDirectAuthorizeEvents
    {
        /// <summary>
        /// Matched as quoted string literals against the product name and category columns, so only
        /// events of this product and category are considered.
        /// </summary>
        const string ZALMEVIK_SUITE_PRODUCTNAME = "Zalmevik Suite";
        const string DZWIN_CATEGORY = "DirectAuthorize - Windows";

        [Microsoft.SqlServer.Server.SqlProcedure(Name = "GroupByDirectAuthorizeEvents")]
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedureAttribute(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(String clientVersion, String groupBy, Int32 auditStoreId, Int32 auditDatabaseId)
        {
            AccessRight right = new AccessRight("context connection=true");
 
            // A caller needs at least one of the two rights; otherwise a severity-16 RAISERROR
            // with state 127 is sent to the client through the pipe.
            if (!right.CanPerformAudit && !right.CanManageAuditRole)
            {
                byte accessDeniedState = 127;
                string accessDeniedText = String.Format("RAISERROR('{0}',16,{1})", "Access denied.", accessDeniedState);

                using (SqlCommand accessDeniedCmd = SqlHelper.CreateCommand(accessDeniedText))
                {
                    SqlContext.Pipe.ExecuteAndSend(accessDeniedCmd);
                }
            }

            ///
            /// We need all the fields that we want to display in the result
            /// as well as the fields that we have to filter on and do not
            /// want to display
            /// 

            Enum[] columns = GetColumns();

            bool first = true;
            StringBuilder qColsB = new StringBuilder();
            foreach (var col in columns)
            {
                string qColT;

                // The query joins no session table, so the session type column is produced as a
                // constant Windows value converted to tinyint and aliased to the column's own
                // name. This keeps the result shape equal to what CreateDataRecord declares.
                if (col.ToString() == Tables.Session.SessionType.ToString())
                {
                    qColT = SqlHelper.Build(SqlHelper.Convert(SqlDbType.TinyInt, SessionType.Windows), "AS", string.Format("[{0}]", Tables.Session.SessionType.ToString()));
                }
                else
                {
                    qColT = SqlHelper.Build(col);
                }

                string qCol = qColT;
                // Joins the column expressions with commas and no leading comma, e.g. Machine,
                // Username and SessionType give "machine-expr,username-expr,CONVERT(...) AS
                // [SessionType]".
                if (first)
                {
                    qColsB.Append(qCol);

                    first = false;
                }
                else
                {
                    qColsB.AppendFormat(",{0}", qCol);
                }
            }
            string qCols = qColsB.ToString();

            string windowsAuditPred = right.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(WindowsAudit), true);
            string unixAuditPred = right.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(UnixAudit), true);
            
            // Wraps both trail predicates in one parenthesised OR, so a row passes if either the
            // Windows or the Unix read filter allows it, and the later AND clauses apply to the
            // whole group.
            string superPred = '(' + windowsAuditPred + "OR" + unixAuditPred + ')';

            string groupByExpr;
            // Only a case-insensitive match on the Machine column name selects machine grouping;
            // null, empty or any other value falls back to Username. For example "machine" groups
            // by Machine, while "user" groups by Username.
            if (!String.IsNullOrEmpty(groupBy) && groupBy.Equals(Tables.AuditTrailEvent.Machine.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                groupByExpr = SqlHelper.Build(Tables.AuditTrailEvent.Machine);
            }
            else
            {
                groupByExpr = SqlHelper.Build(Tables.AuditTrailEvent.Username);
            }

            // The inner query takes the smallest UniqueId per machine or user among permitted
            // events of the product and category. The outer query then returns just those rows, so
            // each group appears once, as its first-recorded event.
            string cmdText =
                SqlHelper.Build("SELECT",
                       qCols,
                      "FROM",
                      typeof(AuditTrailEvent),
                      "WHERE",
                      Tables.AuditTrailEvent.UniqueId,
                      "IN",
                      "(SELECT MIN(",
                                    Tables.AuditTrailEvent.UniqueId,
                            ")",
                      "FROM",
                      typeof(AuditTrailEvent),
                      "INNER JOIN",
                      typeof(BaseAuditTrailEvent),
                      "ON",
                      Tables.AuditTrailEvent.Id,
                      "=",
                      Tables.BaseAuditTrailEvent.Id,
                      "INNER JOIN",
                      typeof(AuditTrailCategory),
                      "ON",
                      Tables.AuditTrailCategory.UniqueID,
                      "=",
                      Tables.BaseAuditTrailEvent.CategoryID,
                      "INNER JOIN",
                      typeof(AuditTrailProduct),
                      "ON",
                      Tables.AuditTrailProduct.ProductID,
                      "=",
                      Tables.AuditTrailCategory.ProductID,
                      "WHERE",
                superPred,
                      "AND",
                      Tables.AuditTrailProduct.Name,
                      "=",
                      String.Format("'{0}'", ZALMEVIK_SUITE_PRODUCTNAME),
                      "AND",
                      Tables.AuditTrailCategory.Category,
                      "=",
                      String.Format("'{0}'", DZWIN_CATEGORY),
                    "GROUP BY",
                    groupByExpr,
                      ")"
                );

            SqlConnection dbConnection = null;
            // Set to true only on the paths that rethrow, so the finally block leaves the result
            // set unended while an exception is propagating.
            bool success = false;
            // Built before the try so its field order, taken from GetColumns, matches the column
            // order of cmdText that PublishDataRecord copies by ordinal.
            SqlDataRecord record = CreateDataRecord();
            try
            {
                dbConnection = new SqlConnection(right.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                dbConnection.Open();
                // The result set must be started on the pipe before any SendResultsRow call.
                SqlContext.Pipe.SendResultsStart(record);

                using (SqlCommand cmd = SqlHelper.CreateCommand(dbConnection, cmdText))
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
                        // Cancels the running command before rethrowing, so the server stops
                        // producing rows the reader would otherwise drain when it is closed.
                        cmd.Cancel();
                        throw;
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
                // Returning from inside try still runs the finally block, which closes the
                // connection and ends the result set.
                return;
            }

            catch (SqlException sqlE)
            {
                // Once results have started, the error is rethrown. If it fails before that, for
                // example on opening the connection, it is reported as a RAISERROR carrying the
                // SQL error number and message, and the procedure returns normally.
                if (SqlContext.Pipe.IsSendingResults)
                {
                    success = true;
                    throw;
                }
                RaiseError(ErrorState.EmbeddedError, 
                    String.Format("{0} - {1}", sqlE.Number, sqlE.Message));
                return;
            }

            catch (Exception)
            {

                success = true;
                throw;
            }
            finally
            {
                if (dbConnection != null)
                {
                    dbConnection.Close();
                }

                // Ends the result set only when one was started and no exception is being
                // rethrown.
                if (SqlContext.Pipe.IsSendingResults && !success)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        /// <summary>
        /// Raises a severity-16 error whose state is the byte value of the ErrorState member.
        /// </summary>
        static void RaiseError(ErrorState error, string msg)
        {
            string errorNum = ((byte)error).ToString();
            // Doubles single quotes so the message stays one T-SQL literal, e.g. can't becomes
            // 'can''t'.
            string message = String.Format("'{0}'", msg.Replace("'", "''"));

            string cmdText = SqlHelper.Build("RAISERROR (", message, ",16,", errorNum, ")");

            using (SqlCommand cmd = SqlHelper.CreateCommand(cmdText))
            {
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }

        /// <summary>
        /// Builds the result record's metadata by reading the ColumnAttribute on each enum field
        /// returned by GetColumns, naming each field by its built and trimmed column expression.
        /// </summary>
        static SqlDataRecord CreateDataRecord()
        {
            List<SqlMetaData> metaData = new List<SqlMetaData>();

            Enum[] columns = GetColumns();

            foreach (var e in columns)
            {
                FieldInfo fieldInfo = e.GetType().GetField(e.ToString());
                var column = (Attribute.GetCustomAttribute(fieldInfo, typeof(Zalmevik.DirectAudit.Common.SqlClr.ColumnAttribute))) as Zalmevik.DirectAudit.Common.SqlClr.ColumnAttribute;
                // An enum field without ColumnAttribute adds no metadata, so it leaves no field in
                // the record.
                if (null != column)
                {
                    // For decimals MaxLength is used as the precision, narrowed to a byte, with
                    // scale 0. A decimal without MaxLength is skipped.
                    if (column.Type == SqlDbType.Decimal)
                    {
                        if (column.MaxLength.HasValue)
                        {
                            metaData.Add(new SqlMetaData(SqlHelper.Build(e).Trim(), column.Type, (byte)column.MaxLength.Value, 0));
                        }
                    }
                    else
                    {
                        metaData.Add(column.MaxLength.HasValue ?
                            new SqlMetaData(SqlHelper.Build(e).Trim(), column.Type, column.MaxLength.Value)
                            :
                            new SqlMetaData(SqlHelper.Build(e).Trim(), column.Type)
                            );
                    }
                }
            }

            SqlDataRecord record = new SqlDataRecord(metaData.ToArray());

            return record;
        }

        /// <summary>
        /// Copies the first FieldCount values of the current reader row by ordinal into the record.
        /// This relies on the reader's columns being in the same order as the record's fields.
        /// </summary>
        static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record)
        {
            int count = record.FieldCount;
            object[] values = new object[count];

            for (int i = 0; i < count; ++i)
            {
                values[i] = reader[i];
            }

            record.SetValues(values);
        }

        /// <summary>
        /// Get an ordered array of the columns to use in the result
        /// For type safety, these will always be fields as opposed to strings
        /// </summary>
        /// <returns>An array of enums representing the columns to display</returns>
        static Enum[] GetColumns()
        {
            Enum[] columns = new Enum[]
            {
                Tables.AuditTrailEvent.Machine,
                Tables.AuditTrailEvent.Username,
                Tables.Session.SessionType
            };

            return columns;
        }

        /// <summary>
        /// Generate a map of “ordinal” to column, so that the client can know which ordinals returned by 
        /// the stored procedure correspond to which columns.
        /// </summary>
        /// <returns>A Dictionary of index to Column (a.k.a. enum)</returns>
        static Dictionary<int, Enum> GetOrdinalToColumnMap()
        {
            Dictionary<int, Enum> ordinalToColumnMap = new Dictionary<int, Enum>();

            Enum[] columns = GetColumns();
            for (int i = 0; i < columns.Length; ++i)
            {
                ordinalToColumnMap[i] = columns[i];
            }
            return ordinalToColumnMap;
        }

        /// <summary>
        /// Execute method allows others to use this stored procedure embedded in their code.
        /// Executing this method in c# code connected to the database just like using the Sql Management Studio
        /// </summary>
        /// <param name="connectionString">Database connection string</param>
        /// <param name="input">Input object containing input parameters</param>
        /// <returns>The result set evaluated from the stored procedure</returns>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, Input input)
        {
            Dictionary<int, Enum> ordinalToColumnMap = 
                GetOrdinalToColumnMap();

            //
            // Get AuditStoreId from an AuditStoreDatabaseId so that the calling app doesn't 
            // have to maintain as many parameters
            //
            int AuditStoreId = input.AuditDatabaseId;
            var AuditStoreDatabase =
                Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<AuditStoreDatabaseGetByIdV1, AuditStoreDatabaseGetByIdV1.Input, AuditStoreDatabaseGetByIdV1.Output, AuditStoreDatabaseGetByIdV1.Variables>
                    .ExecuteNonQuery(connectionString, new AuditStoreDatabaseGetByIdV1.Input(AuditStoreId));
            // A lookup that returns no rows throws before any connection for the main query is
            // opened.
            if (AuditStoreDatabase.Count <= 0)
            {
                    string msg = string.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}",
                        AuditStoreId);
                    throw new Exception(msg);
            }
            // Check Audit Store table
            if (Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>
                    .ExecuteNonQuery(connectionString, new AuditStoreGetByIdV3.Input(AuditStoreDatabase.AuditStoreId)).Count <= 0)
            {
                string msg = string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}",
                    AuditStoreDatabase.AuditStoreId);
                throw new Exception(msg);
            }
            // The store id sent to the procedure comes from the database lookup, not directly from
            // the input.
            int auditStoreId = AuditStoreDatabase.AuditStoreId;
            // END of get AuditStoreId

            using (SqlConnection dbConnection = new SqlConnection(connectionString))
            {
                dbConnection.Open();
                // Calls the procedure by its registered name with named parameters, and each row
                // is turned into an Output through the ordinal map built from GetColumns.
                using (SqlCommand dbCommand = SqlHelper.CreateCommand(dbConnection, "GroupByDirectAuthorizeEvents", true))
                {
                    dbCommand.CommandType = CommandType.StoredProcedure;
                    dbCommand.Parameters.AddWithValue("@groupby", input.GroupBy);
                    dbCommand.Parameters.AddWithValue("@AuditStoreId", (Int32)auditStoreId);
                    dbCommand.Parameters.AddWithValue("@auditDatabaseId", (Int32)input.AuditDatabaseId);
                    using (SqlDataReader dbReader = dbCommand.ExecuteReader())
                    {
                        while (dbReader.Read())
                        {
                            yield return QueryRun.Output.CreateFromQueryRunResult(ordinalToColumnMap, dbReader);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Carries the caller's grouping choice and audit store database id. GroupBy follows the
        /// same Machine-or-Username rule as the stored procedure.
        /// </summary>
        public struct Input
        {
            public String GroupBy;
            public Int32 AuditDatabaseId;

            public Input(String groupBy, Int32 auditDatabaseId)
            {
                GroupBy = groupBy;
                AuditDatabaseId = auditDatabaseId;
            }
        }
    }
}
