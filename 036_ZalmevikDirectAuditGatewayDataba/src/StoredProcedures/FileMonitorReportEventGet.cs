/*
 * Runs a filtered report over Unix file-monitor syscall events as a SQL CLR stored procedure, and
 * also lets .NET callers invoke that same procedure. StoredProcedure checks the caller's audit
 * rights, builds one parameterized SELECT from the filter arguments, runs it on the audit store
 * database and streams each row back through SqlContext.Pipe. GetColumns is the single source of
 * column order: the SELECT list, the result record's metadata and the ordinal map used by Execute
 * all derive from it, so their positions line up. Execute looks up the store, calls the procedure
 * over a normal connection and yields one output per row.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Query;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [ContainsStoredProcedure]
    public class FileMonitorReportEventGet
    {
        [SqlProcedure(Name = "FileMonitorReportEventGet")]
        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string user, string machine, string runAsUser, string timeSql, string fileAql, string accessTypeAql, int result, int auditStoreId, int auditDatabaseId)
        {
            StoredProcedureHelper.CheckVersion(clientVersion);

            // The context connection is the caller's own in-process session, so the rights are
            // evaluated for whoever invoked the procedure.
            AccessRight accessRight = new AccessRight("context connection=true");
            if (!accessRight.CanPerformAudit)
            {
                // The byte becomes the RAISERROR state, so the text sent is RAISERROR('Access
                // Denied',16,127); severity 16 reaches the client as an error, and the early
                // return means no result set is started.
                byte errorCode = 127;
                string raiseError = string.Format("RAISERROR('{0}',16,{1})", "Access Denied", errorCode);
                using (SqlCommand command = SqlHelper.CreateCommand(raiseError))
                {
                    SqlContext.Pipe.ExecuteAndSend(command);
                }
                return;
            }

            // This clause restricts rows to audit trails the caller may read for the Unix audit
            // type in this audit database, and it leads the WHERE list.
            var atw = accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(TargetTypes.UnixAudit), false);

            var columns = GetColumns();
            var selectClause = SqlHelper.List(columns);

            // The user, machine and run-as filters add their SqlParameter objects to this list
            // through ref, and the list is attached to the command before it executes, so the
            // parameter names in the SQL text have matching values.
            var paramsList = new List<SqlParameter>();
            var userWhere = SearchHelper.BuildSearchConditionSql(SyscallFilemon.UserName, user, "username", ref paramsList, true);
            var machineWhere = SearchHelper.BuildSearchConditionSql(SyscallFilemon.MachineName, machine, "machine", ref paramsList, true);
            var runAsUserWhere = SearchHelper.BuildSearchConditionSql(SyscallFilemon.EffectiveUserId, runAsUser, "runAsUser", ref paramsList, true);
            // The time and AQL filters are built without the parameter list and contribute only
            // SQL text.
            var timeWhere = SearchHelper.BuildTimeSearchConiditionSql(SyscallFilemon.CapturedTime, timeSql, false);
            var fileWhere = SearchHelper.BuildSearchSql(fileAql, "filename", new PredicateFactory[] { new UnixSyscallFileNamePredicateFactory() });
            var accessTypeWhere = SearchHelper.BuildSearchSql(accessTypeAql, "accesstype", new PredicateFactory[] { new UnixSyscallFileAccessTypePredicateFactory() });
            // A result of -1 switches the outcome filter off and adds nothing; any other value
            // adds its own leading AND, so 0 gives "AND Succeeded = 0" and 1 gives "AND Succeeded
            // = 1".
            var resultWhere = result == -1 ? SqlHelper.Build(string.Empty) : SqlHelper.Build("AND", SyscallFilemon.Succeeded, "=", result);

            // DISTINCT removes identical rows when a session id matches more than one row in a
            // joined table, TOP (65536) caps the result size, and ordering by captured time
            // returns events oldest first.
            string querySql = SqlHelper.Build(
                "SELECT DISTINCT TOP (65536)", selectClause, 
                "FROM", typeof(SyscallFilemon),
                "LEFT OUTER JOIN", typeof(SessionReviewer), "ON", SyscallFilemon.SessionId, "=", SessionReviewer.SessionId, 
                "LEFT OUTER JOIN", typeof(Session), "ON", SyscallFilemon.SessionId, "=", Session.SessionId,
                "LEFT OUTER JOIN", typeof(Status), "ON", SyscallFilemon.SessionId, "=", Status.SessionId,
                "LEFT OUTER JOIN", typeof(Command), "ON", SyscallFilemon.SessionId, "=", Command.SessionId,
                "WHERE", atw, userWhere, machineWhere, runAsUserWhere, timeWhere, fileWhere, accessTypeWhere, resultWhere,
                "ORDER BY", SyscallFilemon.CapturedTime, "ASC");

            SqlConnection connection = null;
            bool exceptionThrown = false;

            // The record is built once and reused, with each row's values overwritten in place
            // before it is sent.
            var record = CreateDataRecord();
            try
            {
                // The query runs on a separate connection to the audit store database chosen by
                // auditDatabaseId, not on the context connection.
                connection = new SqlConnection(accessRight.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                connection.Open();
                SqlTrace.Trace(connection, "strSql = {0}", querySql);
                // The result set is opened before the query runs, so any failure after this point
                // happens while results are being sent, which the catch and finally blocks below
                // depend on.
                SqlContext.Pipe.SendResultsStart(record);

                using (SqlCommand command = SqlHelper.CreateCommand(connection, querySql))
                {
                    command.Parameters.AddRange(paramsList.ToArray());
                    SqlDataReader reader = command.ExecuteReader();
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
                        // Cancelling first stops the server from producing the remaining rows;
                        // otherwise closing the reader in finally would read through them.
                        command.Cancel();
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
                // When a result set is already open, the exception is rethrown as it is; only
                // failures before that point, such as opening the connection, become an embedded
                // error carrying the SQL error number and message.
                if (SqlContext.Pipe.IsSendingResults)
                {
                    exceptionThrown = true;
                    throw;
                }
                StoredProcedureHelper.RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", ex.Number, ex.Message));
            }
            catch (Exception)
            {
                exceptionThrown = true;
                throw;
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                }

                // The result set is closed only on the normal path; after an exception it is left
                // open and the rethrown error ends the call.
                if (SqlContext.Pipe.IsSendingResults && !exceptionThrown)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }


        /// <summary>
        /// Create a data record for the result set that the stored procedure sends back to SQL.
        /// This method creates the record's structure based on the output columns deduced from 
        /// the GetColumns method.
        /// </summary>
        /// <returns>A data record for the result set.</returns>
        private static SqlDataRecord CreateDataRecord()
        {
            List<SqlMetaData> columnMetadata = new List<SqlMetaData>();
            Enum[] columns = GetColumns();

            foreach (Enum column in columns)
            {
                // Each enum member is a field of its enum type, so reflection on the member name
                // finds the ColumnAttribute that holds its SQL type and length.
                FieldInfo info = column.GetType().GetField(column.ToString());
                ColumnAttribute metadata =
                    Attribute.GetCustomAttribute(info, typeof(ColumnAttribute)) as ColumnAttribute;
                // A member without ColumnAttribute adds no column to the record.
                if (metadata != null)
                {
                    // The SqlMetaData constructor has overloads for each type of SQL
                    // data type for creation of string, fixed length, or unique types.
                    // Use the type field in each columnAttribute object to test for 
                    // the type of column and create the correct SqlMetaData object.
                    if (metadata.Type == SqlDbType.Decimal)
                    {
                        // decimals include a precision field  
                        // NOTE: zero is passed as scale which may result in truncation
                        if (metadata.MaxLength != null)
                        {
                            // For decimals, MaxLength is used as the precision and cast to a byte.
                            columnMetadata.Add(new SqlMetaData(
                            SqlHelper.Build(column).Trim(),
                            metadata.Type,
                            (byte)(metadata.MaxLength.Value),
                            0));
                        }
                    }
                    else
                    {
                        columnMetadata.Add((metadata.MaxLength != null) ?
                            new SqlMetaData(SqlHelper.Build(column).Trim(), metadata.Type, metadata.MaxLength.Value) :
                            new SqlMetaData(SqlHelper.Build(column).Trim(), metadata.Type));
                    }
                }
            }

            return new SqlDataRecord(columnMetadata.ToArray());
        }

        /// <summary>
        /// Values are copied by ordinal for the record's field count only, which relies on the
        /// SELECT list and the record metadata both following GetColumns order.
        /// </summary>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record)
        {
            int count = record.FieldCount;
            var values = new object[count];
            for (int i = 0; i < count; i++)
            {
                values[i] = reader[i];
            }
            record.SetValues(values);
        }

        /// <summary>
        /// The order here fixes every column's ordinal, for example 0 for Id and 3 for
        /// CapturedTime, in the query, the record and the ordinal map.
        /// </summary>
        private static Enum[] GetColumns()
        {
            var columns = new Enum[]
            {
                SyscallFilemon.Id,
                SyscallFilemon.UserName,
                SyscallFilemon.MachineName,
                SyscallFilemon.CapturedTime,
                SyscallFilemon.FileName,
                SyscallFilemon.Command,
                SyscallFilemon.RunAsUserName,
                SyscallFilemon.AccessType,
                SyscallFilemon.ExitCode,
                SyscallFilemon.Succeeded,
                SyscallFilemon.WorkingDirectory,
                SyscallFilemon.SessionId,
                SyscallFilemon.GroupId,
                SyscallFilemon.EffectiveUserId,
                SyscallFilemon.SyscallName,
                SyscallFilemon.ProcessId,
                SyscallFilemon.ParentProcessId,
            };

            return columns;
        }

        /// <summary>
        /// Maps each reader ordinal to its column enum, for example 0 to Id and 16 to
        /// ParentProcessId, so output rows can be built by column rather than by position.
        /// </summary>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap()
        {
            var map = new Dictionary<int, Enum>();
            Enum[] columns = GetColumns();
            int count = columns.Length;
            for (int i = 0; i < count; i++)
            {
                map[i] = columns[i];
            }

            return map;
        }

        /// <summary>
        /// Because this method is an iterator, none of its work, including the two lookups, the
        /// connection and the query, runs until the caller starts enumerating. The connection is
        /// closed when enumeration finishes or the enumerator is disposed.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, Input input)
        {
            Dictionary<int, Enum> ordinalToColumnMap = GetOrdinalToColumnMap();

            int samAccountType = -1;
            int auditStoreId = input.AuditDatabaseId;
            // The audit database record is looked up first to get the id of the audit store that
            // owns it, and a count of zero or less raises an exception that names the id.
            var databaseResult = StoredProcedure<AuditStoreDatabaseGetByIdV1, AuditStoreDatabaseGetByIdV1.Input, AuditStoreDatabaseGetByIdV1.Output, AuditStoreDatabaseGetByIdV1.Variables>.ExecuteNonQuery(connectionString, new AuditStoreDatabaseGetByIdV1.Input (auditStoreId));
            if (databaseResult.Count <= 0)
            {
                string message = string.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", auditStoreId);
                throw new Exception(message);
            }

            // This lookup only confirms that the owning store exists; its result is used just for
            // the count check.
            var storeResult = StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.ExecuteNonQuery(connectionString, new AuditStoreGetByIdV3.Input(databaseResult.AuditStoreId));
            if (storeResult.Count <= 0)
            {
                string message = string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", databaseResult.AuditStoreId);
                throw new Exception(message);
            }

            // The owning store id found above is what is sent as @auditStoreId.
            samAccountType = databaseResult.AuditStoreId;

            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();

                // This calls the CLR procedure above by name, so the filters are applied and the
                // rights are checked on the server side.
                using (var command = SqlHelper.CreateCommand(connection, "FileMonitorReportEventGet", true))
                {
                    command.CommandType = CommandType.StoredProcedure;

                    // Null filter strings are sent as DBNull, since AddWithValue needs a value
                    // object for each parameter.
                    command.Parameters.AddWithValue("@user", (object)input.User ?? DBNull.Value);
                    command.Parameters.AddWithValue("@machine", (object)input.Machine ?? DBNull.Value);
                    command.Parameters.AddWithValue("@runAsUser", (object)input.RunAsUser ?? DBNull.Value);
                    command.Parameters.AddWithValue("@timeSql", (object)input.TimeSql ?? DBNull.Value);
                    command.Parameters.AddWithValue("@fileAql", (object)input.FileAql ?? DBNull.Value);
                    command.Parameters.AddWithValue("@accessTypeAql", (object)input.AccessTypeAql ?? DBNull.Value);
                    command.Parameters.AddWithValue("@result", input.Result);
                    command.Parameters.AddWithValue("@auditStoreId", samAccountType);
                    command.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);

                    var reader = command.ExecuteReader();
                    try
                    {
                        while (reader.Read())
                        {
                            // Rows are yielded one at a time while the reader is open, so the
                            // connection stays open until the caller stops iterating.
                            yield return QueryRun.Output.CreateFromQueryRunResult2(ordinalToColumnMap, reader);
                        }
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
            }
        }

        public struct Input
        {
            public string User;
            public string Machine;
            public string RunAsUser;
            public string TimeSql;
            public string FileAql;
            public string AccessTypeAql;
            public int Result;
            public int AuditDatabaseId;

            public Input(
                string user,
                string machine,
                string runAsUser,
                string timeSql,
                string fileAql,
                string accessTypeAql,
                int result,
                int auditDatabaseId
                )
            {
                this.User = user;
                this.Machine = machine;
                this.RunAsUser = runAsUser;
                this.TimeSql = timeSql;
                this.FileAql = fileAql;
                this.AccessTypeAql = accessTypeAql;
                this.Result = result;
                this.AuditDatabaseId = auditDatabaseId;
            }
        }
    }
}
