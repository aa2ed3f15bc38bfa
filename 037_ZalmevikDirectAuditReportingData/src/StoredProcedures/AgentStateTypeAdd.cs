/*
 * Inserts or renames one row of the AgentStateType table, keyed by a byte id, and reports how many
 * rows the write touched. StoredProcedure checks the client version and builds one T-SQL batch
 * from the table's column members and the Variables enum. It then binds an Input value as the
 * parameters, runs the batch through the SQL CLR pipe and reads the Count output back into the out
 * argument.
 */
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.ReportingDatabase.Tables;

namespace Zalmevik.DirectAudit.ReportingDatabase.StoredProcedures
{
    public class AgentStateTypeAdd : ReportingStoredProcedure<AgentStateTypeAdd, AgentStateTypeAdd.Input, AgentStateTypeAdd.Output, AgentStateTypeAdd.Variables>
    {
        /// <summary>
        /// Each member names one variable of the batch; the Input ones are filled from Input
        /// fields, and the Output one is read back after execution.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            Id,
            [Variable(Direction.Input)]
            Name,
            [Variable(Direction.Output)]
            Count
        }

        public struct Input
        {
            [InputMapping((int)AgentStateTypeAdd.Variables.Id)]
            public byte Id;
            [InputMapping((int)AgentStateTypeAdd.Variables.Name)]
            public string Name;

            public Input(byte id, string name)
            {
                Id = id;
                Name = name;
            }
        }

        public struct Output
        {
            [OutputMapping((int)AgentStateTypeAdd.Variables.Count, SqlDbType.Int)]
            public int Count;
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid)]
        public static void StoredProcedure(string clientVersion, byte id, string name, out int count)
        {
            CheckVersion(clientVersion);

            // GetValue below takes count by ref, which requires it to be definitely assigned, so
            // it starts at 0.
            count = 0;

            // This is an upsert: an unknown id gets a new row, and a known id only has its Name
            // overwritten. @@ROWCOUNT then holds the row count of whichever branch ran, so an
            // absent id 2 gives 1 from the single-row INSERT.
            string sql = Build(
                "IF NOT EXISTS(SELECT", AgentStateType.Id, "FROM", typeof(AgentStateType), "WHERE", AgentStateType.Id, "=", Variables.Id,
                    ")", "BEGIN",
                    "INSERT INTO", typeof(AgentStateType), "(", List(AgentStateType.Id, AgentStateType.Name), ") VALUES(", List(Variables.Id, Variables.Name), ")",
                "END ELSE", "BEGIN",
                    "UPDATE", typeof(AgentStateType), "SET", List(ToSql(AgentStateType.Name, "=", Variables.Name)),
                    "WHERE", AgentStateType.Id, "=", Variables.Id,
                "END",
                "SET", Variables.Count, "=@@ROWCOUNT");

            using (SqlCommand command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(new Input(id, name)).DefineReferenceTableColumn(AgentStateTypeAdd.Variables.Id, AgentStateType.Id).DefineReferenceTableColumn(AgentStateTypeAdd.Variables.Name, AgentStateType.Name));

                SqlContext.Pipe.ExecuteAndSend(command);

                command.GetValue(Variables.Count, ref count);
            }
        }
    }
}
