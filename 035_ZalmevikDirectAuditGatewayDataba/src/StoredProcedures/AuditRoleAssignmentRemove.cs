/*
 * Removes one trustee from an audit role's membership through a SQL CLR stored procedure and
 * reports how many rows were deleted. The client version is checked first, then the caller's right
 * to change that role's membership, before any SQL runs. The DELETE is built from the
 * AuditRoleAssignment table and the Variables names, and the same batch copies @@ROWCOUNT into
 * Count, which is read back into the out parameter. Permission.RemoveUserAccounts is then called
 * with the same SID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    // The struct and enumeration need to use fixed SQL type for serialization to SQL Server
    public class AuditRoleAssignmentRemove : GatewayStoredProcedure<AuditRoleAssignmentRemove, AuditRoleAssignmentRemove.Input, AuditRoleAssignmentRemove.Output, AuditRoleAssignmentRemove.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Int32 roleId, Byte[] trusteeSid, out Int32 count)
        {
            CheckVersion(clientVersion);

            if (!CanChangeAuditRoleMembership(roleId))
            {
                RaiseUnauthorizedException($"You have no permission to execute {nameof(AuditRoleAssignmentRemove)} stored procedure.");
            }

            // The SET must follow the DELETE directly, because a statement placed between them
            // would overwrite @@ROWCOUNT. One matching row gives Count 1, and no match gives 0.
            var sql = Build(
                    "DELETE FROM", typeof(AuditRoleAssignment),
                    "WHERE"
                         , AuditRoleAssignment.RoleId, "=", Variables.RoleId
                         , "AND",  AuditRoleAssignment.TrusteeSid, "=", Variables.TrusteeSid,
                    ";",
                    "SET", Variables.Count, "=@@ROWCOUNT");

            using (var command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(new Input(roleId, trusteeSid)));
                SqlContext.Pipe.ExecuteAndSend(command);

                // count has to be definitely assigned before it is passed by ref, and it stays 0
                // if GetValue leaves it unchanged.
                count = 0;
                SqlHelper.GetValue<Int32>(command, Variables.Count, ref count);
            }

            // This runs after the command is disposed and whatever count came back, including 0.
            Permission.RemoveUserAccounts(new[] { trusteeSid });
        }

        // NOTE: The Input and Output struct could not placed in the base class AuditRoleAssignmentRemove, because Input and Output types are required
        //       to resolve the attributes of each the field.
        public struct Input
        {
            [InputMapping(0)]
            public Int32 RoleId;

            [InputMapping(1)]
            public Byte[] TrusteeSid;

            public Input(Int32 roleId, Byte[] trusteeSid)
            {
                RoleId = roleId;
                TrusteeSid = trusteeSid;
            }
        }

        public struct Output
        {
            /// <summary>
            /// Index 2 follows roleId (0) and trusteeSid (1), matching the argument order after
            /// clientVersion.
            /// </summary>
            [OutputMapping(2, SqlDbType.Int)]
            public Int32 Count;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            RoleId,

            [Variable(Direction.Input)]
            TrusteeSid,

            [Variable(Direction.Output)]
            Count
        }
    }
}
