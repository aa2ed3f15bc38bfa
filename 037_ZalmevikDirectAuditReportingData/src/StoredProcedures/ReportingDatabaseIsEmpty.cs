/*
 * Reports whether the AuditServerDatabase table holds any rows. The batch sets the Empty output
 * variable to 1 when the table has none and to 0 otherwise. That value is read back into the out
 * parameter after the batch has run.
 */
using Microsoft.SqlServer.Server;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Tables=Zalmevik.DirectAudit.ReportingDatabase.Tables;

namespace Zalmevik.DirectAudit.ReportingDatabase.StoredProcedures
{
    public class ReportingDatabaseIsEmpty : ReportingStoredProcedure<ReportingDatabaseIsEmpty, ReportingDatabaseIsEmpty.Input, ReportingDatabaseIsEmpty.Output, ReportingDatabaseIsEmpty.Variables>
    {
        public struct Input { }
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "reportingengine")]
        public static void StoredProcedure(string clientVersion, out bool empty)
        {
            CheckVersion(clientVersion);
            // Assigned here because C# requires a variable passed by ref, as it is to GetValue
            // below, to be definitely assigned.
            empty = false;
            var sql = Build(
                "IF EXISTS(SELECT 1 FROM", typeof(Tables.AuditServerDatabase), ")",
                    "SET", Variables.Empty, "=", "0",
                "ELSE",
                    "SET", Variables.Empty, "=", "1");
            using (var command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(new Input()));
                SqlContext.Pipe.ExecuteAndSend(command);
                // Must come after ExecuteAndSend, because the SET statements fill Variables.Empty
                // only when the batch runs.
                command.GetValue(Variables.Empty, ref empty);
            }
        }

        public struct Output
        {
            [OutputMapping(0, SqlDbType.Bit)]
            public bool Empty;
        }

        public enum Variables
        {
            [Variable(Direction.Output)]
            Empty,
        }
    }
}
