/*
 * Computes the access right the calling login holds on one audit store by combining every matching
 * permission row. After the client version check, the procedure builds a batch that sets an output
 * variable to 0. It then ORs into that variable the AccessRight of each AuditStorePermission row
 * for the given store whose TrusteeSid appears in the LoginToken list. Input supplies the store
 * id, the Variables enum names the SQL variables and their directions, and after execution the
 * combined value is read back from the command into the out argument.
 */
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// This stored procedure is used to get audit store access right.
    /// </summary>
    public class GetAuditStorePermission : GatewayStoredProcedure<GetAuditStorePermission, GetAuditStorePermission.Input, GetAuditStorePermission.Output, GetAuditStorePermission.Variables>
    {
        public struct Input
        {
            /// <summary>
            /// Input uses mapping index 0 and the Output field continues the sequence at 1, so
            /// indices stay distinct across both structs.
            /// </summary>
            [InputMapping(0)] public int AuditStoreId;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="auditStoreId">Audit store identifier.</param>
            public Input(int auditStoreId)
            {
                AuditStoreId = auditStoreId;
            }
        }

        public struct Output
        {
            [OutputMapping(1, SqlDbType.Int)] public int AccessRight;
        }

        /// <summary>
        /// Stored procedure.
        /// </summary>
        /// <param name="clientVersion">Client Version</param>
        /// <param name="auditStoreId">Audit store identifier.</param>
        /// <param name="accessRight">Access right.</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid,
            ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int auditStoreId, out int accessRight)
        {
            CheckVersion(clientVersion);

            // Assigned before the SQL is built because this value is written into the leading SET
            // as the start of the OR fold.
            accessRight = 0;

            // The SET is needed because a T-SQL variable ORed with NULL stays NULL. With rows
            // holding 1 and 4 the result is 5, and with no matching row it stays 0. Rows for other
            // stores are excluded even when the trustee matches.
            var sql = Build(
                "SET", Variables.AccessRight, "=", accessRight,
                "SELECT", Variables.AccessRight, "=", Variables.AccessRight, "|",AuditStorePermission.AccessRight,
                "FROM", typeof(AuditStorePermission),
                "WHERE", AuditStorePermission.AuditStoreId, "=", Variables.AuditStoreId,
                "AND", AuditStorePermission.TrusteeSid, "IN (", LoginToken, ")"
            );

            using (var command = CreateCommand(sql))
            {
                // Binds auditStoreId to the AuditStoreId variable the WHERE clause compares
                // against.
                command.Parameters.AddRange(Parameters(new Input(auditStoreId)));
                SqlContext.Pipe.ExecuteAndSend(command);
                // Read only after ExecuteAndSend has run the batch, since the variable holds the
                // folded value only then.
                SqlHelper.GetValue(command, Variables.AccessRight, ref accessRight);
            }
        }

        #region Variables

        public enum Variables
        {
            [VariableAttribute(Direction.Input)] AuditStoreId,

            [VariableAttribute(Direction.Output)] AccessRight,
        }

        #endregion
    }
}
