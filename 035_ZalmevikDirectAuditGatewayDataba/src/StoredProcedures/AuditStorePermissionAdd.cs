namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using Common.SqlClr;
    using Microsoft.SqlServer.Server;
    using System.Security.Principal;

    /// <summary>
    /// Represents a stored procedure to add new audit store permission.
    /// </summary>
    ///
    public class AuditStorePermissionAdd : GatewayStoredProcedure<AuditStorePermissionAdd, AuditStorePermissionAdd.Input, AuditStorePermissionAdd.Output, AuditStorePermissionAdd.Variables>
    {
        /// <summary>
        /// Adds new audit store permission and returns number of rows that were inserted.
        /// </summary>
        ///
        [Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int auditStoreId, byte[] trusteeSid, int trusteeType, int accessRight, out int count)
        {
            // The version check comes before anything else, so an unsupported client is turned
            // away before any rights lookup or database work.
            CheckVersion(clientVersion);
            // The out parameter must be assigned before any return path; it stays 0 if the insert
            // adds no row.
            count = 0;

            // Rights are checked per audit store, so being able to change permissions on one store
            // gives no access to another.
            if (!CanChangeAuditStorePermission(auditStoreId))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStorePermissionAdd stored procedure.");
            }

            // @@ROWCOUNT must be read right after the INSERT, since any later statement would
            // reset it; a single-row insert sets Count to 1.
            var sql = Build(new object[]
                                {
                                    "INSERT INTO", typeof(Tables.AuditStorePermission),
                                    "(", List(Tables.AuditStorePermission.AuditStoreId, Tables.AuditStorePermission.TrusteeSid, Tables.AuditStorePermission.TrusteeType, Tables.AuditStorePermission.AccessRight),
                                    ") VALUES (", List(Variables.AuditStoreId, Variables.TrusteeSid, Variables.TrusteeType, Variables.AccessRight), ")",
                                    "SET", Variables.Count, "=@@ROWCOUNT"
                                });

            using (var command = CreateCommand(sql))
            {
                // The values go in as parameters, never as SQL text, and each Input field is
                // matched to its variable by its InputMapping position.
                command.Parameters.AddRange(Parameters(new Input(auditStoreId, trusteeSid, trusteeType, accessRight)));

                SqlContext.Pipe.ExecuteAndSend(command);
                // Count is read from the output variable only after the batch has been run through
                // the pipe.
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
            /// Represents audit store id of new permission.
            /// </summary>
            ///
            [InputMapping(0)]
            public int AuditStoreId;

            /// <summary>
            /// Represents trustee SID of new permission.
            /// </summary>
            ///
            [InputMapping(1)]
            public byte[] TrusteeSid;

            /// <summary>
            /// Represents trustee type of new permission.
            /// </summary>
            ///
            [InputMapping(2)]
            public int TrusteeType;

            /// <summary>
            /// Represents access right of new permission.
            /// </summary>
            ///
            [InputMapping(3)]
            public int AccessRight;

            /// <summary>
            /// Inits the Input struct with the given values.
            /// </summary>
            ///
            public Input(int auditStoreId, byte[] trusteeSid, int trusteeType, int accessRight)
            {
                this.AuditStoreId = auditStoreId;
                this.TrusteeSid = trusteeSid;
                this.TrusteeType = trusteeType;
                this.AccessRight = accessRight;
            }
        }

        /// <summary>
        /// Represents output parameters for this stored procedure.
        /// </summary>
        ///
        public struct Output
        {
            /// <summary>
            /// The count of inserted rows.
            /// </summary>
            ///
            [OutputMapping(4, SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// Represents variables used in this stored procedure.
        /// </summary>
        ///
        public enum Variables
        {
            /// <summary>
            /// The enum order lines up with the InputMapping and OutputMapping indexes, so a new
            /// member must keep the two in step.
            /// </summary>
            [Common.SqlClr.Variable(Direction.Input)]
            AuditStoreId,

            [Common.SqlClr.Variable(Direction.Input)]
            TrusteeSid,

            [Common.SqlClr.Variable(Direction.Input)]
            TrusteeType,

            [Common.SqlClr.Variable(Direction.Input)]
            AccessRight,

            [Common.SqlClr.Variable(Direction.Output)]
            Count
        }
    }
}
