namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using Common.SqlClr;
    using Microsoft.SqlServer.Server;
    using System.Security.Principal;

    /// <summary>
    /// Represents a stored procedure to remove audit store permission.
    /// </summary>
    ///
    public class AuditStorePermissionRemove : GatewayStoredProcedure<AuditStorePermissionRemove, AuditStorePermissionRemove.Input, AuditStorePermissionRemove.Output, AuditStorePermissionRemove.Variables>
    {
        /// <summary>
        /// Removes the specified audit store permission and returns number of rows that were removed.
        /// </summary>
        ///
        [Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int auditStoreId, byte[] trusteeSid, out int count)
        {
            // The version check comes before the rights check, as in the other gateway procedures.
            CheckVersion(clientVersion);

            if (!CanChangeAuditStorePermission(auditStoreId))
            {
                // Only callers who may change this audit store's permissions may remove its
                // entries.
                RaiseUnauthorizedException("You have no permission to execute AuditStorePermissionRemove stored procedure.");
            }

            // The delete matches on both the store and the trustee SID, so it removes all of that
            // trustee's rows on this store; it gives 0 when there is no match.
            var sql = Build(new object[]
                                {
                                    "DELETE FROM", typeof(Tables.AuditStorePermission),
                                    "WHERE", Tables.AuditStorePermission.AuditStoreId, "=", Variables.AuditStoreId, "AND", Tables.AuditStorePermission.TrusteeSid, "=", Variables.TrusteeSid,
                                    "SET", Variables.Count, "=@@ROWCOUNT"
                                });

            using (var command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(new Input(auditStoreId, trusteeSid)));

                SqlContext.Pipe.ExecuteAndSend(command);
                // Count is set here, after the command has run, so it is 0 unless the output
                // variable carries a value back.
                count = 0;
                command.GetValue<int>(Variables.Count, ref count);
            }
        }

        /// <summary>
        /// Represents input parameters for this stored procedure.
        /// </summary>
        ///
        public struct Input
        {
            /// <summary>
            /// Represents audit store id of the permission.
            /// </summary>
            ///
            [InputMapping(0)]
            public int AuditStoreId;

            /// <summary>
            /// Represents trustee SID of the permission.
            /// </summary>
            ///
            [InputMapping(1)]
            public byte[] TrusteeSid;

            /// <summary>
            /// Inits the Input struct with the given values.
            /// </summary>
            ///
            public Input(int auditStoreId, byte[] trusteeSid)
            {
                AuditStoreId = auditStoreId;
                TrusteeSid = trusteeSid;
            }
        }

        /// <summary>
        /// Represents output parameters for this stored procedure.
        /// </summary>
        ///
        public struct Output
        {
            /// <summary>
            /// The count of removed rows.
            /// </summary>
            ///
            [OutputMapping(2, SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// Represents variables used in this stored procedure.
        /// </summary>
        ///
        public enum Variables
        {
            [Common.SqlClr.Variable(Direction.Input)]
            AuditStoreId,

            [Common.SqlClr.Variable(Direction.Input)]
            TrusteeSid,

            /// <summary>
            /// Count is the only output variable, and it maps to OutputMapping index 2.
            /// </summary>
            [Common.SqlClr.Variable(Direction.Output)]
            Count
        }
    }
}
