/*
 * Declares a table with the same three columns and the same TrusteeSid-only primary constraint as
 * InstallationPermission.
 */
using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    [Table(nameof(ManagementDatabasePermission))]
    [PrimaryConstraint(nameof(TrusteeSid))]
    public enum ManagementDatabasePermission
    {
        [Column(SqlDbType.VarBinary, 85)]
        TrusteeSid,

        [Column(SqlDbType.Int)]
        TrusteeType,

        [Column(SqlDbType.Int)]
        AccessRight
    }
}
