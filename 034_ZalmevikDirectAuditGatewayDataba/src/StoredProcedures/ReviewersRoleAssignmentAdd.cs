/*
 * Grants a trustee membership in the predefined, hidden Reviewers role. The caller must pass the
 * replay, status-update and delete checks on the audit trail for the given session and audit
 * database. The trustee Sid is then resolved to an account name and handed to
 * UserAccountsAdd.Process. Finally the Sid is inserted into AuditRoleAssignment, unless that role
 * and Sid are already paired.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using System.Security.Permissions;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    //*******************************************************************
    //
    // Stored procedure for adding a role assignment for would-be reviewers.
    //
    //*******************************************************************

    public class ReviewersRoleAssignmentAdd : GatewayStoredProcedure<ReviewersRoleAssignmentAdd, ReviewersRoleAssignmentAdd.Input, ReviewersRoleAssignmentAdd.Output, ReviewersRoleAssignmentAdd.Variables>
    {
        /// <summary>
        /// Used here only to feed ResolveTrusteeName; the SQL parameters are built by hand further
        /// down.
        /// </summary>
        public struct Input
        {
            public Input(Int32 auditDatabaseId, Guid sessionId, Byte[] trusteeSid, Int32 trusteeType)
            {
                AuditDatabaseId = auditDatabaseId;
                SessionId = sessionId;
                TrusteeSid = trusteeSid;
                TrusteeType = trusteeType;
            }

            [InputMapping(Variables.AuditDatabaseId)]
            public Int32 AuditDatabaseId;
            [InputMapping(Variables.SessionId)]
            public Guid SessionId;
            [InputMapping(Variables.TrusteeSid)]
            public Byte[] TrusteeSid;
            [InputMapping(Variables.TrusteeType)]
            public Int32 TrusteeType;
        }

        public struct Output
        {
            [OutputMapping(Variables.Count, SqlDbType.Int)]
            public Int32 Count;
        }

        public enum Variables : int
        {
            [Variable(Direction.Input)]
            AuditDatabaseId,
            [Variable(Direction.Input)]
            SessionId,
            [Variable(Direction.Input)]
            TrusteeSid,
            [Variable(Direction.Input)]
            TrusteeType,
            [Variable(Direction.Output)]
            Count,
        }

        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            System.String clientVersion,
            System.Int32 auditDatabaseId,
            System.Guid sessionId,
            System.Byte[] trusteeSid,
            System.Int32 trusteeType,
            out System.Int32 count)
        {
            CheckVersion(clientVersion);

            // CanDeleteAuditTrail returns a nullable result, and null is treated the same as
            // false, so all three checks must come back positively true. Because &&
            // short-circuits, the status-update check runs only when the replay check passes.
            Boolean? canDeleteAuditTrail = CanDeleteAuditTrail(sessionId, auditDatabaseId);
            bool hasPermission = CanReplayAuditTrail(sessionId, auditDatabaseId)
                && CanUpdateAuditTrailStatus(sessionId, auditDatabaseId)
                && canDeleteAuditTrail != null
                && canDeleteAuditTrail == true;

            if (!hasPermission)
                RaiseUnauthorizedException("You have no permission to execute ReviewersRoleAssignmentAdd stored procedure.");

            // The Sid is resolved to a name before any write; a null or empty name aborts with
            // ArgumentException, so no account or assignment is added.
            string trusteeName = ResolveTrusteeName(new Input(auditDatabaseId, sessionId, trusteeSid, trusteeType), Variables.TrusteeSid);
            if (string.IsNullOrEmpty(trusteeName))
                throw new ArgumentException("Cannot resolve trusteeSid to a Windows account");

            // This runs before the assignment insert, so the account step happens even when the
            // trustee already holds the role and the SQL inserts nothing.
            UserAccountsAdd.Process(new string[] { trusteeName });

            // Looks up the Reviewers role id by name among predefined, hidden roles, then inserts
            // the pairing only if it is not already present, so repeating the call does not
            // duplicate assignments. Count takes @@ROWCOUNT after that step and is 1 when a row
            // was inserted.
            string commandText = @"DECLARE @RoleId INT SELECT @RoleId = Id FROM [AuditRole] WHERE [IsPredefined] = 1 AND [IsHidden] = 1 AND [Name] = 'Reviewers' IF NOT EXISTS (SELECT 1 FROM [AuditRoleAssignment] WHERE [AuditRoleAssignment].[RoleId] = @RoleId AND [AuditRoleAssignment].[TrusteeSid] = @TrusteeSid) INSERT INTO [AuditRoleAssignment] ( [AuditRoleAssignment].[RoleId], [AuditRoleAssignment].[TrusteeSid], [AuditRoleAssignment].[TrusteeType] ) VALUES ( @RoleId, @TrusteeSid, @TrusteeType ); SET @Count=@@ROWCOUNT ";

            using (SqlCommand command = CreateCommand(commandText))
            {
                command.Parameters.AddRange(new SqlParameter[]
                {
                    InputParameter("@TrusteeSid", typeof(Byte[]), trusteeSid),
                    InputParameter("@TrusteeType", typeof(Int32), trusteeType),
                    OutputParameter("@Count", SqlDbType.Int, 0),
                });
                SqlContext.Pipe.ExecuteAndSend(command);

                // get output aruments
                count = 0;
                SqlHelper.GetValue<Int32>(command, Variables.Count, ref count);
            }
        }
    }
}
