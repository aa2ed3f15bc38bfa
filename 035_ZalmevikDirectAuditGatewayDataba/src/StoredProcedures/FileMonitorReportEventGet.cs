/*
 * Serves a report of Unix file-monitoring syscall events as a SQL CLR stored procedure, and also
 * calls that same procedure from the client side. The procedure checks the client version and the
 * caller's audit right, then builds one SELECT over SyscallFilemon joined to session tables. It
 * runs the query against the chosen audit store database and streams each row back through the SQL
 * pipe. GetColumns fixes one column order that the SELECT list, the CreateDataRecord metadata and
 * the ordinal map used by Execute all share. Execute resolves the audit store for a database id,
 * calls the procedure and yields rows lazily.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Transactions;
using System.Security.Principal;
using Zalmevik.DirectAudit.Authorization;

using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.GatewayDatabase.Query.StoredProcedures;

using System.Data.SqlClient;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Query;


namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [ContainsStoredProcedure]
    public class FileMonitorReportEventGet
    {
        /// <summary>
        /// FileMonitorReportEventGet stored procedure
        /// </summary>
        /// <param name="clientVersion">Client's version</param>
        /// <param name="user">AQL expression for user name</param>
        /// <param name="machine">AQL expression for client machine</param>
        /// <param name="runAsUser">AQL expression for run-as user</param>
        /// <param name="timeSql">SQL search expression for events captured time</param>
        /// <param name="fileAql">AQL expression for file name search</param>
        /// <param name="accessTypeAql">AQL expression for access type</param>
        /// <param name="result">Event result: Success or Failed, -1 for any</param>
        /// <param name="auditStoreId">AuditStore.Id</param>
        /// <param name="auditDatabaseId">AuditStoreDatabase.Id</param>
        [SqlProcedure(Name = "FileMonitorReportEventGet")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string user, string machine, string runAsUser, 
                                           string timeSql, string fileAql, string accessTypeAql,
                                           int result, 
                                           int auditStoreId, int auditDatabaseId)
        {
            // Check version of procedure
            StoredProcedureHelper.CheckVersion(clientVersion);

            // Built over the context connection, i.e. the calling session; the same object later
            // supplies the authorization predicate and the audit store connection string.
            AccessRight accessorRight = new AccessRight("context connection=true");

            if (!accessorRight.CanPerformAudit)
            {
                // User has no rights to perform auditing
                const byte severity = 127;
                // In RAISERROR the second argument, 16, is the severity; the constant named
                // severity goes in the third, state, position.
                string sql = string.Format("RAISERROR('{0}',16,{1})", "Access Denied", severity);
                using (SqlCommand cmd = SqlHelper.CreateCommand(sql))
                {
                    SqlContext.Pipe.ExecuteAndSend(cmd);
                }
            }
           
            // Restricts rows to audit trails the caller may read in this audit database; it is the
            // first WHERE term, and the filter terms below follow it.
            string authorizedDataPredicate = accessorRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(UnixAudit), false);
            // Built from the same GetColumns array as CreateDataRecord, so the SELECT ordinal i
            // matches record field i.
            string columns = SqlHelper.List(GetColumns());

            // Shared list that each BuildSearchConditionSql call can extend through ref; it is
            // added to the command only after the whole SQL text is built.
            List<SqlParameter> parameters = new List<SqlParameter>();
            string usernameCondition = SearchHelper.BuildSearchConditionSql(SyscallFilemon.UserName, user, "username", ref parameters, true);
            string machineCondition = SearchHelper.BuildSearchConditionSql(SyscallFilemon.MachineName, machine, "machine", ref parameters, true);
            string runAsUserCondition = SearchHelper.BuildSearchConditionSql(SyscallFilemon.EffectiveUserId, runAsUser, "runAsUser", ref parameters, true);

            // Takes no parameter list, so whatever this helper returns goes directly into the SQL
            // text.
            string timeCondition = SearchHelper.BuildTimeSearchConiditionSql(SyscallFilemon.CapturedTime, timeSql, false);

            // File name and access type AQL are turned into predicates by their own factories
            // rather than by the parameterized condition builder.
            string fileNamePredicate = SearchHelper.BuildSearchSql(fileAql, "filename", new UnixSyscallFileNamePredicateFactory());
            string accessTypePredicate = SearchHelper.BuildSearchSql(accessTypeAql, "accesstype", new UnixSyscallFileAccessTypePredicateFactory());
            
            // Left outer joins keep events that lack matching session rows; DISTINCT with TOP caps
            // output at 65536 rows, ordered oldest first. For example, result -1 adds no success
            // filter, while result 1 appends "AND Succeeded = 1".
            string strSql = SqlHelper.Build("SELECT DISTINCT TOP (65536)", columns,
                                            "FROM", typeof(SyscallFilemon),
                                            "LEFT OUTER JOIN", typeof(SessionReviewer), "ON", SyscallFilemon.SessionId, "=", SessionReviewer.SessionId,
                                            "LEFT OUTER JOIN", typeof(Session), "ON", SyscallFilemon.SessionId, "=", Session.SessionId,
                                            "LEFT OUTER JOIN", typeof(Status), "ON", SyscallFilemon.SessionId, "=", Status.SessionId,
                                            "LEFT OUTER JOIN", typeof(Command), "ON", SyscallFilemon.SessionId, "=", Command.SessionId,
                                            "WHERE", authorizedDataPredicate,
                                            usernameCondition,
                                            machineCondition,
                                            runAsUserCondition,
                                            timeCondition,
                                            fileNamePredicate,
                                            accessTypePredicate,
                                            result == -1 ? SqlHelper.Build(string.Empty) : SqlHelper.Build("AND", SyscallFilemon.Succeeded, "=", result),
                                            "ORDER BY", SyscallFilemon.CapturedTime, "ASC");

            // Declared outside the try so finally can close it; resultsAborted tells finally not
            // to end a result set that an exception already broke off.
            SqlConnection cn = null;
            bool resultsAborted = false;
            // One record instance is reused for every row, since PublishDataRecord overwrites all
            // its values each time.
            SqlDataRecord record = CreateDataRecord();
            try
            {
                // Queries the audit store database chosen by auditDatabaseId, not the context
                // connection.
                cn = new SqlConnection(accessorRight.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                cn.Open();
            
                SqlTrace.Trace(cn, "strSql = {0}", strSql);

                // send start
                SqlContext.Pipe.SendResultsStart(record);
                
                using (SqlCommand cmd = SqlHelper.CreateCommand(cn, strSql))
                {
                    {
                        // All SQL parameters gathered by the condition builders above are attached
                        // here, before execution.
                        cmd.Parameters.AddRange(parameters.ToArray());
                    }

                    SqlDataReader reader = cmd.ExecuteReader();
                    try
                    {
                        while (reader.Read())
                        {
                            // Each row is copied into the shared record and sent before the next
                            // Read, so rows stream out without being buffered.
                            PublishDataRecord(reader, record);
                            SqlContext.Pipe.SendResultsRow(record);
                        }
                    }
                    catch (Exception)
                    {
                        // Cancelling first lets the finally block's Close return without reading
                        // the rest of the pending rows.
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
                // Once SendResultsStart has run, the error is rethrown as is and marked aborted,
                // so finally skips SendResultsEnd.
                bool isSendingResults = SqlContext.Pipe.IsSendingResults;
                if (isSendingResults)
                {
                    resultsAborted = true;
                    throw;
                }
                // An SQL error that occurs before any results were started is reported as an
                // embedded error carrying the server's number and message.
                StoredProcedureHelper.RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", ex.Number, ex.Message));
            }
            catch (Exception)
            {
                resultsAborted = true;
                throw;
            }
            finally
            {
                if (cn != null)
                {
                    cn.Close();
                }
                
                // Ends the result set only on a normal finish; aborted sends must not be closed as
                // if complete.
                if (SqlContext.Pipe.IsSendingResults && !resultsAborted)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        /// <summary>
        /// Builds the result-set schema by reading the ColumnAttribute declared on each enum member
        /// returned by GetColumns.
        /// </summary>
        private static SqlDataRecord CreateDataRecord()
        {
            List<SqlMetaData> metaData = new List<SqlMetaData>();

            Enum[] columns = GetColumns();
            for (int index = 0; index < columns.Length; index++)
            {
                // Enum members are fields of their enum type, so reflection by member name reaches
                // the attribute attached to that member.
                System.Reflection.FieldInfo field = columns[index].GetType().GetField(columns[index].ToString());
                ColumnAttribute columnAttribute = System.Attribute.GetCustomAttribute(field, typeof (ColumnAttribute)) as ColumnAttribute;
                
                // Members without a ColumnAttribute add no metadata.
                if (columnAttribute != null)
                {
                    // For decimals, MaxLength is used as precision with scale 0; a decimal without
                    // MaxLength adds no metadata entry.
                    if (columnAttribute.Type == SqlDbType.Decimal)
                    {
                        if (columnAttribute.MaxLength.HasValue)
                        {
                            metaData.Add(new SqlMetaData(SqlHelper.Build(columns[index]).Trim(), columnAttribute.Type, (byte)columnAttribute.MaxLength.Value, 0));
                        }
                    }
                    else
                    {
                        // Non-decimal columns carry a length only when MaxLength is set, otherwise
                        // the type's default metadata is used.
                        metaData.Add(!columnAttribute.MaxLength.HasValue ? new SqlMetaData(SqlHelper.Build(columns[index]).Trim(), columnAttribute.Type)
                            : new SqlMetaData(SqlHelper.Build(columns[index]).Trim(), columnAttribute.Type, (long)columnAttribute.MaxLength.Value));
                    }
                }
            }

            return new SqlDataRecord(metaData.ToArray());
        }

        /// <summary>
        /// Copies the first FieldCount reader columns by ordinal, which relies on the SELECT list
        /// and the record sharing GetColumns' order.
        /// </summary>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record)
        {
            int fieldCount = record.FieldCount;

            object[] values = new object[fieldCount];

            for (int i = 0; i < fieldCount; i++)
            {
                values[i] = reader[i];
            }

            record.SetValues(values);
        }

        /// <summary>
        /// Single source of column order for the SELECT list, the record schema and the ordinal
        /// map.
        /// </summary>
        private static Enum[] GetColumns()
        {
            // order matters, cause publish methods relay on it
            Enum[] columns = new Enum[] 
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
                SyscallFilemon.ParentProcessId
            };

            return columns;
        }

        /// <summary>
        /// Maps each position to its column, e.g. 0 to Id and 3 to CapturedTime, so Execute can
        /// read client-side rows by ordinal.
        /// </summary>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap()
        {
            Dictionary<int, Enum> ordnialToColumnMap = new Dictionary<int, Enum>();

            Enum[] columns = GetColumns();
            for (int i = 0; i < columns.Length; i++ )
            {
                ordnialToColumnMap[i] = columns[i];
            }

            return ordnialToColumnMap;
        }

        /// <summary>
        /// Holds the procedure arguments a client supplies; clientVersion is absent and the audit
        /// store id is looked up by Execute.
        /// </summary>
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

            public Input(string user, string machine, string runAsUser, string timeSql, string fileAql, string accessTypeAql, int result, int auditDatabaseId)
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

        /// <summary>
        /// An iterator, so none of the lookups or the query run until enumeration starts. The
        /// connection stays open until enumeration completes or the enumerator is disposed.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, FileMonitorReportEventGet.Input input)
        {
            int auditStoreId = -1;
            int auditDatabaseId = input.AuditDatabaseId;
            Dictionary<int, Enum> ordinalToColumnMap = GetOrdinalToColumnMap();

            // First resolves which audit store owns the database; a Count of zero or less means no
            // row was found and stops with an exception.
            AuditStoreDatabaseGetByIdV1.Output auditStoreDatabase = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<AuditStoreDatabaseGetByIdV1, AuditStoreDatabaseGetByIdV1.Input, AuditStoreDatabaseGetByIdV1.Output, AuditStoreDatabaseGetByIdV1.Variables>.ExecuteNonQuery(connectionString, new AuditStoreDatabaseGetByIdV1.Input(auditDatabaseId));
            if (auditStoreDatabase.Count <= 0)
            {
                string errorMessage = string.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", auditDatabaseId);
                throw new Exception(errorMessage);
            }

            // Confirms that the owning audit store itself exists before calling the report
            // procedure.
            AuditStoreGetByIdV3.Output auditStore = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.ExecuteNonQuery(connectionString, new AuditStoreGetByIdV3.Input(auditStoreDatabase.AuditStoreId));
            if (auditStore.Count <= 0)
            {
                string errorMessage = string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", auditStoreDatabase.AuditStoreId);
                throw new Exception(errorMessage);
            }

            auditStoreId = auditStoreDatabase.AuditStoreId;

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();

                using (SqlCommand command = SqlHelper.CreateCommand(connection, "FileMonitorReportEventGet", true))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    // Null filters are sent as DBNull so the server receives SQL NULL rather than
                    // a missing parameter.
                    command.Parameters.AddWithValue("@user", (object)input.User ?? DBNull.Value);
                    command.Parameters.AddWithValue("@machine", (object)input.Machine ?? DBNull.Value);
                    command.Parameters.AddWithValue("@runAsUser", (object)input.RunAsUser ?? DBNull.Value);
                    command.Parameters.AddWithValue("@timeSql", (object)input.TimeSql ?? DBNull.Value);
                    command.Parameters.AddWithValue("@fileAql", (object)input.FileAql ?? DBNull.Value);
                    command.Parameters.AddWithValue("@accessTypeAql", (object)input.AccessTypeAql ?? DBNull.Value);
                    // Result is passed unchanged, so -1 keeps the server-side meaning of any
                    // outcome.
                    command.Parameters.AddWithValue("@result", input.Result);
                    command.Parameters.AddWithValue("@auditStoreId", auditStoreId);
                    command.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);

                    SqlDataReader reader = command.ExecuteReader();
                    try
                    {
                        while (reader.Read())
                        {
                            // Each row is converted through the ordinal map built from GetColumns,
                            // matching the order the server procedure selects.
                            yield return QueryRun.Output.CreateFromQueryRunResult2(ordinalToColumnMap, reader);
                        }
                    }
                    finally
                    {
                        // Runs even when the caller stops enumerating early, since disposing the
                        // iterator executes this finally block.
                        reader.Close();
                    }
                }
            }
        }
    }
}
