/*
 * Returns the id of the ManagementDatabase row for a server and database pair, and inserts a new
 * row with the given guid only when no such pair exists. One batch tests for the pair, then either
 * inserts and takes SCOPE_IDENTITY or selects the existing row's id. Both branches record
 * @@ROWCOUNT into Count. The caller reads Count, then reads Id when Count is positive. The
 * installation's last-update marker is set whenever Count is positive, including when an existing
 * row was only found. Access is gated by IsManagementDatabaseAdministrator, not by the
 * list-management check that ManagementDatabaseAdd uses.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{    
    public class ManagementDatabaseSet : GatewayStoredProcedure<ManagementDatabaseSet, ManagementDatabaseSet.Input, ManagementDatabaseSet.Output, ManagementDatabaseSet.Variables>
    {
        [Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid guid, string server, string database, out int id, out int count)
        {
            CheckVersion(clientVersion);

            if (!IsManagementDatabaseAdministrator)
                RaiseUnauthorizedException("You have no permission to execute ManagementDatabaseSet stored procedure.");


            // id stays -1 and count stays 0 only if neither branch counts a row.
            id = -1;
            count = 0;

            var sql = Build(
                "IF NOT EXISTS(SELECT 1 FROM", typeof(Tables.ManagementDatabase),
                "WHERE", Tables.ManagementDatabase.Server, "=", Variables.Server,
                "AND", Tables.ManagementDatabase.Database, "=", Variables.Database, ")",
                "BEGIN",
                    "INSERT INTO", typeof(Tables.ManagementDatabase), "(",
                    List(Tables.ManagementDatabase.Guid, Tables.ManagementDatabase.Server, Tables.ManagementDatabase.Database), ")",
                    "VALUES",
                    "(", List(Variables.Guid, Variables.Server, Variables.Database), ")",
                    "SET", Variables.Count, "=@@ROWCOUNT",
                    "SET", Variables.Id, "=SCOPE_IDENTITY()",
                "END ELSE",
                "BEGIN",
                    "SELECT", Variables.Id, "=", Tables.ManagementDatabase.Id,
                    "FROM", typeof(Tables.ManagementDatabase),
                    "WHERE", Tables.ManagementDatabase.Server, "=", Variables.Server,
                    "AND", Tables.ManagementDatabase.Database, "=", Variables.Database,
                    "SET", Variables.Count, "=@@ROWCOUNT",
                "END"
            );
            using (var command = CreateCommand(sql))
            {
                // As in ManagementDatabaseAdd, Server and Database are linked to their table
                // columns, and the same Server and Database variables serve the existence test,
                // the insert and the lookup.
                command.Parameters.AddRange(Parameters(new Input(guid, server, database)).DefineReferenceTableColumn(Variables.Server, Tables.ManagementDatabase.Server).DefineReferenceTableColumn(Variables.Database, Tables.ManagementDatabase.Database));
                SqlContext.Pipe.ExecuteAndSend(command);

                SqlHelper.GetValue(command, Variables.Count, ref count);
                if (count > 0)
                    SqlHelper.GetValue(command, Variables.Id, ref id);
            }
            // Because both branches set Count, a repeated call that inserts nothing still sets the
            // installation's last-update marker.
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
