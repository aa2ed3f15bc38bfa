/*
 * Grants an audit role to a Windows trustee identified by SID and reports how many assignment rows
 * were inserted. After the version check and a permission check scoped to the given role, the SID
 * is resolved to an account name. That account goes through UserAccountsAdd.Process, and only then
 * is the AuditRoleAssignment row inserted by a parameterized batch run through the SQL CLR pipe.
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

    public class AuditRoleAssignmentAdd : GatewayStoredProcedure<AuditRoleAssignmentAdd, AuditRoleAssignmentAdd.Input, AuditRoleAssignmentAdd.Output, AuditRoleAssignmentAdd.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion,
            int roleId,
            byte[] trusteeSid,
            int trusteeType,
            out int count
        )
        {
            CheckVersion(clientVersion);

            // Permission is checked against the specific roleId rather than a single global right,
            // so membership rights can differ from role to role.
            if (!CanChangeAuditRoleMembership(roleId))
                RaiseUnauthorizedException("You have no permission to execute AuditRoleAssignmentAdd stored procedure.");

            // The Input is built here so ResolveTrusteeName can take the SID from it through the
            // TrusteeSid variable; a second Input is built later for the insert parameters.
            string name = ResolveTrusteeName(
                new Input(roleId, trusteeSid, trusteeType),
                Variables.TrusteeSid
            );

            // A SID that resolves to a null or empty name stops the call with an ArgumentException
            // before any account or assignment row is written.
            if (String.IsNullOrEmpty(name))
                throw new ArgumentException("Cannot resolve trusteeSid to a Windows account");

            // The resolved account is passed to UserAccountsAdd as a one-element array before the
            // assignment insert runs.
            UserAccountsAdd.Process(new string[] { name });

            // Count captures @@ROWCOUNT immediately after the INSERT, so it reflects the inserted
            // assignment rows and not a later statement.
            string command = Build(
                "INSERT INTO",
                typeof(AuditRoleAssignment),
                "(",
                    List(
                        AuditRoleAssignment.RoleId,
                        AuditRoleAssignment.TrusteeSid,
                        AuditRoleAssignment.TrusteeType
                    ),
                ") VALUES (",
                    List(
                        Variables.RoleId,
                        Variables.TrusteeSid,
                        Variables.TrusteeType
                    ),
                ");",
                "SET", Variables.Count, "=@@ROWCOUNT"
            );

            using (SqlCommand sqlCommand = CreateCommand(command))
            {
                sqlCommand.Parameters.AddRange(Parameters(new Input(roleId, trusteeSid, trusteeType)));

                SqlContext.Pipe.ExecuteAndSend(sqlCommand);

                // Initialized so the out parameter is definitely assigned before it is passed by
                // ref.
                count = 0;
                sqlCommand.GetValue(Variables.Count, ref count);
            }
        }

        /// <summary>
        /// InputMapping indices 0 to 2 follow roleId, trusteeSid and trusteeType, and Output's
        /// Count continues at index 3.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public int RoleId;

            [InputMapping(1)]
            public byte[] TrusteeSid;

            [InputMapping(2)]
            public int TrusteeType;

            public Input(int roleId, byte[] trusteeSid, int trusteeType)
            {
                this.RoleId = roleId;
                this.TrusteeSid = trusteeSid;
                this.TrusteeType = trusteeType;
            }
        }

        public struct Output
        {
            [OutputMapping(3, SqlDbType.Int)]
            public int Count;
        }

        public enum Variables : int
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
    }
}
