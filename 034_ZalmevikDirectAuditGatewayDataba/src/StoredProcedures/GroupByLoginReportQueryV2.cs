/*
 * Returns the distinct user names or the distinct machine names found in audit trail events,
 * either as a SQL CLR stored procedure or through a client-side Execute that calls that procedure.
 * StoredProcedure checks the client version and read permission. It then builds a SELECT DISTINCT
 * over the event, base event, category and event-group tables, limited by the caller's access
 * clauses and by optional user, machine, time, event group and level filters, and streams each row
 * back through SqlContext.Pipe. GetColumns turns the groupBy value into the one output column, and
 * both CreateDataRecord and Execute's ordinal map use it, so the record layout always matches the
 * selected column. Execute first resolves the audit store database and its audit store through two
 * other procedures, then calls this procedure by name and yields each converted row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Reflection;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.GatewayDatabase;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// 
    /// Summary:
    ///     This SP is used for query "Distinct Variables" report.
    /// 
    /// Return Column: 
    ///     Username
    ///         | Column Name   | Type      |    Nullable    |
    ///         | --------------| --------- | ---------------|
    ///         | Username      | NVARCHAR  |    NOT NULL    |
    /// 
    ///     Machine
    ///         | Column Name   | Type      |    Nullable    |
    ///         | --------------| --------- | ---------------|
    ///         | Machine       | NVARCHAR  |    NOT NULL    |
    /// 
    /// Result Column Alias Name:
    ///     N/A
    /// 
    /// Parameter:
    ///     @user NVARCHAR(256) user name to filter result. Can be empty.
    ///     @machine NVARCHAR(256) Machine name to filter result. Can be empty. 
    ///     @timeSql NVARCHAR(MAX) User specified time to filter result. Can be empty.
    ///     @eventGroup NVARCHAR(256) Event group to filter result. Can be empty.
    ///     @eventLevel SMALLINT Event level to filter result. Can be -1.
    ///     @groupby NVARCHAR(256) Filter out according to username or machine.
    ///     @AuditStoreId INT The id of the audit store where the events are logged into
    ///     @auditDatabaseId Audit Store database id that contains the events to be queried
    /// </summary>
    [ContainsStoredProcedure]
    public class GroupByLoginReportQueryV2
    {
        /// <summary>
        /// Holds the client-side arguments for Execute; it has no audit store id because Execute
        /// looks that up from AuditDatabaseId.
        /// </summary>
        public struct Input
        {
            public string User;
            public string Machine;
            public string TimeSql;
            public string EventGroup;
            /// <summary>
            /// -1 means no level filter in the query; any other value is compared to the event
            /// group level.
            /// </summary>
            public short EventLevel;
            /// <summary>
            /// Only the exact, case-sensitive text "Username" selects the Username column; any
            /// other value, including null, selects Machine.
            /// </summary>
            public string GroupBy;
            public int AuditDatabaseId;
            
            /// <summary>
            /// eventGroup and eventLevel come before timeSql here, unlike the field order, so
            /// positional callers must follow this signature.
            /// </summary>
            public Input(string user, string machine, string eventGroup, short eventLevel, string timeSql, string groupBy, int auditDatabaseId)
            {
                this.User = user;
                this.Machine = machine;
                this.TimeSql = timeSql;
                this.EventGroup = eventGroup;
                this.EventLevel = eventLevel;
                this.GroupBy = groupBy;
                this.AuditDatabaseId = auditDatabaseId;
            }
        }

        /// <summary>
        ///     Use SqlProcedure attribute to define the Stored Procedure name(in Sql Server) and
        ///     use StoredProcedure attribute to define the Stored Procedure during CLR execution.
        /// </summary>
        [Microsoft.SqlServer.Server.SqlProcedure(Name = "GroupByLoginReportQueryV2")]
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
          string clientVersion,
          string user,
          string machine,
          // Use ARNEventGrop to filter
          string eventGroup,
          // Use ARNEventGrop to filter
          short eventLevel,
          string timeSql,
          // Username or Machine
          string groupBy,
          int auditStoreId,
          int auditDatabaseId)
        {
            // The version check runs before any permission lookup or query work.
            StoredProcedureHelper.CheckVersion(clientVersion);

            // Access rights are read over the context connection, which is the session that
            // invoked the procedure.
            AccessRight accessRight = new AccessRight("context connection=true");
            if (!accessRight.HasAuditEventPermission(auditDatabaseId, AuditTrailRight.Read))
            {
                // 127 is passed as the RAISERROR state argument, with severity 16.
                const byte permissionDeniedErrorNumber = 127;
                string command = string.Format("RAISERROR('{0}',16,{1})", "Access denied.", permissionDeniedErrorNumber);
                using (SqlCommand com = SqlHelper.CreateCommand(command))
                {
                    // ExecuteAndSend runs the RAISERROR on the caller's pipe, so the client
                    // receives the message.
                    SqlContext.Pipe.ExecuteAndSend(com);
                }
            }

            // Two access clauses are built for read rights on this audit database, one for the
            // Windows target type and one for the Unix target type.
            string userAccessWhereClause = accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(GatewayDatabase.Query.TargetTypes.WindowsAudit), true);
            string arcAccessWhereClause = accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(GatewayDatabase.Query.TargetTypes.UnixAudit), true);
            // The two clauses are joined with OR inside parentheses, so the AND filters that
            // follow apply to the whole group rather than to one side.
            string totalAccessWhereClause = "(" + userAccessWhereClause + "OR" + arcAccessWhereClause + ")";

            // This is built even when eventGroup is empty, but it is appended to the query only
            // when eventGroup is non-empty.
            string eventSql = AuditEventGetEvent.BuildAuditTrailEventGroupSql(eventGroup);

            // Each empty filter adds an empty string and drops out of the query. Example: groupBy
            // "Username", user "bob", eventLevel 3 and nothing else gives SELECT DISTINCT Username
            // over the four joined tables WHERE (access clauses) AND Username = N'bob' AND (Level
            // = '3'). The selected column has to agree with CreateDataRecord(groupBy), which uses
            // the same "Username" test.
            string strSqlBuilder = SqlHelper.Build(
                "SELECT DISTINCT",
                 groupBy == "Username" ? SqlHelper.Build(AuditTrailEvent.Username) : SqlHelper.Build(AuditTrailEvent.Machine),
                "FROM", typeof(AuditTrailEvent),
                "INNER JOIN", typeof(BaseAuditTrailEvent),
                "ON", BaseAuditTrailEvent.Id, "=", AuditTrailEvent.Id,
                "INNER JOIN", typeof(AuditTrailCategory),
                "ON", AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID,
                "INNER JOIN", typeof(BaseAuditEventGroup),
                "ON (", BaseAuditEventGroup.Category, "=", AuditTrailCategory.Category, "AND", BaseAuditEventGroup.EventID, "=", BaseAuditTrailEvent.EventID, ")",
                "WHERE",
                totalAccessWhereClause,
                String.IsNullOrEmpty(user) ? SqlHelper.Build(String.Empty) : SqlHelper.Build("AND", AuditTrailEvent.Username, "=", "N\'" + GatewayDatabase.Query.Predicates.StringPredicate.EscapeNormalString(user) + "\'"),
                String.IsNullOrEmpty(machine) ? SqlHelper.Build(String.Empty) : SqlHelper.Build("AND", AuditTrailEvent.Machine, "=", "N\'" + GatewayDatabase.Query.Predicates.StringPredicate.EscapeNormalString(machine) + "\'"),
                String.IsNullOrEmpty(timeSql) ? SqlHelper.Build(string.Empty) : SqlHelper.Build("AND", GatewayDatabase.Query.Predicates.StringPredicate.GetFirstSQLString(timeSql)),
                String.IsNullOrEmpty(eventGroup) ? String.Empty : eventSql,
                eventLevel == -1 ? String.Empty : SqlHelper.Build("AND (", BaseAuditEventGroup.Level, "=", String.Format("\'{0}\'", eventLevel), ")")
                );

            // connection stays null until the audit store connection string is resolved, so the
            // finally block can tell whether there is anything to close.
            SqlConnection connection = null;
            // exceptionRaised tells the finally block not to end the result set while an exception
            // is being rethrown.
            bool exceptionRaised = false;
            // The record is built before the try so its metadata can open the result set; its
            // single column follows groupBy, just as the SELECT does.
            SqlDataRecord record = CreateDataRecord(groupBy);
            try
            {
                // Events are read from the audit store database for auditDatabaseId over a
                // separate connection, not the context connection.
                connection = new SqlConnection(accessRight.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                connection.Open();

                SqlTrace.Trace(connection, "strSql = {0}", strSqlBuilder);

                // The result set is started before the reader runs, so a query with no matches
                // still sends an empty result set with its column.
                SqlContext.Pipe.SendResultsStart(record);

                using (SqlCommand command = SqlHelper.CreateCommand(connection, strSqlBuilder))
                {
                    SqlDataReader reader = command.ExecuteReader();
                    try
                    {
                        while (reader.Read())
                        {
                            // The same record object is refilled and sent for every row.
                            PublishDataRecord(reader, record);
                            SqlContext.Pipe.SendResultsRow(record);
                        }
                    }
                    catch (Exception)
                    {
                        // Cancel stops the command on the server before the exception propagates;
                        // the reader is still closed in the finally block.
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
                // After SendResultsStart has run, a SqlException is rethrown unchanged and the
                // result set is not ended. Before that point, it is turned into a RAISERROR
                // instead.
                if (SqlContext.Pipe.IsSendingResults)
                {
                    exceptionRaised = true;
                    throw;
                }
                // Example: a SqlException with Number 50 and Message "x" becomes the RAISERROR
                // text '50 - x' with the EmbeddedError state.
                RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", e.Number, e.Message));
            }
            catch (Exception)
            {
                // Any other exception is rethrown with exceptionRaised set, so SendResultsEnd is
                // not called.
                exceptionRaised = true;
                throw;
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                }

                // SendResultsEnd runs only when a result set was started and no exception is
                // propagating; it closes the set after the last row.
                if (SqlContext.Pipe.IsSendingResults && !exceptionRaised)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        /// <summary>
        /// Sends a severity 16 RAISERROR on the caller's pipe, using the ErrorState value as the
        /// state number.
        /// </summary>
        private static void RaiseError(ErrorState error, string msg)
        {

            // The enum is cast to byte, so its value must fall within 0 to 255.
            string state = ((byte)error).ToString();
            // Single quotes are doubled and the text is wrapped in quotes, so the message it's
            // becomes the literal 'it''s'.
            string txt = string.Format("\'{0}\'", msg.Replace("\'", "\'\'"));
            string command = SqlHelper.Build("RAISERROR (", txt, ",16,", state, ")");
            using (SqlCommand com = SqlHelper.CreateCommand(command))
            {
                SqlContext.Pipe.ExecuteAndSend(com);
            }
        }

        /// <summary>
        /// Builds the record metadata from the ColumnAttribute on each enum field that GetColumns
        /// returns; a field without the attribute is skipped and adds no column.
        /// </summary>
        private static SqlDataRecord CreateDataRecord(string groupBy)
        {
            List<SqlMetaData> metaData = new List<SqlMetaData>();

            Enum[] enums = GetColumns(groupBy);

            foreach (Enum enumValue in enums)
            {
                Type enumType = enumValue.GetType();
                // The enum value's name is used to find its declaring field, because that field
                // carries the column attribute.
                FieldInfo enumField = enumType.GetField(enumValue.ToString());
                ColumnAttribute columnAttribute = Attribute.GetCustomAttribute(enumField, typeof(ColumnAttribute)) as ColumnAttribute;
                if (columnAttribute != null)
                {
                    // For Decimal, MaxLength is used as the precision (cast to byte) with a scale
                    // of 0, so a Decimal column must have MaxLength set.
                    if (columnAttribute.Type == SqlDbType.Decimal)
                    {
                        metaData.Add(new SqlMetaData(SqlHelper.Build(enumValue).Trim(), columnAttribute.Type, (byte)columnAttribute.MaxLength.Value, 0));
                    }
                    else
                    {
                        // Other types pass the max length when it is set, and otherwise only the
                        // name and type.
                        metaData.Add(columnAttribute.MaxLength.HasValue ?
                             new SqlMetaData(SqlHelper.Build(enumValue).Trim(), columnAttribute.Type, columnAttribute.MaxLength.Value) :
                             new SqlMetaData(SqlHelper.Build(enumValue).Trim(), columnAttribute.Type));
                    }
                }
            }

            return new SqlDataRecord(metaData.ToArray());
        }

        /// <summary>
        /// Copies the first record.FieldCount values of the current reader row by position into the
        /// reused record, so the reader's column order must match the record's.
        /// </summary>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record)
        {
            int fieldCount = record.FieldCount;
            object[] valueList = new object[fieldCount];
            for (int i = 0; i < fieldCount; i++)
            {
                valueList[i] = reader[i];
            }
            record.SetValues(valueList);
        }

        /// <summary>
        /// Chooses the single column shared by the record, the SELECT and Execute's map: the exact
        /// text "Username" gives Username, and anything else gives Machine.
        /// </summary>
        private static Enum[] GetColumns(string groupBy)
        {
            Enum[] enumColumns;
            if (groupBy == "Username")
            {
                enumColumns = new Enum[] { AuditTrailEvent.Username };
            }
            else
            {
                enumColumns = new Enum[] { AuditTrailEvent.Machine };
            }

            return enumColumns;
        }

        /// <summary>
        /// Maps each output ordinal to its column enum; for example, groupBy "Machine" gives {0:
        /// Machine}. Execute passes this map to CreateFromQueryRunResult2 to read each row.
        /// </summary>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap(string groupBy)
        {
            Dictionary<int, Enum> ordinalToColumn = new Dictionary<int, Enum>();
            Enum[] enums = GetColumns(groupBy);
            int noEnums = enums.Length;
            for (int index = 0; index < noEnums; ++index)
            {
                ordinalToColumn[index] = enums[index];
            }

            return ordinalToColumn;
        }

        /// <summary>
        /// This is an iterator, so none of its code runs, not even the two lookups or their
        /// exceptions, until the caller starts enumerating. The connection and reader stay open
        /// between yields.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, Input input)
        {
            // The -1 is overwritten once both lookups succeed.
            int auditStoreId = -1;
            int auditDatabaseId = input.AuditDatabaseId;
            var ordinal2Column = GetOrdinalToColumnMap(input.GroupBy);
            // Resolves the audit store database record; a Count of zero means nothing was found
            // for the id, and the method throws.
            var output_auditStoreDatabaseGetById = StoredProcedure<AuditStoreDatabaseGetById, AuditStoreDatabaseGetById.Input, AuditStoreDatabaseGetById.Output, AuditStoreDatabaseGetById.Variables>.ExecuteNonQuery(connectionString, new AuditStoreDatabaseGetById.Input(auditDatabaseId));
            if (output_auditStoreDatabaseGetById.Count <= 0)
            {
                string msg = string.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", auditDatabaseId);
                throw new Exception(msg);
            }
            // Confirms that the audit store owning that database exists before the query runs.
            var output_auditStoreGetById = StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.ExecuteNonQuery(connectionString, new AuditStoreGetByIdV3.Input(output_auditStoreDatabaseGetById.AuditStoreId));
            if (output_auditStoreGetById.Count <= 0)
            {
                string msg = string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", output_auditStoreDatabaseGetById.AuditStoreId);
                throw new Exception(msg);
            }
            // The store id comes from the database lookup; the store lookup only confirms that the
            // store exists.
            auditStoreId = output_auditStoreDatabaseGetById.AuditStoreId;
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                // Calls the procedure registered as GroupByLoginReportQueryV2 on connectionString,
                // passing the arguments as named parameters.
                using (SqlCommand command = SqlHelper.CreateCommand(connection, "GroupByLoginReportQueryV2", true))
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@user", input.User);
                    command.Parameters.AddWithValue("@machine", input.Machine);
                    command.Parameters.AddWithValue("@eventGroup", input.EventGroup);
                    // AddWithValue infers the SQL type from the .NET value, so the short is sent
                    // as SMALLINT.
                    command.Parameters.AddWithValue("@eventLevel", input.EventLevel);
                    command.Parameters.AddWithValue("@timeSql", input.TimeSql);
                    command.Parameters.AddWithValue("@groupby", input.GroupBy);
                    command.Parameters.AddWithValue("@AuditStoreId", auditStoreId);
                    command.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);
                    SqlDataReader reader = command.ExecuteReader();
                    try
                    {
                        while (reader.Read())
                        {
                            // Each row is read through ordinal2Column, so the reader's single
                            // column is taken as the groupBy column.
                            var result = QueryRun.Output.CreateFromQueryRunResult2(ordinal2Column, reader);
                            // The dup data will be skipped if the query run result is not complete which means the additional data "AuditStoreId"
                            // is empty when CLR select data from audit store database in ARAudit or ARCAudit level
                            if (result != null)
                            {
                                yield return result;
                            }
                        }
                    }
                    finally
                    {
                        // This also runs when the caller stops enumerating early and disposes the
                        // enumerator, because disposal runs pending finally blocks.
                        reader.Close();
                    }
                }
            }
        }


    }
}
