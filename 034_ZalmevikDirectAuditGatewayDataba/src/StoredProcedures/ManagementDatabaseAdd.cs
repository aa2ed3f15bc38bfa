/*
 * Inserts one row into the ManagementDatabase table from a client-supplied guid, server and
 * database, then returns the new row's identity and the insert's row count. The SQL text is built
 * from the Tables and Variables members, the parameters come from an Input value, and the output
 * variables are read back from the same command after ExecuteAndSend. A version check and a
 * permission check run before any SQL is built, and the installation's last-update marker is set
 * only when a row was counted.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{    
    public class ManagementDatabaseAdd : GatewayStoredProcedure<ManagementDatabaseAdd, ManagementDatabaseAdd.Input, ManagementDatabaseAdd.Output, ManagementDatabaseAdd.Variables>
    {
        [Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid guid, string server, string database, out int id, out int count)
        {
            CheckVersion(clientVersion);

            if (!CanManageManagementDatabaseList)
                RaiseUnauthorizedException("You have no permission to execute ManagementDatabaseAdd stored procedure.");


            // id stays -1 and count stays 0 unless the command reports a counted row, so a caller
            // gets -1 when nothing was inserted.
            id = -1;
            count = 0;

            var sql = Build(
                "INSERT INTO", typeof(Tables.ManagementDatabase), "(",
                List(Tables.ManagementDatabase.Guid, Tables.ManagementDatabase.Server, Tables.ManagementDatabase.Database), ")",
                "VALUES",
                "(", List(Variables.Guid, Variables.Server, Variables.Database), ")",
                "SET", Variables.Count, "=@@ROWCOUNT",
                "SET", Variables.Id, "=SCOPE_IDENTITY()"
            );
            using (var command = CreateCommand(sql))
            {
                // Only Server and Database are linked to their table columns through
                // DefineReferenceTableColumn; Guid goes through the Input mapping alone.
                command.Parameters.AddRange(Parameters(new Input(guid, server, database)).DefineReferenceTableColumn(Variables.Server, Tables.ManagementDatabase.Server).DefineReferenceTableColumn(Variables.Database, Tables.ManagementDatabase.Database));
                SqlContext.Pipe.ExecuteAndSend(command);

                SqlHelper.GetValue(command, Variables.Count, ref count);
                // Id is read only when Count is positive, so a zero count leaves id at -1.
                if (count > 0)
                    SqlHelper.GetValue(command, Variables.Id, ref id);
            }
            if (count > 0)
                SetInstallationLastUpdate();
        }

        public struct Input
        {
            [InputMapping(0)]                                   public Guid Guid;
            [InputMapping(1)]                                   public string Server;
            [InputMapping(2)]                                   public string Database;

            public Input(Guid guid, string server, string database)
            {
                Guid = guid;
                Server = server;
                Database = database;
            }
        }

        public struct Output
        {
            /// <summary>
            /// Output indices 3 and 4 continue after the input indices 0 to 2, following the order
            /// of the Variables members.
            /// </summary>
            [OutputMapping(3, SqlDbType.Int)]                   public int Id;
            [OutputMapping(4, SqlDbType.Int)]                   public int Count;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]                            Guid,
            [Variable(Direction.Input)]                            Server,
            [Variable(Direction.Input)]                            Database,
            [Variable(Direction.Output)]                           Id,
            [Variable(Direction.Output)]                           Count,
        }
    }
}
