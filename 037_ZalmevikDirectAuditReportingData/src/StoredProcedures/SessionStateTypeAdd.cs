/*
 * Adds or renames one session state type. When no SessionStateType row has the given id, a row
 * with that id and name is inserted; otherwise the existing row's name is replaced. Unlike the
 * byte-keyed procedures here, the id is a short, so values from -32768 to 32767 can be passed. The
 * Count output receives @@ROWCOUNT and is copied into count once the batch has run.
 */
using Microsoft.SqlServer.Server;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Tables=Zalmevik.DirectAudit.ReportingDatabase.Tables;

namespace Zalmevik.DirectAudit.ReportingDatabase.StoredProcedures
{
    public class SessionStateTypeAdd : ReportingStoredProcedure<SessionStateTypeAdd, SessionStateTypeAdd.Input, SessionStateTypeAdd.Output, SessionStateTypeAdd.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid)]
        public static void StoredProcedure(string clientVersion, short id, string name, out int count)
        {
            CheckVersion(clientVersion);
            // Initialized because the ref argument to GetValue needs a definitely assigned
            // variable.
            count = 0;
            // The SET of Count comes directly after the IF...ELSE, so @@ROWCOUNT belongs to
            // whichever of INSERT or UPDATE ran. Either way, a single row with the id gives 1.
            var sql = Build(
                "IF NOT EXISTS(SELECT", Tables.SessionStateType.Id, "FROM", typeof(Tables.SessionStateType), "WHERE", Tables.SessionStateType.Id, "=", Variables.Id, ")",
                    "BEGIN",
                        "INSERT INTO", typeof(Tables.SessionStateType), "(", List(Tables.SessionStateType.Id, Tables.SessionStateType.Name), ") VALUES(", List(Variables.Id, Variables.Name), ")",
                    "END ELSE",
                    "BEGIN",
                        "UPDATE", typeof(Tables.SessionStateType), "SET", List(ToSql(Tables.SessionStateType.Name, "=", Variables.Name)),
                            "WHERE", Tables.SessionStateType.Id, "=", Variables.Id,
                    "END",
                "SET", Variables.Count, "=@@ROWCOUNT");
            using (var command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(new Input(id, name)).DefineReferenceTableColumn(Variables.Id, Tables.SessionStateType.Id).DefineReferenceTableColumn(Variables.Name, Tables.SessionStateType.Name));
                SqlContext.Pipe.ExecuteAndSend(command);
                command.GetValue(Variables.Count, ref count);
            }
        }

        public struct Input
        {
            [InputMapping(0)]
            public short Id;
            [InputMapping(1)]
            public string Name;

            public Input(short id, string name)
            {
                Id = id;
                Name = name;
            }
        }

        public struct Output
        {
            [OutputMapping(2, SqlDbType.Int)]
            public int Count;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            Id,
            [Variable(Direction.Input)]
            Name,
            [Variable(Direction.Output)]
            Count,
        }
    }
}
