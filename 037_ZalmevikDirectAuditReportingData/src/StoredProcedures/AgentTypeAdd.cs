/*
 * Keeps the AgentType lookup table in step with a caller-supplied id and name, adding the row if
 * the id is new and renaming it otherwise. The flow matches the other type-add procedures here:
 * version check, SQL text built from table and variable members, and parameters from an Input
 * struct. The batch then runs over SqlContext.Pipe, and the Count output is copied to the out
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
    public class AgentTypeAdd : ReportingStoredProcedure<AgentTypeAdd, AgentTypeAdd.Input, AgentTypeAdd.Output, AgentTypeAdd.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)]
            Id,
            [Variable(Direction.Input)]
            Name,
            [Variable(Direction.Output)]
            Count
        }

        /// <summary>
        /// Fields are mapped by the int value of a Variables member, so each mapping must name the
        /// variable that the field should fill.
        /// </summary>
        public struct Input
        {
            [InputMapping((int)AgentTypeAdd.Variables.Id)]
            public byte Id;
            [InputMapping((int)AgentTypeAdd.Variables.Name)]
            public string Name;

            public Input(byte id, string name)
            {
                Id = id;
                Name = name;
            }
        }

        public struct Output
        {
            [OutputMapping((int)AgentTypeAdd.Variables.Count, SqlDbType.Int)]
            public int Count;
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid)]
        public static void StoredProcedure(string clientVersion, byte id, string name, out int count)
        {
            // Runs before any SQL is built or executed.
            CheckVersion(clientVersion);

            count = 0;

            string sql = Build(
                "IF NOT EXISTS(SELECT", AgentType.Id, "FROM", typeof(AgentType), "WHERE", AgentType.Id, "=", Variables.Id,
                    ")", "BEGIN",
                    "INSERT INTO", typeof(AgentType), "(", List(AgentType.Id, AgentType.Name), ") VALUES(", List(Variables.Id, Variables.Name), ")",
                "END ELSE", "BEGIN",
                    "UPDATE", typeof(AgentType), "SET", List(ToSql(AgentType.Name, "=", Variables.Name)),
                    "WHERE", AgentType.Id, "=", Variables.Id,
                "END",
                "SET", Variables.Count, "=@@ROWCOUNT");

            using (SqlCommand command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(new Input(id, name)).DefineReferenceTableColumn(AgentTypeAdd.Variables.Id, AgentType.Id).DefineReferenceTableColumn(AgentTypeAdd.Variables.Name, AgentType.Name));

                SqlContext.Pipe.ExecuteAndSend(command);

                // Reads the Count output after execution; for an existing id with one matching
                // row, the UPDATE branch leaves it at 1.
                command.GetValue(Variables.Count, ref count);
            }
        }
    }
}
