/*
 * Maps the AuditRole table, keyed by Id, with a name, description, definition text, access right,
 * predefined and hidden flags, and a ParentAuditRoleId.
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
    /// Columns in the AuditRole table
    /// </summary>
    [Table(nameof(AuditRole))]
    [PrimaryConstraint((int) AuditRole.Id)]
    public enum AuditRole
    {
        /// <summary>
        /// Other tables reference this column as (int)AuditRole.Id, which is 0, so it has to stay
        /// the first member.
        /// </summary>
        [Column(SqlDbType.Int, false, true)]
        Id,
        [Column(SqlDbType.NVarChar, 128)]
        Name,
        [Column(SqlDbType.NVarChar, 255, true)]
        Description,
        [Column(SqlDbType.NVarChar, -1)]
        Definition,
        [Column(SqlDbType.Int)]
        AccessRight,
        [Column(SqlDbType.Bit)]
        IsPredefined,
        [Column(SqlDbType.Int)]
        ParentAuditRoleId,
        [Column(SqlDbType.Bit, false, "0", false)]
        IsHidden
    }
}
