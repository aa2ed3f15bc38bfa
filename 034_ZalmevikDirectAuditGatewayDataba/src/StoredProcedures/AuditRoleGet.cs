/*
 * Looks up one audit role by id and returns its columns through out parameters, with count telling
 * how many rows the SELECT matched. Every out value first gets an empty or zero default. The
 * SELECT then assigns the columns into output variables and records @@ROWCOUNT, and the values are
 * copied back only when exactly one row matched.
 */
using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using AuditRole = Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditRole;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditRoleGet :
        GatewayStoredProcedure<AuditRoleGet, AuditRoleGet.Input, AuditRoleGet.Output, AuditRoleGet.Variables>
    {
        [StoredProcedure(ExecuteBy = "user", ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid)]
        public static void StoredProcedure(string clientVersion, int id, out string name, out string description, out string definition, out int accessRight, out bool isPredefined, out int parentAuditRoleId, out int count)
        {
            CheckVersion(clientVersion);
            // These defaults are what the caller receives when no row has the given id. They also
            // meet the C# rule that ref arguments to GetValue be assigned.
            count = 0;
            name = string.Empty;
            description = string.Empty;
            definition = string.Empty;
            accessRight = 0;
            isPredefined = false;
            parentAuditRoleId = 0;

            // The SELECT assigns columns into variables instead of returning rows, so only the
            // count and the copied values reach the caller.
            var procSetupSql = Build(
                "SELECT",
                List(
                    ToSql(Variables.Name, "=", AuditRole.Name),
                    ToSql(Variables.Description, "=", AuditRole.Description),
                    ToSql(Variables.Definition, "=", AuditRole.Definition),
                    ToSql(Variables.AccessRight, "=", AuditRole.AccessRight),
                    ToSql(Variables.IsPredefined, "=", AuditRole.IsPredefined),
                    ToSql(Variables.ParentAuditRoleId, "=", AuditRole.ParentAuditRoleId)
                    ),
                "FROM", typeof(AuditRole),
                "WHERE", AuditRole.Id, "=", Variables.Id,
                "SET", Variables.Count,"=@@ROWCOUNT");

            using (var procedure = CreateCommand(procSetupSql))
            {
                procedure.Parameters.AddRange(Parameters(new Input(id)));
                SqlContext.Pipe.ExecuteAndSend(procedure);
                procedure.GetValue(Variables.Count, ref count);

                // With count 0 the defaults stand, and with any count other than 1 the role
                // variables are also left unread, so a caller checks count before using the other
                // outputs.
                if (count == 1)
                {
                    procedure.GetValue(Variables.Name, ref name);
                    procedure.GetValue(Variables.Description, ref description);
                    procedure.GetValue(Variables.Definition, ref definition);
                    procedure.GetValue(Variables.AccessRight, ref accessRight);
                    procedure.GetValue(Variables.IsPredefined, ref isPredefined);
                    procedure.GetValue(Variables.ParentAuditRoleId, ref parentAuditRoleId);
                }
            }

        }

        public struct Input
        {
            [InputMapping(0)] public int Id;

            public Input(int id)
            {
                Id = id;
            }
        }

        public struct Output
        {
            /// <summary>
            /// Sizes of the returned text are 128 and 255 characters, and -1 for the definition,
            /// which SqlClient treats as NVARCHAR(MAX).
            /// </summary>
            [OutputMapping(1, SqlDbType.NVarChar, 128)] public string Name;
            [OutputMapping(2, SqlDbType.NVarChar, 255)] public string Description;
            [OutputMapping(3, SqlDbType.NVarChar, -1)] public string Definition;
            [OutputMapping(4, SqlDbType.Int)] public int AccessRight;
            [OutputMapping(5, SqlDbType.Bit)] public bool IsPredefined;
            [OutputMapping(6, SqlDbType.Int)] public int ParentAuditRoleId;
            /// <summary>
            /// Count sits at position 7, after the six role fields, matching its place as the last
            /// out parameter.
            /// </summary>
            [OutputMapping(7, SqlDbType.Int)] public int Count;
        }

        public enum Variables
        {
            [Variable(Direction.Input)] Id,
            [Variable(Direction.Output)] Name,
            [Variable(Direction.Output)] Description,
            [Variable(Direction.Output)] Definition,
            [Variable(Direction.Output)] AccessRight,
            [Variable(Direction.Output)] IsPredefined,
            [Variable(Direction.Output)] ParentAuditRoleId,
            [Variable(Direction.Output)] Count
        }
    }
}
