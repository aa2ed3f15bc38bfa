/*
 * Reports whether the ManagementDatabase table already holds a row with the given server and
 * database pair, and returns the answer as a bit output. The query is built from Tables and
 * Variables members and given its parameters from an Input value. It is run through
 * ExecuteAndSend, and then the Exists output variable is read back from the command. Only the
 * version check comes before the query; no permission check is made here.
 */
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{    
    public class ManagementDatabaseExists : GatewayStoredProcedure<ManagementDatabaseExists, ManagementDatabaseExists.Input, ManagementDatabaseExists.Output, ManagementDatabaseExists.Variables>
    {
        [Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string server, string database, out bool exists)
        {
            CheckVersion(clientVersion);
            
            exists = false;

            // Both branches assign Exists, so after execution it holds 1 or 0. For example, server
            // A with database B gives 1 only if one row matches both columns at once.
            var sql = Build(
                "IF EXISTS(SELECT 1 FROM", typeof(Tables.ManagementDatabase),
                "WHERE", Tables.ManagementDatabase.Server, "=", Variables.Server,
                "AND", Tables.ManagementDatabase.Database, "=", Variables.Database, ")",
                "SET", Variables.Exists, "=", "1",
                "ELSE", 
                "SET", Variables.Exists, "=", "0"
            );
            using (var command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(new Input(server, database)));
                SqlContext.Pipe.ExecuteAndSend(command);

                // exists keeps its false default up to this read, which takes the value the batch
                // assigned.
                SqlHelper.GetValue(command, Variables.Exists, ref exists);
            }
        }

        public struct Input
        {
            // ReSharper disable once NotAccessedField.Global
            [InputMapping(0)]                                       public string Server;
            [InputMapping(1)]                                       public string Database;

            public Input(string server, string database)
            {
                Server = server;
                Database = database;
            }
        }

        public struct Output
        {
            /// <summary>
            /// Index 2 follows the two input indices, which matches the position of Exists in
            /// Variables.
            /// </summary>
            [OutputMapping(2, SqlDbType.Bit)]                       public bool Exists;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]                                Server,
            [Variable(Direction.Input)]                                Database,
            [Variable(Direction.Output)]                               Exists,
        }
    }
}
