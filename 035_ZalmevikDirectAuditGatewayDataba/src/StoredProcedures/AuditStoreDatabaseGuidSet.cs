/*
 * Writes a new identifying GUID into an audit store database named by server and database. It
 * calls that database's DatabaseGuidSet procedure with the GUID as its only parameter. The client
 * version is checked first, then a direct connection is opened and the command run. Nothing is
 * returned, so Output is an empty struct. The Obsolete attribute and the summary point audit
 * stores to AuditStoreDatabaseGuidSetV2, which adds a permission check on the audit store.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// WARNING:
    /// NOT allowed other audit store to use this sp; Use AuditStoreDatabaseGuidSetV2 for audit store
    /// </summary>
    [Obsolete("19.83.0.0")]
    public partial class AuditStoreDatabaseGuidSet : GatewayStoredProcedure<AuditStoreDatabaseGuidSet, AuditStoreDatabaseGuidSet.Input, AuditStoreDatabaseGuidSet.Output, AuditStoreDatabaseGuidSet.Variables>
    {
        #region Input/Output definition

        public struct Input
        {
            [InputMapping(0)]
            public string ServerName;

            [InputMapping(1)]
            public string DatabaseName;

            /// <summary>
            /// Guid is the third mapped input, after the server and database names, matching its
            /// position in Variables.
            /// </summary>
            [InputMapping(2)]
            public System.Guid Guid;

            public Input(string server, string database, System.Guid guid)
            {
                ServerName = server;
                DatabaseName = database;
                Guid = guid;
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
        }
        #endregion


        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string server, string database, System.Guid guid)
        {
            // Runs first, ahead of building the connection string and before anything is written
            // to the target database.
            CheckVersion(clientVersion);

            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(server, database);

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (SqlCommand cmd = CreateCommand(connection, "DatabaseGuidSet"))
                    {
                        // The GUID goes in as a typed uniqueidentifier input parameter, not as
                        // part of any SQL text. The row count that ExecuteNonQuery returns is
                        // ignored.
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
                RaiseError(ex);
            }
        }
        /// <summary>
        /// Output has no fields because the procedure sends nothing back; it exists only to fill
        /// the Output type argument of the generic base class.
        /// </summary>
        public struct Output { }
    }
}
