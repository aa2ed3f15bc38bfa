/*
 * Serves a stored procedure that returns the audit trail events of one fixed product and category,
 * filtered by event IDs and a time condition, as one streamed result set. It also holds a
 * client-side Execute that calls that procedure. StoredProcedure checks the client version and the
 * caller's audit rights, builds a SELECT from the list given by GetColumns, runs it on the chosen
 * audit store database and pipes each row back through one reused SqlDataRecord. CreateDataRecord
 * and GetOrdinalToColumnMap are also derived from GetColumns, so the select list, the record
 * layout and the client's ordinal map share one column order. Execute first resolves the audit
 * store id through two lookups, then invokes the procedure and yields one QueryRun.Output per row.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using System.Collections.Generic;
using System.Text;
using System.Security.Principal;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using System.Reflection;
using System.Linq;
using System.Transactions;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [ContainsStoredProcedure]
    [Obsolete("19.73.0.0")]
    public class AuthFailReportAuditTrailEventGet
    {
        /// <summary>
        /// Embedded as a quoted literal in the WHERE clause, so only rows whose product name equals
        /// this text are returned.
        /// </summary>
        const string ZALMEVIK_SUITE_PRODUCTNAME = "Zalmevik Suite";
        /// <summary>
        /// Quoted the same way and placed in a parenthesised group together with the event ID
        /// condition.
        /// </summary>
        const string DZWIN_CATEGORY = "DirectAuthorize - Windows";
        
        /// <summary>
        /// clientVersion is checked first, eventIds_DZWin becomes an IN condition, timeSql a time
        /// condition, and auditDatabaseId picks both the trail rights clause and the connection
        /// string. auditStoreId is only used as a constant column, when a column in the list has
        /// that name.
        /// </summary>
        [SqlProcedure(Name = "AuthFailReportAuditTrailEventGet")]
        [StoredProcedure(
            ExecuteAs = WellKnownSidType.LocalSystemSid,
            ExecuteBy = "user")]
        public static void StoredProcedure(
        string clientVersion, string eventIds_DZWin,
        string timeSql, int auditStoreId, int auditDatabaseId)
        {
            // *** Check version ***
            StoredProcedureHelper.CheckVersion(clientVersion);

            // *** Create parsers ***
            AccessRight ar = new AccessRight("context connection=true");

            // *** Check security ***
            if (!ar.CanPerformAudit && !ar.CanManageAuditRole)
            {
                // Sent as the RAISERROR state, with severity 16. The method then returns before
                // any result set is started.
                byte errorLevel = 127;
                string raiseError = "RAISERROR('{0}',16,{1})";
                string sql = string.Format(raiseError, "Access denied.", errorLevel);
                using (SqlCommand cmd = SqlHelper.CreateCommand(sql))
                {
                    // Runs on the context connection, so the error reaches the calling session
                    // directly.
                    SqlContext.Pipe.ExecuteAndSend(cmd);
                }
                return;
            }

            // *** Get sql to get columns ***
            Enum[] Columns = GetColumns();

            // *** Create query text ***
            bool firstIteration = true;
            // Collects the comma-separated select list, in GetColumns order.
            StringBuilder result = new StringBuilder();

            foreach (Enum column in Columns)
            {
                // Columns are matched by enum name. A name equal to Session.AuditStoreId becomes
                // the auditStoreId argument aliased to that name, a name equal to
                // Session.SessionType becomes a TinyInt constant for SessionType.Windows, and any
                // other name is rendered by SqlHelper.Build.
                string columnName = column.ToString() == Session.AuditStoreId.ToString()?
                    SqlHelper.Build(auditStoreId, "AS", string.Format("[{0}]", Session.AuditStoreId.ToString()))
                    :
                    (column.ToString() == Session.SessionType.ToString()?
                        SqlHelper.Build(SqlHelper.Convert(SqlDbType.TinyInt, SessionType.Windows),
                        "AS", string.Format("[{0}]", Session.SessionType.ToString()))
                        :
                        SqlHelper.Build(column));

                // The flag keeps a leading comma off the first entry, so six columns give
                // "a,b,c,d,e,f".
                if (firstIteration)
                {
                    result.Append(columnName);
                    firstIteration = false;
                }
                else
                    result.AppendFormat(",{0}", columnName);
            }

            //Get the where clause
            string winClause = ar.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(WindowsAudit), true);
            string unixClause = ar.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(UnixAudit), true);
            // The parentheses keep the later AND conditions applied to both trail clauses, not
            // only to the second one.
            string auditTrailWhereClause = "(" + winClause + "OR" + unixClause + ")";

            // Filled by BuildInConditionSql through ref and later added to the command, so the
            // placeholders in eventIdsCond find their values.
            List<SqlParameter> inParameters = new List<SqlParameter>();
            //for time and eventid
            string timeCond = SearchHelper.BuildTimeSearchConiditionSql(AuditTrailEvent.EventTime, timeSql, false);

            // The condition text and the parameters it refers to are produced together. The
            // parameters are appended to inParameters.
            string eventIdsCond = SearchHelper.BuildInConditionSql(BaseAuditTrailEvent.EventID, eventIds_DZWin,
                                                                    "eventId", ref inParameters);

            // Each event is joined to its base event, strings, category and product, and rows are
            // kept only from readable trails. eventIdsCond sits inside the category parentheses
            // and timeCond follows them. Sorting by EventTime DESC returns the newest events
            // first. The select list order fixes the reader ordinals that PublishDataRecord
            // copies.
            string sqlCommandText = SqlHelper.Build(
                        "SELECT",
                        result.ToString(),
                        "FROM", typeof(AuditTrailEvent),
                        "INNER JOIN", typeof(BaseAuditTrailEvent),
                        "ON", BaseAuditTrailEvent.Id,
                        "=", AuditTrailEvent.Id,
                        "INNER JOIN", typeof(AuditEventStrings), 
                        "ON", AuditEventStrings.Id,
                        "=", BaseAuditTrailEvent.Id,
                        "INNER JOIN", typeof(AuditTrailCategory), 
                        "ON", AuditTrailCategory.UniqueID,
                        "=", BaseAuditTrailEvent.CategoryID, 
                        "INNER JOIN", typeof(AuditTrailProduct), 
                        "ON",AuditTrailProduct.ProductID,
                        "=", AuditTrailCategory.ProductID,
                        "WHERE",
                        auditTrailWhereClause,
                        "AND", AuditTrailProduct.Name, "=", string.Format("'{0}'", ZALMEVIK_SUITE_PRODUCTNAME),
                        "AND", "(", AuditTrailCategory.Category, "=", string.Format("'{0}'", DZWIN_CATEGORY),
                        eventIdsCond, ")",
                        timeCond,
                        "ORDER BY", AuditTrailEvent.EventTime, "DESC");

            // *** Excute Sql ***
            SqlConnection connection = null;
            // Set when an exception is rethrown, so the finally block does not call SendResultsEnd
            // on a failed run.
            bool resultSent = false;

            // Create SqlRecord and set it to pipe for send back to client
            SqlDataRecord @record = CreateDataRecord();
            try
            {
                // A separate connection to the audit store database chosen by auditDatabaseId, not
                // the context connection.
                connection = new SqlConnection(
                    ar.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                connection.Open();

                // Start to send buff for recordset is returned.
                SqlContext.Pipe.SendResultsStart(@record);

                using (SqlCommand cmd = SqlHelper.CreateCommand(connection, sqlCommandText))
                {
                    cmd.Parameters.AddRange(inParameters.ToArray());
                    // Not in a using block; the reader is closed in the finally below, after any
                    // Cancel.
                    SqlDataReader reader = cmd.ExecuteReader();
                    try
                    {
                        while (reader.Read())
                        {
                            // The same record object is overwritten and sent for each row.
                            PublishDataRecord(reader, @record);
                            SqlContext.Pipe.SendResultsRow(@record);
                        }
                    }
                    catch (Exception)
                    {
                        // Cancels the server-side command before the reader is closed, then lets
                        // the outer handlers see the exception.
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
                // After SendResultsStart a SqlException is rethrown unchanged. Before that, for
                // example when Open fails, it is reported as a RAISERROR. Error number 4060 would
                // give the text "4060 - " followed by the message.
                if (SqlContext.Pipe.IsSendingResults)
                {
                    resultSent = true;
                    throw;
                }
                RaiseError(ErrorState.EmbeddedError, ex.Number + " - " + ex.Message);
            }
            catch (Exception)
            {
                resultSent = true;
                throw;
            }
            finally
            {
                // Null when building the connection string or creating the connection threw.
                if (connection != null)
                    connection.Close();

                // True only on the normal path, because every failure after SendResultsStart sets
                // resultSent before rethrowing.
                if (SqlContext.Pipe.IsSendingResults && !resultSent)
                    SqlContext.Pipe.SendResultsEnd();
            }
        }

        /// <summary>
        /// The state is the byte value of the ErrorState member, and the severity is always 16.
        /// Single quotes are doubled so the message stays one literal: can't becomes 'can''t'.
        /// </summary>
        private static void RaiseError(ErrorState error, string msg)
        {
            int errorLevel = (byte)error;
            string level = errorLevel.ToString();
            string erroMsg = string.Format("'{0}'", msg.Replace("'", "''"));

            string raiseError = "RAISERROR (";
            string sql = SqlHelper.Build(raiseError, erroMsg, ",16,", level, ")");

            using (SqlCommand cmd = SqlHelper.CreateCommand(sql))
            {
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }

        /// <summary>
        /// Builds one SqlMetaData per column from its ColumnAttribute. A column without the
        /// attribute, or a Decimal without MaxLength, gets no entry. For a Decimal, MaxLength is
        /// cast to byte as the precision, with scale 0.
        /// </summary>
        private static SqlDataRecord CreateDataRecord()
        {
            List<SqlMetaData> metas = new List<SqlMetaData>();
            Enum[] Columns = GetColumns();

            foreach (Enum column in Columns)
            {
                // The enum member's field is what carries the ColumnAttribute, so it is looked up
                // by the member's name.
                FieldInfo fi = column.GetType().GetField(column.ToString());
                ColumnAttribute columnAttr = Attribute.GetCustomAttribute(fi, typeof(ColumnAttribute)) as ColumnAttribute;
                if (columnAttr != null)
                {
                    // SQL meta object's constructor only accepte negative value as max length for NVARCHAR and VARBINARY
                    // See : http://msdn.microsoft.com/en-us/library/microsoft.sqlserver.server.sqlmetadata.sqlmetadata.aspx
                    if (columnAttr.Type == SqlDbType.Decimal)
                    {
                        if (columnAttr.MaxLength != null)
                            metas.Add(new SqlMetaData(SqlHelper.Build(column).Trim(), columnAttr.Type, (byte)columnAttr.MaxLength.Value, 0));
                    }
                    else
                    {
                        // Types with a MaxLength use the length overload, and the rest use name
                        // and type only.
                        if (columnAttr.MaxLength != null)
                            metas.Add(new SqlMetaData(SqlHelper.Build(column).Trim(), columnAttr.Type, columnAttr.MaxLength.Value));
                        else
                            metas.Add(new SqlMetaData(SqlHelper.Build(column).Trim(), columnAttr.Type));
                    }
                }
            }

            SqlDataRecord @record = new SqlDataRecord(metas.ToArray());
            return @record;
        }

        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord @record)
        {
            // Copies the first FieldCount reader columns by ordinal, which relies on the record
            // and the select list sharing GetColumns order.
            int fieldCount = @record.FieldCount;
            object[] values = new object[fieldCount];

            for (int i = 0; i < fieldCount; ++i)
            {
                values[i] = reader[i];
            }

            @record.SetValues(values);
        }

        /// <summary>
        /// The one column list. Its order defines the select list, the record layout and the
        /// ordinal map.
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
        /// Maps each position to its column, so 0 maps to Username and 5 to FormatString, for
        /// QueryRun.Output to read the reader by ordinal.
        /// </summary>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap()
        {
            Dictionary<int, Enum> result = new Dictionary<int, Enum>();
            Enum[] columns = GetColumns();
            for (int i = 0, j = columns.Length; i < j; ++i)
                result[i] = columns[i];
            return result;
        }

        /// <summary>
        /// The caller's filters for Execute. The audit store id is not part of it and is resolved
        /// inside Execute.
        /// </summary>
        public struct Input
        {
            public string TimeSql;
            public string EventIds_DZWin;
            public int AuditDatabaseId;
            public Input(string eventIds_DZWin, string timeSql, int auditDatabaseId) : this()
            {
                TimeSql = timeSql;
                EventIds_DZWin = eventIds_DZWin;
                AuditDatabaseId = auditDatabaseId;
            }
        }

        /// <summary>
        /// Because this is an iterator, the lookups and their exceptions run only when enumeration
        /// starts. The connection stays open until enumeration ends or the enumerator is disposed.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, Input input)
        {
            // Stays -1 until both lookups succeed, then it is set from the database lookup.
            int auditStoreId = -1;
            int auditDatabaseId = input.AuditDatabaseId;

            Dictionary<int, Enum> columns = GetOrdinalToColumnMap();

            var auditStoreDatabaseGetById = StoredProcedure<AuditStoreDatabaseGetByIdV1, AuditStoreDatabaseGetByIdV1.Input, AuditStoreDatabaseGetByIdV1.Output, AuditStoreDatabaseGetByIdV1.Variables>.ExecuteNonQuery(connectionString, new AuditStoreDatabaseGetByIdV1.Input(auditDatabaseId));
            // A Count of zero or below means the database id was not found, and the method stops
            // with an exception.
            if (auditStoreDatabaseGetById.Count <= 0)
            {
                string message = string.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", auditDatabaseId);
                throw new Exception(message);
            }

            // Only Count is read from this lookup, to make sure the audit store exists before the
            // procedure is called.
            var auditStoreGetById = StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.ExecuteNonQuery(connectionString, new AuditStoreGetByIdV3.Input(auditStoreDatabaseGetById.AuditStoreId));
            if (auditStoreGetById.Count <= 0)
            {
                string message = string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", auditStoreDatabaseGetById.AuditStoreId);
                throw new Exception(message);
            }
            
            auditStoreId = auditStoreDatabaseGetById.AuditStoreId;

            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();

                using (var command = SqlHelper.CreateCommand(connection, "AuthFailReportAuditTrailEventGet", true))
                {
                    // Makes the parameters below bind by name to the procedure's arguments.
                    command.CommandType = CommandType.StoredProcedure;

                    command.Parameters.AddWithValue("@eventIds_DZWin", input.EventIds_DZWin);
                    command.Parameters.AddWithValue("@timeSql", input.TimeSql);
                    command.Parameters.AddWithValue("@AuditStoreId", auditStoreId);
                    command.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Each row is converted with the ordinal map built from GetColumns.
                            yield return QueryRun.Output.CreateFromQueryRunResult2(columns, reader);
                        }
                    }
                }
            }
        }
    }
}
