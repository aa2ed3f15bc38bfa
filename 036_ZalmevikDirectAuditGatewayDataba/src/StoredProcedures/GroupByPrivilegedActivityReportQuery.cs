/*
 * A SQL CLR stored procedure that lists the distinct user names, or machine names, that show
 * privileged activity in an audit store database, plus a client-side Execute that calls it. The
 * procedure checks the client version and the caller's audit permission on the context connection,
 * then builds one UNION query over three sources: Windows desktop events, Unix dzdo/sudo commands
 * and DirectAuthorize audit trail events. The search filters are bound as parameters, and the rows
 * are streamed back through SqlContext.Pipe under a one-column record schema taken from the
 * grouping column's ColumnAttribute. Execute resolves the audit store from the database id before
 * it runs the procedure and yields the rows lazily.
 */
using System;
using System.Collections.Generic;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using System.Reflection;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
	[ContainsStoredProcedure]
	public class GroupByPrivilegedActivityReportQuery
	{
        /// <summary>
        /// Embedded in the audit trail branch as a quoted SQL literal, so it must match
        /// AuditTrailProduct.Name exactly.
        /// </summary>
        private const string ZALMEVIK_SUITE_PRODUCTNAME = "Zalmevik Suite";
        private const string DZWIN_CATEGORY = "DirectAuthorize - Windows";
        /// <summary>
        /// Already holds its SQL quotes because it is spliced straight into the "&lt;&gt;"
        /// comparison that drops events on the desktop named Default.
        /// </summary>
        private const string defaultDesktop = "'Default'";

        /// <summary>
        /// Any groupBy other than the exact, case-sensitive "User" (null included) falls through to
        /// the machine column, matching the same ternaries in the query text.
        /// </summary>
        private static Enum[] GetColumns(string groupBy)
        {
            if (groupBy == "User")
            {
                return new Enum[] { Session.UserName };
            }
            else
            {
                return new Enum[] { Session.MachineName };
            }
        }

		/// <summary>
		/// Runs in the caller's session: version check, audit permission check, query assembly,
		/// then streaming. A permission failure raises "Access Denied" and returns without ever
		/// opening a result set.
		/// </summary>
		[Microsoft.SqlServer.Server.SqlProcedure(
			Name = "GroupByPrivilegedActivityReportQuery")]
        [StoredProcedureAttribute(ExecuteAs=WellKnownSidType.LocalSystemSid, ExecuteBy="user")]
        public static void StoredProcedure(
            string clientVersion, 
            string user, 
            string machine, 
            string timeSqlWashEvent, 
            string timeSqlCommand,
            string timeSqlAuditEvent,
            string groupBy, 
            int auditStoreId,
            int auditDatabaseId)
        {
            // Runs first, so a rejected client never reaches the permission check or the query.
            StoredProcedureHelper.CheckVersion(clientVersion);

            // The context connection evaluates rights for the calling session, not for the audit
            // store connection opened later.
            AccessRight right = new AccessRight("context connection=true");
            // check whether the account has the permission to perform Audit.
            if (!right.CanPerformAudit)
            {
                // Access Denied error
                byte ACCESS_DENIED = 127;
                // Severity 16 returns an error to the client, and state 127 marks it as the
                // access-denied case.
                string ErrorMsg = string.Format("RAISERROR('{0}',16,{1})", "Access Denied", ACCESS_DENIED);
                using (SqlCommand command = SqlHelper.CreateCommand(ErrorMsg))
                {
                    SqlContext.Pipe.ExecuteAndSend(command);
                }
                return;
            }

            // get the where clause for permission on the login and audit trails
            string whereLogin = right.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(WindowsAudit), false);
            // Windows branches are filtered with the WindowsAudit trail rights and the Unix
            // command branch with the UnixAudit rights, so each source only returns rows the
            // caller may read.
            string whereUnix = right.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(UnixAudit), false);

            string whereReviewForLogin = right.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(WindowsAudit), true);
            string whereReviewForUnix = right.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(UnixAudit), true);
            // The audit trail events branch accepts rows visible under either trail type's review
            // rights, hence the OR between the two clauses.
            string whereReview = "(" + whereReviewForLogin + "OR" + whereReviewForUnix + ")";

            List<SqlParameter> sqlParameters = new List<SqlParameter>();

            // These session and machine filters are reused in the Unix command branch as well,
            // which is valid because that branch also selects from Session.
            string whereClauseForSession_WashEvent = SearchHelper.BuildSearchConditionSql(Session.UserName, user, "username", ref sqlParameters, true);
            string whereClauseForMachine_WashEvent = SearchHelper.BuildSearchConditionSql(Session.MachineName, machine, "machine", ref sqlParameters, true);
            string whereClauseForTime_Command = SearchHelper.BuildTimeSearchConiditionSql(Command.Time, timeSqlCommand, false);
            string whereClauseForStartTime_WashEvent = SearchHelper.BuildTimeSearchConiditionSql(WashEvent.SystemTime, timeSqlWashEvent, true);

            // The audit-event branch filters on AuditTrailEvent columns instead, with its own
            // parameter base names, because Session is not joined there.
            string whereClauseForSession_Audit = SearchHelper.BuildSearchConditionSql(AuditTrailEvent.Username, user, "eventusername", ref sqlParameters, true);
            string whereClauseForMachine_Audit = SearchHelper.BuildSearchConditionSql(AuditTrailEvent.Machine, machine, "eventmachine", ref sqlParameters, true);
            string whereClauseForTime_Audit = SearchHelper.BuildTimeSearchConiditionSql(AuditTrailEvent.EventTime, timeSqlAuditEvent, false);

            // build the query string
            string strSql = SqlHelper.Build(
                "(SELECT",
                "DISTINCT",
                (groupBy == "User"? SqlHelper.Build(Session.UserName):SqlHelper.Build(Session.MachineName)),
                "FROM", typeof(Session),
                "INNER JOIN", typeof(WashEvent), "WITH (NOLOCK)",
                "ON", Session.SessionId, "=", WashEvent.SessionId,
                "INNER JOIN", typeof(DesktopInfo),
                "ON", WashEvent.DesktopGuid, "=", DesktopInfo.DesktopGuid,
                "LEFT OUTER JOIN SessionReviewer ON Session.SessionId = SessionReviewer.SessionId",
                "LEFT OUTER JOIN Status ON Session.SessionId = Status.SessionId",
                "WHERE", whereLogin,
                "AND", WashEvent.Event, "IN (1, 3, 4, 12)",
                "AND", DesktopInfo.DesktopName, "<>", defaultDesktop,
                whereClauseForSession_WashEvent,
                whereClauseForMachine_WashEvent,
                whereClauseForStartTime_WashEvent,
                ")",
                "UNION",
                "(SELECT",
                "DISTINCT",
                (groupBy == "User" ? SqlHelper.Build(Session.UserName) : SqlHelper.Build(Session.MachineName)),
                "FROM", typeof(Session),
                "INNER JOIN", typeof(Command), "WITH (NOLOCK)",
                "ON", Session.SessionId, "=", Command.SessionId,
                "LEFT OUTER JOIN SessionReviewer ON Session.SessionId = SessionReviewer.SessionId",
                "LEFT OUTER JOIN Status ON Session.SessionId = Status.SessionId",
                "WHERE", whereUnix,
                "AND", "(", Command.Command, "LIKE", "N'dzdo %'", "OR", Command.Command, "LIKE", "N'sudo %')",
                whereClauseForSession_WashEvent,
                whereClauseForMachine_WashEvent,
                whereClauseForTime_Command,
                ")",
                "UNION",
                "(SELECT",
                "DISTINCT",
                (groupBy == "User" ? SqlHelper.Build(AuditTrailEvent.Username) : SqlHelper.Build(AuditTrailEvent.Machine)),
                "FROM", typeof(AuditTrailEvent),
                "INNER JOIN", typeof(BaseAuditTrailEvent),
                "ON", BaseAuditTrailEvent.Id, "=", AuditTrailEvent.Id,
                "INNER JOIN", typeof(AuditEventStrings),
                "ON", AuditEventStrings.Id, "=", BaseAuditTrailEvent.Id,
                "INNER JOIN", typeof(AuditTrailCategory),
                "ON", AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID,
                "INNER JOIN", typeof(AuditTrailProduct),
                "ON", AuditTrailProduct.ProductID, "=", AuditTrailCategory.ProductID,
                "WHERE", whereReview,
                "AND", AuditTrailProduct.Name, "=", string.Format("'{0}'", ZALMEVIK_SUITE_PRODUCTNAME),
                "AND", AuditTrailCategory.Category, "=", string.Format("'{0}'", DZWIN_CATEGORY),
                "AND", BaseAuditTrailEvent.EventID, "IN (5,6,12,13)",
                whereClauseForSession_Audit,
                whereClauseForMachine_Audit,
                whereClauseForTime_Audit,
                ")");

            // Set only on the rethrow paths so the finally block will not call SendResultsEnd on a
            // pipe left in a failed state.
            SqlConnection connection = null;
            bool hasCommittedOutputData = false;

            // Created before the try, so a bad column attribute fails before any connection is
            // opened or results are started.
            SqlDataRecord record = CreateDataRecord(groupBy);
            try
            {
                // Queries run against the audit store database resolved from auditDatabaseId, not
                // against the context connection used for the rights checks.
                connection = new SqlConnection(right.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                connection.Open();

                SqlTrace.Trace(connection, "strSql = {0}", strSql);

                // Result metadata is sent before the query executes, so from here on
                // IsSendingResults is true and errors are handled by rethrowing rather than by
                // RAISERROR.
                SqlContext.Pipe.SendResultsStart(record);
                using (SqlCommand queryCommand = SqlHelper.CreateCommand(connection, strSql))
                {
                    queryCommand.Parameters.AddRange(sqlParameters.ToArray());
                    SqlDataReader reader = queryCommand.ExecuteReader();

                    try
                    {
                        // UNION already removes duplicates across the three branches, so each name
                        // arrives once and is forwarded as-is.
                        while (reader.Read())
                        {
                            PublishDataRecord(reader, record, connection);
                            SqlContext.Pipe.SendResultsRow(record);
                        }
                    }
                    catch (Exception)
                    {
                        // Cancelling before the reader is closed in finally keeps the close from
                        // draining the rest of the result set.
                        queryCommand.Cancel();
                        throw;
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
            }
            catch (SqlException sqlEx)
            {
                // if context connection already sent result to client, one exception thrown from context connection won't be catched here, it's a sqlclr limitation.
                if (SqlContext.Pipe.IsSendingResults)
                {
                    hasCommittedOutputData = true;
                    throw;
                }

                RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", sqlEx.Number, sqlEx.Message));
            }
            catch (Exception)
            {
                // Non-SQL failures are always rethrown unchanged, and the pipe is left without
                // SendResultsEnd.
                hasCommittedOutputData = true;
                throw;
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                }
                if (SqlContext.Pipe.IsSendingResults && !hasCommittedOutputData)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
            
        }
        
        /// <summary>
        /// Builds and executes a RAISERROR batch at severity 16 whose state is the byte value of
        /// the ErrorState. Single quotes are doubled, so a message of can't becomes the literal
        /// 'can''t'.
        /// </summary>
        private static void RaiseError(ErrorState error, string msg)
        {
            string errorStateStr = ((byte)error).ToString();
            string errorMsgStr = string.Format("'{0}'", msg.Replace("'", "''")); ;
            string sql = SqlHelper.Build("RAISERROR (", errorMsgStr, ",16,", errorStateStr, ")");
            using (SqlCommand cmd = SqlHelper.CreateCommand(sql))
            {
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }

        /// <summary>
        /// Builds one SqlMetaData per grouping column from its ColumnAttribute. Columns without the
        /// attribute are skipped, and so are decimal columns with no MaxLength. For decimals,
        /// MaxLength is used as the precision with scale 0; other types use it as a max length when
        /// present.
        /// </summary>
        private static SqlDataRecord CreateDataRecord(string groupBy)
        {
            List<SqlMetaData> metadata = new List<SqlMetaData>();

            Enum[] columns = GetColumns(groupBy);
            foreach (Enum column in columns)
            {
                // The enum member's field is where the ColumnAttribute sits, so reflection looks
                // it up by the member's name.
                FieldInfo info = column.GetType().GetField(column.ToString());
                ColumnAttribute attr = Attribute.GetCustomAttribute(info, typeof(ColumnAttribute)) as ColumnAttribute;

                if (attr != null)
                {
                    if (attr.Type == System.Data.SqlDbType.Decimal)
                    {
                        if (attr.MaxLength != null)
                        {
                            // The cast to byte keeps only the low 8 bits, so a MaxLength above 255
                            // would not survive as a precision.
                            metadata.Add(new SqlMetaData(SqlHelper.Build(column).Trim(), attr.Type, (byte)attr.MaxLength.Value, 0));
                        }
                    }
                    else
                    {
                        metadata.Add(attr.MaxLength != null ?
                            new SqlMetaData(SqlHelper.Build(column).Trim(), attr.Type, attr.MaxLength.Value) :
                                new SqlMetaData(SqlHelper.Build(column).Trim(), attr.Type));
                    }
                }
            }

            SqlDataRecord record = new SqlDataRecord(metadata.ToArray());

            return record;
        }

        /// <summary>
        /// Copies the reader's first FieldCount columns by ordinal into the record, so the SELECT
        /// column order must match the metadata from CreateDataRecord. A NULL value arrives as
        /// DBNull, so the GetType call in the trace still has an object to work on.
        /// </summary>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record, SqlConnection conn)
        {
            int fieldNums = record.FieldCount;
            SqlTrace.Trace(conn, "numRecordField = {0}", fieldNums);
            object[] values = new object[fieldNums];
            for (int i = 0; i < fieldNums; i++)
            {
                values[i] = reader[i];
                SqlTrace.Trace(conn, "iRecord={0} value={1} type={2}", i, values[i], values[i].GetType());
            }
            record.SetValues(values);
        }

        /// <summary>
        /// Maps each result ordinal to its grouping enum; with one column this is just 0 mapped to
        /// either the user name or the machine name member.
        /// </summary>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap(string groupBy)
        {
            Dictionary<int, Enum> map = new Dictionary<int, Enum>();
            Enum[] columns = GetColumns(groupBy);
            int count = columns.Length;
            for (int i = 0; i < count; ++i)
            {
                map[i] = columns[i];
            }

            return map;
        }

        /// <summary>
        /// Carries the caller's filters into Execute. Its fields mirror the procedure parameters,
        /// except the audit store id, which Execute looks up itself.
        /// </summary>
        public struct Input
        {
            public string User;
            public string Machine;
            public string TimeSqlWashEvent;
            public string TimeSqlCommand;
            public string TimeSqlAuditEvent;
            public string GroupBy;
            public int AuditDatabaseId;

            public Input(
                string user, 
                string machine, 
                string timeSqlWashEvent, 
                string timeSqlCommand, 
                string timeSqlAuditEvent, 
                string groupBy, 
                int auditDatabaseId)
            {
                User = user;
                Machine = machine;
                TimeSqlWashEvent = timeSqlWashEvent;
                TimeSqlCommand = timeSqlCommand;
                TimeSqlAuditEvent = timeSqlAuditEvent;
                GroupBy = groupBy;
                AuditDatabaseId = auditDatabaseId;
            }
        }

        /// <summary>
        /// As an iterator, none of this body runs until enumeration starts, so the lookups, their
        /// exceptions and the connection all happen on the first MoveNext. Disposing the enumerator
        /// early runs the finally and using blocks, which closes the reader and the connection.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, GroupByPrivilegedActivityReportQuery.Input input)
        {
            // Stays -1 unless both lookups below succeed; on any failure Execute throws first, so
            // -1 is never sent to the procedure.
            int auditStoreId = -1;
            int auditDatabaseId = input.AuditDatabaseId;

            Dictionary<int, Enum> columnHash = GetOrdinalToColumnMap(input.GroupBy);

            // Get the audit store id via auditdbId
            var getDatabaseNameOutput = StoredProcedure<AuditStoreDatabaseGetByIdV1, AuditStoreDatabaseGetByIdV1.Input, AuditStoreDatabaseGetByIdV1.Output, AuditStoreDatabaseGetByIdV1.Variables>.ExecuteNonQuery(
                connectionString,
                new AuditStoreDatabaseGetByIdV1.Input(auditDatabaseId));

            // A Count of zero means no database row matched the id, so the store id cannot be
            // resolved.
            if (getDatabaseNameOutput.Count <= 0)
            {
                string errorMsg = string.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}",
                    auditDatabaseId);
                throw new Exception(errorMsg);
            }

            int auditStoreid_temp = getDatabaseNameOutput.AuditStoreId;
            
            var getAuditSotreOutput = StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.ExecuteNonQuery(
                connectionString,
                new AuditStoreGetByIdV3.Input(auditStoreid_temp));

            // This second lookup confirms that the store named by the database row exists before
            // its id is passed on.
            if (getAuditSotreOutput.Count <= 0)
            {
                string errorMsg = string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}",
                    auditStoreid_temp);
                throw new Exception(errorMsg);
            }
            auditStoreId = auditStoreid_temp;

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                //create sql connection and setup the command
                connection.Open();
                using (SqlCommand command = SqlHelper.CreateCommand(connection, "GroupByPrivilegedActivityReportQuery", true))
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;

                    command.Parameters.AddWithValue("@user", input.User);
                    command.Parameters.AddWithValue("@machine", input.Machine);
                    command.Parameters.AddWithValue("@timeSqlWashEvent", input.TimeSqlWashEvent);
                    command.Parameters.AddWithValue("@timeSqlCommand", input.TimeSqlCommand);
                    command.Parameters.AddWithValue("@timeSqlAuditEvent", input.TimeSqlAuditEvent);
                    // The grouping string is passed through unchanged, so the procedure's exact
                    // match on "User" decides the column, and the same value built columnHash
                    // above.
                    command.Parameters.AddWithValue("@groupby", input.GroupBy);
                    command.Parameters.AddWithValue("@AuditStoreId", auditStoreId);
                    command.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);                    

                    SqlDataReader reader = command.ExecuteReader();
                    try
                    {
                        while (reader.Read()) 
                        {
                            // Each row is converted through the ordinal-to-column map built from
                            // the same GroupBy, so the map and the procedure's single result
                            // column agree.
                            yield return QueryRun.Output.CreateFromQueryRunResult2(columnHash, reader); 
                        }
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
            }
        }
            
	}
}
