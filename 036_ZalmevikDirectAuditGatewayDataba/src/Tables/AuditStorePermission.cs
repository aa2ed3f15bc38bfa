/*
 * Maps the AuditStorePermission table: one AccessRight value per trustee per audit store, enforced
 * by the primary key on AuditStoreId and TrusteeSid, with AuditStoreId referencing AuditStore.Id.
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
    /// Columns in the AuditStorePermission table
    /// </summary>
    [Table(nameof(AuditStorePermission))]
    [PrimaryConstraint((int) AuditStorePermission.AuditStoreId, (int) AuditStorePermission.TrusteeSid)]
    public enum AuditStorePermission
    {
        [Column(SqlDbType.Int, false, false, typeof(AuditStore), (int) AuditStore.Id)]
        AuditStoreId,
        [Column(SqlDbType.VarBinary, 85)]
        TrusteeSid,
        /// <summary>
        /// TrusteeType is outside the key, so the same SID cannot appear twice for one store even
        /// with different types.
        /// </summary>
        [Column(SqlDbType.Int)]
        TrusteeType,
        [Column(SqlDbType.Int)]
        AccessRight
    }
}
