/*
 * Streams to the caller every AuditRole row whose ParentAuditRoleId equals the given id, leaving
 * out rows with IsHidden set. The SELECT's result set goes straight to the client through the SQL
 * CLR pipe, and the procedure has no output parameters. The Output struct describes the result
 * rows by column position rather than through output variables.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Zalmevik.DirectAudit.GatewayDatabase.Tables;
    using Microsoft.SqlServer.Server;
    using System.Data.SqlClient;
    using System.Security.Principal;

    public class AuditRoleListByParentId : GatewayStoredProcedure<AuditRoleListByParentId, AuditRoleListByParentId.Input, AuditRoleListByParentId.Output, AuditRoleListByParentId.Variables>
    {
        [StoredProcedure(ExecuteAs=WellKnownSidType.LocalSystemSid, ExecuteBy="user")]
        public static void StoredProcedure(string clientVersion, int parentAuditRoleId)
        {
            // Check the clientVersion
            CheckVersion(clientVersion);

            // IsHidden is compared with a literal 0 in the SQL text, so only the parent id is
            // passed as a parameter.
            string sql = Build
            (
                "SELECT", AllColumns, "FROM", typeof(AuditRole),
                "WHERE", AuditRole.ParentAuditRoleId, "=", Variables.ParentAuditRoleId, "AND",
                AuditRole.IsHidden, "= 0"
            );

            using (SqlCommand command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(new Input(parentAuditRoleId)));

                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        public struct Input
        {
            [InputMapping((int)Variables.ParentAuditRoleId)]
            public int ParentAuditRoleId;

            public Input(int parentAuditRoleId)
            {
                this.ParentAuditRoleId = parentAuditRoleId;
            }
        }

        /// <summary>
        /// Each field is bound to an AuditRole column position, 0 through 5, rather than to a
        /// variable.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(AuditRole), 0)]
            public int Id;
            [ColumnMapping(typeof(AuditRole), 1)]
            public string Name;
            [ColumnMapping(typeof(AuditRole), 2)]
            public string Description;
            [ColumnMapping(typeof(AuditRole), 3)]
            public string Definition;
            [ColumnMapping(typeof(AuditRole), 4)]
            public int AccessRight;
            [ColumnMapping(typeof(AuditRole), 5)]
            public bool IsPredefined;
        }

        /// <summary>
        /// The parent id is the procedure's only variable, and it is an input.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            ParentAuditRoleId,
        }
    }
}
