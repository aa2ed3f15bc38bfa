/*
 * Updates an audit role's name, description, definition, access right and parent role, selected by
 * id. StoredProcedure checks the client version and then CanChangeAuditRoleDefinition for the id.
 * It builds one UPDATE that sets all five columns together and reads @@ROWCOUNT into count
 * afterwards. Before execution, the three string parameters are passed through
 * DefineReferenceTableColumn with their matching AuditRole columns. Every column is overwritten
 * with the given values, so callers must pass the current value for any field they do not mean to
 * change.
 */
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditRoleUpdate : GatewayStoredProcedure<AuditRoleUpdate, AuditRoleUpdate.Input, AuditRoleUpdate.Output, AuditRoleUpdate.Variables>
    {
        /// <summary>
        /// Id appears only in the WHERE clause, the next five inputs map one to one onto the SET
        /// list, and Count is the single output.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            Id,
            [Variable(Direction.Input)]
            Name,
            [Variable(Direction.Input)]
            Description,
            [Variable(Direction.Input)]
            Definition,
            [Variable(Direction.Input)]
            AccessRight,
            [Variable(Direction.Input)]
            ParentAuditRoleId,
            [Variable(Direction.Output)]
            Count,
        }

        public struct Input
        {
            [InputMapping((int)Variables.Id)]
            public int Id;
            [InputMapping((int)Variables.Name)]
            public string Name;
            [InputMapping((int)Variables.Description)]
            public string Description;
            [InputMapping((int)Variables.Definition)]
            public string Definition;
            [InputMapping((int)Variables.AccessRight)]
            public int AccessRight;
            [InputMapping((int)Variables.ParentAuditRoleId)]
            public int ParentAuditRoleId;

            public Input(
                    int id,
                    string name,
                    string description,
                    string definition,
                    int accessRight,
                    int parentAuditRoleId)
            {
                this.Id = id;
                this.Name = name;
                this.Description = description;
                this.Definition = definition;
                this.AccessRight = accessRight;
                this.ParentAuditRoleId = parentAuditRoleId;
            }
        }

        public struct Output
        {
            [OutputMapping((int)Variables.Count, SqlDbType.Int)]
            public int Count;
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion,
            int id,
            string name,
            string description,
            string definition,
            int accessRight,
            int parentAuditRoleId,
            out int count)
        {
            CheckVersion(clientVersion);

            // This checks the role-definition right for this id, not the membership right that the
            // assignment procedures check.
            if (!CanChangeAuditRoleDefinition(id))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditRoleUpdate stored procedure.");
            }

            // Count is the number of rows the UPDATE changed. An id that matches no role leaves
            // every row untouched and gives 0.
            string sql = Build(
                "UPDATE", typeof(AuditRole),
                "SET",
                    List(
                        ToSql(AuditRole.Name, "=", Variables.Name),
                        ToSql(AuditRole.Description, "=", Variables.Description),
                        ToSql(AuditRole.Definition, "=", Variables.Definition),
                        ToSql(AuditRole.AccessRight, "=", Variables.AccessRight),
                        ToSql(AuditRole.ParentAuditRoleId, "=", Variables.ParentAuditRoleId)),
                "WHERE", AuditRole.Id, "=", Variables.Id,
                "SET", Variables.Count, "=@@ROWCOUNT");

            using (SqlCommand cmd = CreateCommand(sql))
            {
                // Each DefineReferenceTableColumn call takes the array returned by the inner call,
                // together with one string variable and its AuditRole column. The calls apply
                // innermost first: Name, then Description, then Definition. The int variables go
                // through Parameters only.
                cmd.Parameters.AddRange(SqlHelper.DefineReferenceTableColumn(
                        SqlHelper.DefineReferenceTableColumn(
                            SqlHelper.DefineReferenceTableColumn(
                                Parameters(new Input(id, name, description, definition, accessRight, parentAuditRoleId)),
                                Variables.Name, AuditRole.Name),
                            Variables.Description, AuditRole.Description),
                        Variables.Definition, AuditRole.Definition));

                SqlContext.Pipe.ExecuteAndSend(cmd);

                // count is set before the by-ref read, so the out parameter is assigned on every
                // path through the block.
                count = default(int);
                SqlHelper.GetValue(cmd, Variables.Count, ref count);
            }
        }
    }
}
