/*
 * Looks up the identity of the AuditStoreDatabase row matching a given server and database name
 * pair, as a SQL CLR stored procedure. After the version check it builds a single SELECT that
 * assigns the Id output variable. It then binds the two strings through an Input struct, runs the
 * query on the context pipe and reads Id back.
 */
namespace Zalmevik.DirectAudit.ReportingDatabase.StoredProcedures
{
    using System.Data;
    using System.Data.SqlClient;
    using System.Security.Principal;
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Microsoft.SqlServer.Server;
    using ReportingDatabase.Tables;

    public class AuditStoreDatabaseIdGet :
        ReportingStoredProcedure
        <
            AuditStoreDatabaseIdGet,
            AuditStoreDatabaseIdGet.Input,
            AuditStoreDatabaseIdGet.Output,
            AuditStoreDatabaseIdGet.Variables
        >
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "reportingengine")]

        public new static void StoredProcedure(string clientVersion, string server, string database, out int id)
        {
            AuditStoreDatabaseIdGet.CheckVersion(clientVersion);

            // id must hold a value before it is passed by ref to GetValue. There is no count here,
            // so Id is read unconditionally.
            id = -1;
            // SELECT with a variable assignment sets the variable only for matching rows. With no
            // match the variable keeps its prior value, and with several matches it ends with the
            // value from the last row processed.
            string sql = StoredProcedure<AuditStoreDatabaseIdGet, Input, Output, Variables>.Build
            (
                "SELECT",
                Variables.Id,
                "=",
                AuditStoreDatabase.Id,
                "FROM",
                typeof(AuditStoreDatabase),
                "WHERE",
                AuditStoreDatabase.Server,
                "=",
                Variables.Server,
                "AND",
                AuditStoreDatabase.Database,
                "=",
                Variables.Database
            );

            // Both inputs go straight from Parameters to AddRange, with no column pairing.
            using (SqlCommand command = StoredProcedure<AuditStoreDatabaseIdGet, Input, Output, Variables>.CreateCommand(sql))
            {
                // add parameters
                command.Parameters.AddRange
                    (StoredProcedure<AuditStoreDatabaseIdGet, Input, Output, Variables>.Parameters(new Input(server, database)));

                SqlContext.Pipe.ExecuteAndSend(command);

                // get values
                SqlHelper.GetValue(command, AuditStoreDatabaseIdGet.Variables.Id, ref id);
            }
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            Server,
            [Variable(Direction.Input)]
            Database,
            [Variable(Direction.Output)]
            Id
        }

        public struct Input
        {
            [InputMapping((int)Variables.Server)]
            public string Server;
            [InputMapping((int)Variables.Database)]
            public string Database;

            public Input(string server, string database)
            {
                Server = server;
                Database = database;
            }
        }

        public struct Output
        {
            [OutputMapping((int)Variables.Id, SqlDbType.Int)]
            public int Id;
        }
    }
}
