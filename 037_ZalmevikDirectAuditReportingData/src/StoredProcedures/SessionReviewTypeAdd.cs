/*
 * Adds or renames one session review type keyed by a byte id. The batch inserts (Id, Name) when no
 * row has that id, and otherwise updates the Name of the existing row. The number of rows touched
 * is taken from @@ROWCOUNT into the Count output variable, then copied into the count out
 * parameter after the batch runs. SessionStateTypeAdd, SessionTypeAdd and WindowsEventTypeAdd
 * follow the same steps for their own tables.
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
    public class SessionReviewTypeAdd : ReportingStoredProcedure<SessionReviewTypeAdd, SessionReviewTypeAdd.Input, SessionReviewTypeAdd.Output, SessionReviewTypeAdd.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid)]
        public static void StoredProcedure(string clientVersion, byte id, string name, out int count)
        {
            CheckVersion(clientVersion);
            count = 0;
            // @@ROWCOUNT is read right after the IF...ELSE, so it reports whichever of INSERT or
            // UPDATE ran. If id 4 is absent, the row is inserted and Count is 1. If id 4 is
            // present, the row is updated and Count is still 1 even when the name is unchanged,
            // because UPDATE counts matched rows.
            var sql = Build(
                "IF NOT EXISTS(SELECT", Tables.SessionReviewType.Id, "FROM", typeof(Tables.SessionReviewType), "WHERE", Tables.SessionReviewType.Id, "=", Variables.Id, ")",
                    "BEGIN",
                        "INSERT INTO", typeof(Tables.SessionReviewType), "(", List(Tables.SessionReviewType.Id, Tables.SessionReviewType.Name), ") VALUES(", List(Variables.Id, Variables.Name), ")",
                    "END ELSE",
                    "BEGIN",
                        "UPDATE", typeof(Tables.SessionReviewType), "SET", List(ToSql(Tables.SessionReviewType.Name, "=", Variables.Name)),
                            "WHERE", Tables.SessionReviewType.Id, "=", Variables.Id,
                    "END",
                "SET", Variables.Count, "=@@ROWCOUNT");
            using (var command = CreateCommand(sql))
            {
                // Pairs each input variable with the table column it is compared against or
                // written to.
                command.Parameters.AddRange(Parameters(new Input(id, name)).DefineReferenceTableColumn(Variables.Id, Tables.SessionReviewType.Id).DefineReferenceTableColumn(Variables.Name, Tables.SessionReviewType.Name));
                SqlContext.Pipe.ExecuteAndSend(command);
                command.GetValue(Variables.Count, ref count);
            }
        }

        public struct Input
        {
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
