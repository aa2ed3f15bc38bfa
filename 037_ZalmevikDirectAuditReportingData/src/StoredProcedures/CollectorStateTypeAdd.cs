/*
 * Makes sure CollectorStateType holds a row with the given id carrying the given name, creating or
 * renaming it as needed, and returns the affected row count. The single batch is IF NOT EXISTS
 * with an INSERT, otherwise an UPDATE, followed by SET Count = @@ROWCOUNT, so only one branch
 * writes. Input binds the id and name by their Variables indices, the batch runs via
 * SqlContext.Pipe, and the Count output is then copied out.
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
    public class CollectorStateTypeAdd : ReportingStoredProcedure<CollectorStateTypeAdd, CollectorStateTypeAdd.Input, CollectorStateTypeAdd.Output, CollectorStateTypeAdd.Variables>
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

        public struct Input
        {
            [InputMapping((int)CollectorStateTypeAdd.Variables.Id)]
            public byte Id;
            [InputMapping((int)CollectorStateTypeAdd.Variables.Name)]
            public string Name;

            /// <summary>
            /// Id is a byte, so callers can pass only values from 0 to 255.
            /// </summary>
            public Input(byte id, string name)
            {
                Id = id;
                Name = name;
            }
        }

        public struct Output
        {
            [OutputMapping((int)CollectorStateTypeAdd.Variables.Count, SqlDbType.Int)]
            public int Count;
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid)]
        public static void StoredProcedure(string clientVersion, byte id, string name, out int count)
        {
            CheckVersion(clientVersion);

            count = 0;

            // Rerunning with the same id and a new name takes the UPDATE branch, so repeated calls
            // do not add rows; Count stays at 1 when one row has that id.
            string sql = Build(
                "IF NOT EXISTS(SELECT", CollectorStateType.Id, "FROM", typeof(CollectorStateType), "WHERE", CollectorStateType.Id, "=", Variables.Id,
                    ")", "BEGIN",
                    "INSERT INTO", typeof(CollectorStateType), "(", List(CollectorStateType.Id, CollectorStateType.Name), ") VALUES(", List(Variables.Id, Variables.Name), ")",
                "END ELSE", "BEGIN",
                    "UPDATE", typeof(CollectorStateType), "SET", List(ToSql(CollectorStateType.Name, "=", Variables.Name)),
                    "WHERE", CollectorStateType.Id, "=", Variables.Id,
                "END",
                "SET", Variables.Count, "=@@ROWCOUNT");

            using (SqlCommand command = CreateCommand(sql))
            {
                // Pairs each variable with its CollectorStateType column before the parameters are
                // added.
                command.Parameters.AddRange(Parameters(new Input(id, name)).DefineReferenceTableColumn(CollectorStateTypeAdd.Variables.Id, CollectorStateType.Id).DefineReferenceTableColumn(CollectorStateTypeAdd.Variables.Name, CollectorStateType.Name));

                SqlContext.Pipe.ExecuteAndSend(command);

                command.GetValue(Variables.Count, ref count);
            }
        }
    }
}
