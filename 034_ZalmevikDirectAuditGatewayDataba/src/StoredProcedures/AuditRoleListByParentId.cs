/*
 * Streams every AuditRole row whose parent id equals parentAuditRoleId straight to the client as a
 * result set through the SQL pipe. After the version check it builds one SELECT, binds the parent
 * id and executes it. It sets no output variables and returns nothing through parameters, so no
 * values are read back after execution.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using AuditRole = Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditRole;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditRoleListByParentId :
        GatewayStoredProcedure<AuditRoleListByParentId, AuditRoleListByParentId.Input, AuditRoleListByParentId.Output, AuditRoleListByParentId.Variables>
    {
        [StoredProcedure(ExecuteBy = "user", ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid)]
        public static void StoredProcedure(string clientVersion, int parentAuditRoleId)
        {
            CheckVersion(clientVersion);
            var procSetupSql = Build(
                "SELECT", AllColumns,
                "FROM", typeof(AuditRole),
                "WHERE", AuditRole.ParentAuditRoleId, "=", Variables.ParentAuditRoleId);

            using (var procedure = CreateCommand(procSetupSql))
            {
                procedure.Parameters.AddRange(Parameters(new Input(parentAuditRoleId)));
                // A parent id that matches no row gives an empty result set rather than an error.
                SqlContext.Pipe.ExecuteAndSend(procedure);
            }
        }

        public struct Input
        {
            [InputMapping(0)] public int ParentAuditRoleId;

            public Input(int parentAuditRoleId)
            {
                ParentAuditRoleId = parentAuditRoleId;
            }
        }

        /// <summary>
        /// Describes the shape of each returned row by AuditRole column position, 0 through 5.
        /// Nothing here fills these fields, since the rows go to the client directly.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(AuditRole), 0)] public int Id;
            [ColumnMapping(typeof(AuditRole), 1)] public string Name;
            [ColumnMapping(typeof(AuditRole), 2)] public string Description;
            [ColumnMapping(typeof(AuditRole), 3)] public string Definition;
            [ColumnMapping(typeof(AuditRole), 4)] public int AccessRight;
            [ColumnMapping(typeof(AuditRole), 5)] public bool IsPredefined;
        }

        public enum Variables
        {
            [Variable(Direction.Input)] ParentAuditRoleId
        }
    }
}
