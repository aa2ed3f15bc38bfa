/*
 * Declares a permission table keyed on TrusteeSid alone, unlike AuditStorePermission and
 * QueryPermission, whose constraints pair the SID with another column.
 */
using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    [Table(nameof(InstallationPermission))]
    [PrimaryConstraint(nameof(TrusteeSid))]
    public enum InstallationPermission
    {
        [Column(SqlDbType.VarBinary, 85)]
        TrusteeSid,

        [Column(SqlDbType.Int)]
        TrusteeType,

        [Column(SqlDbType.Int)]
        AccessRight
    }
}
