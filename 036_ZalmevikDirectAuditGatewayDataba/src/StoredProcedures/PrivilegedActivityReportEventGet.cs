/*
 * Serves a privileged-activity report, both as a SQL CLR stored procedure and as a client-side
 * caller for it. StoredProcedure checks the caller's version and audit right. It then builds one
 * T-SQL text that unions three eight-column selects (su/sudo commands, desktop events with the
 * role used, and run-as events from the audit trail), runs it on the audit store database and
 * streams each row back through SqlContext.Pipe, using the record shape from CreateDataRecord. The
 * select-list helpers and GetColumns must keep the same column order, because rows are copied by
 * ordinal. Execute resolves the audit store database and the store, then calls the procedure by
 * name and yields rows mapped through GetOrdinalToColumnMap.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Holds both sides of the report: the server-side procedure body and the Execute wrapper that
    /// calls it over an ordinary connection.
    /// </summary>
    [ContainsStoredProcedure]
    public class PrivilegedActivityReportEventGet
    {
        #region Constants
        /// <summary>
        /// Matched against AuditTrailProduct.Name in the third union branch, where it is wrapped in
        /// single quotes to form a T-SQL literal.
        /// </summary>
        const string ZALMEVIK_SUITE_PRODUCTNAME = "Zalmevik Suite";
        /// <summary>
        /// Matched against AuditTrailCategory.Category in the same branch, and also quoted at the
        /// point of use.
        /// </summary>
        const string DZWIN_CATEGORY = "DirectAuthorize - Windows";
        /// <summary>
        /// Already carries its single quotes, so it is appended to the SQL as a literal without
        /// further formatting; desktops with this name are excluded from the desktop-event branch.
        /// </summary>
        const string defaultDesktop = "'Default'";
        #endregion

        #region Member functions
        /// <summary>
        /// Select list for the desktop-event branch: seven columns here plus the RoleUsed
        /// sub-select appended in the query, giving eight. SystemTime is stored as a big integer
        /// and converted to a date time, so ActivityTime sorts alongside the other branches.
        /// </summary>
        private static string GetWashEventSelectList()
        {
            const string strSelectList
                = "Session.UserName" + ","
                + "Session.MachineName" + ", "
                + "dbo.BigIntToDateTimeFunction(" + "WashEvent.SystemTime" + ") AS ActivityTime, "
                + "WashEvent.Module" + ", "
                + "WashEvent.Text" + ", "
                + "WashEvent.Event" + ", "
                + "DesktopInfo.DesktopName";

            return strSelectList;
        }

        /// <summary>
        /// Select list for the su/sudo branch. The literal and constant columns pad it to the same
        /// eight positions as the other branches, because UNION matches columns by position and
        /// type, not by name.
        /// </summary>
        private static string GetCommandSelectList()
        {
            const string strSelectList
                = "Session.UserName" + ","
                + "Session.MachineName" + ", "
                + "Command.Time" + " AS ActivityTime, "
                + "Command.Command" + ", "
                + "'$unix-command$', "
                + "Convert(tinyint, 0), "
                + "'n/a', "
                + "'n/a'";

            return strSelectList;
        }

        /// <summary>
        /// Select list for the audit-trail branch, with eight positions like the others.
        /// Convert(tinyint, 0) fills the Event position with a typed zero, and the quoted literals
        /// fill the desktop and role positions.
        /// </summary>
        private static string GetAuditEventSelectList()
        {
            const string strSelectList
                = "AuditTrailEvent.Username" + ", "
                + "AuditTrailEvent.Machine" + ", "
                + "AuditTrailEvent.EventTime" + " AS ActivityTime, "
                + "AuditTrailEvent.Parameters" + ", "
                + "AuditEventStrings.FormatString" + ", "
                + "Convert(tinyint, 0), "
                + "'$desktop-name$', "
                + "'n/a'";

            return strSelectList;
        }
        #endregion

        #region Stored Procedure
        /// <summary>
        /// Runs the version and access checks first, and nothing is streamed unless both pass.
        /// </summary>
        [SqlProcedure(Name = "PrivilegedActivityReportEventGet")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string user, string machine, string timeSqlWashEvent, string timeSqlCommand, string timeSqlAuditEvent, Int32 auditStoreId, Int32 auditDatabaseId)
        {
            // check the caller and server version compatibility
            StoredProcedureHelper.CheckVersion(clientVersion);

            // AccessRight is built from the invoking session and supplies both the permission flag
            // and the WHERE fragments that limit rows to readable audit trails.
            var accessRight = new AccessRight("context connection=true"); // using connection context into the sql server

            // Without the audit right, a severity 16 RAISERROR is sent to the caller and the
            // procedure returns before any result set starts.
            if (!accessRight.CanPerformAudit)
            {
                byte error = 127;
                var strSql = String.Format("RAISERROR('{0}',16,{1})", "Access Denied", error);
                using (var cmd = SqlHelper.CreateCommand(strSql))
                {
                    SqlContext.Pipe.ExecuteAndSend(cmd);
                }
                return;
            }

            // Row filters for readable trails, one for Windows and one for Unix audit types; the
            // Unix one restricts the su/sudo branch and the Windows one the desktop-event branch.
            string auditTrailsWherClause = accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(WindowsAudit));
            string unixAuditTrailsWherClause = accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(UnixAudit));

            // The same filters built with the extra true flag; they are ORed together so the
            // audit-trail branch returns an event when either a Windows or a Unix trail grants
            // read.
            string joinWherClause = accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(WindowsAudit), true);
            string unixJoinWherClause = accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(UnixAudit), true);

            string auditWhereClause = "(" + joinWherClause +
                "OR" + unixJoinWherClause + ")";

            // Shared by the user and machine conditions below: each call appends its own
            // parameters and the whole list is attached to one command later, so the name prefixes
            // must stay distinct.
            var sqlParameters = new List<SqlParameter>();

            // Session-based user and machine filters; these fragments are reused in both the
            // command and desktop-event branches, which both join Session.
            var sqlWhereUsername = SearchHelper.BuildSearchConditionSql(Session.UserName, user, "username", ref sqlParameters);
            var sqlWhereMachine = SearchHelper.BuildSearchConditionSql(Session.MachineName, machine, "machine", ref sqlParameters);

            // Each branch has its own time column and its own caller-supplied time condition text;
            // only the WashEvent call passes the true flag, matching its big-integer time column.
            var sqlWhereCommandTime = SearchHelper.BuildTimeSearchConiditionSql(Command.Time, timeSqlCommand);
            var sqlWhereWashEventTime = SearchHelper.BuildTimeSearchConiditionSql(WashEvent.SystemTime, timeSqlWashEvent, true);

            // The audit-trail branch has no Session join, so user and machine are filtered again
            // on its own columns under separate parameter names.
            var sqlWhereEventUsername = SearchHelper.BuildSearchConditionSql(AuditTrailEvent.Username, user, "eventusername", ref sqlParameters);
            var sqlWhereEventMachine = SearchHelper.BuildSearchConditionSql(AuditTrailEvent.Machine, machine, "eventmachine", ref sqlParameters);

            var sqlEventTime = SearchHelper.BuildTimeSearchConiditionSql(AuditTrailEvent.EventTime, timeSqlAuditEvent); 


            var sqlWashSelectList = GetWashEventSelectList();
            var sqlCommandSelectList = GetCommandSelectList();
            var sqlAuditEventSelectList = GetAuditEventSelectList();

            #region SQL text
            // UNION also removes duplicate rows across and within branches, and the final ORDER BY
            // sorts the combined result by the ActivityTime alias shared by all three select
            // lists.
            var sqlQuery =
                // Direct Authorize for Unix privilege report: SU/SUDO audit records in Command table
                SqlHelper.Build
                (
                    "(SELECT", sqlCommandSelectList,
                    "FROM", typeof(Command), "INNER JOIN", typeof(Session), "WITH (NOLOCK)", "ON", Session.SessionId, "=", Command.SessionId,
                    "LEFT OUTER JOIN SessionReviewer ON Session.SessionId = SessionReviewer.SessionId",
                    "LEFT OUTER JOIN Status ON Session.SessionId = Status.SessionId",
                    "WHERE",
                    unixAuditTrailsWherClause,
                    "AND (", Command.Command, "LIKE", "N'su %'", "OR", Command.Command, "LIKE", "N'sudo %')",
                    sqlWhereUsername, sqlWhereMachine, sqlWhereCommandTime,
                ")",

                "UNION",

                // Direct Authorize & DZWIN privilege report: WashEvent event.
                "(SELECT", sqlWashSelectList, 
                    //include the role used in cases of run as desktop. The role name only stores locally in WASH events, 
                    //not in AuditTrailEventParameterValues. To avoid outer join and determine whether or not include the role
                    //in the report, sub-select is much more efficient.
                    ",(SELECT", AuditTrailEventParameterValues.TextValue,
                    "FROM", typeof(AuditTrailEventParameterValues),
                    "WHERE", AuditTrailEventParameterValues.EventInstanceId, "=", AuditTrailEvent.UniqueId,
                    "AND", AuditTrailEventParameterValues.ParameterPosition, "=", 0,
                    ")", "AS", "RoleUsed",
                    
                    "FROM", typeof(WashEvent),
                    "INNER JOIN", typeof(Session), "WITH (NOLOCK)", "ON", Session.SessionId, "=", WashEvent.SessionId,
                    //object access start event or create non-run as desktop event
                    "INNER JOIN", typeof(DesktopInfo), "ON", WashEvent.DesktopGuid, "=", DesktopInfo.DesktopGuid,
                    //Overall outer join to object access in Direct Authorize for Windows event, needed for desktop run as session report
                    "LEFT JOIN", typeof(AuditTrailEventParameterValues), "ON", "CONVERT(NVARCHAR(50)," ,WashEvent.DesktopGuid , ")", "=", AuditTrailEventParameterValues.TextValue,
                    "LEFT JOIN", typeof(AuditTrailEvent), "ON", AuditTrailEventParameterValues.EventInstanceId, "=", AuditTrailEvent.UniqueId, 
                    "LEFT OUTER JOIN SessionReviewer ON Session.SessionId = SessionReviewer.SessionId",
                    "LEFT OUTER JOIN Status ON Session.SessionId = Status.SessionId",
                    "WHERE", 
                        auditTrailsWherClause,
                        "AND", WashEvent.Event, "IN (1, 3, 4, 12)", //desktop start, desktop destroy, client connect and client disconnect Wash event
                        "AND", DesktopInfo.DesktopName, "<>", defaultDesktop, 
                        sqlWhereUsername, sqlWhereMachine, sqlWhereWashEventTime,
                        //Outer join to Zalmevik Suite events, this is so that we can get the role used
                        "AND", "(", AuditTrailEventParameterValues.ParameterPosition, "=", 4, 
                        "OR", AuditTrailEvent.UniqueId, "IS NULL", ")",  
                ")",

                "UNION", // all audit record from Audit Trail Event, for full details see query on Event Audit page

                "(SELECT", sqlAuditEventSelectList,
                "FROM", typeof(AuditTrailEvent), "INNER JOIN", typeof(BaseAuditTrailEvent), "ON", BaseAuditTrailEvent.Id, "=", AuditTrailEvent.Id,
                "INNER JOIN", typeof(AuditEventStrings), "ON", AuditEventStrings.Id, "=", BaseAuditTrailEvent.Id,
                "INNER JOIN", typeof(AuditTrailCategory), "ON", AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID,
                "INNER JOIN", typeof(AuditTrailProduct), "ON", AuditTrailProduct.ProductID, "=", AuditTrailCategory.ProductID,
                "WHERE", auditWhereClause, "AND", AuditTrailProduct.Name, "=", string.Format("'{0}'", ZALMEVIK_SUITE_PRODUCTNAME), "AND",
                AuditTrailCategory.Category, "=", string.Format("'{0}'", DZWIN_CATEGORY), "AND",
                BaseAuditTrailEvent.EventID, "IN (5,6,12,13)", //run as CLI, either succeed or fail, to enable filter on event name
                sqlWhereEventUsername, sqlWhereEventMachine, sqlEventTime,
                ")",

                // Sort by activity time
                "ORDER BY", "ActivityTime", "ASC"
            );
            #endregion
          
            // endResultsCompleted marks that the finally block must not end the result set; the
            // rethrow paths set it.
            SqlConnection sqlConnection = null;
            bool endResultsCompleted = false;

            // Built before the try so the same metadata drives SendResultsStart and is refilled
            // for each row.
            SqlDataRecord record = CreateDataRecord();

            try
            {
                // The report query runs on a separate connection to the audit store database for
                // auditDatabaseId, while results still flow to the caller through the context
                // pipe.
                sqlConnection = new SqlConnection(accessRight.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                sqlConnection.Open();

                SqlTrace.Trace(sqlConnection, "strSql = {0}", sqlQuery);

                // Because the result set starts before the query runs, any failure from here on
                // happens with IsSendingResults true, which the catch blocks test.
                SqlContext.Pipe.SendResultsStart(record);

                using (SqlCommand cmd = SqlHelper.CreateCommand(sqlConnection, sqlQuery))
                {
                    // Attaches the parameters created by the user and machine conditions; the
                    // query text refers to them by name.
                    cmd.Parameters.AddRange(sqlParameters.ToArray());
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        try
                        {
                            while (reader.Read())
                            {
                                // The same record is overwritten and sent for each row, so no new
                                // record is allocated per row.
                                PublishDataRecord(reader, record);
                                SqlContext.Pipe.SendResultsRow(record);
                            }
                        }
                        catch (Exception)
                        {
                            // Cancelling before the reader closes stops the server from producing
                            // the remaining rows, which Close would otherwise read through.
                            cmd.Cancel();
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
                // Once results are streaming, the error is rethrown and endResultsCompleted keeps
                // the finally block from calling SendResultsEnd.
                if (SqlContext.Pipe.IsSendingResults)
                {
                    endResultsCompleted = true;
                    throw;
                }

                // Before any results are sent, a SQL error becomes a RAISERROR whose message is
                // the error number, a spaced dash, then the error text.
                RaiseError(ErrorState.EmbeddedError, String.Format("{0} - {1}", ex.Number, ex.Message));
            }
            catch (Exception)
            {
                // Other exceptions are rethrown without ending the result set.
                endResultsCompleted = true;
                throw;
            }
            finally
            {
                // Runs on every exit from the try, including rethrows.
                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                }

                // Ends the result set only when streaming began and no rethrow path flagged it,
                // that is, after a normal finish or a handled pre-stream error.
                if (SqlContext.Pipe.IsSendingResults && !endResultsCompleted)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Sends RAISERROR at severity 16 with the enum's integer as the state. Single quotes in
        /// msg are doubled so the text stays one T-SQL string literal; for example, it's becomes
        /// 'it''s'.
        /// </summary>
        private static void RaiseError(ErrorState error, string msg)
        {
            string strError = ((int)error).ToString();
            string strMessage = String.Format("'{0}'", msg.Replace("'", "''"));

            var strSql = SqlHelper.Build("RAISERROR (", strMessage, ",16,", strError, ")");

            using (var cmd = SqlHelper.CreateCommand(strSql))
            {
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }

        /// <summary>
        /// Create a record describing the structure of the output
        /// </summary>
        private static SqlDataRecord CreateDataRecord()
        {
            List<SqlMetaData> sqlOutputMetaDataList = new List<SqlMetaData>();

            var columns = GetColumns();

            // Each column's metadata comes from the ColumnAttribute on its enum field, and columns
            // without the attribute are skipped. Decimal columns are added only when MaxLength is
            // set, which then becomes the precision with scale 0; other types use MaxLength as
            // their length when present.
            foreach (var column in columns)
            {
                // Enum values are looked up as fields by name so their attributes can be read.
                FieldInfo fieldInfo = column.GetType().GetField(column.ToString());
                if (Attribute.GetCustomAttribute(fieldInfo, typeof(ColumnAttribute)) is ColumnAttribute columnAttribute)
                {
                    if (columnAttribute.Type == SqlDbType.Decimal)
                    {
                        if (columnAttribute.MaxLength != null)
                        {
                            // The column name is the enum value rendered by SqlHelper.Build and
                            // trimmed.
                            sqlOutputMetaDataList.Add(new SqlMetaData(SqlHelper.Build(column).Trim(), SqlDbType.Decimal, (byte)columnAttribute.MaxLength.Value, 0));
                        }
                    }
                    else
                    {
                        sqlOutputMetaDataList.Add(columnAttribute.MaxLength != null
                                                      ? new SqlMetaData(SqlHelper.Build(column).Trim(), columnAttribute.Type, (long)columnAttribute.MaxLength.Value)
                                                      : new SqlMetaData(SqlHelper.Build(column).Trim(), columnAttribute.Type));
                    }
                }
            }

            SqlDataRecord sqlDataRecord = new SqlDataRecord(sqlOutputMetaDataList.ToArray());

            return sqlDataRecord;
        }

        /// <summary>
        /// Copies the first FieldCount reader columns by ordinal, so the query's select order must
        /// match GetColumns; any extra reader columns are ignored.
        /// </summary>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record)
        {
            int intFieldCount = record.FieldCount;
            object[] writeData = new object[intFieldCount];

            for (int i = 0; i < intFieldCount; i++)
            {
                writeData[i] = reader[i];
            }

            record.SetValues(writeData);
        }

        private static System.Enum[] GetColumns()
        {
            // Defines the output order of the eight report columns. Position i here must line up
            // with position i of each branch's select list; for example, the third position
            // carries ActivityTime from every branch.
            System.Enum[] columns = new System.Enum[]
                                        {
                                            Session.UserName,
                                            Session.MachineName,
                                            Command.Time,
                                            AuditTrailEvent.Parameters,
                                            WashEvent.Text,
                                            WashEvent.Event,
                                            DesktopInfo.DesktopName,
                                            DesktopInfo.RoleUsed

                                        };

            return columns;
        }

        /// <summary>
        /// Maps each zero-based ordinal to its column, for example 0 to Session.UserName and 7 to
        /// DesktopInfo.RoleUsed; Execute passes the map to the row converter.
        /// </summary>
        private static Dictionary<int, System.Enum> GetOrdinalToColumnMap()
        {
            System.Enum[] columns = GetColumns();
            int columnsLength = columns.Length;
            Dictionary<int, System.Enum> ordinalToColumnMap = new Dictionary<int, System.Enum>();
            for (int i = 0; i < columnsLength; i++)
            {
                ordinalToColumnMap[i] = columns[i];
            }

            return ordinalToColumnMap;
        }
        #endregion

        #region Query

        #region Input

        /// <summary>
        /// Bundles the arguments Execute forwards to the procedure; each time field feeds one
        /// branch's time condition.
        /// </summary>
        public struct Input
        {
            public string User;
            public string Machine;
            //Sql for WashEvent time
            public string TimeSqlWashEvent;
            //Sql for Command time
            public string TimeSqlCommand;
            //Sql for AuditEvent Time
            public string TimeSqlAuditEvent;
            //the datatabase id in the Audit Store
            public int AuditDatabaseId;

            public Input(string user, string machine, string timeSqlWashEvent, string timeSqlCommand,
                string timeSqlAuditEvent, int auditDatabaseId)
            {
                User = user;
                Machine = machine;
                TimeSqlWashEvent = timeSqlWashEvent;
                TimeSqlCommand = timeSqlCommand;
                TimeSqlAuditEvent = timeSqlAuditEvent;
                AuditDatabaseId = auditDatabaseId;

            }
        }

        #endregion

        #region Executor

        /// <summary>
        /// As an iterator, nothing here runs until enumeration starts: the two lookups, their
        /// exceptions and the connection all happen on the first MoveNext, and the connection stays
        /// open until enumeration ends or the enumerator is disposed.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, Input input)
        {
            // The audit database id is the key for the first lookup.
            Int32 intAuditStoreId = input.AuditDatabaseId;

            Dictionary<int, System.Enum> colMap = PrivilegedActivityReportEventGet.GetOrdinalToColumnMap();

            AuditStoreDatabaseGetByIdV1.Output auditDatabaseOutput = StoredProcedure<
                AuditStoreDatabaseGetByIdV1, AuditStoreDatabaseGetByIdV1.Input, AuditStoreDatabaseGetByIdV1.Output,
                AuditStoreDatabaseGetByIdV1.Variables>.ExecuteNonQuery(connectionString,
                new AuditStoreDatabaseGetByIdV1.Input(intAuditStoreId));
            // A count of zero means the database id is unknown, and the exception stops
            // enumeration before any row is yielded.
            if (auditDatabaseOutput.Count <= 0)
            {
                string errorMessage = String.Format("Failed to get Audit Store Database information from Audit Server. " +
                                                    "The Audit Store Database id is: {0}", intAuditStoreId);
                throw new Exception(errorMessage);
            }

            // The store itself must also exist; only its count is checked and the lookup result is
            // otherwise discarded.
            if (StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output,
                AuditStoreGetByIdV3.Variables>.ExecuteNonQuery(connectionString, new AuditStoreGetByIdV3.Input(auditDatabaseOutput.AuditStoreId)).Count <= 0)
            {
                string errorMessage = String.Format("Failed to get Audit Store information from Audit Server. " +
                                                    "The Audit Store id is: {0}", auditDatabaseOutput.AuditStoreId);
                throw new Exception(errorMessage);
            }

            // The store id from the database lookup is the value passed as @AuditStoreId.
            Int32 intAuditStoreSqlServerId = auditDatabaseOutput.AuditStoreId;

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();

                using (SqlCommand cmd = SqlHelper.CreateCommand(connection, "PrivilegedActivityReportEventGet", true))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Parameter names must match the procedure's argument names; values are passed
                    // through as given.
                    cmd.Parameters.AddWithValue("@user", input.User);
                    cmd.Parameters.AddWithValue("@machine", input.Machine);
                    cmd.Parameters.AddWithValue("@timeSqlWashEvent", input.TimeSqlWashEvent);
                    cmd.Parameters.AddWithValue("@timeSqlCommand", input.TimeSqlCommand);
                    cmd.Parameters.AddWithValue("@timeSqlAuditEvent", input.TimeSqlAuditEvent);
                    cmd.Parameters.AddWithValue("@AuditStoreId", intAuditStoreSqlServerId);
                    cmd.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);

                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Each row is converted using colMap, which ties reader ordinals to
                            // the report columns.
                            yield return QueryRun.Output.CreateFromQueryRunResult2(colMap, reader);
                        }
                    }
                }
            }
        }
        #endregion

        #endregion

    }
}
