/*
 * Assigns the trustee whose SID is given as the administrator of one audit store, inserting a row
 * for the store or replacing its trustee. A lookup for an existing row comes first, because its
 * result decides whether a caller without change rights may still proceed. Next the SID is
 * resolved to an account name and that account is added. Last, the row is upserted and its row
 * count is returned through the out parameter.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreAdministratorSet : GatewayStoredProcedure<AuditStoreAdministratorSet, AuditStoreAdministratorSet.Input, AuditStoreAdministratorSet.Output, AuditStoreAdministratorSet.Variables>
    {
        /// <summary>
        /// The Input, Output and Variables types below describe this signature to the base class.
        /// The mapping indices 0, 1 and 2 fall on auditStoreId, trusteeSid and count, with
        /// clientVersion left out.
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int auditStoreId, byte[] trusteeSid, out int count)
        {
            CheckVersion(clientVersion);

            // Check if audit store administrator exists
            bool adminExist = false;

            // The lookup filters only on the store id, so any existing administrator row counts,
            // whatever its trustee.
            var query = Build(
                "SELECT 1 FROM", typeof(AuditStoreAdministrator),
                "WHERE", AuditStoreAdministrator.AuditStoreId, "=", Variables.AuditStoreId);

            using (var connection = new SqlConnection("context connection=true"))
            {
                connection.Open();
                using (var cmd = CreateCommand(connection, query))
                {
                    cmd.Parameters.AddRange(Parameters(new Input(auditStoreId, trusteeSid)));
                    using (var reader = cmd.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        // With CommandBehavior.SingleRow, one Read call is enough: it returns true
                        // if at least one row matched.
                        adminExist = reader.Read();
                    }
                }

                // The trace goes out through the context connection, so it has to run while that
                // connection is still open inside the using block.
                SqlTrace.Trace(connection, "Audit Store administrator already exist: {0}", adminExist);
            }

            // Suppose no row exists and the caller has the manage-audit-store-list right; then the
            // first administrator can be set. If a row already exists, a caller who cannot change
            // the administrator is refused.
            if (!CanChangeAuditStoreAdministrator(auditStoreId))
            {
                // current account is not an existing Audit Store Administrator or does not have
                // sufficient rights. Valid reasons to not raise exception are:
                // 1) The Audit Store Administrator account does not exist yet. In that case
                // the account must have manage audit store right.
                if (adminExist || !CanManageAuditStoreList)
                {
                    RaiseUnauthorizedException("You have no permission to execute AuditStoreAdministratorSet stored procedure.");
                }
            }

            // Resolve trustee sid
            string trusteeName = ResolveTrusteeName(new Input(auditStoreId, trusteeSid), Variables.TrusteeSid);
            // Throwing here stops the call before any account is added or any row is written.
            if (string.IsNullOrEmpty(trusteeName))
            {
                throw new ArgumentException("Cannot resolve trusteeSid to a Windows account");
            }

            // Add user account if not exists
            UserAccountsAdd.Process(new[] { trusteeName });

            // Stored procedure
            count = 0;

            // The IF NOT EXISTS branch inserts the store id and SID, and the ELSE branch updates
            // the SID on the existing row. Count then takes @@ROWCOUNT, read after the block ends.
            query = Build(
                "IF NOT EXISTS (SELECT 1 FROM", typeof(AuditStoreAdministrator),
                "WHERE", AuditStoreAdministrator.AuditStoreId, "=", Variables.AuditStoreId,
                ")", "BEGIN",
                "INSERT INTO", typeof(AuditStoreAdministrator), "(",List(AuditStoreAdministrator.AuditStoreId, AuditStoreAdministrator.TrusteeSid) , ") VALUES (",List(Variables.AuditStoreId, Variables.TrusteeSid), ")",
                "END ELSE BEGIN UPDATE",typeof(AuditStoreAdministrator), "SET", AuditStoreAdministrator.TrusteeSid, "=", Variables.TrusteeSid, "WHERE", AuditStoreAdministrator.AuditStoreId, "=", Variables.AuditStoreId, "END",
                ";SET", Variables.Count, "=@@ROWCOUNT");
            using (var cmd = CreateCommand(query))
            {
                cmd.Parameters.AddRange(Parameters(new Input(auditStoreId, trusteeSid)));
                // ExecuteAndSend streams any results to the caller; the output variable can only
                // be read after it has run.
                SqlContext.Pipe.ExecuteAndSend(cmd);
                SqlHelper.GetValue(cmd, Variables.Count, ref count);
            }
        }

        public struct Input
        {
            [InputMapping(0)]
            public int AuditStoreId;
            [InputMapping(1)]
            public byte[] TrusteeSid;

            public Input(int auditStoreId, byte[] trusteeSid)
            {
                this.AuditStoreId = auditStoreId;
                this.TrusteeSid = trusteeSid;
            }
        }

        public struct Output
        {
            [OutputMapping(2, SqlDbType.Int)]
            public int Count;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            AuditStoreId,
            [Variable(Direction.Input)]
            TrusteeSid,
            [Variable(Direction.Output)]
            Count,
        }
    }
}
