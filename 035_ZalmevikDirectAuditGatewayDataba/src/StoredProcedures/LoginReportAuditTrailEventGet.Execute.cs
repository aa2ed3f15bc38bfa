/*
 * Looks up the audit database by id, and then its audit store, throwing when either lookup reports
 * a count of zero or less. It then calls the LoginReportAuditTrailEventGet stored procedure with
 * the caller's filters and the resolved store id. Each returned row is yielded as a
 * QueryRun.Output built through the ordinal-to-column map from GetColumns. Because Execute is an
 * iterator, the lookups and the query run only when enumeration starts, and the connection stays
 * open until enumeration ends or the enumerator is disposed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Audit Tool Event Retrieval Stored Procedure
    /// </summary>
    public partial class LoginReportAuditTrailEventGet
    {
        #region Input, Output, Variables parameter structures
        /// <summary>
        /// Carries the search filters and the audit database id that Execute forwards unchanged as
        /// stored procedure parameters.
        /// </summary>
        public struct Input
        {

            public string User;
            public string Machine;
            public string TimeSql;
            public string EventIds_DZWin;
            public bool Category_DAWin;
            public string EventIds_DAWin;
            public int AuditDatabaseId;

            public Input(string user, string machine, string eventIds_DZWin, bool category_DAWin, string eventIds_DAWin, string timeSql, int auditDatabaseId)
            {
                this.User = user;
                this.Machine = machine;
                this.TimeSql = timeSql;
                this.EventIds_DZWin = eventIds_DZWin;
                this.Category_DAWin = category_DAWin;
                this.EventIds_DAWin = eventIds_DAWin;
                this.AuditDatabaseId = auditDatabaseId;
            }
        }
	        #endregion

	    /// <summary>
	    /// Gets the specified audit trails out of multiple audit store database
	    /// using loose performance physical database schema.
	    /// </summary>
        /// <param name="connectionString">Connection string of the database hosting the stored procedure</param>
        /// <param name="input">Search conditions and the Audit Database ID</param>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, LoginReportAuditTrailEventGet.Input input)
        {
            int auditStoreId = -1;
            int auditDatabaseId = input.AuditDatabaseId;

            // The map gives positions 0 to 3 for Username, Machine, EventTime and EventID, in the
            // same order the stored procedure selects them.
            var columnMap = LoginReportAuditTrailEventGet.GetOrdinalToColumnMap();
            var supportedVersion = StoredProcedure<AuditStoreDatabaseGetByIdV1, AuditStoreDatabaseGetByIdV1.Input, AuditStoreDatabaseGetByIdV1.Output, AuditStoreDatabaseGetByIdV1.Variables>.ExecuteNonQuery(connectionString, new AuditStoreDatabaseGetByIdV1.Input(auditDatabaseId));
            // A count of zero or less means the database id was not found, so the store id cannot
            // be resolved and the search cannot run.
            if (supportedVersion.Count <= 0)
            {
                string errorMessage2 = string.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", auditDatabaseId);
                throw new Exception(errorMessage2);
            }
            // The store lookup only checks that the store exists; its result is not used beyond
            // this count check.
            var defaultStore = StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.ExecuteNonQuery(connectionString, new AuditStoreGetByIdV3.Input(supportedVersion.AuditStoreId));
            if (defaultStore.Count <= 0)
            {
                string errorMessage = string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", supportedVersion.AuditStoreId);
                throw new Exception(errorMessage);
            }
            // The -1 placeholder never reaches the query, because both failed lookups throw before
            // this point.
            auditStoreId = supportedVersion.AuditStoreId;

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                using (SqlCommand command = SqlHelper.CreateCommand(connection, "LoginReportAuditTrailEventGet", true))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@user", input.User);
                    command.Parameters.AddWithValue("@machine", input.Machine);
                    command.Parameters.AddWithValue("@eventIds_DZWin", input.EventIds_DZWin);
                    command.Parameters.AddWithValue("@category_DAWin", input.Category_DAWin);
                    command.Parameters.AddWithValue("@eventIds_DAWin", input.EventIds_DAWin);
                    command.Parameters.AddWithValue("@timeSql", input.TimeSql);

                    // The store id comes from the database lookup, not from the input, so the
                    // caller only has to supply the database id.
                    command.Parameters.AddWithValue("@AuditStoreId", auditStoreId);
                    command.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The map tells the factory which column each reader ordinal holds, so
                            // the procedure's column order must match GetColumns.
                            var output = QueryRun.Output.CreateFromQueryRunResult2(columnMap, reader);
                            yield return output;
                        }
                    }
                }
            }
        }
    }
}
