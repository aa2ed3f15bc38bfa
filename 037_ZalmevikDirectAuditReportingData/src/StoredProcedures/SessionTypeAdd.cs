/*
 * Inserts a session type with the given byte id and name. If a SessionType row with that id
 * already exists, its name is overwritten instead, so repeated calls with the same id act as a
 * rename rather than a second insert. The affected-row count from @@ROWCOUNT passes through the
 * Count output variable into the count out parameter.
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
    public class SessionTypeAdd : ReportingStoredProcedure<SessionTypeAdd, SessionTypeAdd.Input, SessionTypeAdd.Output, SessionTypeAdd.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid)]
        public static void StoredProcedure(string clientVersion, byte id, string name, out int count)
        {
            CheckVersion(clientVersion);
            count = 0;
            // For example, calling twice with id 2 and name X inserts on the first call and
            // updates on the second. Both calls report count 1 when one row has id 2.
            var sql = Build(
                "IF NOT EXISTS(SELECT", Tables.SessionType.Id, "FROM", typeof(Tables.SessionType), "WHERE", Tables.SessionType.Id, "=", Variables.Id, ")",
                    "BEGIN",
                        "INSERT INTO", typeof(Tables.SessionType), "(", List(Tables.SessionType.Id, Tables.SessionType.Name), ") VALUES(", List(Variables.Id, Variables.Name), ")",
                    "END ELSE",
                    "BEGIN",
                        "UPDATE", typeof(Tables.SessionType), "SET", List(ToSql(Tables.SessionType.Name, "=", Variables.Name)),
                            "WHERE", Tables.SessionType.Id, "=", Variables.Id,
                    "END",
                "SET", Variables.Count, "=@@ROWCOUNT");
            using (var command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(new Input(id, name)).DefineReferenceTableColumn(Variables.Id, Tables.SessionType.Id).DefineReferenceTableColumn(Variables.Name, Tables.SessionType.Name));
                SqlContext.Pipe.ExecuteAndSend(command);
                // Reads Count only after ExecuteAndSend has run the batch that sets it.
                command.GetValue(Variables.Count, ref count);
            }
        }

        public struct Input
        {
            /// <summary>
            /// As a byte, the id is limited to 0 through 255.
            /// </summary>
            [InputMapping(0)]
            public byte Id;
            [InputMapping(1)]
            public string Name;

            public Input(byte id, string name)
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

        /// <summary>
        /// Id and Name are inputs bound from Input, and Count is an output filled by the batch.
        /// </summary>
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
