/*
 * Adds a named site of a given type to an audit store. After the version check and a check that
 * the caller may manage the store's sites, a parameterised INSERT writes the store id, name and
 * type and returns @@ROWCOUNT through count. When a row was inserted and the store has an active
 * audit store database, the installation's last-update mark is set. Input, Variables and Output
 * follow the same pattern as the other procedures: input values become named SQL variables, and
 * Count is mapped to the out argument.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreSiteAdd : GatewayStoredProcedure<AuditStoreSiteAdd, AuditStoreSiteAdd.Input, AuditStoreSiteAdd.Output, AuditStoreSiteAdd.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int auditStoreId, string name, int type, out int count)
        {
            CheckVersion(clientVersion);

            if(!CanManageAuditStoreSite(auditStoreId))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreSiteAdd stored procedure.");
            }

            // count stays 0 until the output variable is read. That 0 keeps the follow-up step at
            // the end from running if no row is reported.
            count = 0;

            string commandText = Build
                (
                    "INSERT INTO", typeof(AuditStoreSite),
                    "(",
                        List(
                            AuditStoreSite.AuditStoreId,
                            AuditStoreSite.Name,
                            AuditStoreSite.Type
                        ),
                    ")", "VALUES", "(", 
                        List(
                            Variables.AuditStoreId,
                            Variables.Name,
                            Variables.Type
                        ),
                    ")", 
                    "SET", Variables.Count, "=@@ROWCOUNT"
                );

            using (SqlCommand cmd = CreateCommand(commandText))
            {
                // DefineReferenceTableColumn links the Name variable's parameter to the
                // AuditStoreSite.Name column definition. The other two parameters come from Input
                // alone.
                cmd.Parameters.AddRange(Parameters(new Input(auditStoreId, name, type)).DefineReferenceTableColumn(Variables.Name, AuditStoreSite.Name));
                SqlContext.Pipe.ExecuteAndSend(cmd);

                SqlHelper.GetValue<int>(cmd, Variables.Count, ref count);
            }

            // The update mark is touched only when the insert affected a row and the store has an
            // active database. A zero count, or a store without such a database, leaves the mark
            // as it was.
            if (count > 0)
            {
                if (HasActiveAuditStoreDatabase(auditStoreId))
                {
                    SetInstallationLastUpdate();
                }
            }
        }

        public struct Input
        {
            /// <summary>
            /// Ordinals 0 to 2 follow the arguments after clientVersion. Output.Count takes ordinal
            /// 3, the position of the out argument.
            /// </summary>
            [InputMapping(Ordinal = 0)]
            public int AuditStoreId;
            [InputMapping(Ordinal = 1)]
            public string Name;
            [InputMapping(Ordinal = 2)]
            public int Type;

            public Input(int auditStoreId, string name, int type)
            {
                AuditStoreId = auditStoreId;
                Name = name;
                Type = type;
            }
        }

        public struct Output
        {
            [OutputMapping(Ordinal = 3, DbType = SqlDbType.Int)]
            public int Count;
        }

        public enum Variables
        {
            [Variable]
            AuditStoreId,
            [Variable]
            Name,
            [Variable]
            Type,
            [Variable(Direction.Output)]
            Count
        }
    }
}
