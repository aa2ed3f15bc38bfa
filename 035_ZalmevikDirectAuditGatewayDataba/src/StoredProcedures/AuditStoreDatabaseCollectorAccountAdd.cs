/*
 * Registers a collector account for one audit store database chosen by id, in three steps after a
 * client version check and a permission check on that id. First, CollectorAccountSetupScriptGet on
 * the audit store database returns a script for the given user name and authentication kind. If
 * any text came back, it is then run over a separate connection to that database's server. Last,
 * CollectorAccountAdd records the account in the audit store database, and its @Count output is
 * returned. Input, Output and Variables describe the same parameters and are tied together by the
 * numbers of the Variables members.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreDatabaseCollectorAccountAdd : GatewayStoredProcedure<
        AuditStoreDatabaseCollectorAccountAdd,
        AuditStoreDatabaseCollectorAccountAdd.Input,
        AuditStoreDatabaseCollectorAccountAdd.Output,
        AuditStoreDatabaseCollectorAccountAdd.Variables
        >
    {
        /// <summary>
        /// Each field binds to a Variables member through that member's int value, so inserting or
        /// reordering Variables members changes which variable a field maps to. The fields match
        /// the StoredProcedure arguments that follow clientVersion.
        /// </summary>
        public struct Input
        {
            [InputMapping((int)Variables.DatabaseId)]
            public Int32 DatabaseId;

            [InputMapping((int)Variables.UserName)]
            public string UserName;

            [InputMapping((int)Variables.IsWindowsAuthentication)]
            public Boolean IsWindowsAuthentication;

            public Input(Int32 databaseId, string username, Boolean isWindowsAuthentication)
            {
                DatabaseId = databaseId;
                UserName = username;
                IsWindowsAuthentication = isWindowsAuthentication;
            }
        }

        public struct Output
        {
            [OutputMapping((int)Variables.Count, SqlDbType.Int)]
            public Int32 Count;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            DatabaseId,

            [Variable(Direction.Input)]
            UserName,

            [Variable(Direction.Input)]
            IsWindowsAuthentication,

            [Variable(Direction.Output)]
            Count,
        }
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Int32 databaseId, String username, Boolean isWindowsAuthentication, out Int32 count)
        {
            // The client version is checked first, ahead of the permission check and every
            // connection.
            CheckVersion(clientVersion);

            // Permission is judged per database id, the same id later used to look up both
            // connection strings.
            if (!CanManageAuditStoreDatabaseSQLLogin(databaseId))
            {
                    RaiseUnauthorizedException("You have no permission to execute AuditStoreDatabaseCollectorAccountAdd stored procedure.");
            }
            // count is an out parameter and must be assigned on every path; setting it to 0 here
            // means that a SqlException handled by the catch leaves 0 as the result.
            count = 0;
            try
            {
                string scriptString = null;
                // This string is kept for the final CollectorAccountAdd call, which opens its own
                // new connection with it.
                string gatewayDbConnString = GetAuditStoreDatabaseConnectionString(databaseId);
                using (SqlConnection connection = new SqlConnection(gatewayDbConnString))
                {
                    connection.Open();
                    using (SqlCommand command = CreateCommand(connection, "CollectorAccountSetupScriptGet", true))
                    {
                        command.Parameters.Add(new SqlParameter("@UserName", username));
                        command.Parameters.Add(new SqlParameter("@IsWindowsAuthentication", isWindowsAuthentication));
                        // A size of -1 makes @Script an nvarchar(max) output, so a script of any
                        // length can come back in full.
                        command.Parameters.Add(new SqlParameter("@Script", SqlDbType.NVarChar, -1) { Direction = ParameterDirection.Output });
                        command.ExecuteNonQuery();
                        // If the procedure leaves @Script NULL, its value is DBNull and the as
                        // cast gives null, which the next check treats like an empty script.
                        scriptString = command.Parameters["@Script"].Value as string;
                    }
                }

                // When @Script came back NULL or empty, the server step is skipped and the method
                // goes straight to CollectorAccountAdd.
                if (!String.IsNullOrEmpty(scriptString))
                {
                    // The script runs over a connection from
                    // GetAuditStoreDatabaseServerConnectionString, a different string from the one
                    // used for both gateway procedures.
                    String dbServerConnString = GetAuditStoreDatabaseServerConnectionString(databaseId);
                    using (SqlConnection connection = new SqlConnection(dbServerConnString))
                    {
                        connection.Open();
                        // The whole returned text is executed as one command; a SqlException from
                        // it jumps to the catch, so CollectorAccountAdd is not reached for that
                        // account.
                        using (SqlCommand command = CreateCommand(connection, scriptString))
                        {
                            command.ExecuteNonQuery();
                        }
                    }
                }

                // This runs only after the script step has finished or been skipped.
                using (SqlConnection connection = new SqlConnection(gatewayDbConnString))
                {
                    connection.Open();
                    using (SqlCommand command = CreateCommand(connection, "CollectorAccountAdd", true))
                    {
                        command.Parameters.Add(new SqlParameter("@UserName", username));
                        command.Parameters.Add(new SqlParameter("@IsWindowsAuthentication", isWindowsAuthentication));
                        command.Parameters.Add(new SqlParameter("@Count", SqlDbType.Int) { Direction = ParameterDirection.Output });
                        command.ExecuteNonQuery();
                        // The @Count output is read through Variables.Count, the member that the
                        // Output.Count field maps to.
                        SqlHelper.GetValue(command, Variables.Count, ref count);
                    }
                }
            }
            catch (SqlException e)
            {
                // Only SqlException is caught here; any other exception type propagates to the
                // caller.
                RaiseError(e);
            }
        }
    }
}
