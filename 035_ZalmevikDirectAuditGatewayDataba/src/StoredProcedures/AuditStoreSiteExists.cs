/*
 * Reports whether a site name is already used by any audit store other than the one given. After
 * the client version check, an `IF EXISTS` batch is built from table column tokens and `Variables`
 * tokens. The `Input` struct is bound as command parameters and the batch runs through the SQL CLR
 * pipe. The `Exists` output variable is then read back from the command into the out parameter.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [Obsolete("19.190.0.0")]
    public class AuditStoreSiteExists : GatewayStoredProcedure<AuditStoreSiteExists, AuditStoreSiteExists.Input, AuditStoreSiteExists.Output, AuditStoreSiteExists.Variables>
    {
        /// <summary>
        /// The integer values tie each SQL variable to the `InputMapping` and `OutputMapping`
        /// attributes below, which refer to it by `(int)` cast, so renumbering one side without the
        /// other breaks the binding.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            ExcludeAuditStoreId = 0,

            [Variable(Direction.Input)]
            Name,

            [Variable(Direction.Output)]
            Exists
        }

        public struct Input
        {
            [InputMapping((int)Variables.ExcludeAuditStoreId)]
            public int ExcludeAuditStoreId;

            [InputMapping((int)Variables.Name)]
            public string Name;

            public Input(int excludeAuditStoreId, string name)
            {
                ExcludeAuditStoreId = excludeAuditStoreId;
                Name = name;
            }
        }

        public struct Output
        {
			[OutputMapping((int)Variables.Exists, SqlDbType.Bit)]
			public bool Exists;
		}

		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
		public static void StoredProcedure(string clientVersion, int excludeAuditStoreId, string name, out bool exists)
        {
            CheckVersion(clientVersion);
            // The batch sets `Exists` to 1 only when a row has the same name under a different
            // store id. With `ExcludeAuditStoreId` 5, a row (5, "A") alone yields 0, while a row
            // (7, "A") yields 1.
            string sql = Build(
                "IF EXISTS(SELECT",
                AuditStoreSite.Name,
                "FROM",
                typeof(AuditStoreSite),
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
                command.Parameters.AddRange(Parameters(new Input(excludeAuditStoreId, name)));

                SqlContext.Pipe.ExecuteAndSend(command);
                // An out parameter must be definitely assigned before it can be passed by `ref`,
                // so it starts as false.
                exists = false;
                SqlHelper.GetValue(command, Variables.Exists, ref exists);
            }
        }
    }
}
