/*
 * Answers whether an AuditStoreActiveDatabaseHistory row exists for a given Guid within one
 * specific audit store. It follows the same path as the store-independent check: a version check,
 * then an IF EXISTS batch that sets the Exists variable to 1 or 0. Parameters are bound from
 * Input, the batch runs through the SQL CLR pipe, and Exists is read into the out parameter. The
 * extra AuditStoreId condition means a Guid recorded under a different store yields false.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;
using System.Transactions;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using System.Data;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Check if audit store active database history exists in audit store or not
    /// </summary>
    public class AuditStoreActiveDatabaseHistoryExistsInAuditStore : GatewayStoredProcedure<AuditStoreActiveDatabaseHistoryExistsInAuditStore, AuditStoreActiveDatabaseHistoryExistsInAuditStore.Input, AuditStoreActiveDatabaseHistoryExistsInAuditStore.Output, AuditStoreActiveDatabaseHistoryExistsInAuditStore.Variables>
    {
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Int32 auditStoreId, Guid guid, out bool exists)
        {
            CheckVersion(clientVersion);
            exists = false;

            // Both the Guid and the store id must match. For example, a history row with store id
            // 3 is not found when auditStoreId is 5, even if its Guid is the one passed in.
            string sql = Build("IF EXISTS(SELECT", AuditStoreActiveDatabaseHistory.Id, "FROM", typeof(AuditStoreActiveDatabaseHistory), "WHERE", AuditStoreActiveDatabaseHistory.Guid, "=", Variables.Guid, "AND", AuditStoreActiveDatabaseHistory.AuditStoreId, "=", Variables.AuditStoreId, ")",
                "SET", Variables.Exists, "=", "1", "ELSE",
                "SET", Variables.Exists, "=", "0");

            using (var cmd = CreateCommand(sql))
            {
                // The constructor takes the store id first, matching InputMapping 0 and 1. Exists
                // sits at OutputMapping 2, in the same order as the procedure's parameters that
                // follow clientVersion.
                cmd.Parameters.AddRange(Parameters(new Input(auditStoreId, guid)));
                SqlContext.Pipe.ExecuteAndSend(cmd);
                SqlHelper.GetValue(cmd, Variables.Exists, ref exists);
            }
        }

        /// <summary>
        /// Input definition
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public Int32 AuditStoreId;
            [InputMapping(1)]
            public Guid Guid;

            /// <summary>
            /// Input definition constructor
            /// </summary>
            /// <param name="auditStoreId"></param>
            /// <param name="guid"></param>
            public Input(Int32 auditStoreId, Guid guid)
            {
                this.AuditStoreId = auditStoreId;
                this.Guid = guid;
            }
        }

        /// <summary>
        /// Output definition
        /// </summary>
        public struct Output
        {
            [OutputMapping(2, SqlDbType.Bit)]
            public bool Exists;
        }

        public enum Variables
        {
            [Variable]
            AuditStoreId,
            [Variable]
            Guid,
            [Variable(Direction = Direction.Output)]
            Exists,
        }
    }
}
