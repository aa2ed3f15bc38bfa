/*
 * Runs as a SQL CLR stored procedure that searches audit trail events in one audit store database
 * and streams the matching rows back to the caller. It also offers a client-side Execute method
 * that calls that procedure by name and yields the rows. The procedure checks the client version
 * and the caller's audit rights. It then builds one SELECT text from the fixed column list in
 * GetColumns, a read-restriction clause, optional joins and filter fragments, and gathers every
 * bound value in one shared SqlParameter list. Each parameter-value condition repeats the whole
 * base query, and the copies are combined with INTERSECT. Rows are copied into one reused
 * SqlDataRecord whose schema also comes from GetColumns, so that list's order must match the
 * SELECT list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Principal;
using System.Text;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Marks the class as holding a CLR stored procedure. The same class also holds the client-side
    /// Input and Execute members that call it.
    /// </summary>
    [ContainsStoredProcedure]
    public class AuditEventGetEventV3
    {
        #region Stored Procedure

        private static string BuildAuditTrailEventParameterValueSql(string paramName, string paramValues, string parameterPrefix, ref List<SqlParameter> parameters)
        {
            if (String.IsNullOrEmpty(paramName) || String.IsNullOrEmpty(paramValues))
            {
                return String.Empty;
            }

            StringBuilder builder = new StringBuilder();
            // Passes true in the same argument position where the main procedure passes
            // exactSearch, so this value condition never takes the caller's setting.
            string eventParam = SearchHelper.BuildMultiSearchConditionalSql(AuditTrailEventParameterValues.TextValue, paramValues, parameterPrefix, ref parameters, true);

            string parameterName = String.Format("@{0}", parameterPrefix);
            
            string paramValueSql = String.Format("( [AuditParameter].Name = {0} {1} )",
                                                 parameterName,
                                                 eventParam);
            // Adds the name only after the value condition has been built. Both go into the same
            // list that is later attached to the command.
            parameters.Add(new SqlParameter(parameterName, paramName));

            builder.Append("AND ");
            builder.Append(paramValueSql);

            return builder.ToString();
        }

        /// <summary>
        /// Turns a map of category to event ids into " AND ( (&lt;category match&gt; AND ( EventID
        /// IN ( ids ))) OR ... )". An empty map returns an empty string, so no category filter is
        /// applied. Single quotes in a category are doubled so that it fits inside an N'...'
        /// literal, and event ids are written as integer text. Example: {"Logon": [4, 7]} gives "
        /// AND ( (( Category = N'Logon' ) AND ( EventID IN ( 4,7 ))) )".
        /// </summary>
        private static string BuildCategoryEventIdSql(Dictionary<string, List<int>> dictCategoryEventIds)
        {
            string categoryEventIdSql = String.Empty;

            if (dictCategoryEventIds.Count > 0)
            {
                // Counts the keys already written so that " OR " goes only between groups and the
                // outer closing parenthesis only after the last group.
                int i = 0;
                StringBuilder builder = new StringBuilder();
                builder.Append(" AND ( ");

                foreach (string category in dictCategoryEventIds.Keys)
                {
                    // Opens the parenthesis for one category group. The group is closed by the
                    // last character of the " )))" appended below.
                    builder.Append("(");
                    string categorySql = SqlHelper.Build(new object[]{"(",
                                AuditTrailCategory.Category, "=", "N'" + (category == null ? null : category.Replace("'", "''")) + "'", ")"});
                    builder.Append(categorySql);

                    builder.Append(" AND ");
                    string eventIdSql = SqlHelper.Build(new object[]{"( ", // IN may not get index on column <event_id>
                            GatewayDatabase.Tables.BaseAuditTrailEvent.EventID, " IN ( "});

                    StringBuilder eventIdBuilder = new StringBuilder(eventIdSql);
                    // Each list built by StoredProcedure starts with one id, so the IN list
                    // written here has at least one entry.
                    List<int> eventids = dictCategoryEventIds[category];
                    for (int k = 0; k < eventids.Count; k++)
                    {
                        eventIdBuilder.Append(eventids[k].ToString());
                        if (k != eventids.Count - 1)
                        {
                            eventIdBuilder.Append(",");
                        }
                    }

                    eventIdBuilder.Append(" )))"); // closing IN brackets and closing Category = '...'
                    builder.Append(eventIdBuilder);

                    if (i != dictCategoryEventIds.Count - 1)
                    {
                        builder.Append(" OR ");
                    }
                    else
                    {
                        builder.Append(" )");
                    }
                    i++;
                }
                categoryEventIdSql = builder.ToString();
            }
            return categoryEventIdSql;
        }

        /// <summary>
        /// Entry point. An eventLevel of -1 turns off the result-level filter and the level-driven
        /// category lookup. exactSearch is passed on to the username and machine conditions.
        /// auditStoreId is not used for filtering: it is returned as a constant column on every
        /// row.
        /// </summary>
        [SqlProcedure(Name="AuditEventGetEventV3")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid,
                         ExecuteBy = "user")]

        public static void StoredProcedure(string clientVersion, string username, string machine, string datetime, string eventType, short eventLevel, string eventRoles, string eventParams, int auditStoreId, int auditDatabaseId, bool exactSearch)
        {
            #region check client compatibility

            // Runs the version check before any permission or query work.
            StoredProcedureHelper.CheckVersion(clientVersion);

            #endregion

            #region check permissions
            // Binds this AccessRight to the context connection. The same object later supplies the
            // read-restriction clauses and the audit store connection string.
            AccessRight tmp = new AccessRight("context connection=true");
            // Requires at least one of the two rights. Without either, it sends RAISERROR with
            // severity 16 and state 127 through the pipe.
            if (!tmp.CanPerformAudit && !tmp.CanManageAuditRole)
            {
                const Byte ErrorSeverity = 127;
                string error = String.Format("RAISERROR('{0}',16,{1})", "Access denied.", ErrorSeverity);
                using (SqlCommand command = SqlHelper.CreateCommand(error))
                {
                    SqlContext.Pipe.ExecuteAndSend(command);
                }
            }
            #endregion

            #region declaration
            List<SqlParameter> parameters = new List<SqlParameter>();
            // When true, adds the event-group inner join and switches the query to SELECT
            // DISTINCT.
            bool hasAuditEventGroupConditions = (String.IsNullOrEmpty(eventType) == false);
            // When true, adds the parameter-value joins and the position-matching clause, and also
            // switches to DISTINCT.
            bool hasAuditTrailEventParameterValuesConditions = (String.IsNullOrEmpty(eventRoles) == false) || (String.IsNullOrEmpty(eventParams) == false);

            // Security Restriction
            var windowsClause = tmp.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(GatewayDatabase.Query.TargetTypes.WindowsAudit), true);
            // Gets the second read clause for Unix targets, built with the same database id and
            // Read right as the Windows clause.
            var unixClause = tmp.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(GatewayDatabase.Query.TargetTypes.UnixAudit), true);
            // Wraps the two clauses in one pair of parentheses so the OR cannot bind with the AND
            // fragments appended after it in the WHERE clause.
            var restrictionClause = String.Concat("(", windowsClause, "OR", unixClause, ")");

            bool isFirstColumn = true;
            StringBuilder builder = new StringBuilder();
            // Builds the comma-separated select list in GetColumns order, the same order the
            // result record and the ordinal map use.
            foreach (Enum column in GetColumns())
            {
                #region prepare columns
                string columnString = column.ToString();
                string columnName = SqlHelper.Build(new[] { column });
                // Does not read the audit store id from a table. It selects the given auditStoreId
                // as a literal under that column's name, e.g. 3 becomes "3 AS [AuditStoreId]".
                if (columnString == Session.AuditStoreId.ToString())
                {
                    object[] args = new object[] { auditStoreId, "AS", String.Format("[{0}]", Session.AuditStoreId.ToString()) };
                    columnName = SqlHelper.Build(args);
                }
                #endregion

                #region construct columns
                string columnSql = columnName;
                if (isFirstColumn)
                {
                    builder.Append(columnSql);
                    isFirstColumn = false;
                }
                else
                {
                    builder.AppendFormat(",{0}", columnSql);
                }
                #endregion
            }

            string columnsListSql = builder.ToString();

            // Each entry is one "AND (...)" fragment, and each later becomes its own copy of the
            // base query.
            List<string>    auditTrailEventParameterValuesConditionals = new List<string>();
            #endregion

            #region construct part of the query

            #region build AuditTrailEventParameterValues Sql
            string auditTrailEventParameterValuesSql = String.Empty;
            if (String.IsNullOrEmpty(eventRoles) == false)
            {
                // Roles are matched as values of the parameter named "role", bound under the
                // prefix "eventrole".
                auditTrailEventParameterValuesSql = BuildAuditTrailEventParameterValueSql("role", eventRoles, "eventrole", ref parameters);
                if (String.IsNullOrEmpty(auditTrailEventParameterValuesSql) == false)
                {
                    auditTrailEventParameterValuesConditionals.Add(auditTrailEventParameterValuesSql);
                }
            }

            if (String.IsNullOrEmpty(eventParams) == false)
            {
                // Expects eventParams as "(name=value)" pairs. Splitting "(host=a)(port=22)" on
                // ')' gives "(host=a", "(port=22" and a trailing "". The loop stops one short, so
                // the trailing piece is skipped.
                char[] tokSepara = new char[] { ')' };
                string[] eventParameterPair = eventParams.Split(tokSepara);
                for (int i = 0; i < eventParameterPair.Length - 1; ++i)
                {
                    string s = eventParameterPair[i];

                    tokSepara = new char[] { '=' };
                    // Trims leading spaces and '(' before splitting, so "(host=a" becomes the
                    // tokens "host" and "a".
                    string[] tokens = s.TrimStart(' ', '(').Split(tokSepara);
                    // Skips a piece that has no '='. The index still advances, so the prefixes
                    // stay unique but may skip numbers.
                    if (tokens.Length < 2)
                    {
                        continue;
                    }

                    // Gives each pair its own prefix, eventparam1, eventparam2 and so on, so their
                    // bound names do not clash.
                    string eventParameterPrefix = String.Format("eventparam{0}", i + 1);
                    auditTrailEventParameterValuesSql = BuildAuditTrailEventParameterValueSql(tokens[0], tokens[1], eventParameterPrefix, ref parameters);
                    if (String.IsNullOrEmpty(auditTrailEventParameterValuesSql) == false)
                    {
                        auditTrailEventParameterValuesConditionals.Add(auditTrailEventParameterValuesSql);
                    }
                }
            }
            #endregion

            #region check audit event group category and event id
            string categoryEventIdSql = String.Empty;
            // Looks up category and event id pairs only when a type, roles or a level is given.
            // Parameter pairs alone do not trigger the lookup.
            if (String.IsNullOrEmpty(eventType) == false ||
                String.IsNullOrEmpty(eventRoles) == false ||
                eventLevel != -1)
            {
                Dictionary<string, List<int>> dictCategoryEventIds = new Dictionary<string, List<int>>();
                List<int> eventids = null;
                // Groups the looked-up ids by category. If the lookup yields no rows, the map
                // stays empty and BuildCategoryEventIdSql adds no filter.
                foreach (AuditEventLookupEventCategoryAndId.Output output in AuditEventLookupEventCategoryAndId.RunSql(new AuditEventLookupEventCategoryAndId.Input(eventType, eventRoles, eventLevel, auditDatabaseId)))
                {
                    // The first id for a category creates its list, and later ids for that
                    // category are appended to it.
                    if (dictCategoryEventIds.ContainsKey(output.Category) == false)
                    {
                        eventids = new List<int>();
                        eventids.Add(output.EventId);
                        dictCategoryEventIds.Add(output.Category, eventids);
                    }
                    else
                    {
                        dictCategoryEventIds[output.Category].Add(output.EventId);
                    }
                }
                categoryEventIdSql = BuildCategoryEventIdSql(dictCategoryEventIds);
            }
            #endregion

            #region check username, machine, datetime, eventlevel
            // Binds the username and machine conditions under their own prefixes in the shared
            // list. The datetime condition gets no parameter list, so it adds no bound values.
            string username_sql = SearchHelper.BuildMultiSearchConditionalSql(AuditTrailEvent.Username, username, "uesrname", ref parameters, exactSearch);
            string machine_sql = SearchHelper.BuildMultiSearchConditionalSql(AuditTrailEvent.Machine, machine, "machine", ref parameters, exactSearch);
            string datetime_sql = SearchHelper.BuildTimeSearchConiditionSql(AuditTrailEvent.EventTime, datetime , false);

            string eventLevelClause = String.Empty;
            if (eventLevel != -1)
            {
                // Compares Result with the level written as a quoted literal, e.g. 2 gives "AND (
                // Result = '2' )".
                eventLevelClause = SqlHelper.Build(new object[] { "AND (", BaseAuditTrailEvent.Result, "=", String.Format("'{0}'", eventLevel), ")" });
            }
            #endregion

            #region join
            string auditEventGroupJoin = String.Empty;
            if (hasAuditEventGroupConditions)
            {
                // The inner join keeps only events whose category and event id both appear in an
                // event group.
                auditEventGroupJoin = SqlHelper.Build(new object[]{"INNER JOIN", typeof(BaseAuditEventGroup),
                        "ON (", BaseAuditEventGroup.Category, "=", AuditTrailCategory.Category,
                        "AND", BaseAuditEventGroup.EventID, "=", BaseAuditTrailEvent.EventID,
                        ")"});
            }

            string auditTrailEventParameterValuesJoin = String.Empty;
            if (hasAuditTrailEventParameterValuesConditions)
            {
                // LEFT JOINs parameter values by event unique id and parameter definitions by
                // event id. The ParameterPosition = Parameter clause added below pairs each value
                // with its definition.
                auditTrailEventParameterValuesJoin = SqlHelper.Build(new object[]{"LEFT JOIN", typeof(AuditTrailEventParameterValues),
                            "ON", AuditTrailEventParameterValues.EventInstanceId, "=", AuditTrailEvent.UniqueId, "LEFT JOIN",
                            typeof(AuditParameter),
                            "ON", AuditParameter.AuditEventID, "=", AuditTrailEvent.Id});
            }

            #endregion

            #region construct query

            string selectDistinct = String.Empty;
            // Uses plain SELECT when there are no extra joins that could multiply rows, and
            // DISTINCT otherwise. Both forms cap the result at 65536 rows.
            if (!hasAuditEventGroupConditions && !hasAuditTrailEventParameterValuesConditions)
            {
                selectDistinct = "SELECT TOP (65536)";
            }
            else
            {
                selectDistinct = "SELECT DISTINCT TOP (65536)";
            }

            string auditTrailEventParameterValueClause = String.Empty;
            // Adds the position-matching clause exactly when the parameter-value joins were added,
            // since it refers to their columns.
            if (!String.IsNullOrEmpty(eventRoles) || !String.IsNullOrEmpty(eventParams))
            {
                auditTrailEventParameterValueClause =
                SqlHelper.Build(new object[] { " AND ", "(", AuditTrailEventParameterValues.ParameterPosition, "=", AuditParameter.Parameter, ")" });
            }

            // Puts the restriction clause first after WHERE, so every later fragment, each
            // beginning with AND, attaches to it. Fragments left empty add nothing.
            string auditTrailEventPart = SqlHelper.Build(new object[] {selectDistinct, columnsListSql,
                        "FROM", typeof(AuditTrailEvent),
		                "INNER JOIN", typeof(BaseAuditTrailEvent),
                        "ON", AuditTrailEvent.Id, "=", BaseAuditTrailEvent.Id,
		                auditTrailEventParameterValuesJoin,
		                "INNER JOIN", typeof(AuditEventStrings),
                        "ON", AuditEventStrings.Id, "=", BaseAuditTrailEvent.Id,
		                "INNER JOIN", typeof(AuditTrailCategory),
		                "ON", AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID,
		                auditEventGroupJoin,
                        "WHERE", restrictionClause,
                        auditTrailEventParameterValueClause, categoryEventIdSql,
                        username_sql, machine_sql, datetime_sql, eventLevelClause});

            //order by
            string orderByClause = SqlHelper.Build(new object[] { "ORDER BY", AuditTrailEvent.EventTime, "DESC" });

            StringBuilder query = new StringBuilder();
            // With N parameter conditions, the query becomes "((base AND c1) INTERSECT (base AND
            // c2))", so an event must satisfy every condition. All branches share the same bound
            // parameters. The ORDER BY appended after the outer parenthesis sorts the combined
            // result.
            if (auditTrailEventParameterValuesConditionals.Count > 0)
            {
                query.Append("(");
                for (int i = 0; i < auditTrailEventParameterValuesConditionals.Count; i++)
                {
                    query.Append("(");
                    query.Append(auditTrailEventPart);
                    query.Append(auditTrailEventParameterValuesConditionals[i]);
                    query.Append(")");
                    if (i != auditTrailEventParameterValuesConditionals.Count - 1)
                    {
                        query.Append(" INTERSECT ");
                    }
                }
                query.Append(")");
            }
            else
            {
                query.Append(auditTrailEventPart); 
            }
	    
            query.Append(orderByClause);
            #endregion
            #endregion

            #region execute query
            // When set, this flag stops the finally block from ending a result set after an
            // exception has been rethrown.
            SqlConnection connection = null;
            bool isErrorOccurred = false;
            string sql = query.ToString();

            // Creates the record once and reuses it for every row sent.
            SqlDataRecord record = CreateDataRecord();

            try
            {
                // Runs the query against the audit store database resolved from auditDatabaseId,
                // not on the context connection.
                connection = new SqlConnection(tmp.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
		
                connection.Open();
                // Traces the complete SQL text before it runs.
                SqlTrace.Trace(connection, String.Format("sql = {0}", sql));

                //start to send data
                SqlContext.Pipe.SendResultsStart(record);
                using (SqlCommand command = SqlHelper.CreateCommand(connection, sql))
                {
                    // Attaches every value bound while the text was assembled.
                    command.Parameters.AddRange(parameters.ToArray());

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        try
                        {
                            while (reader.Read())
                            {
                                // convert SqlDataReader row to SqlDataRecord, and send it.
                                PublishDataRecord(reader, record);
                                SqlContext.Pipe.SendResultsRow(record);
                            }
                        }
                        catch (Exception)
                        {
                            // On any failure while reading, cancels the command before rethrowing.
                            // The finally block then closes the reader.
                            command.Cancel();
                            throw;
                        }
                        finally
                        {
                            reader.Close();
                        }
                    }

                }
            }
            catch (SqlException ex)
            {
                // A SqlException thrown after results have started is rethrown with the flag set.
                // One thrown before that is reported as RAISERROR with the EmbeddedError state and
                // the text "number - message".
                if (SqlContext.Pipe.IsSendingResults)
                {
                    isErrorOccurred = true;
                    throw;
                }
                else
                {
                    RaiseError(ErrorState.EmbeddedError,
                        String.Format("{0} - {1}", ex.Number, ex.Message));
                }
            }
            catch
            {
                isErrorOccurred = true;
                throw;
            }
            finally
            {
                // Closes the connection on every path. The result set is ended only if it was
                // started and no error flag was set.
                if (connection != null)
                {
                connection.Close();
                }
                if (SqlContext.Pipe.IsSendingResults && !isErrorOccurred)
                {
                SqlContext.Pipe.SendResultsEnd();
                }
            }
            #endregion
        }

        /// <summary>
        /// Sends a severity-16 RAISERROR through the pipe, using the enum's byte value as the
        /// state. Single quotes are doubled so the message fits inside a quoted literal.
        /// </summary>
        private static void RaiseError(ErrorState error, string msg)
        {
            string errorState = ((Byte)error).ToString();
            string errorMsg = String.Format("'{0}'", msg.Replace("'", "''"));
            string strCmd = SqlHelper.Build(new[] {"RAISERROR (", errorMsg, ",16,", errorState, ")"});

            using (SqlCommand command = SqlHelper.CreateCommand(strCmd))
            {
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }
        #endregion
        
        #region helper methods

        /// <summary>
        /// Builds the result schema by reading the ColumnAttribute on each GetColumns member. Field
        /// names come from the same SqlHelper.Build text used in the SELECT list, trimmed. Decimal
        /// columns use MaxLength as the precision with scale 0. A decimal column without MaxLength,
        /// or a member with no attribute, adds no field.
        /// </summary>
        private static SqlDataRecord CreateDataRecord()
        {
            List<SqlMetaData> cols = new List<SqlMetaData>();
            
            Enum[] columns = GetColumns();
            
            foreach (Enum column in columns)
            {
                System.Reflection.FieldInfo fi = column.GetType().GetField(column.ToString());
                ColumnAttribute columnAttribute = System.Attribute.GetCustomAttribute(fi, typeof(ColumnAttribute)) as ColumnAttribute;
                
                if (columnAttribute != null)
                {
                    if (columnAttribute.Type == SqlDbType.Decimal)
                    {
                        if (columnAttribute.MaxLength != null)
                        {
                        // Casts MaxLength to long and then to Byte, so a decimal precision above
                        // 255 would wrap around.
                        cols.Add(new SqlMetaData(SqlHelper.Build(new[] { column }).Trim(),
                            columnAttribute.Type, (Byte)(long)columnAttribute.MaxLength, 0));
                        }
                    }
                    else
                    {
                        cols.Add(columnAttribute.MaxLength == null ?
                            new SqlMetaData(SqlHelper.Build(new[] { column }).Trim(), columnAttribute.Type) :
                            new SqlMetaData(SqlHelper.Build(new[] { column }).Trim(), columnAttribute.Type, (long)columnAttribute.MaxLength));
                    }
                }
            }

            return new SqlDataRecord(cols.ToArray());
        }

        /// <summary>
        /// Copies the reader's first FieldCount values by ordinal into the record, so the reader's
        /// column order must match the record schema.
        /// </summary>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record)
        {
            int fieldLength = record.FieldCount;
            object[] values = new object[fieldLength];
            for (int i = 0; i < fieldLength; ++i)
            {
                values[i] = reader[i];
            }

            record.SetValues(values);
        }

        /// <summary>
        /// Fixes the column order shared by the SELECT list, the result record schema and the
        /// ordinal map used by Execute.
        /// </summary>
        private static Enum[] GetColumns()
        {
            return new Enum[]{
                AuditTrailEvent.UniqueId,
                GatewayDatabase.Tables.BaseAuditTrailEvent.EventName,
                BaseAuditTrailEvent.CategoryID,
                BaseAuditTrailEvent.EventID,
                AuditTrailEvent.SessionID,
		        GatewayDatabase.Tables.Session.AuditStoreId,
                AuditTrailEvent.EventTime,
                AuditTrailEvent.Machine,
                AuditTrailEvent.Username,
                AuditTrailEvent.Parameters,
                BaseAuditTrailEvent.Result,
                BaseAuditTrailEvent.Type,
                AuditEventStrings.FormatString };
        }

        /// <summary>
        /// Maps each result ordinal to its column enum, e.g. 0 to UniqueId and 5 to AuditStoreId.
        /// Execute uses this map to read rows.
        /// </summary>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap()
        {
            Dictionary<int, Enum> map = new Dictionary<int, Enum>();

            Enum[] columns = GetColumns();
            int columnsLength = columns.Length;
            for (Int32 i = 0; i < columnsLength; ++i)
            {
                map[i] = columns[i];
            }

            return map;
        }

        #endregion

        /// <summary>
        /// Holds the client-side arguments for Execute. The audit store id is not included, because
        /// Execute resolves it from AuditDatabaseId.
        /// </summary>
        public struct Input
        {
            public string UserName;
            public string MachineName;
            public string Datetime;
            public string EventType;
            public Int16 EventLevel;
            public string EventRoles;
            public string EventParams;
            public int AuditDatabaseId;
            public bool ExactSearch;

            public Input(string username, string machinename, string datetime, string eventType, Int16 eventLevel, string eventRoles, string eventParams, int auditDatabaseId, bool exactSearch)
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

        /// <summary>
        /// Resolves the audit store of the given database, then calls the stored procedure and
        /// yields one Output per row. Because this is an iterator, the lookups, the connection and
        /// any exception happen only when enumeration starts. The connection and reader stay open
        /// until enumeration ends or the enumerator is disposed.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(
                        string connectionString, Input input)
        {
            int auditStoreId = -1;
            int auditDatabaseId = input.AuditDatabaseId;
            Dictionary<int, Enum> mapOrdinalToColumn = GetOrdinalToColumnMap();

            //get audit store id from audit database id
            {
                AuditStoreDatabaseGetByIdV1.Output auditStoreDatabaseOutput =
                    AuditStoreDatabaseGetByIdV1.ExecuteNonQuery(connectionString,
                        new AuditStoreDatabaseGetByIdV1.Input(auditDatabaseId));

                // Throws if the database lookup returns no rows.
                if (auditStoreDatabaseOutput.Count <= 0)
                {
                    string errorMsg = String.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", auditDatabaseId);
                    throw new Exception(errorMsg);
                }

                AuditStoreGetByIdV3.Output auditStoreOutput = AuditStoreGetByIdV3.ExecuteNonQuery(connectionString,
                        new AuditStoreGetByIdV3.Input(auditStoreDatabaseOutput.AuditStoreId));
                // Also checks that the owning audit store exists before the procedure is called.
                if (auditStoreOutput.Count <= 0)
                {
                    string errorMsg = String.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", auditStoreDatabaseOutput.AuditStoreId);
                    throw new Exception(errorMsg);
                }

                auditStoreId = auditStoreDatabaseOutput.AuditStoreId;
            }

            using (var connection = new SqlConnection(connectionString))
            {
                        connection.Open();
                        using (var command = SqlHelper.CreateCommand(connection,
                                    "AuditEventGetEventV3", true))
                        {
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                            // Null strings are sent as "", which the procedure treats as no filter
                            // through its IsNullOrEmpty checks. eventType is the exception: when
                            // null, it is sent as DBNull.
                            command.Parameters.AddWithValue("@username", input.UserName == null ? "" : input.UserName);
                            command.Parameters.AddWithValue("@machine", input.MachineName == null ? "" : input.MachineName);
                            command.Parameters.AddWithValue("@datetime", input.Datetime == null ? "" : input.Datetime);
                            command.Parameters.AddWithValue("@eventType", (object)input.EventType ?? DBNull.Value);
                            command.Parameters.AddWithValue("@eventLevel", input.EventLevel);
                            command.Parameters.AddWithValue("@eventRoles", input.EventRoles == null ? "" : input.EventRoles);
                            command.Parameters.AddWithValue("@eventParams", input.EventParams == null ? "" : input.EventParams);
                            // Passes the store id resolved above, which the procedure returns on
                            // every row.
                            command.Parameters.AddWithValue("@AuditStoreId", auditStoreId);
                            command.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);
                            command.Parameters.AddWithValue("@exactSearch", input.ExactSearch);

                            using (var reader = command.ExecuteReader())
                            {
                            while (reader.Read())
                            {
                                    // Converts each row by using the ordinal-to-column map built
                                    // from GetColumns.
                                    yield return QueryRun.Output.CreateFromQueryRunResult2(mapOrdinalToColumn, reader);
                                }
                            }
                    }
            }

        }
    }
}
