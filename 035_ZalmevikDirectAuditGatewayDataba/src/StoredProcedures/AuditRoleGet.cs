/*
 * Fetches one AuditRole by its Id and returns its fields through output parameters. The SELECT
 * assigns each column to an output variable instead of returning a result set, then records
 * @@ROWCOUNT in Count. Every out parameter is preset before the query runs. The values are copied
 * back only when Count is exactly 1, so a missing Id yields empty strings, zeros and false
 * alongside a count of 0.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Zalmevik.DirectAudit.GatewayDatabase.Tables;
    using Microsoft.SqlServer.Server;
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Security.Principal;

    public class AuditRoleGet : GatewayStoredProcedure<AuditRoleGet, AuditRoleGet.Input, AuditRoleGet.Output, AuditRoleGet.Variables>
    {
        [StoredProcedure(ExecuteAs=WellKnownSidType.LocalSystemSid, ExecuteBy="user")]
        public static void StoredProcedure(string clientVersion, int id,
            out string name, out string description, out string definition, out int accessRight, out bool isPredefined, out int parentAuditRoleId, out int count)
        {
            // Check the clientVersion
            CheckVersion(clientVersion);

            // Initialize all out parameters
            count = 0;
            // C# requires every out parameter to be assigned before return, and these values are
            // what the caller gets when no row matches.
            name = string.Empty;
            description = string.Empty;
            definition = string.Empty;
            accessRight = 0;
            isPredefined = false;
            parentAuditRoleId = 0;

            // Each ToSql pair produces a variable-to-column assignment, so this SELECT fills
            // variables rather than sending rows. The SET follows the SELECT immediately, so
            // @@ROWCOUNT still holds the number of rows the SELECT read.
            string sql = Build
            (
                "SELECT",
                List
                (
                    ToSql(Variables.Name, "=", AuditRole.Name),
                    ToSql(Variables.Description, "=", AuditRole.Description),
                    ToSql(Variables.Definition, "=", AuditRole.Definition),
                    ToSql(Variables.AccessRight, "=", AuditRole.AccessRight),
                    ToSql(Variables.IsPredefined, "=", AuditRole.IsPredefined),
                    ToSql(Variables.ParentAuditRoleId, "=", AuditRole.ParentAuditRoleId)
                ),
                "FROM", typeof(AuditRole),
                "WHERE", AuditRole.Id, "=", Variables.Id, "SET", Variables.Count, "=@@ROWCOUNT"
            );

            using (SqlCommand command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(new Input(id)));

                SqlContext.Pipe.ExecuteAndSend(command);

                SqlHelper.GetValue<int>(command, Variables.Count, ref count);
                // Any count other than 1 leaves every output at its preset default, and only count
                // reports the result.
                if (1 == count)
                {
                    SqlHelper.GetValue<string>(command, Variables.Name, ref name);
                    SqlHelper.GetValue<string>(command, Variables.Description, ref description);
                    SqlHelper.GetValue<string>(command, Variables.Definition, ref definition);
                    SqlHelper.GetValue<int>(command, Variables.AccessRight, ref accessRight);
                    SqlHelper.GetValue<bool>(command, Variables.IsPredefined, ref isPredefined);
                    SqlHelper.GetValue<int>(command, Variables.ParentAuditRoleId, ref parentAuditRoleId);
                }
            }
        }

        /// <summary>
        /// The single input, Id, is matched against AuditRole.Id in the WHERE clause.
        /// </summary>
        public struct Input
        {
            [InputMapping((int)Variables.Id)]
            public int Id;

            public Input(int id)
            {
                this.Id = id;
            }
        }

        /// <summary>
        /// The NVarChar sizes bound the output variables. Name allows 128 characters and
        /// Description allows 255, while Definition's -1 means nvarchar(max).
        /// </summary>
        public struct Output
        {
            [OutputMapping((int)Variables.Name, SqlDbType.NVarChar, 128)]
            public string Name;
            [OutputMapping((int)Variables.Description, SqlDbType.NVarChar, 255)]
            public string Description;
            [OutputMapping((int)Variables.Definition, SqlDbType.NVarChar, -1)]
            public string Definition;
            [OutputMapping((int)Variables.AccessRight, SqlDbType.Int)]
            public int AccessRight;
            [OutputMapping((int)Variables.IsPredefined, SqlDbType.Bit)]
            public bool IsPredefined;
            [OutputMapping((int)Variables.ParentAuditRoleId, SqlDbType.Int)]
            public int ParentAuditRoleId;
            [OutputMapping((int)Variables.Count, SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// Id is the only input, and the remaining members receive the selected columns and the row
        /// count.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            Id,
            [Variable(Direction.Output)]
            Name,
            [Variable(Direction.Output)]
            Description,
            [Variable(Direction.Output)]
            Definition,
            [Variable(Direction.Output)]
            AccessRight,
            [Variable(Direction.Output)]
            IsPredefined,
            [Variable(Direction.Output)]
            ParentAuditRoleId,
            [Variable(Direction.Output)]
            Count
        }
    }
}
