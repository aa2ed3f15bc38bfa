/*
 * Exposes a SQL CLR stored procedure that forwards a login name and a Windows-authentication flag
 * to the CollectorAccountAdd procedure on the audit store database chosen by databaseId, and
 * returns the @Count value that procedure writes back. The call runs in a fixed order: it checks
 * the client version, checks management permission for that database, looks up the connection
 * string, opens a connection, and then executes the command. Input, Output and Variables describe
 * the same parameters as data for the GatewayStoredProcedure base, and their positions follow the
 * method's parameters after clientVersion.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Add SqlMethodDirectAudit logins to audit store database.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1040:AvoidEmptyInterfaces")]
    public class AuditStoreDatabaseCollectorAccountAdd : GatewayStoredProcedure<AuditStoreDatabaseCollectorAccountAdd,
        AuditStoreDatabaseCollectorAccountAdd.Input, AuditStoreDatabaseCollectorAccountAdd.Output,
        AuditStoreDatabaseCollectorAccountAdd.Variables>
    {
        /// <summary>
        /// Add SqlMethodDirectAudit logins to audit store database.
        /// </summary>
        /// <param name="clientVersion">Client version.</param>
        /// <param name="databaseId">Database ID.</param>
        /// <param name="username">Login name.</param>
        /// <param name="isWindowsAuthentication">True if this is a Windows account.</param>
        /// <param name="count">Number of account.</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters")]
        public static void StoredProcedure(string clientVersion, int databaseId, string username, bool isWindowsAuthentication, out int count)
        {
            // Runs before the permission check, the connection string lookup and any connection,
            // so it is the first step of every call.
            CheckVersion(clientVersion);

            // Permission is checked for this databaseId only, before any connection to that audit
            // store is opened.
            if (!CanManageAuditStoreDatabaseSQLLogin(databaseId))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreDatabaseCollectorAccountAdd stored procedure.");
            }

            // C# requires an out parameter to be assigned on every normal return. Assigning it
            // here, before the try, also covers the path where the catch block ends after
            // RaiseError without reaching the read below.
            count = 0;

            // Only SqlException is caught and passed to RaiseError; any other exception type
            // propagates to the caller unchanged.
            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(databaseId);
                // The nested using blocks dispose the command and then the connection when the
                // block exits, including when ExecuteNonQuery throws.
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    conn.Open();
                    using (SqlCommand cmd = CreateCommand(conn, "CollectorAccountAdd", true))
                    {
                        // The name and the flag are passed through exactly as received; no
                        // trimming or validation happens in this method.
                        cmd.Parameters.Add(new SqlParameter("@UserName", username));
                        cmd.Parameters.Add(new SqlParameter("@IsWindowsAuthentication", isWindowsAuthentication));
                        // @Count is declared as Int with Output direction and no input value, so
                        // the audit store procedure is the only source of its value.
                        SqlParameter parameter = new SqlParameter("@Count", SqlDbType.Int);
                        parameter.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(parameter);

                        // Output parameter values are available only after the command has
                        // executed, so the read below must come after this call.
                        cmd.ExecuteNonQuery();
                        // Variables.Count and the command are passed to SqlHelper.GetValue, which
                        // receives count by ref so it can set the caller's out value.
                        SqlHelper.GetValue(cmd, Variables.Count, ref count);
                    }
                }
            }
            catch (SqlException exception)
            {
                RaiseError(exception);
            }
        }

        /// <summary>
        /// Stored procedure input.
        /// </summary>
        public struct Input
        {
            /// <summary>Database ID.</summary>
            [InputMapping(0)]
            [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "databaseId", Justification = "Case sensitive")]
            public int DatabaseId;

            /// <summary>User name.</summary>
            [InputMapping(1)]
            public string UserName;

            /// <summary>True if this is a Windows account.</summary>
            [InputMapping(2)]
            [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "bool", Justification = "Same as T-SQL")]
            public bool IsWindowsAuthentication;

            /// <summary>
            /// The arguments follow the InputMapping indices: databaseId is 0, username is 1 and
            /// isWindowsAuthentication is 2. Output.Count takes index 3, which matches count as the
            /// fourth parameter of StoredProcedure after clientVersion.
            /// </summary>
            public Input(int databaseId, string username, bool isWindowsAuthentication)
            {
                DatabaseId = databaseId;
                UserName = username;
                IsWindowsAuthentication = isWindowsAuthentication;
            }
        }

        /// <summary>
        /// Stored procedure output.
        /// </summary>
        public struct Output
        {
            /// <summary>Number of account.</summary>
            [OutputMapping(3, SqlDbType.Int)]
            [SuppressMessage("Microsoft.Usage", "CA2235:MarkAllNonSerializableFields")]
            public int Count;
        }

        /// <summary>
        /// Stored procedure variable.
        /// </summary>
        public enum Variables
        {
            /// <summary>Database ID.</summary>
            [Variable(Direction.Input)]
            DatabaseId,

            /// <summary>Login name.</summary>
            [Variable(Direction.Input)]
            UserName,

            /// <summary>True if this is a Windows account.</summary>
            [Variable(Direction.Input)]
            IsWindowsAuthentication,

            /// <summary>Number of account.</summary>
            [Variable(Direction.Output)]
            Count,
        };
    }
}
