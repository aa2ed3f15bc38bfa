/*
 * Declares a one-column table whose NVarChar(50) LicenseKey is also its primary constraint.
 */
using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    [Table(nameof(License))]
    [PrimaryConstraint(nameof(LicenseKey))]
    public enum License
    {
        [Column(SqlDbType.NVarChar, 50)]
        LicenseKey
    }
}
