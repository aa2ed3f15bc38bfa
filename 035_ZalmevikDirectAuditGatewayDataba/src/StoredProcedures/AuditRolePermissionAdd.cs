/*
 * Grants a trustee an access right on an audit role by inserting one AuditRolePermission row from
 * a SQL CLR stored procedure. After the client version check and the role's permission-change
 * check, the trustee SID must resolve to a Windows account name. A SID that does not resolve
 * raises ArgumentException, and nothing is inserted. The INSERT and a SET of Count from @@ROWCOUNT
 * run as one batch, and the row count is read back into the out parameter. The resolved name is
 * only tested, never stored.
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
    public class AuditRolePermissionAdd : GatewayStoredProcedure<AuditRolePermissionAdd, AuditRolePermissionAdd.Input, AuditRolePermissionAdd.Output, AuditRolePermissionAdd.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Int32 roleId, Byte[] trusteeSid, Int32 trusteeType, Int32 accessRight, out Int32 count)
        {
            CheckVersion(clientVersion);

            if (!CanChangeAuditRolePermission(roleId))
            {
                RaiseUnauthorizedException($"You have no permission to execute {nameof(AuditRolePermissionAdd)} stored procedure.");
            }

            // The out parameter holds 0 from here on. It is set to 0 again just before GetValue
            // reads the row count.
            count = 0;

            // TrusteeName could be null, if the trusteeSid does not resolve to a Windows account successfully
            var trusteeName = ResolveTrusteeName(new Input(roleId, trusteeSid, trusteeType, accessRight), Variables.TrusteeSid);
            // Both null and empty names are rejected, so the INSERT never runs for a SID that has
            // no account name.
            if (String.IsNullOrEmpty(trusteeName))
            {
                throw new ArgumentException("Cannot resolve trusteeSid to a Windows account");
            }

            // Both List calls must keep the same order so that each column receives its matching
            // variable: RoleId, TrusteeSid, TrusteeType, AccessRight. Count is set straight after
            // the INSERT while @@ROWCOUNT still holds its count, which is 1 when the row goes in.
            var sql = Build(
                "INSERT INTO", typeof(AuditRolePermission),
                "(",
                List(
                    AuditRolePermission.RoleId
                    , AuditRolePermission.TrusteeSid
                    , AuditRolePermission.TrusteeType
                    , AuditRolePermission.AccessRight),
                ") VALUES (",
                List(
                    Variables.RoleId
                    , Variables.TrusteeSid
                    , Variables.TrusteeType
                    , Variables.AccessRight),
                ");",
                "SET", Variables.Count, "=@@ROWCOUNT");

            using (var command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(new Input(roleId, trusteeSid, trusteeType, accessRight)));
                SqlContext.Pipe.ExecuteAndSend(command);

                count = 0;
                // GetValue takes count by ref, so a value it does not set leaves the 0 assigned
                // just above.
                SqlHelper.GetValue<Int32>(command, Variables.Count, ref count);
            }
        }

        // NOTE: The Input and Output struct could not placed in the base class AuditRolePermissionAdd, because Input and Output types are required
        //       to resolve the attributes of each the field.
        public struct Input
        {
            [InputMapping(0)]
            public Int32 RoleId;

            [InputMapping(1)]
            public Byte[] TrusteeSid;

            [InputMapping(2)]
            public Int32 TrusteeType;

            [InputMapping(3)]
            public Int32 AccessRight;

            public Input(Int32 roleId, Byte[] trusteeSid, Int32 trusteeType, Int32 accessRight)
            {
                RoleId = roleId;
                TrusteeSid = trusteeSid;
                TrusteeType = trusteeType;
                AccessRight = accessRight;
            }
        }

        public struct Output
        {
            /// <summary>
            /// Index 4 comes after the input indexes 0 to 3, matching count as the fifth argument
            /// after clientVersion.
            /// </summary>
            [OutputMapping(4, SqlDbType.Int)]
            public Int32 Count;
        }

        /// <summary>
        /// The member names are the SQL variables that the built text refers to. Only Count is
        /// marked Output, and it is the one read back after execution.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            RoleId,

            [Variable(Direction.Input)]
            TrusteeSid,

            [Variable(Direction.Input)]
            TrusteeType,

            [Variable(Direction.Input)]
            AccessRight,

            [Variable(Direction.Output)]
            Count
        }
    }
}
