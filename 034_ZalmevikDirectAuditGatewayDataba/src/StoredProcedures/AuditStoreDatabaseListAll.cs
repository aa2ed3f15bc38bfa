/*
 * Returns every row of the AuditStoreDatabase table across all audit stores, with no filter. The
 * batch is a plain SELECT of all columns, run through the pipe so the rows reach the caller
 * unchanged. Input and Variables are empty because the query takes no parameters. An empty Input
 * is still passed through Parameters, so the call has the same shape as the filtered list
 * procedures.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;
using System;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public partial class AuditStoreDatabaseListAll : GatewayStoredProcedure<AuditStoreDatabaseListAll, AuditStoreDatabaseListAll.Input, AuditStoreDatabaseListAll.Output, AuditStoreDatabaseListAll.Variables>
    {
        [StoredProcedureAttribute(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(String clientVersion)
        {
            CheckVersion(clientVersion);

            var sqlString = Build(
                                    "SELECT", AllColumns,
                                    "FROM", typeof(AuditStoreDatabase)
                                    );

            using (var command = CreateCommand(sqlString))
            {
                // An empty Input supplies no values, but keeps the same call path as the filtered
                // variants.
                command.Parameters.AddRange(Parameters(new Input()));
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        /// <summary>
        /// Same seven-column shape as AuditStoreDatabaseList.Output, including Type, since this
        /// query also selects all columns.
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

            [ColumnMapping(typeof(AuditStoreDatabase), 6)]
            public Int32 Type;
        }
        /// <summary>
        /// Empty because the procedure takes nothing beyond the client version.
        /// </summary>
        public struct Input { }
        public enum Variables { }
    }
}
