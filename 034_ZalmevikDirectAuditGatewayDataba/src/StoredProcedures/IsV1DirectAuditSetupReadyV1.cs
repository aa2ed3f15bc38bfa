/*
 * Checks whether a target audit store database has made the database user managementdb a member of
 * both db_datareader and db_datawriter. Input, Output and Variables follow the same index-mapped
 * pattern, with IsReady as the single output bit. StoredProcedure first checks the client version
 * and then connects directly to the named server and database. It counts that user's memberships
 * in the two roles and reports ready only when both are present. SQL errors are handed to
 * RaiseError.
 */
using System.Data;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class IsV1DirectAuditSetupReadyV1 : GatewayStoredProcedure<IsV1DirectAuditSetupReadyV1, IsV1DirectAuditSetupReadyV1.Input, IsV1DirectAuditSetupReadyV1.Output, IsV1DirectAuditSetupReadyV1.Variables>
    {
        public struct Input
        {
            [InputMapping((int) Variables.ServerName)]
            public string ServerName;

            [InputMapping((int)Variables.DatabaseName)]
            public string DatabaseName;

            [InputMapping((int)Variables.AdditionalConnectionParameters)]
            public string AdditionalConnectionParameters;

            /// <summary>
            /// The constructor lets callers fill all three connection values at once.
            /// </summary>
            public Input(string server, string database, string additionalConnectionParameters)
            {
                this.ServerName = server;
                this.DatabaseName = database;
                this.AdditionalConnectionParameters = additionalConnectionParameters;
            }
        }

        public struct Output
        {      
            [OutputMapping((int)Variables.IsReady, SqlDbType.Bit)]
            public bool IsReady;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            ServerName,
            [Variable(Direction.Input)]
            DatabaseName,
            [Variable(Direction.Input)]
            AdditionalConnectionParameters,
            /// <summary>
            /// This is the only Output member and is written through Output.IsReady as a SQL bit.
            /// </summary>
            [Variable(Direction.Output)]
            IsReady
        }

        /// <summary>
        /// Check whether target database has already granted permission. That's useful to check whether AuditOfflineClient DLL will run through different connection.
        /// </summary>
        /// <param name="clientVersion"></param>
        /// <param name="server"></param>
        /// <param name="database"></param>
        /// <param name="additionalConnectionParameters"></param>
        /// <param name="isReady"></param>
        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string server, string database, string additionalConnectionParameters, out bool isReady)
        {
            // The version check comes before any connection is attempted.
            CheckVersion(clientVersion);

            // Default to false
            isReady = false;

            try
            {
                // The connection is built from caller-supplied values, so the role check runs on
                // that database and not on the one hosting this procedure.
                string connectionString = GetAuditStoreDatabaseConnectionString(server, database, additionalConnectionParameters);

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    // The first join resolves each membership's role name and the second resolves
                    // its member name. Each resulting row is one membership of managementdb in one
                    // of the two roles.
                    string startAllowedUserQuery = Build(@"SELECT COUNT(Members.name) FROM sys.database_role_members 
                        LEFT JOIN sys.database_principals AS Roles ON sys.database_role_members.role_principal_id = Roles.principal_id
                        LEFT JOIN sys.database_principals AS Members ON sys.database_role_members.member_principal_id = Members.principal_id
                        WHERE (Roles.name = 'db_datareader' OR Roles.name = 'db_datawriter') AND Members.name = 'managementdb'");

                    using (SqlCommand command = CreateCommand(connection, startAllowedUserQuery))
                    {
                        int count = (int)command.ExecuteScalar();
                        // SQL Server stores a member at most once per role, so 2 means both roles.
                        // Reader only gives 1 and false, and neither gives 0 and false.
                        isReady = (count == 2);
                    }
                }
            }
            catch (SqlException e)
            {
                // The flag is set only after the count returns, so any SQL failure leaves it false
                // when RaiseError is reached.
                RaiseError(e);
            }
        }
    }
}
