/*
 * Builds and runs a report of the distinct user names or machine names that show privileged
 * activity, taken from three sources combined with UNION: Windows wash events on desktops other
 * than Default, Unix commands that begin with dzdo or sudo, and audit trail events. The SQL CLR
 * entry point checks the client version and the caller's audit permission, then assembles the
 * query text from table column enums and permission where clauses. It runs the query on the audit
 * store database and streams each row back through the SQL pipe in a one-column record shaped by
 * groupBy. Execute is the client-side counterpart: it confirms that the audit store database and
 * its store exist, calls the procedure by name, and yields rows mapped by ordinal to that same
 * column. GetColumns feeds both the record metadata and the ordinal map, so both sides agree on
 * the single output column.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [ContainsStoredProcedure]
    public class GroupByPrivilegedActivityReportQueryV2
    {
        /// <summary>
        /// The quotes are part of the value, so it can be dropped straight into the SQL text as the
        /// literal compared against DesktopName.
        /// </summary>
        private const string defaultDesktop = "'Default'";
        /// <summary>
        /// For GroupBy clause, if GroupBy is User, only display <see cref="Session.UserName"/>, otherwise display
        /// <see cref="Session.MachineName"/>
        /// </summary>
        /// <param name="groupBy"></param>
        /// <returns></returns>
        private static System.Enum[] GetColumns(string groupBy)
        {
            // The match is exact and case-sensitive, so any other value falls through to
            // MachineName. That includes null and "user" in lowercase.
            if (groupBy == "User")
            {
                return new System.Enum[] { Session.UserName };
            }
            else
            {
                return new System.Enum[] { Session.MachineName };
            }
        }

        /// <summary>
        /// Execute calls the procedure by this same name with CommandType.StoredProcedure, so the
        /// two strings must stay in step.
        /// </summary>
        [SqlProcedure(Name = "GroupByPrivilegedActivityReportQueryV2")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure
        (
            string clientVersion,
            string user,
            string machine,
            string timeSqlWashEvent,
            string timeSqlCommand,
            string timeSqlAuditEvent,
            string eventType,
            string groupBy,
            int auditStoreId,
            int auditDatabaseId
        )
        {
            // The version check runs before any permission lookup or query building.
            StoredProcedureHelper.CheckVersion(clientVersion);

            // Permissions are read through the context connection, which is the calling session
            // inside SQL Server, and not through the audit store connection used later.
            AccessRight accessRight = new AccessRight("context connection=true");
            // A denied caller gets a severity 16 error with state 127. The method then returns
            // before any result set is started, so the finally block's SendResultsEnd logic is
            // never reached.
            if ( !accessRight.CanPerformAudit )
            {
                byte iErrorState = 127;
                string strErrorSql = string.Format( "RAISERROR('{0}',16,{1})", "Access Denied", iErrorState );

                using ( SqlCommand commandErrorRaise = SqlHelper.CreateCommand( strErrorSql ) )
                {
                    SqlContext.Pipe.ExecuteAndSend( commandErrorRaise );
                }

                return;
            }

            // These per-type clauses restrict the Windows wash event branch and the Unix command
            // branch to audit trails the caller may read.
            string whereClauseWindowsAudit = accessRight.GetAuditTrailsWhereClause( auditDatabaseId,
                AuditTrailRight.Read, typeof( WindowsAudit ) );
            string whereClauseUnixAudit = accessRight.GetAuditTrailsWhereClause( auditDatabaseId, AuditTrailRight.Read,
                typeof( UnixAudit ) );

            // The global variants, selected by the true argument, guard the audit trail branch.
            // They are joined with OR, so a row passes if it meets either the Windows or the Unix
            // read clause.
            string globalWhereClauseWindowsAudit = accessRight.GetAuditTrailsWhereClause( auditDatabaseId,
                AuditTrailRight.Read, typeof( WindowsAudit ), true );
            string globalWhereClauseUnixAudit = accessRight.GetAuditTrailsWhereClause( auditDatabaseId,
                AuditTrailRight.Read, typeof( UnixAudit ), true );

            string whereClauseAudit = "(" + globalWhereClauseWindowsAudit + "OR" + globalWhereClauseUnixAudit + ")";

            // The group SQL is always built, but it is appended to the third branch only when
            // eventType is non-empty.
            string strSqlNonWindowsAudit = AuditEventGetEvent.BuildAuditTrailEventGroupSql(eventType);

            // Each of the three SELECT DISTINCT branches returns one column holding a user or
            // machine name, and UNION also removes duplicates across branches, so each name
            // appears once. A null or empty user, machine or time argument adds an empty fragment
            // and leaves that filter out. User and machine values are escaped and wrapped in
            // N'...' literals. For example, groupBy "Machine" with machine "web01" makes every
            // branch select the machine column and add an equality test against N'web01'.
            string strSql =
                SqlHelper.Build
                    (
                        "(SELECT"
                        , "DISTINCT"
                        , groupBy == "User" 
                            ? SqlHelper.Build( Session.UserName )
                            : SqlHelper.Build( Session.MachineName )
                        , "FROM", typeof( WashEvent )
                        , "INNER JOIN", typeof( Session ), "WITH (NOLOCK)"
                        , "ON", Session.SessionId, "=", WashEvent.SessionId
                        , "INNER JOIN", typeof( DesktopInfo )
                        , "ON", WashEvent.DesktopGuid, "=", DesktopInfo.DesktopGuid
                        , "LEFT JOIN", typeof( Status )
                        , "ON", Status.SessionId, "=", Session.SessionId
                        , "LEFT JOIN", typeof( SessionDetail )
                        , "ON", SessionDetail.SessionId, "=", Session.SessionId
                        , "WHERE", whereClauseWindowsAudit
                        , "AND", WashEvent.Event, "IN (1, 3, 4, 12)"
                        , "AND", DesktopInfo.DesktopName, "<>", defaultDesktop
                        , ( string.IsNullOrEmpty( user )
                            ? SqlHelper.Build( string.Empty )
                            : SqlHelper.Build( "AND", Session.UserName, "=", "N'" + StringPredicate.EscapeNormalString( user ) + "'" ) )
                        , ( string.IsNullOrEmpty( machine )
                            ? SqlHelper.Build( string.Empty )
                            : SqlHelper.Build( "AND", Session.MachineName, "=", "N'" + StringPredicate.EscapeNormalString( machine ) + "'" ) )
                        , ( string.IsNullOrEmpty( timeSqlWashEvent )
                            ? SqlHelper.Build( string.Empty )
                            : SqlHelper.Build( "AND", StringPredicate.GetFirstSQLString( timeSqlWashEvent ) ) )
                        , ")"

                        , "UNION"

                        , "(SELECT"
                        , "DISTINCT"
                        , groupBy == "User"
                            ? SqlHelper.Build( Session.UserName )
                            : SqlHelper.Build( Session.MachineName )
                        , "FROM", typeof( Command )
                        , "INNER JOIN", typeof( Session ), "WITH (NOLOCK)"
                        , "ON", Session.SessionId, "=", Command.SessionId
                        , "LEFT JOIN", typeof( Status )
                        , "ON", Status.SessionId, "=", Session.SessionId
                        , "LEFT JOIN", typeof( SessionDetail )
                        , "ON", SessionDetail.SessionId, "=", Session.SessionId
                        , "LEFT JOIN", typeof( RawData )
                        , "ON", RawData.SessionId, "=", Session.SessionId
                        , "WHERE", whereClauseUnixAudit
                        , "AND"
                        , "("
                        , Command.Command, "LIKE", "N'dzdo %'"
                        , "OR"
                        , Command.Command, "LIKE", "N'sudo %')"
                        , ( string.IsNullOrEmpty( user )
                            ? SqlHelper.Build( string.Empty )
                            : SqlHelper.Build( "AND", Session.UserName, "=", "N'" + StringPredicate.EscapeNormalString( user ) + "'" ) )
                        , ( string.IsNullOrEmpty( machine )
                            ? SqlHelper.Build( string.Empty )
                            : SqlHelper.Build( "AND", Session.MachineName, "=", "N'" + StringPredicate.EscapeNormalString( machine ) + "'" ) )
                        , ( string.IsNullOrEmpty( timeSqlCommand )
                            ? SqlHelper.Build( string.Empty )
                            : SqlHelper.Build( "AND", StringPredicate.GetFirstSQLString( timeSqlCommand ) ) )
                        , ")"

                        , "UNION"

                        , "(SELECT"
                        , "DISTINCT"
                        , groupBy == "User"
                            ? SqlHelper.Build( AuditTrailEvent.Username )
                            : SqlHelper.Build( AuditTrailEvent.Machine )
                        , "FROM", typeof( AuditTrailEvent )
                        , "INNER JOIN", typeof( BaseAuditTrailEvent )
                        , "ON", BaseAuditTrailEvent.Id, "=", AuditTrailEvent.Id
                        , "INNER JOIN", typeof( AuditTrailCategory )
                        , "ON", AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID
                        , "INNER JOIN", typeof( BaseAuditEventGroup )
                        , "ON (", BaseAuditEventGroup.Category, "=", AuditTrailCategory.Category
                        , "AND", BaseAuditEventGroup.EventID, "=", BaseAuditTrailEvent.EventID, ")"
                        , "WHERE", whereClauseAudit
                        , ( string.IsNullOrEmpty( user )
                            ? SqlHelper.Build( string.Empty )
                            : SqlHelper.Build( "AND", AuditTrailEvent.Username, "=", "N'" + StringPredicate.EscapeNormalString( user ) + "'" ) )
                        , ( string.IsNullOrEmpty( machine )
                            ? SqlHelper.Build( string.Empty )
                            : SqlHelper.Build( "AND", AuditTrailEvent.Machine, "=", "N'" + StringPredicate.EscapeNormalString( machine ) + "'" ) )
                        , ( string.IsNullOrEmpty( timeSqlAuditEvent )
                            ? SqlHelper.Build( string.Empty )
                            : SqlHelper.Build( "AND", StringPredicate.GetFirstSQLString( timeSqlAuditEvent ) ) )
                        , ( string.IsNullOrEmpty( eventType )
                            ? string.Empty
                            : strSqlNonWindowsAudit )
                        , ")"
                   );

            // conn stays null until it is built, so finally can skip Close. errorState records
            // that an exception is propagating, so finally does not end a result set the error has
            // interrupted.
            SqlConnection conn = null;
            bool errorState = false;
            // The record depends only on groupBy, so it is created once before connecting, and the
            // same instance is refilled for every row.
            SqlDataRecord record = CreateDataRecord( groupBy );

            try
            {
                // The query runs on the audit store database's own connection rather than the
                // context connection, which is why the permission filters have to be part of the
                // query text.
                conn = new SqlConnection( accessRight.GetAuditStoreDatabaseConnectionStringById( auditDatabaseId ) );

                // Create new open connection
                conn.Open();

                SqlTrace.Trace( conn, "strSql = {0}", strSql );

                // Results are started before the query executes, so a query with no matching rows
                // still sends an empty result set with its column.
                SqlContext.Pipe.SendResultsStart( record );
                using ( SqlCommand cmd = SqlHelper.CreateCommand( conn, strSql ) )
                {
                    SqlDataReader reader = cmd.ExecuteReader();
                    try
                    {
                        // SendResultsRow sends the record's current values, so overwriting the
                        // same record on the next iteration does not affect rows already sent.
                        while ( reader.Read() )
                        {
                            PublishDataRecord( reader, record, conn );
                            SqlContext.Pipe.SendResultsRow( record );
                        }
                    }
                    catch ( System.Exception ) //may be a thread abort exception
                    {
                        // The command is cancelled before rethrowing, so the reader's Close in
                        // finally does not have to read the rows that remain.
                        cmd.Cancel();
                        throw;
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
            }
            catch ( SqlException ex )
            {
                // Once the pipe is sending results, the error cannot be reported through
                // ExecuteAndSend, so the original exception is rethrown. Before that point it is
                // turned into a RAISERROR instead.
                if ( SqlContext.Pipe.IsSendingResults )
                {
                    // if sending result error occurs, then rethrow the original exception
                    errorState = true;
                    throw;
                }

                // For example, number 208 with message "Invalid object name 'x'." becomes "208 -
                // Invalid object name 'x'.", and RaiseError then doubles its quotes.
                RaiseError( ErrorState.EmbeddedError, string.Format( "{0} - {1}", ex.Number, ex.Message ) );
            }
            catch ( System.Exception )
            {
                // Any exception that is not a SqlException marks the error state and propagates
                // unchanged.
                errorState = true;
                throw;
            }
            finally
            {
                // The audit store connection is closed on every path, including after a rethrow.
                if ( conn != null )
                {
                    conn.Close();
                }

                // Results are ended only when they were started and no error is propagating. After
                // a SqlException raised before SendResultsStart, the pipe is not sending, so this
                // step is skipped.
                if ( SqlContext.Pipe.IsSendingResults && !errorState )
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        /// <summary>
        /// Raise error through SqlPipe.ExecuteAndSend method. Please see remark section about SqlPipe.ExecuteAndSend
        /// method
        /// </summary>
        /// <param name="error"></param>
        /// <param name="msg"></param>
        private static void RaiseError( ErrorState error, string msg )
        {
            // The enum's numeric value becomes the RAISERROR state, so it must fit in a byte (0 to
            // 255).
            byte iErrorState = ( byte ) error;
            string strErrorState = iErrorState.ToString();
            // Single quotes are doubled to keep the message a valid string literal, for example
            // can't becomes 'can''t'.
            string strSetErrorValue = string.Format( "'{0}'", msg.Replace( "'", "''" ) );

            // Severity is fixed at 16, and only the state and the message vary.
            string strSql = SqlHelper.Build( "RAISERROR (", strSetErrorValue, ",16,", strErrorState, ")" );

            using ( SqlCommand commandRecordQuery = SqlHelper.CreateCommand( strSql ) )
            {
                SqlContext.Pipe.ExecuteAndSend( commandRecordQuery );
            }
        }

        /// <summary>
        /// Record metadata is read by reflection from each column enum's ColumnAttribute. An enum
        /// member without the attribute is skipped, which leaves the record with fewer fields.
        /// </summary>
        private static SqlDataRecord CreateDataRecord( string groupBy )
        {
            // Create meta data
            List<SqlMetaData> metadatalist = new List<SqlMetaData>();

            System.Enum[] cols = GetColumns( groupBy );
            foreach ( System.Enum each in cols )
            {
                // The enum member's backing field is found by name, because custom attributes sit
                // on that field and not on the value itself.
                FieldInfo fi = each.GetType().GetField( each.ToString() );
                ColumnAttribute attr = Attribute.GetCustomAttribute
                    (
                        fi,
                        typeof( ColumnAttribute )
                    ) as ColumnAttribute;

                if ( attr != null )
                {
                    if ( attr.Type == SqlDbType.Decimal )
                    {
                        // For Decimal, MaxLength is used as the precision with scale 0, so it must
                        // have a value and fit in a byte.
                        metadatalist.Add(
                           new SqlMetaData(
                              SqlHelper.Build(each ).Trim(),
                              attr.Type,
                              (Byte)attr.MaxLength.Value,
                              0));
                    }
                    else
                    {
                        metadatalist.Add(
                            attr.MaxLength.HasValue
                                ? new SqlMetaData
                                    (
                                        SqlHelper.Build(each ).Trim(),
                                        attr.Type,
                                         attr.MaxLength.Value
                                    )
                                : new SqlMetaData
                                    (
                                        SqlHelper.Build(each).Trim(),
                                        attr.Type
                                    )
                            );
                    }
                }
            }
            // The field count set here decides how many reader columns PublishDataRecord copies
            // into each row.
            return new SqlDataRecord( metadatalist.ToArray() );
        }

        private static void PublishDataRecord( SqlDataReader reader, SqlDataRecord record, SqlConnection conn )
        {
            // Ordinals 0 through FieldCount minus 1 are copied by position, so the query's column
            // order must match the record's metadata order. For this report that is a single
            // column.
            int numRecordField = record.FieldCount;
            SqlTrace.Trace( conn, "numRecordField = {0}", numRecordField );
            object[] values = new object[numRecordField];

            for ( int iRecord = 0; iRecord < numRecordField; ++iRecord )
            {
                values[ iRecord ] = reader[ iRecord ];
                SqlTrace.Trace( conn, "iRecord={0} value={1} type={2}", iRecord, values[ iRecord ],
                    values[ iRecord ].GetType() );
            }

            // SetValues replaces every field of the shared record in one call before the row is
            // sent.
            record.SetValues( values );
        }

        /// <summary>
        /// This method is used to map Dataset Reader column ordinals to the Field columns. Used for tP/SQL processing.
        /// </summary>
        /// <returns>Key/Value Pair - Attribute number ordinal/Column Name</returns>
        private static Dictionary<int, System.Enum> GetOrdinalToColumnMap( string groupBy )
        {
            // The map pairs each reader ordinal with its column enum. For this report it holds one
            // entry, 0 mapped to either UserName or MachineName.
            Dictionary<int, System.Enum> map = new Dictionary<int, System.Enum>();
            System.Enum[] columns = GetColumns( groupBy );
            int length = columns.Length;
            for ( int i = 0; i < length; i++ )
            {
                map[ i ] = columns[ i ];
            }

            return map;
        }

        /// <summary>
        /// Input carries the filters and the audit database id for Execute. The store id is not
        /// part of it, because Execute looks it up.
        /// </summary>
        public struct Input
        {
            public System.String User;
            public System.String Machine;
            public System.String TimeSqlWashEvent;
            public System.String TimeSqlCommand;
            public System.String TimeSqlAuditEvent;
            public System.String EventType;
            public System.String GroupBy;
            public System.Int32 AuditDatabaseId;

            public Input(
               System.String user,
               System.String machine,
               System.String timeSqlWashEvent, 
               System.String timeSqlCommand,
               System.String timeSqlAuditEvent,
               System.String eventType,
               System.String groupBy, 
               System.Int32 auditDatabaseId 
                )
            {
               this.User = user;
               this.Machine = machine;
               this.TimeSqlWashEvent = timeSqlWashEvent;
               this.TimeSqlCommand = timeSqlCommand;
               this.TimeSqlAuditEvent = timeSqlAuditEvent;
               this.EventType = eventType;
               this.GroupBy = groupBy;
               this.AuditDatabaseId = auditDatabaseId;
            }
        }
        /// <summary>
        /// Execute is an iterator, so none of its work, including both lookups, runs until
        /// enumeration starts. The connection stays open until enumeration finishes or the
        /// enumerator is disposed.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute
            (
                string connectionString,
                GroupByPrivilegedActivityReportQueryV2.Input input
            )
        {
            // This placeholder is replaced by the looked-up store id before the procedure is
            // called.
            int auditStoreId = -1;

            // V2, Changed from AuditStoreId to AuditDatabase
            int gatewayDatabaseId = input.AuditDatabaseId;

            // This is to map Dataset Reader column ordinals to the Field columns. Used for tP/SQL processing.
            var ordinal2Column = GetOrdinalToColumnMap( input.GroupBy );

            // Get Audit Store Database and verify its existence
            var AuditStoreDatabaseGetByIdoutput = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<AuditStoreDatabaseGetById, AuditStoreDatabaseGetById.Input, AuditStoreDatabaseGetById.Output, AuditStoreDatabaseGetById.Variables>.ExecuteNonQuery( connectionString, new AuditStoreDatabaseGetById.Input(gatewayDatabaseId) );
            // A count of zero means the audit database id matched no row, so the method throws and
            // includes that id in the message.
            if (AuditStoreDatabaseGetByIdoutput.Count <= 0 )
            {
                string exceptionMsg = string.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", gatewayDatabaseId);
                throw new System.Exception(exceptionMsg);
            }

            // Get Store id and verify its existence
            var AuditStoreGetByIdV3output = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.ExecuteNonQuery( connectionString, new AuditStoreGetByIdV3.Input(AuditStoreDatabaseGetByIdoutput.AuditStoreId) );
            // The second lookup confirms that the store owning that database exists as well.
            if (AuditStoreGetByIdV3output.Count <= 0 )
            {
                string exceptionMsg = string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", AuditStoreDatabaseGetByIdoutput.AuditStoreId);
                throw new System.Exception(exceptionMsg);
            }

            auditStoreId = AuditStoreDatabaseGetByIdoutput.AuditStoreId;

            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                using (var command = SqlHelper.CreateCommand(connection, "GroupByPrivilegedActivityReportQueryV2", true))
                {
                    // The procedure is invoked by name with named parameters, so the parameter
                    // order below does not matter, but the names must match the procedure's
                    // parameters.
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@user", input.User);
                    command.Parameters.AddWithValue("@machine", input.Machine);
                    command.Parameters.AddWithValue("@timeSqlWashEvent",input.TimeSqlWashEvent);
                    command.Parameters.AddWithValue("@timeSqlCommand",input.TimeSqlCommand);
                    command.Parameters.AddWithValue("@timeSqlAuditEvent",input.TimeSqlAuditEvent);
                    command.Parameters.AddWithValue("@eventType", input.EventType);
                    command.Parameters.AddWithValue("@groupby", input.GroupBy);
                    command.Parameters.AddWithValue("@AuditStoreId", auditStoreId);
                    command.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);

                    using (var reader = command.ExecuteReader())
                    {
                        while(reader.Read())
                        {
                            // Rows for which CreateFromQueryRunResult2 returns null are skipped
                            // instead of being yielded.
                            var streamingItem = QueryRun.Output.CreateFromQueryRunResult2(ordinal2Column, reader);
                            if(streamingItem != null)
                            {
                                yield return streamingItem;
                            }
                        }
                    }
                }
            }
        }
    }
}
