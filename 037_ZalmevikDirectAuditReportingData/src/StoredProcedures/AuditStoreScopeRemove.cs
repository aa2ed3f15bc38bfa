/*
 * Deletes every AuditStoreScope row whose Name and AuditStoreId both equal the arguments, and
 * returns the number of rows removed. The statement is built from table members and the Variables
 * enum, then bound from an Input struct without column pairing. It runs over SqlContext.Pipe, and
 * its @@ROWCOUNT is read back as count.
 */
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.ReportingDatabase.Tables;

namespace Zalmevik.DirectAudit.ReportingDatabase.StoredProcedures
{
    public class AuditStoreScopeRemove : ReportingStoredProcedure<AuditStoreScopeRemove, AuditStoreScopeRemove.Input, AuditStoreScopeRemove.Output, AuditStoreScopeRemove.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)]
            AuditStoreId,
            [Variable(Direction.Input)]
            Name,
            [Variable(Direction.Output)]
            Count
        }

        public struct Input
        {
            [InputMapping((int)AuditStoreScopeRemove.Variables.AuditStoreId)]
            public int AuditStoreId;
            [InputMapping((int)AuditStoreScopeRemove.Variables.Name)]
            public string Name;

            public Input(int auditStoreId, string name)
            {
                AuditStoreId = auditStoreId;
                Name = name;
            }
        }

        public struct Output
        {
            [OutputMapping((int)AuditStoreScopeRemove.Variables.Count, SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// Unlike the add procedures, this attribute also sets ExecuteBy.
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "reportingengine")]
        public static void StoredProcedure(string clientVersion, int auditStoreId, string name, out int count)
        {
            CheckVersion(clientVersion);

            count = 0;

            // Both conditions must hold, so a row with the same name under another store id is
            // left untouched. No match leaves Count at 0, and two matching rows give 2.
            string sql = Build(
                "DELETE FROM", typeof(AuditStoreScope),
                "WHERE", AuditStoreScope.Name, "=", Variables.Name, "AND", AuditStoreScope.AuditStoreId, "=", Variables.AuditStoreId,
                "SET", Variables.Count, "=@@ROWCOUNT");

            using (SqlCommand command = CreateCommand(sql))
            {
                // Only the Input mapping defines these parameters; no DefineReferenceTableColumn
                // calls follow.
                command.Parameters.AddRange(Parameters(new Input(auditStoreId, name)));

                SqlContext.Pipe.ExecuteAndSend(command);

                command.GetValue(Variables.Count, ref count);
            }
        }
    }
}
