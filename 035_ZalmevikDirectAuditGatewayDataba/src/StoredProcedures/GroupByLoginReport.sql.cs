namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Microsoft.SqlServer.Server;
    using Zalmevik.DirectAudit.GatewayDatabase;
    using Zalmevik.DirectAudit.GatewayDatabase.Query;
    using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
    using Zalmevik.DirectAudit.GatewayDatabase.Tables;
    using System.Security.Principal;

    /// <summary>
    /// Stored procedure tp get a unique user list / machine list.
    /// </summary>
    [ContainsStoredProcedure]
    [Obsolete("19.73.0.0")]
    public class GroupByLoginReportQuery
    {
        #region Constants

        /// <summary>
        /// These are compared as string literals in the query, so they must match the stored
        /// product and category names exactly.
        /// </summary>
        private const string ZALMEVIK_SUITE_PRODUCTNAME = "Zalmevik Suite";
        private const string DZWIN_CATEGORY = "DirectAuthorize - Windows";
        private const string DAWIN_CATEGORY = "DirectAudit - Windows";

        #endregion

        /// <summary>
        /// Stored procedure to get the distinct user names or machine names of the login events.
        /// </summary>
        /// <param name="user">user name list</param>
        /// <param name="machine">machine name list</param>
        /// <param name="eventIds_DZWin">DZ windows event id list</param>
        /// <param name="category_DAWin">whether the categiry is DA windows</param>
        /// <param name="eventIds_DAWin">DA windows event id list</param>
        /// <param name="timeSql">time sql string list</param>
        /// <param name="groupBy">which column to group the return value</param>
        /// <param name="auditStoreId">audit store Id</param>
        /// <param name="auditDatabaseId">audit store database id like devdb</param>
        [Microsoft.SqlServer.Server.SqlProcedure(Name = "GroupByLoginReportQuery")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, 
            string user, 
            string machine, 
            string eventIds_DZWin, 
            bool category_DAWin,
            string eventIds_DAWin,
            string timeSql,
            string groupBy,
            int auditStoreId,
            int auditDatabaseId
            )
        {
            // The client version is checked before any access check or query work.
            StoredProcedureHelper.CheckVersion(clientVersion);

            AccessRight ar = new AccessRight("context connection=true");
            // Access is denied only when the caller has neither audit rights nor audit-role
            // management rights.
            if (!ar.CanPerformAudit && !ar.CanManageAuditRole)
            {
                byte errorNumber = 127;
                // Severity 16 reaches the client as an error, and 127 is passed in the state
                // position. No result set is sent before returning.
                var permissionSql = String.Format("RAISERROR('{0}',16,{1})", "Access denied.", errorNumber);

                using (SqlCommand cmd = SqlHelper.CreateCommand(permissionSql))
                {
                    SqlContext.Pipe.ExecuteAndSend(cmd);
                }

                return;
            }

            // The first clause covers trails of type WindowsAudit and the second covers UnixAudit.
            // Both are built for Read access on the given audit database.
            var auditTrailsUnixClause = ar.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(WindowsAudit), true);
            var auditTrailsWindowsClause = ar.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(UnixAudit), true);
            // The two clauses are wrapped in parentheses so that the OR between them cannot bind
            // to the AND conditions that follow in the WHERE clause.
            var auditTrailsWhereClause = String.Concat("(", auditTrailsUnixClause, "OR", auditTrailsWindowsClause, ")");

            // Each helper appends to this list by ref. The distinct name prefixes keep the
            // parameter names from colliding in one command.
            List<SqlParameter> sqlParameters = new List<SqlParameter>();

            string userCondition = SearchHelper.BuildSearchConditionSql(
                AuditTrailEvent.Username,
                user,
                "username",
                ref sqlParameters,
                true
                );

            string machineCondition = SearchHelper.BuildSearchConditionSql(
                AuditTrailEvent.Machine,
                machine,
                "machine",
                ref sqlParameters,
                true
                );

            string timeCondition = SearchHelper.BuildTimeSearchConiditionSql(
                AuditTrailEvent.EventTime,
                timeSql,
                false
                );

            string dzEventCondition = SearchHelper.BuildInConditionSql(
                BaseAuditTrailEvent.EventID,
                eventIds_DZWin,
                "dzeventid",
                ref sqlParameters
                );

            string daEventCondition = SearchHelper.BuildInConditionSql(
                BaseAuditTrailEvent.EventID,
                eventIds_DAWin,
                "daeventid",
                ref sqlParameters
                );

            // DZ Windows events are always included. DA Windows events are ORed in only when
            // category_DAWin is true. The condition strings are appended with no joining keyword,
            // so each must be empty or carry its own connective for the SQL to parse.
            string strSql = SqlHelper.Build(
                "(SELECT DISTINCT",
                groupBy == "Username" ? SqlHelper.Build(AuditTrailEvent.Username) : SqlHelper.Build(AuditTrailEvent.Machine),
                "FROM",
                typeof(AuditTrailEvent),
                "INNER JOIN",
                typeof(BaseAuditTrailEvent),
                "ON",
                BaseAuditTrailEvent.Id,
                "=",
                AuditTrailEvent.Id,
                "INNER JOIN",
                typeof(AuditTrailCategory),
                "ON",
                AuditTrailCategory.UniqueID,
                "=",
                BaseAuditTrailEvent.CategoryID,
                "INNER JOIN",
                typeof(AuditTrailProduct),
                "ON",
                AuditTrailProduct.ProductID,
                "=",
                AuditTrailCategory.ProductID,
                "WHERE",
                auditTrailsWhereClause,
                "AND",
                AuditTrailProduct.Name,
                "=",
                string.Format("'{0}'", ZALMEVIK_SUITE_PRODUCTNAME),
                "AND",
                "(",
                "(",
                AuditTrailCategory.Category,
                "=",
                string.Format("'{0}'", DZWIN_CATEGORY),
                dzEventCondition,
                ")",
                category_DAWin ? SqlHelper.Build("OR", "(", AuditTrailCategory.Category, "=", string.Format("'{0}'", DAWIN_CATEGORY), daEventCondition, ")") : SqlHelper.Build(string.Empty),
                ")",
                userCondition,
                machineCondition,
                timeCondition,
                ")"
                );

            // The metadata and the selected column are both chosen by the same groupBy test, so
            // the record always has exactly the one column the query returns.
            SqlDataRecord record = CreateDataRecord(groupBy);

            SqlConnection conn = null;
            bool clientErrorHappened = false;

            try
            {
                // Events are read over a separate connection to the audit store database. The
                // context connection was used only for the access check.
                conn = new SqlConnection(ar.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                conn.Open();

                SqlTrace.Trace(conn, "strSql = {0}", strSql);

                SqlContext.Pipe.SendResultsStart(record);

                using (SqlCommand cmd = SqlHelper.CreateCommand(conn, strSql))
                {
                    cmd.Parameters.AddRange(sqlParameters.ToArray());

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
                        // Cancelling before the finally block closes the reader means Close does
                        // not have to drain the remaining rows first. The exception is then
                        // rethrown unchanged.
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
                // Once SendResultsStart has run, the pipe is busy, and ExecuteAndSend (which
                // RaiseError uses) would throw. So the error is rethrown instead, and the flag
                // stops the finally block from calling SendResultsEnd on a broken result set.
                if (SqlContext.Pipe.IsSendingResults)
                {
                    clientErrorHappened = true;
                    throw;
                }

                // This branch is reached only when no rows were sent yet, e.g. the connection
                // failed to open. The error is reported as a RAISERROR message like "18456 - Login
                // failed ..." and swallowed here, so the procedure itself completes.
                RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", ex.Number, ex.Message));
            }
            catch (Exception)
            {
                clientErrorHappened = true;
                throw;
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }

                // The result set is closed only if it was started and no error was rethrown.
                // Closing it after a failure would mask the original exception.
                if (SqlContext.Pipe.IsSendingResults && !clientErrorHappened)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        /// <summary>
        /// Throw sql exception message to the calling client so that it can catch that exception.
        /// </summary>
        /// <param name="error">The dataCollector error id that we cares.</param>
        /// <param name="msg">The error message we assigned.</param>
        private static void RaiseError(ErrorState error, string msg)
        {
            // RAISERROR states fit in a byte (0 to 255), which is why the enum value passes
            // through a byte.
            int state = (byte)error;
            string errorState = state.ToString();
            // Single quotes are doubled so the message is a valid T-SQL literal, e.g. can't
            // becomes 'can''t'.
            string errorToRaise = string.Format("'{0}'", msg.Replace("'", "''"));

            string strSql = SqlHelper.Build("RAISERROR (", errorToRaise, ",16,", errorState, ")");

            using (SqlCommand cmd = SqlHelper.CreateCommand(strSql))
            {
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }

        /// <summary>
        /// Create the data record with meta data fro the return value of group by user and machine query.
        /// </summary>
        /// <param name="groupBy">which column to group."User" or "Machine"</param>
        /// <returns></returns>
        private static SqlDataRecord CreateDataRecord(string groupBy)
        {
            List<SqlMetaData> metaList = new List<SqlMetaData>();

            Enum[] columns = GetColumns(groupBy);
            foreach (Enum column in columns)
            {
                // Column names and types come from the ColumnAttribute on the enum field, found by
                // reflection on the member's name.
                System.Reflection.FieldInfo fieldInfo = column.GetType().GetField(column.ToString());

                ColumnAttribute attr = System.Attribute.GetCustomAttribute(fieldInfo, typeof(ColumnAttribute)) as ColumnAttribute;
                if (attr != null)
                {
                    // For Decimal the MaxLength value is used as the precision with scale 0. A
                    // Decimal column without MaxLength gets no metadata entry.
                    if (attr.Type == System.Data.SqlDbType.Decimal)
                    {
                        if (attr.MaxLength != null)
                            metaList.Add(new SqlMetaData(SqlHelper.Build(column).Trim(), attr.Type, (byte)attr.MaxLength.Value, 0));
                    }
                    else
                    {
                        metaList.Add(attr.MaxLength == null
                            ? new SqlMetaData(SqlHelper.Build(column).Trim(), attr.Type)
                            : new SqlMetaData(SqlHelper.Build(column).Trim(), attr.Type, attr.MaxLength.Value)
                            );
                    }
                }
            }

            return new SqlDataRecord(metaList.ToArray());
        }

        /// <summary>
        /// Publish the data record created above.
        /// </summary>
        /// <param name="reader">The data</param>
        /// <param name="record">The data structure skeleton to store the data.</param>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record)
        {
            // Only the record's column count is copied, by ordinal. The query's select list must
            // therefore be in the same order as GetColumns.
            int fieldCount = record.FieldCount;
            object[] values = new object[fieldCount];

            for (int i = 0; i < fieldCount; i++)
            {
                values[i] = reader[i];
            }

            record.SetValues(values);
        }

        /// <summary>
        /// Get the columns that the query will return.
        /// </summary>
        /// <param name="groupBy">Which column to group.</param>
        /// <returns>An array of the Enum type of the table AuditTrailEvent.</returns>
        private static Enum[] GetColumns(string groupBy)
        {
            // The comparison is exact and case-sensitive. Any other value, including null or
            // "User", selects Machine.
            if (groupBy == "Username")
                return new Enum[] { AuditTrailEvent.Username };

            return new Enum[] { AuditTrailEvent.Machine };
        }

        /// <summary>
        /// Get a map of the column ordinal to the name of the accessed column.
        /// </summary>
        /// <param name="groupBy">Which column to group.</param>
        /// <returns>map of the column ordinal to the name of the accessed column.</returns>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap(string groupBy)
        {
            // Keys follow GetColumns order, so for "Username" the map is {0: Username}.
            var map = new Dictionary<int, Enum>();
            var columns = GetColumns(groupBy);
            for (int i = 0, length = columns.Length; i < length; i++)
            {
                map[i] = columns[i];
            }

            return map;
        }

        #region nested class

        /// <summary>
        /// Class for inputting parameters to be passed to stored procedure.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// The user list.
            /// </summary>
            public string User;

            /// <summary>
            /// The machine list.
            /// </summary>
            public string Machine;

            /// <summary>
            /// The time condition.
            /// </summary>
            public string TimeSql;

            /// <summary>
            /// DZ event id list.
            /// </summary>
            public string EventIds_DZWin;

            /// <summary>
            /// whether the category is DA Windows.
            /// </summary>
            public bool Category_DAWin;

            /// <summary>
            /// DA event id list.
            /// </summary>
            public string EventIds_DAWin;

            /// <summary>
            /// Which column to group.
            /// </summary>
            public string GroupBy;

            /// <summary>
            /// The target audit database id, like devdb.
            /// </summary>
            public int AuditDatabaseId;

            /// <summary>
            /// The constructor to get the input.
            /// </summary>
            /// <param name="user">user names.</param>
            /// <param name="machine">machine names.</param>
            /// <param name="eventIds_DZWin">DZ Windows event id list.</param>
            /// <param name="category_DAWin">whether the category is DA Windows.</param>
            /// <param name="eventIds_DAWin">DA Windows event id list.</param>
            /// <param name="timeSql">The time sql condition.</param>
            /// <param name="groupBy">Which column to group.</param>
            /// <param name="auditDatabaseId">The target audit database id, like devdb.</param>
            public Input(string user,
                string machine,
                string eventIds_DZWin,
                bool category_DAWin,
                string eventIds_DAWin,
                string timeSql,
                string groupBy,
                int auditDatabaseId)
            {
                User = user;
                Machine = machine;
                TimeSql = timeSql;
                EventIds_DZWin = eventIds_DZWin;
                Category_DAWin = category_DAWin;
                EventIds_DAWin = eventIds_DAWin;
                GroupBy = groupBy;
                AuditDatabaseId = auditDatabaseId;
            }
        }

        #endregion

        #region non-sql-clr version

        /// <summary>
        /// Run the stored procedure with the input parameters to get a list of outputs.
        /// The list is sorted by the columns that need to be outputed.
        /// </summary>
        /// <param name="connectionString">The connection string to the database where the stored procedure resides.</param>
        /// <param name="input">The input parameters</param>
        /// <returns>A list of outputs.</returns>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, Input input )
        {
            // Execute is an iterator, so nothing below runs until the result is enumerated. The
            // connection stays open until enumeration finishes or the enumerator is disposed.
            int auditStoreId = -1;
            var auditDatabaseId = input.AuditDatabaseId;
            var map = GetOrdinalToColumnMap(input.GroupBy);

            var getDatabaseInfoByIdInput = new AuditStoreDatabaseGetByIdV1.Input(auditDatabaseId);
            var getDatabaseInfoById = SqlClr.StoredProcedure<AuditStoreDatabaseGetByIdV1,
                AuditStoreDatabaseGetByIdV1.Input,
                AuditStoreDatabaseGetByIdV1.Output,
                AuditStoreDatabaseGetByIdV1.Variables>.ExecuteNonQuery(connectionString, getDatabaseInfoByIdInput);

            // The database id must resolve to a database, and that database's store id must
            // resolve to a store. Otherwise an exception is thrown, so -1 is never sent to the
            // procedure.
            if (getDatabaseInfoById.Count > 0)
            {
                var getAuditStoreInputInfoById = new AuditStoreGetByIdV3.Input(getDatabaseInfoById.AuditStoreId);
                var getAuditStoreInfoById = SqlClr.StoredProcedure<AuditStoreGetByIdV3,
                    AuditStoreGetByIdV3.Input,
                    AuditStoreGetByIdV3.Output,
                    AuditStoreGetByIdV3.Variables>.ExecuteNonQuery(connectionString, getAuditStoreInputInfoById);

                if (getAuditStoreInfoById.Count > 0)
                {
                    // The store id comes from the database lookup and was just confirmed to exist
                    // by the store lookup.
                    auditStoreId = getDatabaseInfoById.AuditStoreId;
                }
                else
                {
                    var errorMsg = String.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", getDatabaseInfoById.AuditStoreId);
                    throw new Exception(errorMsg);
                }
            }
            else
            {
                var errorMsg = String.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", auditDatabaseId);
                throw new Exception(errorMsg);
            }

            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();

                // The parameter names below must match the parameters of the SQL procedure
                // registered under this name.
                using (SqlCommand cmd = SqlHelper.CreateCommand(conn, "GroupByLoginReportQuery",true))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@user", input.User);
                    cmd.Parameters.AddWithValue("@machine", input.Machine);
                    cmd.Parameters.AddWithValue("@eventIds_DZWin", input.EventIds_DZWin);
                    cmd.Parameters.AddWithValue("@category_DAWin", input.Category_DAWin);
                    cmd.Parameters.AddWithValue("@eventIds_DAWin", input.EventIds_DAWin);
                    cmd.Parameters.AddWithValue("@timeSql", input.TimeSql);
                    cmd.Parameters.AddWithValue("@groupby", input.GroupBy);
                    cmd.Parameters.AddWithValue("@AuditStoreId", auditStoreId);
                    cmd.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The ordinal map tells the output which column ordinal 0 holds,
                            // Username or Machine.
                            yield return QueryRun.Output.CreateFromQueryRunResult2(map, reader);
                        }
                    }
                }
            }
        }

        #endregion
    }
}
