/*
 * Serves a login report of audit trail events. A SQL Server CLR stored procedure checks the
 * caller's rights, builds one filtered query against an audit store database and streams the rows
 * back through the SqlContext pipe. Execute is the client-side counterpart: it resolves the audit
 * store, calls that procedure by name and yields typed rows. GetColumns fixes the column order,
 * and the SELECT list, the result metadata from CreateDataRecord and the ordinal map used by
 * Execute all read it. They stay aligned only while each keeps using it, because rows are
 * forwarded and read back purely by position.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using Microsoft.SqlServer.Server;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Xml.Serialization;
using System.Security;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.GatewayDatabase.Query;
using SD = Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [ContainsStoredProcedure]
    public class LoginReportAuditTrailEventGet
    {
        /// <summary>
        /// These constants are embedded as quoted literals in the WHERE clause, so they must match
        /// the stored product and category names exactly.
        /// </summary>
        const string ZALMEVIK_SUITE_PRODUCTNAME = "Zalmevik Suite";
        const string DZWIN_CATEGORY = "DirectAuthorize - Windows";
        const string DAWIN_CATEGORY = "DirectAudit - Windows";

        /// <summary>
        /// Runs under the context connection and returns events with the newest first. When
        /// category_DAWin is false, only the DirectAuthorize category is matched and eventIds_DAWin
        /// filters nothing.
        /// </summary>
        [Microsoft.SqlServer.Server.SqlProcedure(Name = "LoginReportAuditTrailEventGet")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string user, string machine, string eventIds_DZWin,
            bool category_DAWin, string eventIds_DAWin, string timeSql, int auditStoreId, int auditDatabaseId)
        {
            StoredProcedureHelper.CheckVersion(clientVersion);
            AccessRight rights = new AccessRight("context connection=true");
            // Either right suffices. A caller with neither gets an error result and no rows, and
            // the method returns instead of throwing.
            if (!rights.CanPerformAudit && !rights.CanManageAuditRole)
            {
                byte errorid = 127;
                // Severity 16 marks a user-correctable error, and 127 is passed as the state
                // argument, so clients can tell this refusal apart from the states sent by
                // RaiseError.
                string sql = String.Format("RAISERROR('{0}',16,{1})", "Access denied.", errorid);
                using (SqlCommand cmd = SqlHelper.CreateCommand(sql))
                {
                    SqlContext.Pipe.ExecuteAndSend(cmd);
                }
                return;
            }
            // Build where sql
            string whereDZWin = rights.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(TargetTypes.WindowsAudit), true);
            string whereDAUX = rights.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(TargetTypes.UnixAudit), true); 
            // The caller sees trails of either target type that it may read. Both clauses are
            // grouped in one parenthesis, so the later AND conditions apply to both.
            string where = String.Format("({0}OR{1})", whereDZWin, whereDAUX);

            System.Enum[] columns = GetColumns();
            bool isFirstColumn = true;
            StringBuilder strSqlColumns = new StringBuilder();
            for (int columnIndex = 0; columnIndex < columns.Length; columnIndex++)
            {
                string column;
                // Columns are compared by enum name, not by value. A matching column is emitted as
                // a constant aliased to that name instead of being read from the table.
                if (columns[columnIndex].ToString() == Session.AuditStoreId.ToString())
                {
                    column = SqlHelper.Build(auditStoreId, "AS", String.Format("[{0}]", Session.AuditStoreId.ToString()));
                }
                else if (columns[columnIndex].ToString() == Session.SessionType.ToString())
                {
                    // The session type is written as a TINYINT constant for Windows.
                    column = SqlHelper.Build(SqlHelper.Convert(SqlDbType.TinyInt, SessionType.Windows), "AS", String.Format("[{0}]", Session.SessionType.ToString()));
                }
                else
                {
                    column = SqlHelper.Build(columns[columnIndex]);
                }

                // Only the first column is appended without a comma, so three columns give
                // "a,b,c".
                if (isFirstColumn)
                {
                    strSqlColumns.Append(column);
                    isFirstColumn = false;
                }
                else
                {
                    strSqlColumns.AppendFormat(",{0}", column);
                }
            }

            // Build search condition
            List<SqlParameter> additionalParameters = new List<SqlParameter>();

            // Each helper may add named parameters to additionalParameters, which is why the list
            // is passed by ref. All of them go on one command, so the prefixes username, machine,
            // dzeventid and daeventid must stay distinct.
            string strSelectByUsername = SearchHelper.BuildSearchConditionSql(AuditTrailEvent.Username, user, "username", ref additionalParameters, true);
            string strSelectByMachine = SearchHelper.BuildSearchConditionSql(AuditTrailEvent.Machine, machine, "machine", ref additionalParameters, true);
            // This condition is built without the parameter list, so it is inserted as text.
            string strSelectByTime = SearchHelper.BuildTimeSearchConiditionSql(AuditTrailEvent.EventTime, timeSql, false);

            string strSelectInDZEventIds = SearchHelper.BuildInConditionSql(BaseAuditTrailEvent.EventID, eventIds_DZWin, "dzeventid", ref additionalParameters);
            // The statement joins each event to its base event, its category and its product, and
            // keeps only the suite product. The user, machine and time fragments follow the
            // category group directly, so each must either be empty or start with its own
            // connecting keyword.
            string strSelectInDAEventIds = SearchHelper.BuildInConditionSql(BaseAuditTrailEvent.EventID, eventIds_DAWin, "daeventid", ref additionalParameters);

            /**Build SQL**/
            string strSql = SqlHelper.Build("SELECT", strSqlColumns.ToString(),
                "FROM", typeof(AuditTrailEvent),
                "INNER JOIN", typeof(BaseAuditTrailEvent), "ON", BaseAuditTrailEvent.Id, "=", AuditTrailEvent.Id,
                "INNER JOIN", typeof(AuditTrailCategory), "ON", AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID,
                "INNER JOIN", typeof(AuditTrailProduct), "ON", AuditTrailProduct.ProductID, "=", AuditTrailCategory.ProductID,
                "WHERE", where,
                "AND", AuditTrailProduct.Name, "=", String.Format("'{0}'", ZALMEVIK_SUITE_PRODUCTNAME),
                "AND", "(", "(", AuditTrailCategory.Category, "=", String.Format("'{0}'", DZWIN_CATEGORY), strSelectInDZEventIds, ")",
					!category_DAWin?SqlHelper.Build(String.Empty) :  SqlHelper.Build("OR", "(", AuditTrailCategory.Category, "=", String.Format("'{0}'", DAWIN_CATEGORY), strSelectInDAEventIds, ")"),
                 ")",
				strSelectByUsername, strSelectByMachine, strSelectByTime,
				"ORDER BY", AuditTrailEvent.EventTime, "DESC");

            // sent records that an exception is propagating, so the finally block must not end the
            // result set.
            SqlConnection conn = null;
            bool sent = false;

            try
            {
                // If building the metadata throws, no result set has started, and the general
                // catch rethrows.
                SqlDataRecord record = CreateDataRecord();

                // The query runs on a separate connection to the audit store database found for
                // auditDatabaseId, not on the context connection used for the rights check.
                conn = new SqlConnection(rights.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                conn.Open();
                SqlTrace.Trace(conn, "strSql = {0}",
                    new object[] { strSql });
                // Starting the result set fixes the column layout, and every row sent afterwards
                // must match this record.
                SqlContext.Pipe.SendResultsStart(record);
                using (SqlCommand cmd = SqlHelper.CreateCommand(conn, strSql))
                {
                    // A SqlParameter can belong to only one command's collection, which holds here
                    // because the list is used once.
                    cmd.Parameters.AddRange(additionalParameters.ToArray());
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
                        // Cancelling before Close stops the server from streaming the remaining
                        // rows, which Close would otherwise read to the end.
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
                // Once a result set is open, the error cannot be sent as a separate RAISERROR
                // result. The exception is rethrown instead, and sent keeps the finally block from
                // ending the set.
                if (SqlContext.Pipe.IsSendingResults)
                {
                    // On per-batch basis, mark sent to true if we have already 
                    // sent some results to ADO 
                    sent = true;
                    throw;
                }
                // Before any rows start, a SqlException numbered 208 reaches the client as "208 -
                // " followed by its message at severity 16, and the procedure then returns
                // normally.
                RaiseError(ErrorState.EmbeddedError, String.Format("{0} - {1}", ex.Number, ex.Message));
            }
            catch (Exception)
            {
                // Any other failure propagates unchanged. Setting sent skips SendResultsEnd, so no
                // end marker follows a partial set.
                sent = true;
                throw;

            }
            finally
            {
                if (null != conn)
                {
                    conn.Close();
                }

                // The set is ended only after a run that got this far without an exception and
                // after SendResultsStart. The IsSendingResults check matters because
                // SendResultsEnd fails when no set is open.
                if (SqlContext.Pipe.IsSendingResults == true && !sent)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        /// <summary>
        /// Raises a severity-16 error whose state is the byte value of error. Single quotes in msg
        /// are doubled so the message stays one string literal, e.g. it's becomes 'it''s'.
        /// </summary>
        static void RaiseError(ErrorState error, string msg)
        {
            var errorid = ((byte)error).ToString();
            var smsg = String.Format("'{0}'", msg.Replace("'", "''"));
            string sql = SqlHelper.Build("RAISERROR (", smsg, ",16,", errorid, ")");
            using (SqlCommand cmd = SqlHelper.CreateCommand(sql))
            {
                SqlContext.Pipe.ExecuteAndSend(cmd);
                return;
            }
        }

        /// <summary>
        /// Builds one SqlMetaData per column from the ColumnAttribute on its enum member, named by
        /// the trimmed SQL column text. Members without the attribute are skipped, and so are
        /// decimal members without MaxLength; either case leaves the record shorter than the SELECT
        /// list. Decimals use MaxLength as precision with scale 0, so MaxLength 18 gives
        /// decimal(18,0).
        /// </summary>
        static SqlDataRecord CreateDataRecord()
        {
            List<SqlMetaData> metaDatas = new List<SqlMetaData>();
            System.Enum[] values = GetColumns();
            for (int i = 0; i < values.Length; i++)
            {
                FieldInfo fi = values[i].GetType().GetField(values[i].ToString());
                ColumnAttribute column = Attribute.GetCustomAttribute(fi, typeof(ColumnAttribute)) as ColumnAttribute;

                if (column != null)
                {
                    if (column.Type == SqlDbType.Decimal)
                    {
                        // NOTE SomeColumns in Session,AuditTrailEvent sqltype are decimal(x,y)
                        if (column.MaxLength != null)
                        {
                            metaDatas.Add(new SqlMetaData(SqlHelper.Build(values[i]).Trim(), column.Type, (byte)column.MaxLength.Value, (byte)0));
                        }
                    }
                    else
                    {
                        if (column.MaxLength == null)
                            metaDatas.Add(new SqlMetaData(SqlHelper.Build(values[i]).Trim(), column.Type));
                        else
                            metaDatas.Add(new SqlMetaData(SqlHelper.Build(values[i]).Trim(), column.Type, column.MaxLength.Value));
                    }
                }
            }
            return new SqlDataRecord(metaDatas.ToArray());
        }

        /// <summary>
        /// Copies the first FieldCount columns of the current reader row into the record by
        /// ordinal. This relies on the SELECT list and the record sharing the same column order.
        /// </summary>
        static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record)
        {
            int len = record.FieldCount;
            object[] values = new object[len];

            for (int i = 0; i < len; i++)
            {
                values[i] = reader[i];
            }

            record.SetValues(values);
        }

        /// <summary>
        /// Carries the filter values for Execute. It has no client version or audit store id
        /// because Execute looks the store id up itself.
        /// </summary>
        public struct Input
        {
            public string User;
            public string Machine;
            public string TimeSql;
            public string EventIds_DZWin;
            public bool Category_DAWin;
            public string EventIds_DAWin;
            public int AuditDatabaseId;
            public Input(string user, string machine,
                string eventIds_DZWin, bool category_DAWin, string eventIds_DAWin
                , string timeSql, int auditDatabaseId)
            {
                User = user;
                Machine = machine;
                TimeSql = timeSql;
                EventIds_DZWin = eventIds_DZWin;
                Category_DAWin = category_DAWin;
                EventIds_DAWin = eventIds_DAWin;
                AuditDatabaseId = auditDatabaseId;
            }
        }
        /// <summary>
        /// Defines the reported columns and their order. Reordering this array changes the query,
        /// the metadata and the ordinal map together.
        /// </summary>
        static Enum[] GetColumns()
        {
            Enum[] columns =
            {
                    AuditTrailEvent.Username, AuditTrailEvent.Machine, AuditTrailEvent.EventTime, BaseAuditTrailEvent.EventID
                };
            return columns;
        }

        /// <summary>
        /// Resolves the audit store database, then its audit store, through two lookups on
        /// connectionString, and throws when either returns no rows. As an iterator it runs nothing
        /// until enumerated, so lookup failures surface on the first MoveNext, and the connection
        /// stays open until enumeration ends or the enumerator is disposed.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<QueryRun.Output> Execute(string connectionString, SD.LoginReportAuditTrailEventGet.Input input)
        {
            int auditStoreId = -1;
            int databaseId = input.AuditDatabaseId;
            Dictionary<int, Enum> ordinalToColumnMap = GetOrdinalToColumnMap();

            AuditStoreDatabaseGetByIdV1.Output auditStoreDatabaseOutput = StoredProcedure<
                AuditStoreDatabaseGetByIdV1, AuditStoreDatabaseGetByIdV1.Input, AuditStoreDatabaseGetByIdV1.Output, AuditStoreDatabaseGetByIdV1.Variables>
            .ExecuteNonQuery(connectionString, new AuditStoreDatabaseGetByIdV1.Input(databaseId));
            
            if (auditStoreDatabaseOutput.Count <= 0)
            {
                string errorMsg = string.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", databaseId);
                throw new Exception(errorMsg);
            }

            // This lookup is used only to check that the audit store exists; its output is not
            // used further.
            AuditStoreGetByIdV3.Output auditStoreOutput = StoredProcedure<
                AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>
            .ExecuteNonQuery(connectionString, new AuditStoreGetByIdV3.Input(auditStoreDatabaseOutput.AuditStoreId));
            
            if (auditStoreOutput.Count <= 0)
            {
                string errorMsg = string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}",
                    auditStoreDatabaseOutput.AuditStoreId);
                throw new Exception(errorMsg);
            }

            // Replaces the -1 placeholder. This line is reached only after both lookups found
            // rows.
            auditStoreId = auditStoreDatabaseOutput.AuditStoreId;

            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                // Open database
                conn.Open();
                // Create search command
                using (SqlCommand cmd = SqlHelper.CreateCommand(conn, "LoginReportAuditTrailEventGet", true))
                {
                    // Add parameters
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Parameters bind by name to the procedure's arguments, so these names must
                    // match its signature. AddWithValue infers each SQL type from the .NET value.
                    cmd.Parameters.AddWithValue("@user", input.User);
                    cmd.Parameters.AddWithValue("@machine", input.Machine);

                    cmd.Parameters.AddWithValue("@eventIds_DZWin", input.EventIds_DZWin);
                    cmd.Parameters.AddWithValue("@category_DAWin", input.Category_DAWin);
                    cmd.Parameters.AddWithValue("@eventIds_DAWin", input.EventIds_DAWin);
                    cmd.Parameters.AddWithValue("@timeSql", input.TimeSql);

                    cmd.Parameters.AddWithValue("@AuditStoreId", auditStoreId);
                    cmd.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);

                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The ordinal map tells the factory which column each reader position
                            // holds.
                            yield return QueryRun.Output.CreateFromQueryRunResult2(ordinalToColumnMap, reader);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Maps each position in GetColumns to its member, such as 0 to Username and 3 to EventID,
        /// matching the procedure's column order.
        /// </summary>
        static System.Collections.Generic.Dictionary<int, Enum> GetOrdinalToColumnMap()
        {
            var result = new System.Collections.Generic.Dictionary<int, Enum>();
            var columns = GetColumns();
            var length = columns.Length;
            for (int i = 0; i < length; i++)
                result[i] = columns[i];
            return result;
        }
    }
}
