/*
 * Maps the AuditRoleAssignment table, which assigns trustees to roles: RoleId references
 * AuditRole.Id and the primary key is the pair RoleId and TrusteeSid.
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
    /// Columns in the AuditRoleAssignment table
    /// </summary>
    [Table(nameof(AuditRoleAssignment))]
    [PrimaryConstraint((int) AuditRoleAssignment.RoleId, (int) AuditRoleAssignment.TrusteeSid)]
    public enum AuditRoleAssignment
    {
        /// <summary>
        /// With that composite key a trustee holds a given role at most once; TrusteeType is stored
        /// alongside but is not part of the key.
        /// </summary>
        [Column(SqlDbType.Int, false, false, typeof(AuditRole), (int) AuditRole.Id)]
        RoleId,
        [Column(SqlDbType.VarBinary, 85)]
        TrusteeSid,
        [Column(SqlDbType.Int)]
        TrusteeType
    }
}
