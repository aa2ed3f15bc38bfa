/*
 * Looks up the id of one management database row from its server and database names and returns it
 * through an output parameter. StoredProcedure checks the client version and builds a SELECT that
 * assigns the matching id to the Id variable. It binds Server and Database from an Input value,
 * sends the results down the SQL pipe, and then reads Id back from the command.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class ManagementDatabaseIdGet : GatewayStoredProcedure<ManagementDatabaseIdGet, ManagementDatabaseIdGet.Input, ManagementDatabaseIdGet.Output, ManagementDatabaseIdGet.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string server, string database, out int id)
        {
            CheckVersion(clientVersion);
            // id starts at -1 before the lookup and is handed to GetValue by ref.
            id = -1;

            string sql = Build(
                "SELECT", Variables.Id, "=", ManagementDatabase.Id, "FROM", typeof(ManagementDatabase),
                "WHERE", ManagementDatabase.Server, "=", Variables.Server,
                "AND", ManagementDatabase.Database, "=", Variables.Database);

            using (SqlCommand command = CreateCommand(sql))
            {
                // Parameters turns the Input fields into the command parameters that
                // Variables.Server and Variables.Database stand for in the SQL text.
                command.Parameters.AddRange(Parameters(new Input(server, database)));
                Microsoft.SqlServer.Server.SqlContext.Pipe.ExecuteAndSend(command);
                // The Id output variable can only be read after ExecuteAndSend has run the
                // command.
                SqlHelper.GetValue(command, Variables.Id, ref id);
            }
        }

        public struct Input
        {
            /// <summary>
            /// Mapping indices count the procedure's parameters after clientVersion: server is 0,
            /// database is 1 and the id output is 2.
            /// </summary>
            [InputMapping(0)]
            public string Server;

            [InputMapping(1)]
            public string Database;
            public Input(string server, string database)
            {
                this.Server = server;
                this.Database = database;
            }
        }

        public struct Output
        {
            [OutputMapping(2, SqlDbType.Int)]
            public int Id;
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
    }
}
