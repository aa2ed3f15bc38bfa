/*
 * Reports whether a site name is already used by another audit store that has a compatible system
 * type affinity. It follows the same path as the first version: version check, `Build` of an `IF
 * EXISTS` batch, parameter binding from `Input`, execution through the pipe, and reading `Exists`
 * back. The difference is an inner join from `AuditStoreSite` to `AuditStore`, which restricts the
 * stores being compared.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreSiteExistsV2 : GatewayStoredProcedure<AuditStoreSiteExistsV2, AuditStoreSiteExistsV2.Input, AuditStoreSiteExistsV2.Output, AuditStoreSiteExistsV2.Variables>
    {
        /// <summary>
        /// Member values are the indexes used by the mapping attributes, so `SystemTypeAffinity`
        /// sits between `Name` and the output `Exists`.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            ExcludeAuditStoreId = 0,

            [Variable(Direction.Input)]
            Name,

            [Variable(Direction.Input)]
            SystemTypeAffinity,

            [Variable(Direction.Output)]
            Exists
        }

        public struct Input
        {
            [InputMapping((int)Variables.ExcludeAuditStoreId)]
            public int ExcludeAuditStoreId;

            [InputMapping((int)Variables.Name)]
            public string Name;

            /// <summary>
            /// Bound as a byte. A value of 0 acts as a wildcard in the join condition below.
            /// </summary>
            [InputMapping((int)Variables.SystemTypeAffinity)]
            public byte SystemTypeAffinity;

            public Input(int excludeAuditStoreId, string name, byte systemTypeAffinity)
            {
                ExcludeAuditStoreId = excludeAuditStoreId;
                Name = name;
                SystemTypeAffinity = systemTypeAffinity;
            }
        }

        public struct Output
        {
			[OutputMapping((int)Variables.Exists, SqlDbType.Bit)]
			public bool Exists;
		}

		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
		public static void StoredProcedure(string clientVersion, int excludeAuditStoreId, string name, byte systemTypeAffinity, out bool exists)
        {
            CheckVersion(clientVersion);
            // The join keeps a site only if its store's affinity matches the requested one, or
            // either side is 0. With requested affinity 2, a store with affinity 1 is skipped, and
            // a store with affinity 0 or 2 counts. A requested affinity of 0 makes every store
            // count, so the result matches the first version. The name match and store exclusion
            // then apply as before.
            string sql = Build(
                "IF EXISTS(SELECT",
                AuditStoreSite.Name,
                "FROM",
                typeof(AuditStoreSite),
                "INNER JOIN",
                typeof(AuditStore),
                "ON",
                AuditStore.Id,
                "=",
                AuditStoreSite.AuditStoreId,
                "AND",
                "(",
                AuditStore.SystemTypeAffinity,
                "=",
                Variables.SystemTypeAffinity,
                "OR",
                Variables.SystemTypeAffinity,
                "=",
                "0",
                "OR",
                AuditStore.SystemTypeAffinity,
                "=",
                "0",
                ")",
                "WHERE",
                AuditStoreSite.Name,
                "=",
                Variables.Name,
                "AND",
                AuditStoreSite.AuditStoreId,
                "!=",
                Variables.ExcludeAuditStoreId,
                ")",
                "SET",
                Variables.Exists,
                "=",
                "1",
                "ELSE",
                "SET",
                Variables.Exists,
                "=",
                "0");

            using (SqlCommand command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(new Input(excludeAuditStoreId, name, systemTypeAffinity)));

                SqlContext.Pipe.ExecuteAndSend(command);
                // Assigned before the `ref` call because an out parameter cannot be passed by
                // reference while unassigned.
                exists = false;
                SqlHelper.GetValue(command, Variables.Exists, ref exists);
            }
        }
    }
}
