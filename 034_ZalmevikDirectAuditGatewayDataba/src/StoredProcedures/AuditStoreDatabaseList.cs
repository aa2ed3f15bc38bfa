/*
 * Lists every registered audit store database that belongs to one audit store. A single SELECT of
 * all columns from the AuditStoreDatabase table is filtered by a bound parameter rather than an
 * inlined value. Its rows go straight to the caller through the pipe; nothing is read or reshaped
 * in the CLR code. Input, Output and Variables describe that parameter and the seven result
 * columns to the shared GatewayStoredProcedure base.
 */
using System;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreDatabaseList : GatewayStoredProcedure<AuditStoreDatabaseList, AuditStoreDatabaseList.Input, AuditStoreDatabaseList.Output, AuditStoreDatabaseList.Variables>
    {
        [StoredProcedureAttribute(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(String clientVersion, Int32 auditStoreId)
        {
            // Checked before the query is built or run.
            CheckVersion(clientVersion);

            var sqlString = Build(
                                    "SELECT", AllColumns,
                                    "FROM", typeof(AuditStoreDatabase),

                                    "WHERE", AuditStoreDatabase.AuditStoreId, "=", Variables.AuditStoreId);

            using (var command = CreateCommand(sqlString))
            {
                command.Parameters.AddRange(Parameters(new Input(auditStoreId)));
                // Rows go directly to the client; an audit store with no databases yields an empty
                // result set, not an error.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }


        public struct Input
        {
            [InputMapping(0)]
            public Int32 AuditStoreId;

            public Input(Int32 auditStoreId)
            {
                this.AuditStoreId = auditStoreId;
            }
        }

        public struct Output
        {
            /// <summary>
            /// Each field is bound to the AuditStoreDatabase column with the given ordinal, 0
            /// through 6, matching what AllColumns selects.
            /// </summary>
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

            [ColumnMapping(typeof(AuditStoreDatabase), 6)]
            public Int32 Type;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            AuditStoreId
        }
    }
}
