using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    // The struct and enumeration need to use fixed SQL type for serialization to SQL Server
    public class AuditRolePermissionList : GatewayStoredProcedure<AuditRolePermissionList, AuditRolePermissionList.Input, AuditRolePermissionList.Output, AuditRolePermissionList.Variables>
    {
        /// <summary>
        /// No rights check follows the version check, so any caller allowed to execute this
        /// procedure can list any role's permissions.
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Int32 roleId)
        {
            CheckVersion(clientVersion);

            // Selects only trustee, type and right, in the column order that the Output mapping
            // indexes 1 to 3 rely on.
            var sql = Build(
                    "SELECT",
                        List(
                            AuditRolePermission.TrusteeSid,
                            AuditRolePermission.TrusteeType,
                            AuditRolePermission.AccessRight),
                    "FROM", typeof(AuditRolePermission),
                    "WHERE",
                        AuditRolePermission.RoleId, "=", Variables.RoleId);

            using (var command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(new Input(roleId)));

                // Rows stream straight to the client; an unknown role id gives an empty result
                // set, not an error.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        // NOTE: The Input and Output struct could not placed in the base class AuditRolePermissionList, because Input and Output types are required
        //       to resolve the attributes of each the field.
        public struct Input
        {
            [InputMapping(0)]
            public Int32 RoleId;

            public Input(Int32 roleId)
            {
                RoleId = roleId;
            }
        }

        public struct Output
        {
            /// <summary>
            /// Column indexes start at 1 here, matching the order of the SELECT list.
            /// </summary>
            [ColumnMapping(typeof(AuditRolePermission), 1)]
            public Byte[] TrusteeSid;

            [ColumnMapping(typeof(AuditRolePermission), 2)]
            public Int32 TrusteeType;

            [ColumnMapping(typeof(AuditRolePermission), 3)]
            public Int32 AccessRight;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            RoleId,
        }
    }
}
