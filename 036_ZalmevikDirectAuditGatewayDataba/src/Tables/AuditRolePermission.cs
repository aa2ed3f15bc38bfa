/*
 * Maps the AuditRolePermission table, which has the same RoleId and TrusteeSid key as
 * AuditRoleAssignment plus an AccessRight column, giving one access-right value per trustee per
 * role.
 */
using System.CodeDom.Compiler;
using System.Data;
using System.Data.SqlTypes;
using System.Runtime.CompilerServices;
using System.Security.Principal;

using Microsoft.Data.Schema.Sql;
using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.Exceptions;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    /// <summary>
    /// Columns in the AuditRolePermission table
    /// </summary>
    [Table(nameof(AuditRolePermission))]
    [PrimaryConstraint((int) AuditRolePermission.RoleId, (int) AuditRolePermission.TrusteeSid)]
    public enum AuditRolePermission
    {
        /// <summary>
        /// RoleId references AuditRole.Id, so it is resolved through that enum's numbering.
        /// </summary>
        [Column(SqlDbType.Int, false, false, typeof(AuditRole), (int) AuditRole.Id)]
        RoleId,
        [Column(SqlDbType.VarBinary, 85)]
        TrusteeSid,
        [Column(SqlDbType.Int)]
        TrusteeType,
        [Column(SqlDbType.Int)]
        AccessRight,
    }
}
