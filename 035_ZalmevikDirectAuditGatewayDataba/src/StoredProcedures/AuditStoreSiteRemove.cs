/*
 * Deletes one named site from an audit store and returns how many rows were removed. The caller's
 * right to manage that store is checked before any SQL is built. The `DELETE` batch stores
 * `@@ROWCOUNT` in the `Count` output variable, which is read back after execution. When something
 * was deleted and the store has an active database, the installation's last-update mark is
 * refreshed.
 */
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Principal;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreSiteRemove : GatewayStoredProcedure<AuditStoreSiteRemove, AuditStoreSiteRemove.Input, AuditStoreSiteRemove.Output, AuditStoreSiteRemove.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)]
            AuditStoreId = 0,

            [Variable(Direction.Input)]
            Name,

            [Variable(Direction.Output)]
            Count
        }

        public struct Input
        {
            [InputMapping((int)Variables.AuditStoreId)]
            public int AuditStoreId;

            [InputMapping((int)Variables.Name)]
            public string Name;

            public Input(int auditStoreId, string name)
            {
                AuditStoreId = auditStoreId;
                Name = name;
            }
        }

        public struct Output
        {
			[OutputMapping((int)Variables.Count, SqlDbType.Int)]
			public int Count;
		}

		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
		public static void StoredProcedure(string clientVersion, int auditStoreId, string name, out int count)
        {
            CheckVersion(clientVersion);
            // The permission check uses the store id alone, before the name is looked at.
            if (!CanManageAuditStoreSite(auditStoreId))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreSiteRemove stored procedure.");
            }

            // Set before the `ref` read below, because an out parameter must be assigned first.
            count = 0;
            // `SET Count = @@ROWCOUNT` comes immediately after the `DELETE`, so it captures that
            // statement's affected rows. For a matching (store, name) pair it yields 1, and for a
            // name not present it yields 0.
            string sql = Build(
                "DELETE FROM",
                typeof(AuditStoreSite),
                "WHERE",
                AuditStoreSite.AuditStoreId,
                "=",
                Variables.AuditStoreId,
                "AND",
                AuditStoreSite.Name,
                "=",
                Variables.Name,
                "SET",
                Variables.Count,
                "=@@ROWCOUNT");

            using (SqlCommand command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(new Input(auditStoreId, name)));

                SqlContext.Pipe.ExecuteAndSend(command);
                SqlHelper.GetValue(command, Variables.Count, ref count);
            }

            // Removing a name that no longer exists returns 0, and the last-update mark is left
            // untouched.
            if (count > 0 && HasActiveAuditStoreDatabase(auditStoreId))
            {
                SetInstallationLastUpdate();
            }
        }
    }
}
