namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Microsoft.SqlServer.Server;
    using OutputRow = QueryRun.Output;

    /// <summary>
    /// Searches for Monitored Unix Commands that match specific criteria and returns for review.
    /// </summary>
    public partial class MonitoredCommandReportEventGet
    {
        #region Input

        /// <summary>
        /// Input parameters for MonitoredCommandReportEventGet.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Username to search for
            /// </summary>
            public string User;
            /// <summary>
            /// Machine name to search for
            /// </summary>
            public string Machine;
            /// <summary>
            /// Use this to search by username of the account that process run as
            /// </summary>
            public string RunAsUser;
            /// <summary>
            /// Limits the sessions acccordingly with the timeSql given
            /// </summary>
            public string TimeSql;
            /// <summary>
            /// Limits the sessions acccordingly with the command filter
            /// </summary>
            public string CommandAql;
            /// <summary>
            /// 0 means failure, 1 means success, -1 means both of them
            /// </summary>
            public int Result;
            /// <summary>
            /// The target auditDatabase that we need capture command.
            /// </summary>
            public int AuditDatabaseId;

            /// <summary>
            /// Constructor for Input.
            /// </summary>
            /// <param name="user">Username to search for</param>
            /// <param name="machine">Machine name to search for</param>
            /// <param name="runAsUser">Use this to search by username of the account that process run as</param>
            /// <param name="timeSql">Limits the sessions acccordingly with the timeSql given</param>
            /// <param name="commandAql">Limits the sessions acccordingly with the command filter</param>
            /// <param name="result">0 means failure, 1 means success, -1 means both of them</param>
            /// <param name="auditDatabaseId">The target auditDatabase that we need capture command.</param>
            public Input(string user, string machine, string runAsUser, string timeSql, string commandAql, int result, int auditDatabaseId)
            {
                this.User = user;
                this.Machine = machine;
                this.RunAsUser = runAsUser;
                this.TimeSql = timeSql;
                this.CommandAql = commandAql;
                this.Result = result;
                AuditDatabaseId = auditDatabaseId;
            }
        }
        #endregion

        #region Execute

        /// <summary>
        /// Searches for Monitored Unix Commands that match specific criteria and returns for review.
        /// </summary>
        /// <param name="connectionString">Linked server connection string.</param>
        /// <param name="input">Input parameters for MonitoredCommandReportEventGet.</param>
        /// <returns>Rows from the result set.</returns>
        /// <remarks>
        /// You must iterate over this <see cref="System.Collections.Generic.IEnumerable{OutputRow}"/> to initiate the
        /// stored procedure execute. Simply calling this method will not execute the stored procedure.
        /// </remarks>
        public static IEnumerable<OutputRow> Execute(string connectionString,
            Input input
        )
        {
            // This is an iterator, so neither the lookups nor the procedure call run until the
            // caller starts enumerating.
            var auditDatabaseId = input.AuditDatabaseId;
            var ordinalToColumnMap = GetOrdinalToColumnMap();

            {
                // The audit store database must exist on the server behind connectionString. An
                // empty result throws, and the message names the requested id.
                var auditDatabase = StoredProcedure<AuditStoreDatabaseGetByIdV1,AuditStoreDatabaseGetByIdV1.Input,AuditStoreDatabaseGetByIdV1.Output,AuditStoreDatabaseGetByIdV1.Variables>.ExecuteNonQuery(connectionString,new AuditStoreDatabaseGetByIdV1.Input(auditDatabaseId));
                {
                    if (0 >= auditDatabase.Count)
                    {
                        string errorMessage = string.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", auditDatabaseId);
                        throw new Exception(errorMessage);
                    }

                    // The audit store is looked up by the store id stored on the database row, not
                    // by a caller value. It is only checked for existence here.
                    var auditStore = StoredProcedure<AuditStoreGetByIdV3,AuditStoreGetByIdV3.Input,AuditStoreGetByIdV3.Output,AuditStoreGetByIdV3.Variables>.ExecuteNonQuery(connectionString,new AuditStoreGetByIdV3.Input(auditDatabase.AuditStoreId));
                    {
                        if (auditStore.Count <= 0)
                        {
                            string errorMessage = string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", auditDatabase.AuditStoreId);
                            throw new Exception(errorMessage);
                        }

                        // The store id passed to the procedure comes from the database row,
                        // keeping it consistent with auditDatabaseId.
                        var auditStoreId = auditDatabase.AuditStoreId;

                        // The connection and reader stay open while the caller iterates. They are
                        // disposed when enumeration ends or the enumerator is disposed.
                        using (var sqlConnection = new SqlConnection(connectionString))
                        {
                            sqlConnection.Open();
                            using (var command = SqlHelper.CreateCommand(sqlConnection,"MonitoredCommandReportEventGet",true))
                            {
                                // Set explicitly so the name is executed as a stored procedure
                                // with named parameters.
                                command.CommandType = CommandType.StoredProcedure;
                                command.Parameters.AddWithValue("@user",input.User);
                                command.Parameters.AddWithValue("@machine",input.Machine);
                                command.Parameters.AddWithValue("@runAsUser",input.RunAsUser);
                                command.Parameters.AddWithValue("@timeSql",input.TimeSql);
                                command.Parameters.AddWithValue("@commandAql",input.CommandAql);
                                command.Parameters.AddWithValue("@result",input.Result);
                                command.Parameters.AddWithValue("@auditStoreId",auditStoreId);
                                command.Parameters.AddWithValue("@auditDatabaseId",input.AuditDatabaseId);
                                using (var reader = command.ExecuteReader())
                                {
                                    // Each row is converted through the ordinal map, so reader
                                    // column i is read as GetColumns()[i].
                                    while (reader.Read())
                                        yield return OutputRow.CreateFromQueryRunResult2(ordinalToColumnMap,reader);
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
