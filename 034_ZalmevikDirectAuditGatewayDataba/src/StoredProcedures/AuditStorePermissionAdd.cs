/*
 * Adds one permission row to an audit store and returns the number of rows inserted through count.
 * First the client version is checked, then the caller's right to change the store's permissions.
 * A parameterised INSERT then writes the store id, trustee sid, trustee type and access right, and
 * the affected row count comes back through the count output. Input carries the values into the
 * named SQL variables, Variables declares those variables and marks Count as output, and Output
 * ties Count to the procedure's out argument.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStorePermissionAdd : GatewayStoredProcedure<AuditStorePermissionAdd, AuditStorePermissionAdd.Input, AuditStorePermissionAdd.Output, AuditStorePermissionAdd.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int auditStoreId, byte[] trusteeSid, int trusteeType, int accessRight, out int count)
        {
            CheckVersion(clientVersion);

            // count is 0 until the command has run and the Count output variable has been read
            // back into it.
            count = 0;
            if(!CanChangeAuditStorePermission(auditStoreId))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStorePermissionAdd stored procedure.");
            }

            // @@ROWCOUNT is captured in the same batch right after the single-row INSERT, so a
            // successful insert sets Count to 1. Any statement placed between the two would
            // overwrite the value.
            string commandText = Build(
                "INSERT INTO", typeof(AuditStorePermission),
                "(",
                    List(
                        AuditStorePermission.AuditStoreId,
                        AuditStorePermission.TrusteeSid,
                        AuditStorePermission.TrusteeType,
                        AuditStorePermission.AccessRight
                    ),
                ") VALUES (",
                    List(
                        Variables.AuditStoreId,
                        Variables.TrusteeSid,
                        Variables.TrusteeType,
                        Variables.AccessRight
                    ),
                ")",
                "SET", Variables.Count, "=@@ROWCOUNT"
                );

            using (SqlCommand cmd = CreateCommand(commandText))
            {
                cmd.Parameters.AddRange(Parameters(new Input(auditStoreId, trusteeSid, trusteeType, accessRight)));
                SqlContext.Pipe.ExecuteAndSend(cmd);
                // Copies the value of the Count output variable from the executed command into the
                // count argument.
                SqlHelper.GetValue<int>(cmd, Variables.Count, ref count);
            }
        }

        public struct Input
        {
            /// <summary>
            /// Ordinals 0 to 3 follow the procedure arguments after clientVersion, auditStoreId
            /// through accessRight, in that order. Output.Count takes ordinal 4, the position of
            /// the out argument.
            /// </summary>
            [InputMapping(Ordinal = 0)]
            public int AuditStoreId;
            [InputMapping(Ordinal = 1)]
            public byte[] TrusteeSid;
            [InputMapping(Ordinal = 2)]
            public int TrusteeType;
            [InputMapping(Ordinal = 3)]
            public int AccessRight;

            public Input(int auditStoreId, byte[] trusteeSid, int trusteeType, int accessRight)
            {
                AuditStoreId = auditStoreId;
                TrusteeSid = trusteeSid;
                TrusteeType = trusteeType;
                AccessRight = accessRight;
            }
        }

        public struct Output
        {
            [OutputMapping(Ordinal = 4, DbType = SqlDbType.Int)]
            public int Count;
        }

        public enum Variables
        {
            [Variable]
            AuditStoreId,
            [Variable]
            TrusteeSid,
            [Variable]
            TrusteeType,
            [Variable]
            AccessRight,
            [Variable(Direction.Output)]
            Count,
        }
    }
}
