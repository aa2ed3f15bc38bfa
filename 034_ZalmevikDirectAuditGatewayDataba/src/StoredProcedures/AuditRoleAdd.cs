/*
 * Inserts one audit role row from the caller's values and returns the new row's identity in id and
 * the inserted row count in count. Rights are checked first. Then the INSERT and two SET
 * statements are built, the Input values are bound with the string ones tied to their AuditRole
 * columns, the batch runs through the SQL pipe, and Count and Id are read back.
 */
using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;
using AuditRole = Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditRole;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditRoleAdd :
        GatewayStoredProcedure<AuditRoleAdd, AuditRoleAdd.Input, AuditRoleAdd.Output, AuditRoleAdd.Variables>
    {
        [StoredProcedure(ExecuteBy = "user", ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid)]
        public static void StoredProcedure(string clientVersion, string name, string description, string definition, int accessRight, bool isPredefined, int parentAuditRoleId, out int id, out int count)
        {
            CheckVersion(clientVersion);
            // The right to manage audit roles is enough on its own; without it, the right to
            // manage the audit store list also works, but only for a predefined role. For example,
            // a caller with only the store-list right can add a predefined role but not a custom
            // one.
            if (!CanManageAuditRole && !(isPredefined && CanManageAuditStoreList))
                RaiseUnauthorizedException("You have no permission to execute AuditRoleAdd stored procedure.");

            // Count is captured before Id because the SET that reads SCOPE_IDENTITY() is itself a
            // statement and would replace @@ROWCOUNT if it ran first.
            var procSetupSql = Build(
                "INSERT INTO", typeof(AuditRole), "(",
                List(AuditRole.Name, AuditRole.Description, AuditRole.Definition, AuditRole.AccessRight, AuditRole.IsPredefined, AuditRole.ParentAuditRoleId),
                ") VALUES (",
                List(Variables.Name, Variables.Description, Variables.Definition, Variables.AccessRight, Variables.IsPredefined, Variables.ParentAuditRoleId),
                ")",
                "SET", Variables.Count, "=@@ROWCOUNT",
                "SET", Variables.Id, "=SCOPE_IDENTITY()");

            using (var procedure = CreateCommand(procSetupSql))
            {
                // Only the three string inputs get a reference to their AuditRole column; the int
                // and bool inputs are bound from their Input fields alone.
                procedure.Parameters.AddRange(
                    Parameters(new Input(name, description, definition, accessRight, isPredefined, parentAuditRoleId))
                        .DefineReferenceTableColumn(Variables.Name, AuditRole.Name)
                        .DefineReferenceTableColumn(Variables.Description, AuditRole.Description)
                        .DefineReferenceTableColumn(Variables.Definition, AuditRole.Definition));

                SqlContext.Pipe.ExecuteAndSend(procedure);
                // Both out parameters are assigned before being passed by ref to GetValue, as C#
                // requires.
                count = 0;
                id = 0;
                procedure.GetValue(Variables.Count, ref count);
                procedure.GetValue(Variables.Id, ref id);
            }
        }

        public struct Input
        {
            [InputMapping(0)] public string Name;
            [InputMapping(1)] public string Description;
            [InputMapping(2)] public string Definition;
            [InputMapping(3)] public int AccessRight;
            [InputMapping(4)] public bool IsPredefined;
            [InputMapping(5)] public int ParentAuditRoleId;

            public Input(string name, string description, string definition, int accessRight, bool isPredefined, int parentAuditRoleId)
            {
                Name = name;
                Description = description;
                Definition = definition;
                AccessRight = accessRight;
                IsPredefined = isPredefined;
                ParentAuditRoleId = parentAuditRoleId;
            }
        }

        public struct Output
        {
            /// <summary>
            /// Positions 6 and 7 follow the six inputs in the procedure signature, not counting
            /// clientVersion, so Id comes before Count even though the SQL sets Count first.
            /// </summary>
            [OutputMapping(6, SqlDbType.Int)] public int Id;
            [OutputMapping(7, SqlDbType.Int)] public int Count;
        }

        public enum Variables
        {
            [Variable(Direction.Input)] Name,
            [Variable(Direction.Input)] Description,
            [Variable(Direction.Input)] Definition,
            [Variable(Direction.Input)] AccessRight,
            [Variable(Direction.Input)] IsPredefined,
            [Variable(Direction.Input)] ParentAuditRoleId,
            [Variable(Direction.Output)] Id,
            [Variable(Direction.Output)] Count
        }
    }
}
