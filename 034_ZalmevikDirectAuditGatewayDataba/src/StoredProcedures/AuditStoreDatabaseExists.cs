/*
 * Reports whether an audit store database with the given server and database name is already
 * registered in the gateway. The procedure builds a parameterized IF EXISTS batch that sets the
 * Exists variable to 1 or 0. It runs that batch through the pipe and then reads the variable back
 * into the out parameter.
 */
using System;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using System.Data;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreDatabaseExists : GatewayStoredProcedure<AuditStoreDatabaseExists, AuditStoreDatabaseExists.Input, AuditStoreDatabaseExists.Output, AuditStoreDatabaseExists.Variables>
    {
        [StoredProcedureAttribute(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(String clientVersion, String server, String database, out bool exists)
        {
            CheckVersion(clientVersion);

            var sqlString = Build(
                                    "IF EXISTS(SELECT 1 FROM", typeof(AuditStoreDatabase),
                                     "WHERE", AuditStoreDatabase.Server, "=", Variables.Server,
                                     "AND", AuditStoreDatabase.Database, "=", Variables.Database, ")",
                                     "SET", Variables.Exists, "=", "1",
                                     "ELSE",
                                     "SET", Variables.Exists, "=", "0"
                                );


            using (var command = CreateCommand(sqlString))
            {
                // Server and Database are bound as input parameters, and Exists is declared inout
                // so the value the batch sets can be read afterwards.
                command.Parameters.AddRange(Parameters(new Input(server, database)));

                SqlContext.Pipe.ExecuteAndSend(command);
                // The out parameter must be assigned before it is passed by ref; false is the
                // starting value that GetValue then overwrites from the command.
                exists = false;
                SqlHelper.GetValue(command, Variables.Exists, ref exists);
            }
        }


        public struct Input
        {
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
            /// <summary>
            /// Exists is exposed as a bit at output position 2, after the two inputs at positions 0
            /// and 1.
            /// </summary>
            [OutputMapping(2, SqlDbType.Bit)]
            public bool Exists;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            Server,

            [Variable(Direction.Input)]
            Database,

            /// <summary>
            /// Inout rather than output only, because the batch both assigns it and is read after
            /// execution.
            /// </summary>
            [Variable(Direction.Inout)]
            Exists
        }
    }
}
