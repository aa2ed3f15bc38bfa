/*
 * Exposes a SQL CLR stored procedure that passes a login name to the CollectorAccountRemove
 * procedure on the audit store database chosen by databaseId, and returns the @Count value that
 * procedure writes back. It follows the same order as the add procedure: first a version check,
 * then a management permission check for that database, then the connection string lookup,
 * connection, execution and output read. Unlike the add procedure, it sends no
 * Windows-authentication flag, so Output.Count sits at index 2 rather than 3.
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
    /// Remove SqlMethodDirectAudit logins from audit store database.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1040:AvoidEmptyInterfaces")]
    public class AuditStoreDatabaseCollectorAccountRemove : GatewayStoredProcedure<AuditStoreDatabaseCollectorAccountRemove,
        AuditStoreDatabaseCollectorAccountRemove.Input, AuditStoreDatabaseCollectorAccountRemove.Output,
        AuditStoreDatabaseCollectorAccountRemove.Variables>
    {
        /// <summary>
        /// Remove SqlMethodDirectAudit logins from audit store database.
        /// </summary>
        /// <param name="clientVersion">Client version.</param>
        /// <param name="databaseId">Database ID.</param>
        /// <param name="username">Login name.</param>
        /// <param name="count">Number of account.</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters")]
        public static void StoredProcedure(string clientVersion, int databaseId, string username, out int count)
        {
            // Runs first, ahead of the permission check and any database work.
            CheckVersion(clientVersion);

            // The permission check is tied to this databaseId and comes before any connection to
            // that audit store.
            if (!CanManageAuditStoreDatabaseSQLLogin(databaseId))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreDatabaseCollectorAccountRemove stored procedure.");
            }

            // The out parameter must be assigned before any normal return. Setting it before the
            // try covers the case where the catch block finishes after RaiseError.
            count = 0;

            // Only SqlException is routed to RaiseError; other exception types, including any
            // thrown while building the connection string, propagate to the caller.
            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(databaseId);
                // Disposal of the connection and the command is guaranteed by the using blocks,
                // even when execution throws.
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    conn.Open();
                    using (SqlCommand cmd = CreateCommand(conn, "CollectorAccountRemove", true))
                    {
                        // username is the only input sent to the command; databaseId only selects
                        // which database the connection reaches.
                        cmd.Parameters.Add(new SqlParameter("@UserName", username));
                        // @Count is declared as Int with Output direction so that
                        // CollectorAccountRemove can write a value back through it.
                        SqlParameter parameter = new SqlParameter("@Count", SqlDbType.Int);
                        parameter.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(parameter);

                        // The output parameter holds its value only after execution, which is why
                        // the read follows this call.
                        cmd.ExecuteNonQuery();
                        // Variables.Count and the command go to SqlHelper.GetValue, which receives
                        // count by ref so it can set the caller's out value.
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

            /// <summary>
            /// The indices follow the method signature after clientVersion: databaseId is 0 and
            /// username is 1. Output.Count takes index 2, matching count as the third parameter.
            /// </summary>
            public Input(int databaseId, string username)
            {
                DatabaseId = databaseId;
                UserName = username;
            }
        }

        /// <summary>
        /// Stored procedure output.
        /// </summary>
        public struct Output
        {
            /// <summary>Number of account.</summary>
            [OutputMapping(2, SqlDbType.Int)]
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

            /// <summary>User name.</summary>
            [Variable(Direction.Input)]
            UserName,

            /// <summary>Number of account.</summary>
            [Variable(Direction.Output)]
            Count,
        };
    }
}
