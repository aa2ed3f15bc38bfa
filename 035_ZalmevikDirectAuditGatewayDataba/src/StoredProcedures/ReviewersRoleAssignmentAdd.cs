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
    public class ReviewersRoleAssignmentAdd : GatewayStoredProcedure<ReviewersRoleAssignmentAdd, ReviewersRoleAssignmentAdd.Input, ReviewersRoleAssignmentAdd.Output, ReviewersRoleAssignmentAdd.Variables>
    {
        /// <summary>
        /// Runs as the local system account, so the checks below must pass before the trustee is
        /// added to a hidden role.
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Int32 auditDatabaseId, Guid sessionId, Byte[] trusteeSid, Int32 trusteeType, out Int32 count)
        {
            CheckVersion(clientVersion);
            // Only the delete check is kept in a variable and compared with true, so a nullable
            // result denies access when it is null.
            var canDelete = CanDeleteAuditTrail(sessionId, auditDatabaseId);
            if (!CanReplayAuditTrail(sessionId, auditDatabaseId) || !CanUpdateAuditTrailStatus(sessionId, auditDatabaseId) || canDelete != true)
            {
                RaiseUnauthorizedException($"You have no permission to execute {nameof(ReviewersRoleAssignmentAdd)} stored procedure.");
            }

            // TrusteeName could be null, if the trusteeSid does not resolve to a Windows account successfully
            var trusteeName = ResolveTrusteeName(new Input(auditDatabaseId, sessionId, trusteeSid, trusteeType), Variables.TrusteeSid);
            // Fails before the user account is added or any row is written, so an unresolved SID
            // leaves nothing behind.
            if (String.IsNullOrEmpty(trusteeName))
            {
                throw new ArgumentException("Cannot resolve trusteeSid to a Windows account");
            }
            // The account is added before the role insert; if the insert later fails, the account
            // stays.
            UserAccountsAdd.Process(new[]{ trusteeName });

            // The Reviewers role is found by name as a predefined, hidden role. The insert is
            // skipped when the pair already exists, so a repeat call leaves @Count at 0 instead of
            // adding a duplicate; if no such role exists, @RoleId stays NULL.
            string Sql = @"DECLARE @RoleId INT SELECT @RoleId = Id FROM [AuditRole] WHERE [IsPredefined] = 1 AND [IsHidden] = 1 AND [Name] = 'Reviewers' IF NOT EXISTS (SELECT 1 FROM [AuditRoleAssignment] WHERE [AuditRoleAssignment].[RoleId] = @RoleId AND [AuditRoleAssignment].[TrusteeSid] = @TrusteeSid) INSERT INTO  [AuditRoleAssignment]  (   [AuditRoleAssignment].[RoleId] ,  [AuditRoleAssignment].[TrusteeSid] ,  [AuditRoleAssignment].[TrusteeType]   ) VALUES (   @RoleId ,  @TrusteeSid ,  @TrusteeType   );  SET  @Count  =@@ROWCOUNT ";

            using (var command = CreateCommand(Sql))
            {
                // NOTE: SqlParameter name could not just be same as the enumeration name of Input, because Output and Input could use different name and SqlParameter does not allow duplicated name.
                //       the real parameter name could be revised by subclass to be exactly same as Input enumeration name.
                command.Parameters.AddRange(
                    new SqlParameter[]
                    {
                        InputParameter("@TrusteeSid", typeof(Byte[]), trusteeSid),
                        InputParameter("@TrusteeType", typeof(Int32), trusteeType),
                        OutputParameter("@Count", SqlDbType.Int, 0)
                    });
                // Parameter names must match the @TrusteeSid, @TrusteeType and @Count names used
                // in the SQL text above.
                SqlContext.Pipe.ExecuteAndSend(command);

                count = 0;
                // Count is 1 for a new assignment and 0 when the trustee was already a reviewer.
                SqlHelper.GetValue<Int32>(command, Variables.Count, ref count);
            }
        }

        // NOTE: The Input and Output struct could not placed in the base class ReviewersRoleAssignmentAdd, because Input and Output types are required
        //       to resolve the attributes of each the field.
        public struct Input
        {
            [InputMapping(0)]
            public Int32 AuditDatabaseId;

            [InputMapping(1)]
            public Guid SessionId;

            [InputMapping(2)]
            public Byte[] TrusteeSid;

            [InputMapping(3)]
            public Int32 TrusteeType;

            public Input(Int32 auditDatabaseId, Guid sessionId, Byte[] trusteeSid, Int32 trusteeType)
            {
                AuditDatabaseId = auditDatabaseId;
                SessionId = sessionId;
                TrusteeSid = trusteeSid;
                TrusteeType = trusteeType;
            }
        }

        public struct Output
        {
            [OutputMapping(4, SqlDbType.Int)]
            public Int32 Count;
        }

        public enum Variables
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
            Count
        }
    }
}
