/*
 * Lists the distinct user names, or machine names, that show privileged activity in one audit
 * store database, as a SQL CLR stored procedure plus a client-side caller for it. The procedure
 * checks the caller's rights through AccessRight, turns those rights and the user, machine and
 * time filters into WHERE fragments and SQL parameters, and unions three SELECTs over Windows
 * session events, Unix dzdo/sudo commands and audit trail events. It streams each row back through
 * SqlContext.Pipe in a record shaped by CreateDataRecord. Execute runs on the client: it resolves
 * the audit store of the requested database, calls the procedure by name and yields each row
 * mapped through GetOrdinalToColumnMap. Both sides call GetColumns, so the record layout and the
 * ordinal map agree on the grouping column.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Security.Principal;

using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Params;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [ContainsStoredProcedure]
    [Obsolete("19.73.0.0")]
    public partial class GroupByPrivilegedActivityReportQuery
    {
        private const string ZALMEVIK_SUITE_PRODUCTNAME = "Zalmevik Suite";
        private const string DZWIN_CATEGORY = "DirectAuthorize - Windows";
        /// <summary>
        /// Holds its own single quotes so it can be dropped straight into the SQL as a string
        /// literal; the two constants above are quoted only where they are used.
        /// </summary>
        private const string defaultDesktop = "'Default'";

        /// <summary>
        /// Picks the one column the report groups on, which fixes both the result record's single
        /// field and the ordinal map. The test is a case-sensitive exact match: "User" gives
        /// Session.UserName, while "user", "Machine" or null all give Session.MachineName.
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

        [Microsoft.SqlServer.Server.SqlProcedure(Name = "GroupByPrivilegedActivityReportQuery")]
        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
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
            // The version check runs before any rights lookup or SQL building.
            StoredProcedureHelper.CheckVersion(clientVersion);

            // The context connection is the caller's own connection inside SQL Server, so the
            // rights found here are the calling user's; the same object later supplies the audit
            // store connection string.
            AccessRight right = new AccessRight("context connection=true");

            // find if user has permission to perform audit
            if (!right.CanPerformAudit)
            {
                const int accessDeniedErrorNumber = 127;
                // Builds a severity 16 error with state 127 and sends it to the caller through the
                // pipe.
                string accessDeniedSql = String.Format("RAISERROR('{0}',16,{1})", "Access Denied", accessDeniedErrorNumber);
                using (SqlCommand cmd = SqlHelper.CreateCommand(accessDeniedSql))
                {
                    SqlContext.Pipe.ExecuteAndSend(cmd);
                }
            }

		    // check windows target type access right
		    string auditTrailWhereClauseWindows = right.GetAuditTrailsWhereClause(
                                                        auditDatabaseId,
                                                        AuditTrailRight.Read,
                                                        typeof(WindowsAudit),
                                                        false);

		    // check unix target type access right
		    string auditTrailWhereClauseUnix = right.GetAuditTrailsWhereClause(
                                                    auditDatabaseId,
                                                    AuditTrailRight.Read,
                                                    typeof(UnixAudit),
                                                    false);

		    // check windows audit access right
		    string auditAccessWhereClauseWindows = right.GetAuditTrailsWhereClause(
                                                        auditDatabaseId,
                                                        AuditTrailRight.Read,
                                                        typeof(WindowsAudit),
                                                        true);

		    // check unix audit access right
		    string auditAccessWhereClauseUnix = right.GetAuditTrailsWhereClause(
                                                        auditDatabaseId,
                                                        AuditTrailRight.Read,
                                                        typeof(UnixAudit),
                                                        true);  

            // The two clauses built with false gate the Windows and Unix SELECTs separately, while
            // the two built with true are ORed so an audit trail event passes when either target
            // type's audit access allows it.
            string auditAccessWhereClause = string.Format (
                                                "({0}OR{1})",
                                                auditAccessWhereClauseWindows,
                                                auditAccessWhereClauseUnix);

            // Get search string and parameters
            List<SqlParameter> parameters = new List<SqlParameter>();

            // Each user or machine condition gets its own parameter name (username, machine,
            // eventusername, eventmachine) so all of them can live in the one shared parameter
            // list sent with the combined query.
            string searchConditionUserWashEvent = SearchHelper.BuildSearchConditionSql(Session.UserName, user, "username", ref parameters);
            string searchConditionMachineWashEvent = SearchHelper.BuildSearchConditionSql(Session.MachineName, machine, "machine", ref parameters);
            // Time conditions are built without the parameter list, so they add no SqlParameter
            // entries.
            string searchConditionTimeWashEvent= SearchHelper.BuildTimeSearchConiditionSql(WashEvent.SystemTime, timeSqlWashEvent);

            string searchConditionTimeCommand = SearchHelper.BuildTimeSearchConiditionSql(Command.Time, timeSqlCommand, false);

            // The audit trail branch filters on AuditTrailEvent's own user and machine columns,
            // while the wash event conditions above are reused by the Unix branch because both of
            // those branches join Session.
            string searchConditionUserAuditEvent = SearchHelper.BuildSearchConditionSql(AuditTrailEvent.Username, user, "eventusername", ref parameters);
            string searchConditionMachineAuditEvent = SearchHelper.BuildSearchConditionSql(AuditTrailEvent.Machine, machine, "eventmachine", ref parameters);
            string searchConditionTimeAuditEvent = SearchHelper.BuildTimeSearchConiditionSql(AuditTrailEvent.EventTime, timeSqlAuditEvent, false);

            // Same choice as GetColumns: only the exact string "User" selects the user name
            // column.
            string groupByColumn = groupBy == "User" ? 
                    SqlHelper.Build(Session.UserName) : SqlHelper.Build(Session.MachineName);

            #region string sql
            // UNION drops duplicates across the three branches, so a user found in both Windows
            // events and sudo commands comes back once. The Windows branch keeps wash events 1, 3,
            // 4 and 12 on any desktop except 'Default'; the Unix branch keeps commands beginning
            // with "dzdo " or "sudo "; the audit branch keeps event IDs 5, 6, 12 and 13 in one
            // product and category.
            string sql = SqlHelper.Build(
                    "(SELECT",
                        "DISTINCT",
                        groupByColumn,
                    "FROM",
                        typeof(Session),
                        "INNER JOIN",
                        typeof(WashEvent), "WITH (NOLOCK)",
                        "ON",
                        Session.SessionId, "=", WashEvent.SessionId,
                        "INNER JOIN",
                        typeof(DesktopInfo),
                        "ON",
                        WashEvent.DesktopGuid, "=", DesktopInfo.DesktopGuid,
                        "LEFT OUTER JOIN SessionReviewer ON Session.SessionId = SessionReviewer.SessionId",
                        "LEFT OUTER JOIN Status ON Session.SessionId = Status.SessionId",
                    "WHERE",
                        auditTrailWhereClauseWindows,
                    "AND",
                        WashEvent.Event, "IN (1, 3, 4, 12)",
                    "AND",
                        DesktopInfo.DesktopName, "<>", defaultDesktop,
                        searchConditionUserWashEvent,
                        searchConditionMachineWashEvent,
                        searchConditionTimeWashEvent,
                    ")",
                    "UNION",
                    "(SELECT",
                        "DISTINCT",
                        groupByColumn,
                    "FROM",
                        typeof(Session),
                        "INNER JOIN",
                        typeof(Command), "WITH (NOLOCK)",
                        "ON",
                        Session.SessionId, "=", Command.SessionId,
                        "LEFT OUTER JOIN SessionReviewer ON Session.SessionId = SessionReviewer.SessionId",
                        "LEFT OUTER JOIN Status ON Session.SessionId = Status.SessionId",
                    "WHERE",
                        auditTrailWhereClauseUnix,
                    "AND",
                        "(",
                            Command.Command, "LIKE", "N'dzdo %'",
                            "OR",
                            Command.Command, "LIKE", "N'sudo %')",
                        searchConditionUserWashEvent,
                        searchConditionMachineWashEvent,
                        searchConditionTimeCommand,
                    ")",
                    "UNION",
                    "(SELECT",
                        "DISTINCT",
                        groupBy == "User" ?
                            SqlHelper.Build(AuditTrailEvent.Username) : SqlHelper.Build(AuditTrailEvent.Machine),
                    "FROM",
                        typeof(AuditTrailEvent),
                        "INNER JOIN",
                        typeof(BaseAuditTrailEvent),
                        "ON",
                        BaseAuditTrailEvent.Id, "=", AuditTrailEvent.Id,
                        "INNER JOIN",
                        typeof(AuditEventStrings),
                        "ON",
                        AuditEventStrings.Id, "=", BaseAuditTrailEvent.Id,
                        "INNER JOIN",
                        typeof(AuditTrailCategory),
                        "ON",
                        AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID,
                        "INNER JOIN",
                        typeof(AuditTrailProduct),
                        "ON",
                        AuditTrailProduct.ProductID, "=", AuditTrailCategory.ProductID,
                    "WHERE",
                        auditAccessWhereClause,
                    "AND",
                        AuditTrailProduct.Name, "=", string.Format("'{0}'", ZALMEVIK_SUITE_PRODUCTNAME),
                    "AND",
                        AuditTrailCategory.Category, "=", string.Format("'{0}'", DZWIN_CATEGORY),
                    "AND",
                        BaseAuditTrailEvent.EventID, "IN (5,6,12,13)",
                        searchConditionUserAuditEvent,
                        searchConditionMachineAuditEvent,
                        searchConditionTimeAuditEvent,
                    ")"
                    );
            #endregion

		    SqlConnection connection = null;
            // Set when an error leaves the result set unfinished, so the finally block knows not
            // to call SendResultsEnd.
            bool failed = false;
            // Built before the try so the same metadata describes both SendResultsStart and every
            // row sent afterwards.
            SqlDataRecord record = CreateDataRecord(groupBy);
            try
            {
                // Get connection string
                string connectionString = right.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId);

                // The report reads from the audit store database the caller's rights point to, not
                // from the context connection.
                connection = new SqlConnection(connectionString);
                connection.Open();

                SqlTrace.Trace(connection, "strSql = {0}", new object[] { sql });
                // Starting the result set before the query runs means a SqlException from
                // ExecuteReader or a row read is rethrown below; only failures before this point,
                // such as fetching the connection string or opening the connection, become a
                // RaiseError message.
                SqlContext.Pipe.SendResultsStart(record);
                using (SqlCommand cmd = SqlHelper.CreateCommand(connection, sql))
                {
                    // All parameters collected while building the condition strings are attached
                    // here, matching the names embedded in the SQL.
                    cmd.Parameters.AddRange(parameters.ToArray());
                    SqlDataReader reader = cmd.ExecuteReader();
                    try
                    {
                        while (reader.Read())
                        {
                            // publish data from reader to record
                            PublishDataRecord(reader, record, connection);
                            // publish the record
                            SqlContext.Pipe.SendResultsRow(record);
                        }
                    }
                    catch (Exception)
                    {
                        // Cancelling first means closing the reader in the finally block does not
                        // have to read through the rest of the rows before the exception
                        // propagates.
                        cmd.Cancel();
                        throw;
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
            }
            catch (SqlException exception)
            {
                // Once rows may have been sent, the error is rethrown as is and the result set is
                // left unfinished rather than ended normally.
                if (SqlContext.Pipe.IsSendingResults)
                {
                    failed = true;
                    throw;
                }
                // Reports the SQL error number and message through RAISERROR instead of letting
                // the exception escape; no result set was started in this path.
                RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", exception.Number, exception.Message));
            }
            catch (Exception)
            {
                failed = true;
                throw;
            }
            finally
            {
                // Closed on every path, including after a rethrow.
                if (connection != null) connection.Close();
                // A result set is ended only when one was started and no failure cut it short.
                if (SqlContext.Pipe.IsSendingResults && !failed)
                {
                    // Mark the end of the result set
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        private static void RaiseError(ErrorState error, string msg)
        {
            // The error state is the enum's byte value written as a decimal number in the
            // RAISERROR statement.
            int iErrorState = ((byte)error);
            string strErrorState = iErrorState.ToString();

            // ' is special character and we need to double it for SQL statement
            string strActualErrorMessage = string.Format("'{0}'", msg.Replace("'", "''"));

            string strRaiseErrStatement = SqlHelper.Build("RAISERROR (", strActualErrorMessage, ",16,", strErrorState, ")");

            using (SqlCommand cmd = SqlHelper.CreateCommand(strRaiseErrStatement))
            {
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }

        /// <summary>
        /// Reads each column's ColumnAttribute by reflection on its enum field to build the
        /// SqlMetaData. A column without the attribute adds no field. A decimal column uses
        /// MaxLength as its precision with scale 0 and is left out when MaxLength is null; other
        /// types take MaxLength as their length when it is set.
        /// </summary>
        private static SqlDataRecord CreateDataRecord(string groupBy)
        {
            List<SqlMetaData> metaData = new List<SqlMetaData>();
            Enum[] columns = GetColumns(groupBy);
            foreach (Enum column in columns)
            {
                // Enum values are fields of their enum type, so looking up the field by the
                // value's name reaches the attributes placed on it.
                FieldInfo fieldInfo = column.GetType().GetField(column.ToString());
                ColumnAttribute attribute = Attribute.GetCustomAttribute(fieldInfo, typeof(ColumnAttribute)) as ColumnAttribute;
                if (attribute != null)
                {
                    // for decimal, we need to give precision and scale
                    if (attribute.Type == SqlDbType.Decimal)
                    {
                        if (attribute.MaxLength != null)
                            metaData.Add(new SqlMetaData(SqlHelper.Build(column).Trim(), attribute.Type, (byte)attribute.MaxLength, 0));
                    }
                    else
                    {
                        metaData.Add(attribute.MaxLength == null ?
                            new SqlMetaData(SqlHelper.Build(column).Trim(), attribute.Type) :
                            new SqlMetaData(SqlHelper.Build(column).Trim(), attribute.Type, attribute.MaxLength.Value));
                    }
                }
            }

            return new SqlDataRecord(metaData.ToArray());
        }

        /// <summary>
        /// Copies the first FieldCount values of the current reader row into the record by ordinal,
        /// tracing each value and its runtime type on the given connection.
        /// </summary>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record, SqlConnection conn)
        {
            int fieldCount = record.FieldCount;
            SqlTrace.Trace(conn, "numRecordField = {0}", new object[] { fieldCount });

            object[] data = new object[fieldCount];
            for (int i = 0; i < fieldCount; ++i)
            {
                // Values are taken by position, so the SELECT must return the grouping column
                // first; the one-column record matches the single column each branch selects.
                data[i] = reader[i];
                SqlTrace.Trace(conn, "iRecord={0} value={1} type={2}", new object[] { i, data[i], data[i].GetType() });
            }
 
            record.SetValues(data);
        }

        // transfer the reader's columns to Enum s, 
        // we need call GetType().GetField(Enum.ToString()) to 
        // figure out whether the Enum is a calculated enum or not
        private static Dictionary<int, Enum> GetOrdinalToColumnMap(string groupBy)
        {
            Dictionary<int, Enum> mapOrdinalToColumn = new Dictionary<int, Enum>();
            Enum[] columns = GetColumns(groupBy);
            int columnsCount = columns.Length;
            for (int i = 0; i < columnsCount; ++i)
            {
                mapOrdinalToColumn[i] = columns[i];
            }
            return mapOrdinalToColumn;
        }
	}

	partial class GroupByPrivilegedActivityReportQuery
	{
	    /// <summary>
	    /// Carries the report filters for Execute; it has no client version or audit store ID,
	    /// since Execute works out the store ID itself.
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
	            this.User = user;
	            this.Machine = machine;
	            this.TimeSqlWashEvent = timeSqlWashEvent;
	            this.TimeSqlCommand = timeSqlCommand;
	            this.TimeSqlAuditEvent = timeSqlAuditEvent;
	            this.GroupBy = groupBy;
                this.AuditDatabaseId = auditDatabaseId;
	        }
	    }

		/// <summary>
		/// Being an iterator, none of this runs until enumeration starts. The two lookups, the
		/// connection and the reader then stay live until the caller finishes or disposes the
		/// enumerator, which runs the finally and using cleanup.
		/// </summary>
		public static IEnumerable<QueryRun.Output> Execute(string connectionString, Input input)
		{
			int auditStoreId = -1;
			// Built from the same GetColumns choice as the server record, so ordinal 0 maps to the
			// user or machine column that the procedure returns.
			Dictionary<int, Enum> mapOrdinalToColumn = GetOrdinalToColumnMap(input.GroupBy);
			int auditDatabaseId = input.AuditDatabaseId;
			// Retrieve Audit Store ID and Audit Store Database ID from Audit Server DB
			var auditStorageDatabaseApi = new AuditStoreDatabaseGetByIdV1.Input(auditDatabaseId);
			var auditStorageDatabaseOutput = AuditStoreDatabaseGetByIdV1.ExecuteNonQuery(connectionString, auditStorageDatabaseApi);
			// A count of zero or less means the audit store database ID was not found, and
			// enumeration stops with an exception before any query is sent.
			if (auditStorageDatabaseOutput.Count <= 0)
			{
				string strErrorMessage = string.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", auditDatabaseId);
				throw new Exception(strErrorMessage);
			}

			// The audit store ID comes from the database lookup and is then checked to exist on
			// the Audit Server before it is passed on.
			var auditStorageApi = new AuditStoreGetByIdV3.Input(auditStorageDatabaseOutput.AuditStoreId);
			var auditStorageOutput = AuditStoreGetByIdV3.ExecuteNonQuery(connectionString, auditStorageApi);
			if (auditStorageOutput.Count <= 0)
			{
				string strErrorMessage = string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", auditStorageDatabaseOutput.AuditStoreId);
				throw new Exception(strErrorMessage);
			}
			auditStoreId = auditStorageDatabaseOutput.AuditStoreId;

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                // The command runs the stored procedure above by its registered name over the same
                // Audit Server connection string used for the lookups.
                using (SqlCommand cmd = SqlHelper.CreateCommand(connection, "GroupByPrivilegedActivityReportQuery", true))
                {
			        cmd.CommandType = CommandType.StoredProcedure;
			        cmd.Parameters.AddWithValue("@user", input.User);
			        cmd.Parameters.AddWithValue("@machine", input.Machine);
			        cmd.Parameters.AddWithValue("@timeSqlWashEvent", input.TimeSqlWashEvent);
			        cmd.Parameters.AddWithValue("@timeSqlCommand", input.TimeSqlCommand);
			        cmd.Parameters.AddWithValue("@timeSqlAuditEvent", input.TimeSqlAuditEvent);
			        cmd.Parameters.AddWithValue("@groupby", input.GroupBy);
			        // The store ID passed here is the one resolved above, not a value supplied in
			        // Input.
			        cmd.Parameters.AddWithValue("@AuditStoreId", auditStoreId);
			        cmd.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);

                    SqlDataReader reader = cmd.ExecuteReader();
                    try
                    {
                        /* yield to QueryRun's pseudo-iterator */
                        while (reader.Read())
                        {
                            // Each row is converted as it is read, so the reader and connection
                            // stay open while the caller processes it.
                            yield return QueryRun.Output.CreateFromQueryRunResult2(mapOrdinalToColumn, reader);
                        }
                    }
                    finally
                    {
                        // Runs even when the caller stops enumerating early, because disposing the
                        // iterator executes this finally block.
                        reader.Close();
                    }
                }
            }
		}
	}
}
