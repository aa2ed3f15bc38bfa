using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>
    /// Stored procedure exposed to clients, as the ManagementService, to access the AuditDatabase's tables and views.
    /// </summary>
    public class SqlLoginList
    : AuditDatabaseStoredProcedure<
        SqlLoginList,
        SqlLoginList.Input,
        SqlLoginList.Output,
        SqlLoginList.Variables>
    {
        /// <summary>
        /// The definition of this stored procedure.
        /// </summary>
        /// <param name="clientVersion">Eventual, the clients MDAD version.</param>
        [StoredProcedure(ExecuteBy = "managementdb", ExecuteAs = WellKnownSidType.LocalSystemSid)]
        public static void StoredProcedure(string clientVersion)
        {
            // Runs before the query, so a client whose version is rejected gets no list.
            CheckVersion(clientVersion);

            // Type 'S' limits the list to SQL logins, so Windows logins and groups are left out.
            string StoredProcedureSqlStatement = Build(
              @"SELECT sys.server_principals.name FROM sys.server_principals WHERE sys.server_principals.type = 'S'");

            using (var command = CreateCommand(StoredProcedureSqlStatement))
            {
                // Returns one column of login names; an instance with no SQL logins gives an empty
                // set.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        /// <summary>
        /// Contains the columns mapping from the stored procedure.
        /// </summary>
        public struct Output
        {
            [ColumnMapping]
            public String Login;
        }
    }
}
