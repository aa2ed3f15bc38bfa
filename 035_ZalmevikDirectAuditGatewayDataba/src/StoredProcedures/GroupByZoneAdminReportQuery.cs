/*
 * Produces a grouped admin report, both as a SQL CLR stored procedure and as a client-side caller
 * of that procedure. On the server, StoredProcedure checks the client version and access rights,
 * then builds a SELECT DISTINCT of either user name or machine. The rows come from audit trail
 * events joined through categories to products, filtered by readable audit trails, a fixed product
 * and category, and the search conditions, and are streamed over SqlContext.Pipe as one-column
 * records. On the client, Execute resolves the audit store database and audit store through two
 * lookup procedures, calls this procedure by name and yields each row. GetColumns feeds both the
 * record schema and the ordinal map, so the server's record layout and the client's row mapping
 * agree.
 */
using System;
using Microsoft.SqlServer.Server;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.DataTransferObjects.AccessRights;
using System.Reflection;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;


namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [Obsolete("19.73.0.0")]
    [ContainsStoredProcedure]
    public class GroupByZoneAdminReportQuery
    {
        /// <summary>
        /// Client-side arguments for Execute; GroupBy chooses the reported column and the other
        /// fields are passed on as procedure parameters.
        /// </summary>
        public struct Input
        {
            public string User;
            public string Machine;
            public string TimeSql;
            public string GroupBy;
            public int AuditDatabaseId;

            public Input
            (
                string user
                , string machine
                , string timeSql
                , string groupBy
                , int auditDatabaseId
            )
            {
                User = user;
                Machine = machine;
                TimeSql = timeSql;
                GroupBy = groupBy;
                AuditDatabaseId = auditDatabaseId;
            }

        }

        private const string ZALMEVIK_SUITE_PRODUCTNAME = "Zalmevik Suite";
        private const string ZalmevikConfig_CATEGORY = "Zalmevik Configuration";
        /// <summary>
        /// The comparison is exact and case-sensitive: "User" yields Username, while anything else,
        /// including "user", null or an empty string, yields Machine.
        /// </summary>
        private static Enum[] GetColumns(string groupBy)
        {
            if (groupBy == "User")
                return new Enum[]{AuditTrailEvent.Username};
            else
                return new Enum[]{AuditTrailEvent.Machine};
        }

          /*
        * Stored Procedure: GroupByZoneAdminReportQuery
        * Parameter:
        *              @user,
        *              @machine,
        *              @timeSql,
        *              @groupby
        *
        * Descripion:
        *         Query database for Admin Report
        *
        */
        [ StoredProcedure
            (
                ExecuteAs = WellKnownSidType.LocalSystemSid,
                ExecuteBy = "user"
            )]
        [SqlProcedure(Name = "GroupByZoneAdminReportQuery")]
        public static void StoredProcedure(string clientVersion,
                                            string user , string machine,
                                            string timeSql, string groupBy, int auditStoreId, int auditDatabaseId)
        {
            // The client version is checked before any access check or query is run.
            StoredProcedureHelper.CheckVersion( clientVersion );
            var accessRight = new AccessRight( "context connection=true" );
            // Access is refused only when both rights are missing; holding either one is enough to
            // run the report.
            if(!accessRight.CanPerformAudit && !accessRight.CanManageAuditRole)
            {
                // The value 127 becomes the RAISERROR state, with severity 16; the message is a
                // fixed literal, so no quote escaping is needed here.
                byte err = (byte)127;
                string errorSql = string.Format( "RAISERROR('{0}',16,{1})",
                                               "Access denied.", err);
                using(SqlCommand comm = SqlHelper.CreateCommand( errorSql ))
                {
                    SqlContext.Pipe.ExecuteAndSend( comm );
                }
                // The denial reaches the caller as a RAISERROR sent through the pipe rather than
                // as a thrown exception, and no result set is started.
                return;
            }

           // Clauses are built separately for Windows and Unix audit trails and then OR'ed, so an
           // event in a trail readable under either type qualifies.
           string windowWhere = accessRight.GetAuditTrailsWhereClause( auditDatabaseId, AuditTrailRight.Read,
                                                     typeof(WindowsAudit), true );
           string unixWhere = accessRight.GetAuditTrailsWhereClause( auditDatabaseId, AuditTrailRight.Read,
                                                     typeof(UnixAudit), true );
           // The enclosing parentheses keep the OR from binding with the AND conditions that
           // follow it in the WHERE clause.
           string auditWhere = "(" + windowWhere + "OR" + unixWhere + ")";
            // Collects the SqlParameters that the search builders append by ref; they are attached
            // to the command just before it executes.
            List< SqlParameter >  parasList = new List< SqlParameter >();

            // Both the user and machine filters apply whatever groupBy is; groupBy only chooses
            // which column is returned.
            string userSearchCondition = SearchHelper.BuildSearchConditionSql(AuditTrailEvent.Username, user, "username", ref parasList, true);
            string machineSearchCondition = SearchHelper.BuildSearchConditionSql(AuditTrailEvent.Machine, machine, "machine", ref parasList, true);

            // No parameter list is passed for the time condition, so anything it contributes is
            // embedded directly in the SQL text.
            string timeSearchCondition = SearchHelper.BuildTimeSearchConiditionSql(AuditTrailEvent.EventTime, timeSql, false);

            // DISTINCT returns each user or machine once. The join chain runs event, base event,
            // event strings, category, product, so only events under the fixed product and
            // category names survive.
            string strSql = SqlHelper.Build("(SELECT","DISTINCT",
                                            groupBy == "User" ?
                                            SqlHelper.Build(AuditTrailEvent.Username)
                                            : SqlHelper.Build(AuditTrailEvent.Machine),
                                            "FROM",
                                        typeof(AuditTrailEvent), "INNER JOIN",  typeof(BaseAuditTrailEvent),
                                        "ON", BaseAuditTrailEvent.Id, "=", AuditTrailEvent.Id,
                                        "INNER JOIN",  typeof(AuditEventStrings),
                                        "ON", AuditEventStrings.Id, "=", BaseAuditTrailEvent.Id,
                                        "INNER JOIN",  typeof(AuditTrailCategory),
                                        "ON",  AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID,
                                        "INNER JOIN",  typeof(AuditTrailProduct),
                                        "ON",  AuditTrailProduct.ProductID , "=", AuditTrailCategory.ProductID,
                                        "WHERE", auditWhere ,
                                        "AND", AuditTrailProduct.Name, "=", string.Format("'{0}'", ZALMEVIK_SUITE_PRODUCTNAME),
                                        "AND", AuditTrailCategory.Category, "=", string.Format("'{0}'", ZalmevikConfig_CATEGORY),
                                        userSearchCondition, machineSearchCondition,
                                        timeSearchCondition, ")");
            {

                SqlConnection conn = null;
                // Records whether an exception is propagating, so the finally block does not call
                // SendResultsEnd on an aborted stream.
                bool hasError = false;

                // The record is built once with the one-column schema for groupBy and is refilled
                // and resent for every row.
                SqlDataRecord record = CreateDataRecord(groupBy);
                try
                {
                    // The query runs on the audit store database connection resolved for
                    // auditDatabaseId, not on the context connection.
                    conn = new SqlConnection(accessRight.GetAuditStoreDatabaseConnectionStringById( auditDatabaseId ));
                    conn.Open();
                    SqlTrace.Trace(conn, "strSql = {0}", strSql );
                    // The result set is opened before the query executes; from here on
                    // IsSendingResults is true, which decides how errors are handled below.
                    SqlContext.Pipe.SendResultsStart( record );

                    using ( SqlCommand comm = SqlHelper.CreateCommand(conn, strSql) )
                    {
                        comm.Parameters.AddRange( parasList.ToArray() );

                        var reader = comm.ExecuteReader();

                        try
                        {
                            while ( reader.Read() )
                            {
                                PublishDataRecord( reader, record, conn );
                                SqlContext.Pipe.SendResultsRow( record );
                            }
                        }
                        catch (Exception)
                        {
                            // Cancelling before the reader is closed in the finally block stops
                            // the server from sending the remaining rows.
                            comm.Cancel();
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
                    // Once results have started, the error cannot be sent as a RAISERROR through
                    // the pipe, so it is rethrown. Before that point it is converted, for example
                    // error 547 becomes the text "547 - " followed by the message.
                    if( SqlContext.Pipe.IsSendingResults )
                    {
                        hasError = true;
                        throw;
                    }

                    RaiseError( ErrorState.EmbeddedError,
                                string.Format( "{0} - {1}", ex.Number, ex.Message ) );
                }
                catch (Exception)
                {
                    hasError = true;
                    throw;
                }
                finally
                {
                    if ( conn != null )
                        conn.Close();
                    // The result set is ended only when no error is propagating; if the failure
                    // came before SendResultsStart, IsSendingResults is false and nothing is sent.
                    if (SqlContext.Pipe.IsSendingResults && !hasError)
                    {
                        SqlContext.Pipe.SendResultsEnd();
                    }
                }
            }
        }

        private static void RaiseError
        (
            ErrorState error,
            string msg
        )
        {
            // The ErrorState value, cast to a byte, becomes the RAISERROR state argument.
            string err = ((byte)error).ToString();

            // Single quotes in msg are doubled, so a message such as it's stays a valid T-SQL
            // string literal.
            string strSql =
            SqlHelper.Build
            (
                "RAISERROR (",
                string.Format("'{0}'",msg.Replace("'","''")), ",16,", err, ")"
            );
            using(SqlCommand comm = SqlHelper.CreateCommand( strSql ))
            {
                SqlContext.Pipe.ExecuteAndSend( comm );
            }
        }

        private static SqlDataRecord CreateDataRecord( string groupBy )
        {
            var list = new List<SqlMetaData>();
            Enum[] cols = GetColumns(groupBy);
            foreach (Enum col in cols)
            {
                // The ColumnAttribute is read by reflection from the enum field named by the
                // column value.
                FieldInfo fi = col.GetType().GetField( col.ToString() );
                ColumnAttribute ca =
                Attribute.GetCustomAttribute(fi, typeof(ColumnAttribute))
                        as ColumnAttribute;
                // Columns without a ColumnAttribute add no field, so the record can end up with
                // fewer fields than GetColumns returns.
                if( ca != null )
                {
                    // Decimal metadata needs a precision: MaxLength is used as the precision with
                    // scale 0, and a decimal column without MaxLength is dropped.
                    if( ca.Type == SqlDbType.Decimal )
                    {
                        if( ca.MaxLength != null )
                        {
                            list.Add(new SqlMetaData(SqlHelper.Build(col).Trim(), ca.Type, (Byte)ca.MaxLength.Value,
                                                  0));
                        }
                        continue;
                    }
                    // Other types use their MaxLength when it is set, for example a 256-length
                    // string column, and the type's default metadata otherwise.
                    list.Add(ca.MaxLength == null ?
                           new SqlMetaData(SqlHelper.Build(col).Trim(), ca.Type) :
                           new SqlMetaData(SqlHelper.Build(col).Trim(), ca.Type, (long)ca.MaxLength.Value));
                }
            }

            return new SqlDataRecord(list.ToArray());
        }

        private static void PublishDataRecord(
                SqlDataReader reader,
                SqlDataRecord record,
                SqlConnection conn )
        {
            // Values are copied by ordinal, so reader column i must line up with record field i;
            // the DISTINCT query selects exactly the one column the record describes.
            int fieldCount = record.FieldCount;
            SqlTrace.Trace(conn, "numRecordField = {0}",
                           fieldCount );
            var values = new object[fieldCount];
            for( int iRecord = 0; iRecord < fieldCount; iRecord++ )
            {
                values[iRecord] = reader[iRecord];
                SqlTrace.Trace( conn, "iRecord={0} value={1} type={2}",
                                iRecord, values[iRecord], values[iRecord].GetType() );
            }
            record.SetValues( values );
        }

        /// <summary>
        /// Maps each ordinal to its column; for example "User" gives {0: Username}, which is how
        /// row values are read back in Execute.
        /// </summary>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap(string groupBy)
        {
            var map = new Dictionary<int, Enum>();
            Enum[] cols = GetColumns(groupBy);
            int count = cols.Length;

            for (int i = 0; i < count; i++)
            {
                map[i] = cols[i];
            }

            return map;
        }

        /// <summary>
        /// Because this is an iterator, nothing runs until enumeration begins, and the connection
        /// and reader stay open until enumeration finishes or the enumerator is disposed.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute( string connectionString, Input input)
        {

                // auditStoreId is set only after both lookups succeed; the server procedure's
                // filtering relies on auditDatabaseId.
                int auditStoreId = -1;
                int auditDatabaseId = input.AuditDatabaseId;
                Dictionary<int, Enum> map = GetOrdinalToColumnMap(input.GroupBy);


                // Resolves the audit store database to its owning audit store id; a Count of zero
                // means no match and raises an exception.
                AuditStoreDatabaseGetByIdV1.Output output =
                                                       StoredProcedure<AuditStoreDatabaseGetByIdV1, AuditStoreDatabaseGetByIdV1.Input,
                                            AuditStoreDatabaseGetByIdV1.Output, AuditStoreDatabaseGetByIdV1.Variables>.ExecuteNonQuery(
                                                             connectionString, new AuditStoreDatabaseGetByIdV1.Input(auditDatabaseId)
                                                           );
                if (output.Count <= 0)
                {
                    var error = string.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", auditDatabaseId);
                    throw new Exception(error);
                }

                // Confirms that the owning audit store exists before the report procedure is
                // called.
                AuditStoreGetByIdV3.Output sp2 =
                                        StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input,
                                        AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.ExecuteNonQuery(
                                                    connectionString, new AuditStoreGetByIdV3.Input(output.AuditStoreId)
                                                  );
                if (sp2.Count <= 0)
                {
                    var error = string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", output.AuditStoreId);
                    throw new Exception(error);
                }
                auditStoreId = output.AuditStoreId;

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                connection.Open();

                // Calls the server-side procedure by name, and the parameters below are bound to
                // its arguments by name.
                using (SqlCommand command = SqlHelper.CreateCommand(connection, "GroupByZoneAdminReportQuery", true))
                {
                    command.CommandType = CommandType.StoredProcedure;

                    //user
                    command.Parameters.AddWithValue("@user", input.User);
                    //machine
                    command.Parameters.AddWithValue("@machine", input.Machine);
                    //timeSql
                    command.Parameters.AddWithValue("@timeSql", input.TimeSql);

                    // Sent as-is, so the server applies the same exact "User" comparison that
                    // GetColumns uses here.
                    command.Parameters.AddWithValue("@groupby", input.GroupBy);
                    //auditStoreId
                    command.Parameters.AddWithValue("@AuditStoreId", auditStoreId);
                    //auditStoreDatabaseId
                    command.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);

                    using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Each row is converted through the ordinal map and yielded as it is read,
                        // so rows are not buffered.
                        var tmpOutput = QueryRun.Output.CreateFromQueryRunResult2(map, reader);
                        yield return tmpOutput;
                    } // end of while (reader.Read())
                    }
                } // end of Using statement
            } // end of Using statement

        } // end of Function Body
    }
}
