/*
 * Reassigns ownership of the current database to a fixed server principal, and only for a caller
 * allowed to change the management database administrator. After the version and permission
 * checks, it runs one T-SQL batch that has no parameters. For that reason, the Input, Output and
 * Variables types are empty and exist only to satisfy the base class's type arguments.
 */
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Diagnostics.CodeAnalysis;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [SuppressMessage("Microsoft.Security", "CA2100:ReviewSqlQueriesForSecurityVulnerabilities", Justification = "Security issue is addressed.")]
    public partial class ManagementDatabaseOwnerSet : GatewayStoredProcedure<ManagementDatabaseOwnerSet, ManagementDatabaseOwnerSet.Input, ManagementDatabaseOwnerSet.Output, ManagementDatabaseOwnerSet.Variables>		
    {
		/// <summary>
		/// ManagementDatabaseOwnerSet V1 Stored Procedure
		/// </summary>
		[Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs=WellKnownSidType.LocalSystemSid, ExecuteBy="user")]
        public static void StoredProcedure(string clientVersion)
        {
            CheckVersion(clientVersion);

            // The permission check comes after the version check and before the batch runs. When
            // it fails, RaiseUnauthorizedException is called with this message.
            if (!CanChangeManageDatabaseAdministrator())
            {
                RaiseUnauthorizedException("You have no permission to execute ManagementDatabaseOwnerSet stored procedure.");
            }

            // The caller has permission to grant right. Try to change the management database authorization to SA.
            string sqlCommand = @"DECLARE @saUser nvarchar(255) 
                           DECLARE @dbName nvarchar(128) = DB_NAME()
                           SELECT @saUser = [name] FROM sys.server_principals WHERE [sid]=0x01 
                           DECLARE @sql nvarchar(max) = N'ALTER AUTHORIZATION ON DATABASE::' + QUOTENAME(@dbName) + N' TO ' + QUOTENAME(@saUser)
                           EXECUTE(@sql)";

            // The batch looks up the name of the server principal whose sid is 0x01, which the
            // comment above calls SA. It builds ALTER AUTHORIZATION as dynamic SQL because that
            // statement does not accept variables for the database or principal name. QUOTENAME
            // brackets both names. No parameters are added, since the batch declares its own
            // variables.
            using (SqlCommand cmd = StoredProcedure<ManagementDatabaseOwnerSet, Input, Output, Variables>.CreateCommand(sqlCommand))
            {
                // issue the SQL statement and stream records back to the client
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }
	    /// <summary>
	    /// These three empty types only fill the generic arguments of GatewayStoredProcedure.
	    /// </summary>
	    public struct Input { }
	    public struct Output { }
	    public enum Variables { }
	}	
}
