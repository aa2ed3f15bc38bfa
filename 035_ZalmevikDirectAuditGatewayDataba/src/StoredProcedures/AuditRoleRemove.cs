/*
 * Deletes the audit role with a given id and returns how many rows the delete removed. It requires
 * the CanManageAuditRole right and builds a parameterized DELETE against the AuditRole table. It
 * then runs the batch through the SQL CLR pipe and reads the captured row count back out.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures {
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Zalmevik.DirectAudit.GatewayDatabase.Tables;
    using Microsoft.SqlServer.Server;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Security.Principal;

    public class AuditRoleRemove : GatewayStoredProcedure<AuditRoleRemove, AuditRoleRemove.Input, AuditRoleRemove.Output, AuditRoleRemove.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion,
            int id,
            out int count
        )
        {
            CheckVersion(clientVersion);

            // No predefined-role alternative applies here: only CanManageAuditRole permits the
            // delete.
            if (!CanManageAuditRole)
                RaiseUnauthorizedException("You have no permission to execute AuditRoleRemove stored procedure.");

            // Count takes @@ROWCOUNT right after the DELETE. It is 0 when no role has that id, and
            // otherwise it is the number of rows matched.
            string command = Build(
                "DELETE FROM",
                typeof(AuditRole),
                "WHERE",
                AuditRole.Id,
                "=",
                Variables.Id,
                "SET", Variables.Count, "=@@ROWCOUNT"
            );

            using (SqlCommand sqlCommand = CreateCommand(command))
            {
                sqlCommand.Parameters.AddRange(Parameters(new Input(id)));

                SqlContext.Pipe.ExecuteAndSend(sqlCommand);

                // Assigned first because the out parameter must be definitely assigned before it
                // is passed by ref.
                count = 0;
                sqlCommand.GetValue(Variables.Count, ref count);
            }
        }

        public struct Input
        {
            [InputMapping(0)]
            public int Id;

            public Input(int id)
            {
                this.Id = id;
            }
        }

        public struct Output
        {
            [OutputMapping(1, SqlDbType.Int)]
            public int Count;
        }

        public enum Variables : int
        {
            [Variable(Direction.Input)]
            Id,

            [Variable(Direction.Output)]
            Count,
        }
    }
}
