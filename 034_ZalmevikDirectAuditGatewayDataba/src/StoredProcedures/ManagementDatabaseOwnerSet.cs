/*
 * Stored procedure that, after the version and permission checks, changes the current database's
 * owner to the server principal whose SID is 0x01; it takes no further parameters and returns
 * nothing.
 */
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class ManagementDatabaseOwnerSet :
        GatewayStoredProcedure
        <
            ManagementDatabaseOwnerSet,
            ManagementDatabaseOwnerSet.Input,
            ManagementDatabaseOwnerSet.Output,
            ManagementDatabaseOwnerSet.Variables
        >
    {
        #region Procedure

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion)
        {
            CheckVersion(clientVersion);

            if (!CanChangeManageDatabaseAdministrator())
            {
                RaiseUnauthorizedException("You have no permission to execute ManagementDatabaseOwnerSet stored procedure.");
            }

            // The principal's name is looked up first and then spliced into dynamic SQL; QUOTENAME
            // brackets it and escapes closing brackets, so the name forms one valid identifier.
            var command = @"DECLARE @saUser nvarchar(255) 
                           SELECT @saUser = [name] FROM sys.server_principals WHERE [sid]=0x01 
                           EXECUTE('EXEC SP_CHANGEDBOWNER ' + QUOTENAME(@saUser))";

            using (var c = CreateCommand(command))
            {
                SqlContext.Pipe.ExecuteAndSend(c);
            }
        }

        #endregion
    }
}
