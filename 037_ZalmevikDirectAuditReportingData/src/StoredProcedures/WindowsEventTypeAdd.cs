/*
 * Keeps the WindowsEventType lookup table in step with a caller's id-to-name pairs. A new byte id
 * is inserted with its name, and a known id has its name updated in place. After the batch,
 * @@ROWCOUNT from the INSERT or UPDATE reaches the caller through the Count output variable and
 * the count out parameter.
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
    public class WindowsEventTypeAdd : ReportingStoredProcedure<WindowsEventTypeAdd, WindowsEventTypeAdd.Input, WindowsEventTypeAdd.Output, WindowsEventTypeAdd.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid)]
        public static void StoredProcedure(string clientVersion, byte id, string name, out int count)
        {
            CheckVersion(clientVersion);
            count = 0;
            // The existence test looks at Id alone; Name plays no part in choosing between INSERT
            // and UPDATE.
            var sql = Build(
                "IF NOT EXISTS(SELECT", Tables.WindowsEventType.Id, "FROM", typeof(Tables.WindowsEventType), "WHERE", Tables.WindowsEventType.Id, "=", Variables.Id, ")",
                    "BEGIN",
                        "INSERT INTO", typeof(Tables.WindowsEventType), "(", List(Tables.WindowsEventType.Id, Tables.WindowsEventType.Name), ") VALUES(", List(Variables.Id, Variables.Name), ")",
                    "END ELSE",
                    "BEGIN",
                        "UPDATE", typeof(Tables.WindowsEventType), "SET", List(ToSql(Tables.WindowsEventType.Name, "=", Variables.Name)),
                            "WHERE", Tables.WindowsEventType.Id, "=", Variables.Id,
                    "END",
                "SET", Variables.Count, "=@@ROWCOUNT");
            using (var command = CreateCommand(sql))
            {
                // DefineReferenceTableColumn links Variables.Id and Variables.Name to the
                // WindowsEventType columns they are matched against and stored in.
                command.Parameters.AddRange(Parameters(new Input(id, name)).DefineReferenceTableColumn(Variables.Id, Tables.WindowsEventType.Id).DefineReferenceTableColumn(Variables.Name, Tables.WindowsEventType.Name));
                SqlContext.Pipe.ExecuteAndSend(command);
                // Must come after ExecuteAndSend, because Count is set by the last statement of
                // the batch.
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
            /// <summary>
            /// Index 2 places Count after the Id (0) and Name (1) inputs.
            /// </summary>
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
