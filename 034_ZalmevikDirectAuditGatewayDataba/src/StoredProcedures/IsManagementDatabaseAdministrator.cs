/*
 * Stored procedure that reports, through a single bit output, whether the calling context counts
 * as a management database administrator. After the client version check it asks AccessRight for
 * the answer. Any SqlException raised along the way goes to RaiseError, and every other exception
 * escapes unchanged.
 */
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class IsManagementDatabaseAdministrator : GatewayStoredProcedure
             <
                IsManagementDatabaseAdministrator,
                IsManagementDatabaseAdministrator.Input,
                IsManagementDatabaseAdministrator.Output,
                IsManagementDatabaseAdministrator.Variables
             >
    {
        #region Data - Output

        public struct Output
        {
            [OutputMapping((int)Variables.Result, System.Data.SqlDbType.Bit)]
            public bool Result;
        }

        #endregion

        #region Data - Variables

        public enum Variables
        {
            [Variable(Direction.Output)]
            Result,
        }

        #endregion

        #region Procedures

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, out bool result)
        {
            CheckVersion(clientVersion);

            // Assigned before the try so the out parameter holds false if the check throws a
            // SqlException and RaiseError returns.
            result = false;

            try
            {
                var accessRight = new AccessRight();
                result = accessRight.IsManagementDatabaseAdministrator();
            }
            catch (SqlException ex)
            {
                RaiseError(ex);
            }
        }

        #endregion
    }
}
