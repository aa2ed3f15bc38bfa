/*
 * Returns the trustee SID recorded as administrator for one audit store, together with how many
 * rows matched. After the version check, one batch assigns the TrusteeSid column into an output
 * variable and sets the count from @@ROWCOUNT. The batch is sent through the SQL context pipe, and
 * both output values are then read back from the command. The SID is read only when the count is
 * positive, so when no row matches, trusteeSid stays null.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System.Data;
    using System.Data.SqlClient;
    using System.Security.Principal;
    using Common.SqlClr;
    using Microsoft.SqlServer.Server;
    using Tables;

    /// <summary>
    /// Select trustee sid for audit store.
    /// </summary>
    public class AuditStoreAdministratorGet : GatewayStoredProcedure<AuditStoreAdministratorGet, AuditStoreAdministratorGet.Input, AuditStoreAdministratorGet.Output, AuditStoreAdministratorGet.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion, int auditStoreId, out int count, out byte[] trusteeSid)
        {
            // check version
            CheckVersion(clientVersion);

            // intialize output
            count = 0;
            // Both out parameters must be assigned before the method returns. These values, 0 and
            // null, are what the caller gets when no row matches.
            trusteeSid = null;

            // build query string
            string queryString = Build(
                @"SELECT", Variables.TrusteeSid, @"=", AuditStoreAdministrator.TrusteeSid, 
                @"FROM", typeof(AuditStoreAdministrator),
                @"WHERE", AuditStoreAdministrator.AuditStoreId, @"=", Variables.AuditStoreId,
                @"SET", Variables.Count, @"=@@ROWCOUNT");

            // execute command
            using (SqlCommand command = CreateCommand(queryString))
            {
                // add parameters
                command.Parameters.AddRange(Parameters(new Input(auditStoreId)));

                // execute
                SqlContext.Pipe.ExecuteAndSend(command);

                // retrieve output parameters
                SqlHelper.GetValue(command, Variables.Count, ref count);

                // @@ROWCOUNT is taken right after the SELECT, before any other statement resets
                // it. If two rows match, count is 2 and the variable holds the value from the last
                // row processed.
                if (count > 0)
                {
                    SqlHelper.GetValue(command, Variables.TrusteeSid, ref trusteeSid);
                }
            }
        }

        /// <summary>
        /// Input parameters.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Audit store id
            /// </summary>
            [InputMapping(0)]
            public int AuditStoreId;

            public Input(int auditStoreId)
            {
                AuditStoreId = auditStoreId;
            }
        }

        /// <summary>
        /// Output parameters.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Count of rows selected.
            /// </summary>
            [OutputMapping(1, SqlDbType.Int)]
            public int Count;

            /// <summary>
            /// Trustee sid
            /// </summary>
            [OutputMapping(2, SqlDbType.VarBinary, 85)]
            public byte[] TrusteeSid;
        }

        /// <summary>
        /// AuditStoreId is bound from Input, while Count and TrusteeSid are output variables read
        /// back from the command after execution.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            AuditStoreId,
            [Variable(Direction.Output)]
            Count,
            [Variable(Direction.Output)]
            TrusteeSid
        }
    }
}
