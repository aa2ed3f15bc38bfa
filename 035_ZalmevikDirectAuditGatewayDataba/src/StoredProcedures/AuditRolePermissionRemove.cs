/*
 * Revokes a trustee's entry on an audit role by deleting the matching AuditRolePermission row from
 * a SQL CLR stored procedure. The client version and the right to change the role's permissions
 * are checked first. The DELETE is keyed on both role id and trustee SID, so other trustees of the
 * role, and the same trustee on other roles, are left in place. @@ROWCOUNT is stored in Count in
 * the same batch and returned through the out parameter, and it is 0 when no row matched.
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
    public class AuditRolePermissionRemove : GatewayStoredProcedure<AuditRolePermissionRemove, AuditRolePermissionRemove.Input, AuditRolePermissionRemove.Output, AuditRolePermissionRemove.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Int32 roleId, Byte[] trusteeSid, out Int32 count)
        {
            CheckVersion(clientVersion);

            // This is the permission-change check used by AuditRolePermissionAdd, not the
            // membership check used for role assignments.
            if (!CanChangeAuditRolePermission(roleId))
            {
                RaiseUnauthorizedException($"You have no permission to execute {nameof(AuditRolePermissionRemove)} stored procedure.");
            }

            // Count is set right after the DELETE, before any other statement can replace
            // @@ROWCOUNT.
            var sql = Build(
                    "DELETE FROM", typeof(AuditRolePermission),
                        "WHERE"
                         , AuditRolePermission.RoleId, "=", Variables.RoleId
                         , "AND",  AuditRolePermission.TrusteeSid, "=", Variables.TrusteeSid
                     , ";",
                        "SET", Variables.Count, "=@@ROWCOUNT");

            using (var command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(new Input(roleId, trusteeSid)));
                SqlContext.Pipe.ExecuteAndSend(command);

                // count has to be assigned before it is passed by ref, and it keeps 0 if GetValue
                // leaves it unchanged.
                count = 0;
                SqlHelper.GetValue<Int32>(command, Variables.Count, ref count);
            }
        }

        // NOTE: The Input and Output struct could not placed in the base class AuditRolePermissionRemove, because Input and Output types are required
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
            [OutputMapping(2, SqlDbType.Int)]
            public Int32 Count;
        }

        /// <summary>
        /// RoleId and TrusteeSid feed the WHERE clause. Count, the only Output member, carries the
        /// deleted-row count back.
        /// </summary>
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
