/*
 * Implements a SQL CLR stored procedure that searches audit trail events. It checks the client
 * version and the caller's audit rights, builds a dynamic SELECT from the search arguments, runs
 * it against the audit store database and streams the rows back through SqlContext.Pipe. Role and
 * event-parameter filters each become a separate copy of the base query, and the copies are
 * combined with INTERSECT. Event type, roles and level are resolved by a lookup procedure into
 * category and event-ID pairs. GetColumns fixes one column order that the SELECT list, the pipe
 * record metadata and the client ordinal map all share. Execute is the client side: it resolves
 * the audit store id, calls the procedure by name and maps each row into QueryRun.Output.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Terms;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

#endregion

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [ContainsStoredProcedure]
    public class AuditEventGetEventV3
    {
        /// <summary>
        /// Bundles the arguments that Execute sends to the procedure; the audit store id is not
        /// carried here because Execute looks it up from AuditDatabaseId.
        /// </summary>
        public struct Input
        {
            public string UserName;

            public string MachineName;

            public string Datetime;

            public string EventType;

            /// <summary>
            /// A value of -1 turns off the filter on BaseAuditTrailEvent.Result, and on its own it
            /// does not trigger the category lookup.
            /// </summary>
            public short EventLevel;

            /// <summary>
            /// Used in two places: as the searched value of the parameter named "role", and as an
            /// input to the category and event-ID lookup.
            /// </summary>
            public string EventRoles;

            /// <summary>
            /// Parsed as groups such as "(user=bob)(host=srv1)", where each group is closed by ')'
            /// and holds a name and a value separated by '='.
            /// </summary>
            public string EventParams;

            public int AuditDatabaseId;

            /// <summary>
            /// Applies only to the username and machine conditions; parameter-value searches always
            /// pass true to SearchHelper.
            /// </summary>
            public bool ExactSearch;

            public Input(string username, string machinename, string datetime, string eventType, short eventLevel,
                string eventRoles, string eventParams, int auditDatabaseId, bool exactSearch)
            {
                this.UserName = username;
                this.MachineName = machinename;
                this.Datetime = datetime;
                this.EventType = eventType;
                this.EventLevel = eventLevel;
                this.EventRoles = eventRoles;
                this.EventParams = eventParams;
                this.AuditDatabaseId = auditDatabaseId;
                this.ExactSearch = exactSearch;
            }
        }

        private static string BuildAuditTrailEventParameterValueSql(string paramName, string paramValues,
            string parameterPrefix, ref List<SqlParameter> parameters)
        {
            if (string.IsNullOrEmpty(paramName) || string.IsNullOrEmpty(paramValues))
                return string.Empty; // no-op since there is no search criteria
            var sql = new StringBuilder();
            var searchValue = SearchHelper.BuildMultiSearchConditionalSql(AuditTrailEventParameterValues.TextValue,
                paramValues, parameterPrefix, ref parameters, true);
            var paramNamePrefix = string.Format("@{0}", parameterPrefix);
            // With paramName "role" and prefix "eventrole", the clause text is "(
            // [AuditParameter].Name = @eventrole <value condition> )" and @eventrole is bound to
            // "role".
            var paramClause = string.Format("( [AuditParameter].Name = {0} {1} )", paramNamePrefix, searchValue);
            parameters.Add(new SqlParameter(paramNamePrefix, paramName));
            sql.Append("AND ");
            sql.Append(paramClause);
            return sql.ToString();
        }

        /// <summary>
        /// Turns a map of category to event IDs into " AND ( (cat1 AND EventID IN (...)) OR (cat2
        /// AND ...) )". An empty map returns an empty string, which leaves the query unrestricted
        /// by category. Category names are inlined as N'' literals and the integer IDs are inlined
        /// as digits.
        /// </summary>
        private static string BuildCategoryEventIdSql(Dictionary<string, List<int>> dictCategoryEventIds)
        {
            var retsql = string.Empty;
            if (dictCategoryEventIds.Count > 0)
            {
                var i = 0;
                var sql = new StringBuilder();
                sql.Append(" AND ( ");
                foreach (var key in dictCategoryEventIds.Keys)
                {
                    sql.Append("(");
                    // Doubling quotes keeps the key inside the literal; for example, O'Brien
                    // becomes N'O''Brien'.
                    var catSql = SqlHelper.Build("(", AuditTrailCategory.Category, "=", "N'" + key.Replace("'", "''") + "'", ")");
                    sql.Append(catSql);
                    sql.Append(" AND ");
                    var eventIdSql = SqlHelper.Build("( ", BaseAuditTrailEvent.EventID, " IN ( ");
                    var idSql = new StringBuilder(eventIdSql);
                    var eventIds = dictCategoryEventIds[key];
                    // A comma is written between IDs but not after the last one, so [4624, 4625]
                    // becomes "4624,4625".
                    for (var j = 0; j < eventIds.Count; j++)
                    {
                        idSql.Append(eventIds[j].ToString());
                        if (j != eventIds.Count - 1)
                            idSql.Append(",");
                    }
                    idSql.Append(" )))");
                    sql.Append(idSql);
                    // Groups are joined with OR, and the last one also closes the outer
                    // parenthesis. Two keys give " AND ( (A...) OR (B...) )".
                    if (i != dictCategoryEventIds.Count - 1)
                        sql.Append(" OR ");
                    else
                        sql.Append(" )");
                    i++;
                }
                retsql = sql.ToString();
            }
            return retsql;
        }

        #region Stored Procedure Entry Point - DO NOT RENAME METHOD BELOW!!!!

        /// <summary>
        ///     Sql Clr c# code
        ///     A Clr store procedure for events search base on user input.
        /// - Dynamically Filter out columns that are not selected by the user.
        /// - Dynamically build up query with input paramters using CLR
        /// </summary>
        ///
        /// <param name="clientVersion">String parameter</param>
        /// <param name="username">String parameter</param>
        /// <param name="machine">String parameter</param>
        /// <param name="datetime">String parameter</param>
        /// <param name="eventType">String parameter</param>
        /// <param name="eventLevel">Integer parameter</param>
        /// <param name="eventRoles">String parameter</param> 
        /// <param name="eventParams">String parameter</param>
        /// <param name="auditStoreId">Integer parameter</param>
        /// <param name="auditDatabaseId">Integer parameter</param>
        /// <param name="exactSearch">Boolean parameter</param>
        [SqlProcedure(Name = "AuditEventGetEventV3")]
        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string username, string machine, string datetime,
            string eventType, short eventLevel, string eventRoles, string eventParams, int auditStoreId,
            int auditDatabaseId, bool exactSearch)
        {
            // The client version is checked first, before any rights lookup or SQL building.
            StoredProcedureHelper.CheckVersion(clientVersion);

            #region Auth

            // Get user's permissions map
            var accessRight = new AccessRight("context connection=true");

            // Check if user can perform audit or manage audit roles, otherwise raise an error.
            bool readable = accessRight.CanPerformAudit || accessRight.CanManageAuditRole;
            // A denied caller gets a RAISERROR at severity 16 with state 127 sent through the
            // pipe, and the procedure returns without opening a result set.
            if (!readable)
            {
                // Call sqlpipe to return the error exception to client.
                byte state = 127;
                string raiseSql = string.Format("RAISERROR('{0}',16,{1})", "Access denied.", state);
                using (var cmd = SqlHelper.CreateCommand(raiseSql))
                {
                    SqlContext.Pipe.ExecuteAndSend(cmd);
                }
                return;
            }

            #endregion

            // All clause builders add their SqlParameters to this one list through ref. The whole
            // list is attached to the command just before execution.
            List<SqlParameter> parameters = new List<SqlParameter>();

            // Searching by event type adds the inner join to BaseAuditEventGroup. Searching by
            // roles or parameters adds the parameter left joins, and either join switches the
            // query to DISTINCT.
            bool shouldSearchEventGroup = !string.IsNullOrEmpty(eventType);
            bool shouldSearchParameters = (!string.IsNullOrEmpty(eventRoles)) || (!string.IsNullOrEmpty(eventParams));

            var readableWindowsAuditClause =
                accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof (WindowsAudit),
                    true);
            var readableUnixAuditClause =
                accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof (UnixAudit), true);
            // The WHERE clause starts with this access filter, so only rows from Windows or Unix
            // trails the caller may read are returned. Every later condition is appended with AND.
            var auditTrailWhereClause = "(" + readableWindowsAuditClause + "OR" + readableUnixAuditClause + ")";
            // create a string builder for selected columns
            bool isFirst = true;
            StringBuilder selectClauseColumns = new StringBuilder();
            // The select list follows GetColumns order. Session is not among the joined tables, so
            // its AuditStoreId column is produced from the auditStoreId argument as a constant
            // aliased [AuditStoreId].
            foreach (Enum col in GetColumns())
            {
                string colName = col.ToString();
                string column = colName == Session.AuditStoreId.ToString()
                    ? SqlHelper.Build(auditStoreId, "AS", String.Format("[{0}]", Session.AuditStoreId))
                    : SqlHelper.Build(col);
                if (isFirst)
                {
                    selectClauseColumns.Append(column);
                    isFirst = false;
                }
                else
                {
                    selectClauseColumns.AppendFormat(",{0}", column);
                }
            }
            // Holds the comma-separated select list; it is placed right after SELECT in baseSql.
            var whereClause = selectClauseColumns.ToString();

            var intersectList = new List<string>();
            var userParamClause = string.Empty;
            // The username and machine conditions honour exactSearch. The time condition is built
            // from the datetime text with false passed as its last argument.
            var userNameClause = SearchHelper.BuildMultiSearchConditionalSql(AuditTrailEvent.Username, username,
                "uesrname", ref parameters, exactSearch);
            var machineClause = SearchHelper.BuildMultiSearchConditionalSql(AuditTrailEvent.Machine, machine,
                "machine", ref parameters, exactSearch);
            var timeParamClause = SearchHelper.BuildTimeSearchConiditionSql(AuditTrailEvent.EventTime, datetime, false);

            // Role and parameter clauses go into intersectList instead of the shared WHERE clause.
            // Each joined row carries a single parameter Name, so ANDing two name conditions on
            // one query would match nothing. Running one copy of the query per clause and
            // intersecting the copies keeps only the events that satisfy every clause.
            if (!string.IsNullOrEmpty(eventRoles))
            {
                userParamClause = BuildAuditTrailEventParameterValueSql("role", eventRoles, "eventrole", ref parameters);
                if (!String.IsNullOrEmpty(userParamClause))
                    intersectList.Add(userParamClause);
            }
            if (!string.IsNullOrEmpty(eventParams))
            {
                // For example, "(user=bob)(host=srv1)" splits into "(user=bob", "(host=srv1" and a
                // trailing "". The loop skips the last piece, trims leading spaces and '(', then
                // splits on '=' to get ["user","bob"]. Pieces without '=' are skipped.
                var eventParamArray = eventParams.Split(')');
                // Always assume params have an additional ')' characted at the end.
                for (int i = 0; i < eventParamArray.Length - 1; i++)
                {
                    var itemVal = eventParamArray[i];
                    var data = itemVal.TrimStart(' ', '(').Split('=');
                    if (data.Length < 2)
                        continue;
                    // The prefix uses the piece index plus one, giving eventparam1, eventparam2
                    // and so on. Names stay distinct even when some pieces are skipped.
                    var paramPrefix = string.Format("eventparam{0}", i + 1);
                    userParamClause = BuildAuditTrailEventParameterValueSql(data[0], data[1], paramPrefix, ref parameters);
                    if (!String.IsNullOrEmpty(userParamClause))
                        intersectList.Add(userParamClause);
                }
            }
            string searchByCategory = string.Empty;
            // The lookup runs when an event type, roles or a level other than -1 is given. If it
            // returns no rows, the map stays empty and no category condition is added.
            if (!string.IsNullOrEmpty(eventType) || !string.IsNullOrEmpty(eventRoles) || eventLevel != -1)
            {
                var dict = new Dictionary<string, List<int>>();
                List<int> eventids = null;
                IEnumerable<AuditEventLookupEventCategoryAndId.Output> results =
                    AuditEventLookupEventCategoryAndId.RunSql(new AuditEventLookupEventCategoryAndId.Input(eventType,
                        eventRoles, eventLevel, auditDatabaseId));
                foreach (var rec in results)
                {
                    // The first ID seen for a category creates its list, and later IDs are
                    // appended. For example, (Logon,4624), (Logon,4625), (Policy,4719) gives
                    // {Logon:[4624,4625], Policy:[4719]}.
                    if (!dict.ContainsKey(rec.Category))
                    {
                        eventids = new List<int>();
                        eventids.Add(rec.EventId);
                        dict.Add(rec.Category, eventids);
                    }
                    else
                        dict[rec.Category].Add(rec.EventId);
                }
                searchByCategory = BuildCategoryEventIdSql(dict);
            }

            var innerJoinClause = string.Empty;
            if (shouldSearchEventGroup)
            {
                // The inner join keeps only events that have a BaseAuditEventGroup row with the
                // same category and event ID. It references AuditTrailCategory, so it is placed
                // after that table's join in baseSql.
                innerJoinClause = SqlHelper.Build("INNER JOIN", typeof (BaseAuditEventGroup), "ON (",
                    BaseAuditEventGroup.Category, "=", AuditTrailCategory.Category,
                    "AND", BaseAuditEventGroup.EventID, "=", BaseAuditTrailEvent.EventID, ")");
            }

            var leftJoinClause = string.Empty;
            if (shouldSearchParameters)
            {
                // The left joins bring in each event's parameter values and parameter definitions.
                // The WHERE condition that matches ParameterPosition to AuditParameter.Parameter
                // then pairs each value with its own definition.
                leftJoinClause = SqlHelper.Build("LEFT JOIN", typeof (AuditTrailEventParameterValues),
                    "ON", AuditTrailEventParameterValues.EventInstanceId, "=", AuditTrailEvent.UniqueId,
                    "LEFT JOIN", typeof (AuditParameter),
                    "ON", AuditParameter.AuditEventID, "=", AuditTrailEvent.Id);
            }

            // Select Top 65536 results
            string distinctClause = string.Empty;
            // DISTINCT is added whenever the group or parameter joins can repeat an event row.
            // Either form caps the result at 65536 rows.
            if (!shouldSearchEventGroup && !shouldSearchParameters)
                distinctClause = "SELECT TOP (65536)";
            else
                distinctClause = "SELECT DISTINCT TOP (65536)";

            // The pieces are assembled in this order: select list, FROM AuditTrailEvent joined to
            // base event, optional parameter joins, strings, category, optional group join, then
            // WHERE with the access filter. After that come the AND conditions for the parameter
            // pairing, category/IDs, username, machine, time and level. The level is written as a
            // quoted literal compared with Result.
            var baseSql = SqlHelper.Build(
                distinctClause, whereClause,
                "FROM", typeof (AuditTrailEvent), "INNER JOIN", typeof (BaseAuditTrailEvent), "ON", AuditTrailEvent.Id, "=",
                BaseAuditTrailEvent.Id, leftJoinClause, //LEFT JOIN parameter
                "INNER JOIN", typeof (AuditEventStrings), "ON", AuditEventStrings.Id, "=", BaseAuditTrailEvent.Id, //join2
                "INNER JOIN", typeof (AuditTrailCategory), "ON", AuditTrailCategory.UniqueID, "=",
                BaseAuditTrailEvent.CategoryID, //join4
                innerJoinClause, //join3
                "WHERE", auditTrailWhereClause,
                string.IsNullOrEmpty(eventRoles) && (string.IsNullOrEmpty(eventParams))
                    ? string.Empty
                    : SqlHelper.Build(" AND ", "(", AuditTrailEventParameterValues.ParameterPosition, "=",
                        AuditParameter.Parameter, ")"),
                searchByCategory, userNameClause, machineClause, timeParamClause,
                (eventLevel == -1) ? string.Empty : SqlHelper.Build("AND (", BaseAuditTrailEvent.Result, "=",
                    string.Format("'{0}'", eventLevel), ")"));
            // ORDER BY is appended once, after the whole INTERSECT group, so the final rows are
            // sorted newest first.
            var orderByClause = SqlHelper.Build("ORDER BY", AuditTrailEvent.EventTime, "DESC");

            StringBuilder sql = new StringBuilder();
            // With two clauses the text becomes "((base AND role...) INTERSECT (base AND
            // param1...))" followed by the ORDER BY.
            if (intersectList.Count > 0)
            {
                sql.Append("(");
                for (int i = 0; i < intersectList.Count; i++)
                {
                    sql.Append("(");
                    sql.Append(baseSql);
                    sql.Append(intersectList[i]);
                    sql.Append(")");
                    if (i != intersectList.Count - 1)
                        sql.Append(" INTERSECT ");
                }
                sql.Append(")");
            }
            else
            {
                sql.Append(baseSql);
            }
            sql.Append(orderByClause);
            var sqlText = sql.ToString();

            // pipeTransferInProgress is set when an exception is rethrown. The finally block then
            // skips SendResultsEnd and leaves the error to the caller.
            SqlConnection sqlConnection = null;
            var pipeTransferInProgress = false;
            // The record metadata is built once from GetColumns and the same record is reused for
            // every row.
            var record = CreateDataRecord();

            try
            {
                // The query runs on a separate connection to the audit store database chosen by
                // id, not on the context connection. The full SQL text is traced before it runs.
                sqlConnection = new SqlConnection(accessRight.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                sqlConnection.Open();

                SqlTrace.Trace(sqlConnection, string.Format("sql = {0}", sqlText));
                // Results are started before the command executes, so the result set metadata is
                // sent even when no rows match. The finally block ends the result set.
                SqlContext.Pipe.SendResultsStart(record);
                using (SqlCommand cmd = SqlHelper.CreateCommand(sqlConnection, sqlText))
                {
                    cmd.Parameters.AddRange(parameters.ToArray());
                    SqlDataReader reader = cmd.ExecuteReader();
                    try
                    {
                        // Each row is copied into the shared record and sent. Reader ordinals line
                        // up with record fields because both come from GetColumns.
                        while (reader.Read())
                        {
                            PublishDataRecord(reader, record);
                            SqlContext.Pipe.SendResultsRow(record);
                        }
                    }
                    catch (Exception)
                    {
                        // Cancelling before the reader is closed in finally stops the server from
                        // sending rows that the close would otherwise read through.
                        cmd.Cancel();
                        // Rethrow to indicate to caller that something went wrong.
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
                // If a result set is already open, the error is rethrown and the pipe is left as
                // is. Otherwise, for example when the connection fails to open, the SQL error
                // number and message are sent as a RAISERROR with the EmbeddedError state, and the
                // procedure ends without throwing.
                if (SqlContext.Pipe.IsSendingResults)
                {
                    pipeTransferInProgress = true; // no more meta data and no error to client.
                    throw;
                }
                RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", ex.Number, ex.Message));
            }
            catch (Exception)
            {
                // Any exception that is not a SqlException is always rethrown.
                pipeTransferInProgress = true; // no more meta data and no error to client.
                throw;
            }
            finally
            {
                // The audit store connection is closed on every path, including after errors.
                if (sqlConnection != null)
                    sqlConnection.Close();
                // If pipe data transfer in progress, 
                // Do not send any end of data or error to the client.
                if (SqlContext.Pipe.IsSendingResults && !pipeTransferInProgress)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        /// <summary>
        /// Raise error helper to mimic RAISE RAISERROR method.
        /// </summary>
        /// <param name="error">Error state</param>
        /// <param name="msg">Error message</param>
        private static void RaiseError(ErrorState error, string msg)
        {
            // The ErrorState's byte value becomes the RAISERROR state. Quotes in the message are
            // doubled, so "Can't" is sent as 'Can''t' in RAISERROR ('...',16,state).
            var state = ((byte) error).ToString();
            // surround single quote around message.
            var m = string.Format("'{0}'", msg.Replace("'", "''"));
            string sql = SqlHelper.Build("RAISERROR (", m, ",16,", state, ")");
            using (var cmd = SqlHelper.CreateCommand(sql))
            {
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }

        /// <summary>
        /// Create an in-process data record to be used by SqlContext.Pipe.
        /// </summary>
        private static SqlDataRecord CreateDataRecord()
        {
            // Reads each column's ColumnAttribute through reflection on the enum field to build
            // the pipe metadata. Columns without the attribute are skipped. A Decimal column uses
            // MaxLength as its precision with scale 0, and is added only when MaxLength is set.
            var metaDataList = new List<SqlMetaData>();
            var columns = GetColumns();
            foreach (var col in columns)
            {
                FieldInfo fi = col.GetType().GetField(col.ToString());
                var ca = Attribute.GetCustomAttribute(fi, typeof (ColumnAttribute)) as ColumnAttribute;
                if (ca != null)
                {
                    // Decimal type must be declared with scale and precision.
                    if (ca.Type == SqlDbType.Decimal)
                    {
                        if (ca.MaxLength != null)
                            metaDataList.Add(new SqlMetaData(SqlHelper.Build(col).Trim(), ca.Type,
                                (byte) ca.MaxLength.Value, 0));
                    }
                    else
                    {
                        var md = ca.MaxLength == null
                            ? new SqlMetaData(SqlHelper.Build(col).Trim(), ca.Type)
                            : new SqlMetaData(SqlHelper.Build(col).Trim(), ca.Type, ca.MaxLength.Value);
                        metaDataList.Add(md);
                    }
                }
            }
            return new SqlDataRecord(metaDataList.ToArray());
        }

        /// <summary>
        /// Copy the current row of the reader into the data record.
        /// </summary>
        /// <param name="reader">Source reader</param>
        /// <param name="record">Target record</param>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record)
        {
            // Copies only the first FieldCount reader columns by ordinal into the record; any
            // extra reader columns are ignored.
            int fieldCount = record.FieldCount;
            var values = new object[fieldCount];
            for (int i = 0; i < fieldCount; i++)
            {
                values[i] = reader[i];
            }
            record.SetValues(values);
        }

        #endregion

        #region Helper Methods - enforce column selection

        /// <summary>
        /// This order defines the SELECT list, the pipe metadata and the client-side ordinal map
        /// together. Reordering or adding columns changes all three and the shape of every returned
        /// row.
        /// </summary>
        private static Enum[] GetColumns()
        {
            var columns = new Enum[]
            {
                AuditTrailEvent.UniqueId,
                BaseAuditTrailEvent.EventName,
                BaseAuditTrailEvent.CategoryID,
                BaseAuditTrailEvent.EventID,
                AuditTrailEvent.SessionID,
                Session.AuditStoreId,
                AuditTrailEvent.EventTime,
                AuditTrailEvent.Machine,
                AuditTrailEvent.Username,
                AuditTrailEvent.Parameters,
                BaseAuditTrailEvent.Result,
                BaseAuditTrailEvent.Type,
                AuditEventStrings.FormatString,
            };
            return columns;
        }

        /// <summary>
        /// Be careful with any chanches to columns that are returned. Ordinal must match meta data order.
        /// </summary>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap()
        {
            // Each ordinal maps to the column at that position: 0 is AuditTrailEvent.UniqueId and
            // 5 is Session.AuditStoreId.
            var columns = GetColumns();
            var ordinalToColumnMap = new Dictionary<int, Enum>();
            var length = columns.Length;
            for (int ordinal = 0; ordinal < length; ordinal++)
            {
                ordinalToColumnMap[ordinal] = columns[ordinal];
            }
            return ordinalToColumnMap;
        }

        #endregion


        /// <summary>
        /// Because this is an iterator, nothing runs until enumeration starts. The two lookups, the
        /// connection and the procedure call happen on the first MoveNext, and the connection stays
        /// open until enumeration finishes or the enumerator is disposed.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, Input input)
        {
            var ordinalToColumnMap = GetOrdinalToColumnMap();
            AuditStoreDatabaseGetByIdV1.Output OutputAsd = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure
                <AuditStoreDatabaseGetByIdV1, AuditStoreDatabaseGetByIdV1.Input, AuditStoreDatabaseGetByIdV1.Output,
                    AuditStoreDatabaseGetByIdV1.Variables>
                .ExecuteNonQuery(connectionString, new AuditStoreDatabaseGetByIdV1.Input(input.AuditDatabaseId));
            // A lookup that returns no rows throws with the database id in the message, before any
            // connection to the procedure is opened.
            if (OutputAsd.Count <= 0)
            {
                var msg = string.Format(
                    "Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}",
                    input.AuditDatabaseId);
                throw new Exception(msg);
            }
            AuditStoreGetByIdV3.Output OutputAS = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure
                <AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables
                >.ExecuteNonQuery(connectionString, new AuditStoreGetByIdV3.Input(OutputAsd.AuditStoreId));

            // The audit store result is used only to confirm the store exists. The id passed on to
            // the procedure comes from the audit store database lookup.
            if (OutputAS.Count <= 0)
            {
                var msg = string.Format(
                    "Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}",
                    OutputAsd.AuditStoreId);
                throw new Exception(msg);
            }
            var AuditStoreId = OutputAsd.AuditStoreId;

            
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();

                using (var command =
                    Zalmevik.DirectAudit.Common.SqlClr.SqlHelper.CreateCommand(connection, "AuditEventGetEventV3", true))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    // Null strings are sent as empty strings, which the procedure treats as "no
                    // filter".
                    command.Parameters.AddWithValue("@username", input.UserName ?? string.Empty);
                    command.Parameters.AddWithValue("@machine", input.MachineName ?? string.Empty);
                    command.Parameters.AddWithValue("@datetime", input.Datetime ?? string.Empty);
                    command.Parameters.AddWithValue("@eventType", input.EventType ?? string.Empty);
                    command.Parameters.AddWithValue("@eventLevel", input.EventLevel);
                    command.Parameters.AddWithValue("@eventRoles", input.EventRoles ?? string.Empty);
                    command.Parameters.AddWithValue("@eventParams", input.EventParams ?? string.Empty);
                    command.Parameters.AddWithValue("@AuditStoreId", AuditStoreId);
                    command.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);
                    command.Parameters.AddWithValue("@exactSearch", input.ExactSearch);

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Each row is mapped through the ordinal map. This matches the
                            // procedure's column order because both are derived from GetColumns.
                            yield return QueryRun.Output.CreateFromQueryRunResult2(ordinalToColumnMap, reader);
                        }
                    }
                }
            }
        }
    }
}
