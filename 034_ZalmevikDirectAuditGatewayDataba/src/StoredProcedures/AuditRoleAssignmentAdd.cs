/*
 * Adds a trustee to an audit role. StoredProcedure checks the client version, then the
 * role-membership permission for roleId. It then resolves the trustee SID to an account name and
 * passes that name to UserAccountsAdd.Process before any row is written. The INSERT and a SET of
 * @@ROWCOUNT go to the server as one batch, with Input supplying the parameters, and the Count
 * output variable is read back into count.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditRoleAssignmentAdd : GatewayStoredProcedure<AuditRoleAssignmentAdd, AuditRoleAssignmentAdd.Input, AuditRoleAssignmentAdd.Output, AuditRoleAssignmentAdd.Variables>
    {
        /// <summary>
        /// Each member is a batch variable. InputMapping and OutputMapping refer to members by
        /// their int value, which is how the Input and Output fields are tied to them.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            RoleId,
            [Variable(Direction.Input)]
            TrusteeSid,
            [Variable(Direction.Input)]
            TrusteeType,
            [Variable(Direction.Output)]
            Count,
        }

        public struct Input
        {
            [InputMapping((int)Variables.RoleId)]
            public int RoleId;
            [InputMapping((int)Variables.TrusteeSid)]
            public byte[] TrusteeSid;
            [InputMapping((int)Variables.TrusteeType)]
            public int TrusteeType;

            public Input(
                    int roleId,
                    byte[] trusteeSid,
                    int trusteeType)
            {
                this.RoleId = roleId;
                this.TrusteeSid = trusteeSid;
                this.TrusteeType = trusteeType;
            }
        }

        public struct Output
        {
            [OutputMapping((int)Variables.Count, SqlDbType.Int)]
            public int Count;
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion,
            int roleId,
            byte[] trusteeSid,
            int trusteeType,
            out int count)
        {
            CheckVersion(clientVersion);

            if (!CanChangeAuditRoleMembership(roleId))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditRoleAssignmentAdd stored procedure.");
            }

            // The Input built here carries the same arguments, and Variables.TrusteeSid names the
            // field that holds the SID. A null or empty name ends the call with ArgumentException
            // before anything is inserted.
            string trustee = ResolveTrusteeName(new Input(roleId, trusteeSid, trusteeType), Variables.TrusteeSid);
            if (string.IsNullOrEmpty(trustee))
            {
                throw new ArgumentException("Cannot resolve trusteeSid to a Windows account");
            }
            // The account step runs before the insert, so the assignment row is written only after
            // it returns.
            UserAccountsAdd.Process(new[] { trustee });

            // One inserted row makes @@ROWCOUNT 1, so count comes back as 1.
            string sql = Build(
                "INSERT INTO", typeof(AuditRoleAssignment), "(",
                    List(AuditRoleAssignment.RoleId, AuditRoleAssignment.TrusteeSid, AuditRoleAssignment.TrusteeType),
                ") VALUES (",
                    List(Variables.RoleId, Variables.TrusteeSid, Variables.TrusteeType), ");",
                "SET", Variables.Count, "=@@ROWCOUNT");

            using (SqlCommand cmd = CreateCommand(sql))
            {
                cmd.Parameters.AddRange(Parameters(new Input(roleId, trusteeSid, trusteeType)));
                SqlContext.Pipe.ExecuteAndSend(cmd);
                // count must be assigned before it is passed by ref, because an out parameter
                // cannot be read unassigned.
                count = default(int);
                SqlHelper.GetValue(cmd, Variables.Count, ref count);
            }
        }
    }
}
