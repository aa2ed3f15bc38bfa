/*
 * Exposes a SQL CLR stored procedure that runs the CollectorAccountList procedure on the audit
 * store database chosen by databaseId. After CheckVersion it builds that database's connection
 * string, opens a connection, creates the command and hands it to the inherited Execute method.
 * The method has no out parameters, and only the version check runs before the connection is made.
 * Its Output struct marks UserName, Sid and Type with ColumnMapping instead of the indexed
 * OutputMapping used by the count and add procedures.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// List accounts of SqlMethodDirectAudit logins which are granted to create sessions in audit store database.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1040:AvoidEmptyInterfaces")]
    public class AuditStoreDatabaseCollectorAccountList : GatewayStoredProcedure<AuditStoreDatabaseCollectorAccountList,
        AuditStoreDatabaseCollectorAccountList.Input, AuditStoreDatabaseCollectorAccountList.Output,
        AuditStoreDatabaseCollectorAccountList.Variables>
    {
        /// <summary>
        /// List collector windows accounts.
        /// </summary>
        /// <param name="clientVersion">Client version.</param>
        /// <param name="databaseId">Database ID.</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters")]
        public static void StoredProcedure(string clientVersion, int databaseId)
        {
            // Runs before the connection string lookup and before any connection is opened.
            CheckVersion(clientVersion);

            // Only SqlException is caught and passed to RaiseError; exceptions of any other type
            // propagate to the caller unchanged.
            try
            {
                // databaseId is used only to choose which audit store the connection reaches; it
                // is not passed to the command.
                string connectionString = GetAuditStoreDatabaseConnectionString(databaseId);
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    conn.Open();
                    // No parameters are added, so CollectorAccountList is run with none.
                    using (SqlCommand cmd = CreateCommand(conn, "CollectorAccountList", true))
                    {
                        // Execute receives the open command inside both using blocks, so all of
                        // its work with the command and connection finishes before both are
                        // disposed.
                        Execute(cmd);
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

            /// <summary>
            /// DatabaseId is InputMapping 0, which matches databaseId as the first parameter after
            /// clientVersion. Variables lists only DatabaseId because this procedure has no output
            /// parameter.
            /// </summary>
            public Input(int databaseId)
            {
                DatabaseId = databaseId;
            }
        }

        /// <summary>
        /// Stored procedure output.
        /// </summary>
        public struct Output
        {
            /// <summary>User name.</summary>
            [ColumnMapping]
            [SuppressMessage("Microsoft.Usage", "CA2235:MarkAllNonSerializableFields")]
            public string UserName;

            /// <summary>Security identifer.</summary>
            [ColumnMapping]
            [SuppressMessage("Microsoft.Usage", "CA2235:MarkAllNonSerializableFields")]
            [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
            public byte[] Sid;

            /// <summary>Type.</summary>
            [ColumnMapping]
            [SuppressMessage("Microsoft.Usage", "CA2235:MarkAllNonSerializableFields")]
            public string Type;
        }

        /// <summary>
        /// Stored procedure variable.
        /// </summary>
        public enum Variables
        {
            /// <summary>Database ID.</summary>
            [Variable(Direction.Input)]
            DatabaseId,
        };
    }
}
