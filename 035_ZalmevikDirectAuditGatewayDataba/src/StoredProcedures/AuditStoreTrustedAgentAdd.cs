/*
 * Adds one trusted agent id to an audit store as a SQL CLR stored procedure. It checks the client
 * version, then requires either the general audited-machine management right or that right for the
 * given store. It then runs a parameterized INSERT that stores @@ROWCOUNT in the Count variable
 * and reads that value back into the out parameter. When a row was inserted and the store has an
 * active database, it calls SetInstallationLastUpdate.
 */
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreTrustedAgentAdd :
        GatewayStoredProcedure<AuditStoreTrustedAgentAdd, AuditStoreTrustedAgentAdd.Input, AuditStoreTrustedAgentAdd.Output, AuditStoreTrustedAgentAdd.Variables>
    {
        #region Stored Procedure

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int auditStoreId, string id, out int count)
        {
            CheckVersion(clientVersion);
            // Because && short-circuits, the store-specific check runs only when the general
            // audited-machine right is missing.
            if (CanManageAuditedMachine == false && CanManageAuditStoreAuditedMachine(auditStoreId) == false)
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreTrustedAgentAdd stored procedure.");
            }

            string text = Build(
                "INSERT INTO", typeof(AuditStoreTrustedAgent), "(", 
                    List(AuditStoreTrustedAgent.AuditStoreId, AuditStoreTrustedAgent.Id),
                ")",
                "VALUES",
                "(",
                    List(Variables.AuditStoreId, Variables.Id),
                ")",
                "SET", Variables.Count, "=@@ROWCOUNT");

            using (SqlCommand command = CreateCommand(text))
            {
                // The parameters built from Input pass through
                // SqlHelper.DefineReferenceTableColumn, which pairs the Id variable with the
                // table's Id column before they are added.
                command.Parameters.AddRange(SqlHelper.DefineReferenceTableColumn(Parameters(new Input(auditStoreId, id)), Variables.Id, AuditStoreTrustedAgent.Id));
                SqlContext.Pipe.ExecuteAndSend(command);

                // GetValue takes count by ref, so the out parameter has to be assigned before that
                // call.
                count = default(int);
                SqlHelper.GetValue(command, Variables.Count, ref count);
            }

            // A count of 0 means no row was added, and SetInstallationLastUpdate is then not
            // called.
            if ((count > 0) && HasActiveAuditStoreDatabase(auditStoreId))
            {
                SetInstallationLastUpdate();
            }
        }

        #endregion

        #region Types

        public struct Input
        {
            [InputMapping(0)]
            public int AuditStoreId;

            [InputMapping(1)]
            public string Id;

            public Input(int auditStoreId, string id)
            {
                AuditStoreId = auditStoreId;
                Id = id;
            }
        }

        public struct Output
        {
            /// <summary>
            /// Index 2 follows auditStoreId (0) and id (1) in the procedure signature;
            /// clientVersion has no mapping index.
            /// </summary>
            [OutputMapping(2, SqlDbType.Int)]
            public int Count;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            AuditStoreId,

            [Variable(Direction.Input)]
            Id,

            [Variable(Direction.Output)]
            Count,
        }

        #endregion
    }
}
