/*
 * Upserts a row of AuditStoreDatabaseType made of a byte id (0 to 255) and a name. One SQL batch
 * tests whether the id exists, then either inserts the id and name or updates the name of the
 * matching rows, and captures @@ROWCOUNT in the Count variable. The method binds the arguments
 * through the Input struct, executes the batch through the SQL CLR pipe and hands Count back
 * through the out parameter.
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
    public class AuditStoreDatabaseTypeAdd : ReportingStoredProcedure<AuditStoreDatabaseTypeAdd, AuditStoreDatabaseTypeAdd.Input, AuditStoreDatabaseTypeAdd.Output, AuditStoreDatabaseTypeAdd.Variables>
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
            [InputMapping((int)AuditStoreDatabaseTypeAdd.Variables.Id)]
            public byte Id;
            [InputMapping((int)AuditStoreDatabaseTypeAdd.Variables.Name)]
            public string Name;

            public Input(byte id, string name)
            {
                Id = id;
                Name = name;
            }
        }

        /// <summary>
        /// Declares the Count variable as an Int output so that it can be read back after the batch
        /// runs.
        /// </summary>
        public struct Output
        {
            [OutputMapping((int)AuditStoreDatabaseTypeAdd.Variables.Count, SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// Declared to run as the local system account.
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid)]
        public static void StoredProcedure(string clientVersion, byte id, string name, out int count)
        {
            CheckVersion(clientVersion);

            count = 0;

            string sql = Build(
                "IF NOT EXISTS(SELECT", AuditStoreDatabaseType.Id, "FROM", typeof(AuditStoreDatabaseType), "WHERE", AuditStoreDatabaseType.Id, "=", Variables.Id,
                    ")", "BEGIN",
                    "INSERT INTO", typeof(AuditStoreDatabaseType), "(", List(AuditStoreDatabaseType.Id, AuditStoreDatabaseType.Name), ") VALUES(", List(Variables.Id, Variables.Name), ")",
                "END ELSE", "BEGIN",
                    "UPDATE", typeof(AuditStoreDatabaseType), "SET", List(ToSql(AuditStoreDatabaseType.Name, "=", Variables.Name)),
                    "WHERE", AuditStoreDatabaseType.Id, "=", Variables.Id,
                "END",
                "SET", Variables.Count, "=@@ROWCOUNT");

            using (SqlCommand command = CreateCommand(sql))
            {
                // Besides the Input fields, both variables are paired with the
                // AuditStoreDatabaseType column they are written to.
                command.Parameters.AddRange(Parameters(new Input(id, name)).DefineReferenceTableColumn(AuditStoreDatabaseTypeAdd.Variables.Id, AuditStoreDatabaseType.Id).DefineReferenceTableColumn(AuditStoreDatabaseTypeAdd.Variables.Name, AuditStoreDatabaseType.Name));

                // Output values exist only after this call, so GetValue must come after it.
                SqlContext.Pipe.ExecuteAndSend(command);

                command.GetValue(Variables.Count, ref count);
            }
        }
    }
}
