/*
 * Looks up one ManagementDatabase row by its integer id and returns its guid, server and database
 * through output parameters, plus a count of matched rows. A single batch assigns the row's
 * columns to output variables with a SELECT and then records @@ROWCOUNT. After ExecuteAndSend,
 * Count is read first and decides whether the other outputs are read. When no row matches, the
 * caller gets a zero count with Guid.Empty and empty strings.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class ManagementDatabaseGetById : GatewayStoredProcedure<ManagementDatabaseGetById, ManagementDatabaseGetById.Input, ManagementDatabaseGetById.Output, ManagementDatabaseGetById.Variables>
    {
        [Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int id, out Guid guid, out string server, out string database, out int count)
        {
            CheckVersion(clientVersion);
            
            // These defaults are what the caller receives when Count is 0, because the reads below
            // are then skipped.
            count = 0;
            guid = Guid.Empty;
            server = string.Empty;
            database = string.Empty;

            var sql = Build(
                "SELECT",
                List(
                    ToSql(Variables.Guid, "=", Tables.ManagementDatabase.Guid),
                    ToSql(Variables.Server, "=", Tables.ManagementDatabase.Server),
                    ToSql(Variables.Database, "=", Tables.ManagementDatabase.Database)
                ),
                "FROM", typeof(Tables.ManagementDatabase),
                "WHERE", Tables.ManagementDatabase.Id, "=", Variables.Id,
                "SET", Variables.Count, "=@@ROWCOUNT"
            );
            using (var command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(new Input(id)));
                SqlContext.Pipe.ExecuteAndSend(command);

                SqlHelper.GetValue(command, Variables.Count, ref count);
                // With id 7 and no such row, Count reads 0, and guid, server and database keep the
                // defaults set above.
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
            // ReSharper disable once NotAccessedField.Global
            [InputMapping(0)]                                       public int Id;
            
            public Input(int id)
            {
                Id = id;
            }
        }

        public struct Output
        {
            [OutputMapping(1, SqlDbType.UniqueIdentifier)]          public Guid Guid;
            /// <summary>
            /// Server and Database outputs are declared as NVarChar of size 255. Count takes index
            /// 4, after the three column outputs in Variables order.
            /// </summary>
            [OutputMapping(2, SqlDbType.NVarChar, 255)]             public string Server;
            [OutputMapping(3, SqlDbType.NVarChar, 255)]             public string Database;
            [OutputMapping(4, SqlDbType.Int)]                       public int Count;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]                                Id,
            [Variable(Direction.Output)]                               Guid,
            [Variable(Direction.Output)]                               Server,
            [Variable(Direction.Output)]                               Database,
            [Variable(Direction.Output)]                               Count,
        }
    }
}
