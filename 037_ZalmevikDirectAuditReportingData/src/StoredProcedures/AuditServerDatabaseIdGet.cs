/*
 * Looks up the integer id of the audit server database row that matches a server name and a
 * database name, after checking the caller's client version. The SQL is built from table column
 * members and Variables, the Input fields are bound as its parameters, and the command runs
 * through the SqlContext pipe. The Id variable is then read back into the out parameter.
 */
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.ReportingDatabase.Tables;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.ReportingDatabase.StoredProcedures
{
    using E = AuditServerDatabase;

    public class AuditServerDatabaseIdGet : ReportingStoredProcedure<AuditServerDatabaseIdGet, AuditServerDatabaseIdGet.Input, AuditServerDatabaseIdGet.Output,
            AuditServerDatabaseIdGet.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "reportingengine")]
        public static void StoredProcedure(string clientVersion, string server, string database, out int id)
        {
            CheckVersion(clientVersion);

            // The out parameter must be definitely assigned before it is passed by ref to
            // GetValue, so -1 is its value before the lookup.
            id = -1;

            // Server and database are compared through variables, not inlined into the SQL text,
            // and the Id variable receives the matching value.
            string sql = Build(
                "SELECT", Variables.Id, "=", E.Id, "FROM", typeof(AuditServerDatabase),
                "WHERE", E.Server, "=", Variables.Server,
                "AND", E.Database, "=", Variables.Database);

            using (SqlCommand command = CreateCommand(sql))
            {
                // Constructor argument order matches InputMapping positions 0 and 1.
                command.Parameters.AddRange(Parameters(new Input(server, database)));
                SqlContext.Pipe.ExecuteAndSend(command);
                // Must run after ExecuteAndSend, since the Id variable only holds a value once the
                // command has executed.
                SqlHelper.GetValue<int>(command, Variables.Id, ref id);
            }
        }

        #pragma warning disable 0649
        // ReSharper disable MemberCanBePrivate.Global
        public struct Input { public Input(string server, string database) { Server = server; Database = database; }
            [InputMapping(0)]public string Server; [InputMapping(1)]public string Database; }
        public struct Output { [OutputMapping(2, SqlDbType.Int)]public int Id; }
        #pragma warning restore 0649
        // ReSharper restore MemberCanBePrivate.Global

        public enum Variables
        {
            /// <summary>
            /// Enum order Server, Database, Id lines up with mapping positions 0, 1, 2.
            /// </summary>
            [Variable(Direction.Input)] Server,
            [Variable(Direction.Input)] Database,
            [Variable(Direction.Output)] Id
        }
    }
}
