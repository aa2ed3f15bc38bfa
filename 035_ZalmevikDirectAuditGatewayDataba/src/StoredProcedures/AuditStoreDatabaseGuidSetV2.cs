/*
 * Sets the identifying GUID of an audit store database the same way AuditStoreDatabaseGuidSet
 * does, but first requires permission to manage the audit store given by auditStoreId. The order
 * is client version check, then permission check, then a direct connection to the named server and
 * database and a call to its DatabaseGuidSet procedure with the GUID. The audit store id is used
 * only for the permission check and is not sent to the target database. Nothing is returned, so
 * Output is empty.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [Obsolete]
    public partial class AuditStoreDatabaseGuidSetV2 : GatewayStoredProcedure<AuditStoreDatabaseGuidSetV2, AuditStoreDatabaseGuidSetV2.Input, AuditStoreDatabaseGuidSetV2.Output, AuditStoreDatabaseGuidSetV2.Variables>
    {
        #region Input/Output definition

        public struct Input
        {
            [InputMapping(0)]
            public string ServerName;

            [InputMapping(1)]
            public string DatabaseName;

            [InputMapping(2)]
            public System.Guid Guid;

            /// <summary>
            /// AuditStoreId is mapped at index 3, after the GUID, matching the order of Variables
            /// and of the procedure's arguments that follow clientVersion.
            /// </summary>
            [InputMapping(3)]
            public int AuditStoreId;

            public Input(string server, string database, System.Guid guid, int auditStoreId)
            {
                ServerName = server;
                DatabaseName = database;
                Guid = guid;
                AuditStoreId = auditStoreId;
            }
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            ServerName = 0,
            [Variable(Direction.Input)]
            DatabaseName = 1,
            [Variable(Direction.Input)]
            Guid = 2,
            [Variable(Direction.Input)]
            AuditStoreId = 3,
        }
        #endregion


        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string server, string database, System.Guid guid, int auditStoreId)
        {
            // Runs before the permission test and before any connection is opened.
            CheckVersion(clientVersion);

            // Check Manage Audit Store Database Permission
            if (!CanManageAuditStore(auditStoreId))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreDatabaseGuidSetV2 stored procedure.");
            }

            try
            {
                // The connection string is built only from the caller's server and database names;
                // auditStoreId does not enter into it.
                string connectionString = GetAuditStoreDatabaseConnectionString(server, database);

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (SqlCommand cmd = CreateCommand(connection, "DatabaseGuidSet"))
                    {
                        // Same parameter setup as AuditStoreDatabaseGuidSet: a uniqueidentifier
                        // input named @Guid that carries the caller's value.
                        SqlParameter guidParam = new SqlParameter("@Guid", System.Data.SqlDbType.UniqueIdentifier);
                        guidParam.Direction = System.Data.ParameterDirection.Input;
                        guidParam.Value = guid;
                        cmd.Parameters.Add(guidParam);

                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException goes to RaiseError; exceptions of any other type propagate
                // unchanged.
                RaiseError(ex);
            }
        }
        /// <summary>
        /// Empty because nothing is returned; it fills the Output type argument of the base class.
        /// </summary>
        public struct Output { }
    }
}
