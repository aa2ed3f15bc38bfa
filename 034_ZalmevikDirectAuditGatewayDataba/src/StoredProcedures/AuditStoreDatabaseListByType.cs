/*
 * Lists the audit store databases of one audit store that also match a given type. Both values are
 * bound as parameters through the Variables enum, and the rows are sent to the caller through the
 * pipe. The select list names six columns and leaves out Type, because every returned row would
 * carry the filter's own Type. Output therefore has six fields instead of the seven in the
 * unfiltered lists.
 */
using System;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreDatabaseListByType : GatewayStoredProcedure<AuditStoreDatabaseListByType, AuditStoreDatabaseListByType.Input, AuditStoreDatabaseListByType.Output, AuditStoreDatabaseListByType.Variables>
    {
        [StoredProcedureAttribute(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(String clientVersion, Int32 auditStoreId, Int32 type)
        {
            CheckVersion(clientVersion);

            // The order of this column list must match the ordinals 0 to 5 in Output; adding or
            // moving a column means updating both.
            var sqlString = Build(
                                    "SELECT", List(AuditStoreDatabase.Id, AuditStoreDatabase.AuditStoreId, AuditStoreDatabase.Guid, AuditStoreDatabase.Name, AuditStoreDatabase.Server, AuditStoreDatabase.Database),
                                    "FROM", typeof(AuditStoreDatabase),

                                    "WHERE", AuditStoreDatabase.AuditStoreId, "=", Variables.AuditStoreId,
                                    "AND", AuditStoreDatabase.Type, "=", Variables.Type);

            using (var command = CreateCommand(sqlString))
            {
                // Input fields follow their InputMapping positions: AuditStoreId at 0, Type at 1.
                command.Parameters.AddRange(Parameters(new Input(auditStoreId, type)));
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }


        public struct Input
        {
            [InputMapping(0)]
            public Int32 AuditStoreId;

            [InputMapping(1)]
            public Int32 Type;

            public Input(Int32 auditStoreId, Int32 type)
            {
                this.AuditStoreId = auditStoreId;
                this.Type = type;
            }
        }

        /// <summary>
        /// Has no Type field because the select list omits that column.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(AuditStoreDatabase), 0)]
            public int Id;

            [ColumnMapping(typeof(AuditStoreDatabase), 1)]
            public int AuditStoreId;

            [ColumnMapping(typeof(AuditStoreDatabase), 2)]
            public Guid Guid;

            [ColumnMapping(typeof(AuditStoreDatabase), 3)]
            public String Name;

            [ColumnMapping(typeof(AuditStoreDatabase), 4)]
            public String Server;

            [ColumnMapping(typeof(AuditStoreDatabase), 5)]
            public String Database;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            AuditStoreId,

            [Variable(Direction.Input)]
            Type
        }
    }
}
