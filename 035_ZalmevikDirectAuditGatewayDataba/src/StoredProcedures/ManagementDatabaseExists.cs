/*
 * Reports whether a row in the ManagementDatabase table matches both a given server and a given
 * database name. After the client version check, the procedure builds an IF EXISTS batch that sets
 * the Exists variable to 1 or 0. It runs the batch with server and database bound through Input,
 * then reads Exists back from the command into the out parameter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Principal;

using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /*
     * Procedure: [ManagementDatabaseExists]
     */
    public class ManagementDatabaseExists : GatewayStoredProcedure<ManagementDatabaseExists, ManagementDatabaseExists.Input, ManagementDatabaseExists.Output, ManagementDatabaseExists.Variables>
    {
        /* [ManagementDatabaseExists] */
        [StoredProcedure(
			ExecuteAs = WellKnownSidType.LocalSystemSid,
			ExecuteBy = "user"
            )
        ]
		public static void StoredProcedure(
			String clientVersion,
			String server, 
			String database,
			out Boolean exists)
        {
			CheckVersion(clientVersion);
			// Exists is assigned before the command runs, as C# requires for an out parameter.
			exists = false;
			// Both columns must match for a 1. A row with the same server but a different database
			// name still yields 0.
			var sql = Build(
						"IF EXISTS(SELECT 1 FROM", typeof(ManagementDatabase), 
												"WHERE", ManagementDatabase.Server, "=", Variables.Server,
												"AND", ManagementDatabase.Database, "=", Variables.Database,
												")", 
						"SET", Variables.Exists, "=", "1",
						"ELSE", 
						"SET", Variables.Exists, "=", "0");

			using (var command = CreateCommand(sql))
            {
				command.Parameters.AddRange(Parameters(new Input(server, database)));
				SqlContext.Pipe.ExecuteAndSend(command);
				// Exists can be read only after ExecuteAndSend, since the variable holds the
				// result only once the batch has run.
				SqlHelper.GetValue(command, Variables.Exists, ref exists);
			}
        }

        /// <summary>
        /// Input and Output indices follow the procedure's parameters after clientVersion: server
        /// is 0, database is 1 and exists is 2.
        /// </summary>
        public struct Input
        {
			[InputMapping(0)]
			public String Server;
			[InputMapping(1)]
			public String Database;
			public Input(String server, String database)
			{
				Server = server;
				Database = database;
			}
		}

		public struct Output
		{
			[OutputMapping(2, SqlDbType.Bit)]
			public Boolean Exists;
		}

		public enum Variables
		{
			[Variable(Direction.Input)]
			Server,
			[Variable(Direction.Input)]
			Database,
			[Variable(Direction.Output)]
			Exists
		}
    }
}
