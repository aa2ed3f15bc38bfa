/*
 * Looks up one ManagementDatabase row by its Id and returns its columns through out parameters.
 * The obsolete variant returns Guid, Server and Database, and V1 also returns
 * AdditionalConnectionParameters. Each variant checks the client version and presets its outputs
 * to empty values. It then builds a SELECT that assigns the row's columns to output variables and
 * stores @@ROWCOUNT in Count. The statement runs with Id bound through Input, and the column
 * values are read back only when Count is above zero.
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
     * Procedure: [ManagementDatabaseGetById]
     */
    [Obsolete] // Please use ManagementDatabaseGetByIdV1
    public class ManagementDatabaseGetById : GatewayStoredProcedure<ManagementDatabaseGetById, ManagementDatabaseGetById.Input, ManagementDatabaseGetById.Output, ManagementDatabaseGetById.Variables>
    {
        /* [ManagementDatabaseGetById] */
        [StoredProcedure(
			ExecuteAs = WellKnownSidType.LocalSystemSid,
			ExecuteBy = "user"
            )
        ]
        public static void StoredProcedure(
			String clientVersion,
			Int32 id,
            out Guid guid,
            out String server,
            out String database,
			out Int32 count)
        {
			CheckVersion(clientVersion);
			// Outputs start as zero, Guid.Empty and empty strings, and the caller gets these
			// values when no row has the given Id.
			count = 0;
			guid = Guid.Empty;
			server = String.Empty;
			database = String.Empty;

            // The SET directly after the SELECT captures that SELECT's @@ROWCOUNT. Any other
            // statement placed between them would change the number that Count receives. If
            // several rows shared one Id, the variables would hold values from only one of them,
            // while Count would report all of them.
            var sql = Build(
						"SELECT", List(ToSql(Variables.Guid,"=", ManagementDatabase.Guid), ToSql(Variables.Server,"=", ManagementDatabase.Server),ToSql(Variables.Database,"=", ManagementDatabase.Database)),
						"FROM", typeof(ManagementDatabase),
						"WHERE", ManagementDatabase.Id, "=", Variables.Id,
						"SET", Variables.Count, "=@@ROWCOUNT");

			using (var command = CreateCommand(sql))
            {
				command.Parameters.AddRange(Parameters(new Input(id)));
                SqlContext.Pipe.ExecuteAndSend(command);
				SqlHelper.GetValue(command, Variables.Count, ref count);
				// A count of 0 means no row matched, so the empty defaults stay and the variables
				// are not read.
				if (count > 0)
				{
					SqlHelper.GetValue(command, Variables.Guid, ref guid);
					SqlHelper.GetValue(command, Variables.Server, ref server);
					SqlHelper.GetValue(command, Variables.Database, ref database);
				}				
			}
        }

        public struct Input
        {
			[InputMapping(0)]
			public Int32 Id;
			public Input(Int32 id)
			{
				Id = id;
			}
		}

		/// <summary>
		/// Indices continue after Id at 0, in out-parameter order: guid 1, server 2, database 3,
		/// count 4.
		/// </summary>
		public struct Output
		{
			[OutputMapping(1, SqlDbType.UniqueIdentifier)]
			public Guid Guid;
			[OutputMapping(2, SqlDbType.NVarChar, 255)]
			public String Server;
			[OutputMapping(3, SqlDbType.NVarChar, 255)]
			public String Database;
			[OutputMapping(4, SqlDbType.Int)]
			public Int32 Count;
		}

		/// <summary>
		/// Only Id is bound as input. The other four are outputs that the SELECT assigns and
		/// GetValue reads back.
		/// </summary>
		public enum Variables
		{
			[Variable(Direction.Input)]
			Id,
			[Variable(Direction.Output)]
			Guid,
			[Variable(Direction.Output)]
			Server,
			[Variable(Direction.Output)]
			Database,
			[Variable(Direction.Output)]
			Count
		}
    }

    /*
     * Procedure: [ManagementDatabaseGetByIdV1]
     */
    public class ManagementDatabaseGetByIdV1 : GatewayStoredProcedure<ManagementDatabaseGetByIdV1, ManagementDatabaseGetByIdV1.Input, ManagementDatabaseGetByIdV1.Output, ManagementDatabaseGetByIdV1.Variables>
    {
        /* [ManagementDatabaseGetByIdV1] */
        [StoredProcedure(
            ExecuteAs = WellKnownSidType.LocalSystemSid,
            ExecuteBy = "user"
            )
        ]
        public static void StoredProcedure(
            String clientVersion,
            Int32 id,
            out Guid guid,
            out String server,
            out String database,
            out String additionalConnectionParameters,
            out Int32 count)
        {
            CheckVersion(clientVersion);
            count = 0;
            guid = Guid.Empty;
            server = String.Empty;
            database = String.Empty;
            // AdditionalConnectionParameters gets the same empty default as the other strings when
            // no row matches.
            additionalConnectionParameters = String.Empty;

            var sql = Build(
                        "SELECT", List(ToSql(Variables.Guid,"=", ManagementDatabase.Guid), ToSql(Variables.Server,"=", ManagementDatabase.Server),ToSql(Variables.Database,"=", ManagementDatabase.Database),ToSql(Variables.AdditionalConnectionParameters,"=", ManagementDatabase.AdditionalConnectionParameters)),
                        "FROM", typeof(ManagementDatabase),
                        "WHERE", ManagementDatabase.Id, "=", Variables.Id,
                        "SET", Variables.Count, "=@@ROWCOUNT");

            using (var command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(new Input(id)));
                SqlContext.Pipe.ExecuteAndSend(command);
                // As in the obsolete variant, Count is read first and gates the four column reads
                // that follow.
                SqlHelper.GetValue(command, Variables.Count, ref count);
                if (count > 0)
                {
                    SqlHelper.GetValue(command, Variables.Guid, ref guid);
                    SqlHelper.GetValue(command, Variables.Server, ref server);
                    SqlHelper.GetValue(command, Variables.Database, ref database);
                    SqlHelper.GetValue(command, Variables.AdditionalConnectionParameters, ref additionalConnectionParameters);
                }
            }
        }

        public struct Input
        {
            [InputMapping(0)]
            public Int32 Id;
            public Input(Int32 id)
            {
                Id = id;
            }
        }

        public struct Output
        {
            [OutputMapping(1, SqlDbType.UniqueIdentifier)]
            public Guid Guid;
            [OutputMapping(2, SqlDbType.NVarChar, 255)]
            public String Server;
            [OutputMapping(3, SqlDbType.NVarChar, 255)]
            public String Database;
            /// <summary>
            /// AdditionalConnectionParameters is declared as NVarChar 1024, wider than the 255 used
            /// for Server and Database. Count moves to index 5 to follow it.
            /// </summary>
            [OutputMapping(4, SqlDbType.NVarChar, 1024)]
            public String AdditionalConnectionParameters;
            [OutputMapping(5, SqlDbType.Int)]
            public Int32 Count;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            Id,
            [Variable(Direction.Output)]
            Guid,
            [Variable(Direction.Output)]
            Server,
            [Variable(Direction.Output)]
            Database,
            [Variable(Direction.Output)]
            AdditionalConnectionParameters,
            [Variable(Direction.Output)]
            Count
        }
    }
}
